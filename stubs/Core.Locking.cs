// Stand-in for the company's Core.Locking library: in-process locks in place of its distributed
// lock service.
using System.Collections.Concurrent;

namespace Core.Locking;

public interface ILock : IDisposable;

public interface ILockManager
{
    /// <summary>
    /// Waits until the key is free or ct is cancelled. The lock lapses after ttl when given.
    /// </summary>
    Task<ILock> TryAcquire(string key, CancellationToken ct = default, TimeSpan? ttl = null);
}

public sealed class InProcessLockManager : ILockManager
{
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _keys = new();

    public async Task<ILock> TryAcquire(string key, CancellationToken ct = default, TimeSpan? ttl = null)
    {
        var semaphore = _keys.GetOrAdd(key, _ => new SemaphoreSlim(1, 1));
        await semaphore.WaitAsync(ct);
        return new Lock(semaphore, ttl);
    }

    private sealed class Lock : ILock
    {
        private SemaphoreSlim? _semaphore;
        private readonly Timer? _lapse;

        public Lock(SemaphoreSlim semaphore, TimeSpan? ttl)
        {
            _semaphore = semaphore;
            if (ttl is { } after)
                _lapse = new Timer(_ => Dispose(), null, after, Timeout.InfiniteTimeSpan);
        }

        public void Dispose()
        {
            _lapse?.Dispose();
            Interlocked.Exchange(ref _semaphore, null)?.Release();
        }
    }
}
