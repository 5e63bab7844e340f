// Stand-in for the company's Core.RedisStorage library: Redis databases over StackExchange.Redis.
using StackExchange.Redis;

namespace Core.RedisStorage;

public interface IRedisDatabaseProvider
{
    IDatabase GetDatabase(int db = -1);
}

public sealed class RedisDatabaseProvider(string configuration) : IRedisDatabaseProvider
{
    private readonly Lazy<ConnectionMultiplexer> _connection = new(() => ConnectionMultiplexer.Connect(configuration));

    public IDatabase GetDatabase(int db = -1) => _connection.Value.GetDatabase(db);
}
