using System.Collections.Immutable;
using Dapper;
using Platform.Products.Storage;

namespace Platform.Products.LegacyRussian.Words.Updating;

public class WordUpdater
{
    private readonly ProductDbContext _dbContext;

    public WordUpdater(ProductDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    /// <summary>
    /// Raises facets_count by one for each id given, so an id given twice is raised by two.
    /// </summary>
    public async Task BatchIncrementFacetCounts(IEnumerable<Guid> wordIds)
    {
        var connection = await _dbContext.Database.GetOpenConnectionAsync();

        await connection.ExecuteAsync(
            "UPDATE word SET facets_count = facets_count + c.count " +
            "FROM (SELECT id, count(*) AS count FROM unnest(@Ids) AS id GROUP BY id) c WHERE word.id = c.id",
            new { Ids = wordIds.ToImmutableArray() });
    }
}
