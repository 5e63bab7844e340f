/*
 * Averages MarkedUpByCutsPercent over all stored facets and writes the result, with a UTC
 * timestamp, as JSON under the shared Redis key.
 */
using Core.RedisStorage;
using Platform.Products.Storage;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;
using StackExchange.Redis;

namespace Platform.Products.LegacyRussian.Facets.MarkedUpByCutsPercent.Average;

public class Refresher : CachedProcessor
{
    private readonly ProductDbContext _dbContext;
    private readonly IDatabaseAsync _cache;

    public Refresher(ProductDbContext dbContext, IRedisDatabaseProvider cacheProvider)
    {
        _dbContext = dbContext;
        _cache = cacheProvider.GetDatabase(-1);
    }
    
    public async Task Refresh(CancellationToken ct = default)
    {
        // With no facet rows this average throws, and nothing is written.
        var value = await _dbContext.Facets
            .AsQueryable()
            .AverageAsync(f => f.MarkedUpByCutsPercent, ct);

        var model = new Average
        {
            Value = value,
            UpdatedAt = DateTimeOffset.UtcNow
        };
        
        // No expiry is set, so the entry lasts until it is overwritten.
        await _cache.StringSetAsync(CacheKey, JsonConvert.SerializeObject(model));
    }
}
