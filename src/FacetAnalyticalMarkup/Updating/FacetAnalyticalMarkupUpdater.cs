/*
 * Sets the markup status of many facets with one SQL statement. It runs on the context's own
 * connection, so a transaction that a caller begins on the same context can enclose it.
 */
using System.Collections.Immutable;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Platform.Products.LegacyRussian.FacetAnalyticalMarkup.Retrieval;
using Platform.Products.Storage;

namespace Platform.Products.LegacyRussian.FacetAnalyticalMarkup.Updating;

public class FacetAnalyticalMarkupUpdater(
    ProductDbContext dbContext)
{
    public async Task BatchUpdateStatus(IEnumerable<Guid> facetIds, FacetAnalyticalMarkupStatus status, CancellationToken ct = default)
    {
        // Turns the sequence into an array once, because the SQL receives the ids as one array
        // parameter.
        var idsArray = facetIds.ToImmutableArray();
        var connection = await dbContext.Database.GetOpenConnectionAsync(ct);
        // An empty id array matches no rows. Matched rows get the enum's integer value, and
        // updated_at is set to the current UTC time.
        await connection.ExecuteAsync(
            @"UPDATE facet_analyticalmarkup SET status = @Status, updated_at = now() at time zone 'utc' WHERE facet_id = ANY(@FacetIds)",
            new
            {
                Status = (int)status,
                FacetIds = idsArray
            });
    }
}
