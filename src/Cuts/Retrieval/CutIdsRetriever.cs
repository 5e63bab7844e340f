/*
 * Streams cut ids from the database without change tracking, optionally keeping only cuts matched
 * by a facet name.
 */
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Platform.Products.LegacyRussian.Facets;
using Platform.Products.Storage;

namespace Platform.Products.LegacyRussian.Cuts.Retrieval;

public class CutIdsRetriever
{
    private readonly ProductDbContext _dbContext;

    public CutIdsRetriever(ProductDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async IAsyncEnumerable<Guid> Enumerate(string? facetName = null, [EnumeratorCancellation] CancellationToken ct = default)
    {
        // A blank facetName skips filtering; otherwise it is passed as parameter {0} and tested
        // with PostgreSQL's case-insensitive regex operator against the builder's fragment joined
        // to each cut's name.
        var query = !string.IsNullOrWhiteSpace(facetName)
            ? _dbContext.Cuts
                .FromSqlRaw(
                    $"select c.* from {_dbContext.Model.FindEntityType(typeof(Platform.Products.Storage.Cuts.Cut))!.GetTableName()} c " +
                         $"where {{0}} ~* ({FacetNameSearchRegexBuilder.BuildSql("^^*", false)} || c.name)", facetName
                )
            : _dbContext.Cuts.AsQueryable();

        // Projecting to an Id-only Cut reads just that column.
        query = query
               .AsNoTracking()
               .Select(c => new Platform.Products.Storage.Cuts.Cut { Id = c.Id })
            ;

        var records = query.AsAsyncEnumerable()
           .WithCancellation(ct);

        await foreach (var record in records)
        {
            yield return record.Id;
        }
    }
}
