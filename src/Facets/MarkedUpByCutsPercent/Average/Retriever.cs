using Core.RedisStorage;
using Newtonsoft.Json;
using StackExchange.Redis;

namespace Platform.Products.LegacyRussian.Facets.MarkedUpByCutsPercent.Average;

public class Retriever : CachedProcessor
{
    private readonly IDatabaseAsync _cache;

    public Retriever(IRedisDatabaseProvider cacheProvider)
    {
        _cache = cacheProvider.GetDatabase(-1);
    }
    
    public async Task<Average> Get(CancellationToken ct = default)
    {
        // Reads the JSON Refresher wrote under the same key; the key is absent, and null is
        // returned, until Refresh first runs.
        var value = await _cache.StringGetAsync(CacheKey);
        return value.IsNull ? null : JsonConvert.DeserializeObject<Average>((string)value);
    }
}
