/*
 * Takes a distributed lock per cut, so the updater and the completion-event consumer do not change
 * the same cut at once.
 */
using Core.Locking;
using JetBrains.Annotations;

namespace Platform.Products.LegacyRussian.Cuts;

[PublicAPI]
public class CutLocker
{
    private readonly ILockManager _lockManager;

    public CutLocker(ILockManager lockManager)
    {
        _lockManager = lockManager;
    }

    /// <summary>
    /// The key is "products.cuts." plus the cut id, so calls for one cut share one lock, and the
    /// lock expires after ten minutes.
    /// </summary>
    public Task<ILock> TryLockCut(Guid cutId, CancellationToken ct = default)
    {
        return
            _lockManager.TryAcquire($"products.cuts.{cutId}", ct: ct, ttl: TimeSpan.FromMinutes(10));
    }
}
