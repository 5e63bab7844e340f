/*
 * Handles the completion events that end a cut's pending work. Creation and updating completions
 * set the cut's status to Ready and stamp UpdatedAt. A deletion completion removes the cut through
 * the context. Each handler takes the cut's lock before loading, so it works in turn with
 * CutUpdater, which sets the Updating status under the same lock key. Events for a missing or
 * deleted cut are ignored.
 */
using Core.Eventing;
using Microsoft.EntityFrameworkCore;
using Platform.Products.LegacyRussian.Cuts.Creation;
using Platform.Products.LegacyRussian.Cuts.Deletion;
using Platform.Products.LegacyRussian.Cuts.Updating;
using Platform.Products.Storage;
using Platform.Products.Storage.Cuts;
using Core.Storage.EntityFrameworkCore;

namespace Platform.Products.LegacyRussian.Cuts.StatusUpdatingByFacetCutsChangedEvent;

public class CutStatusUpdaterByCutCompletedEvents :
    IEventConsumer<CutCreationCompleteEvent>,
    IEventConsumer<CutUpdatingCompleteEvent>,
    IEventConsumer<CutDeletionCompleteEvent>
{
    private readonly ProductDbContext _dbContext;
    private readonly CutLocker _locker;

    public CutStatusUpdaterByCutCompletedEvents(ProductDbContext dbContext, CutLocker locker)
    {
        _dbContext = dbContext;
        _locker = locker;
    }

    public async Task Consume(CutCreationCompleteEvent @event, CancellationToken ct = default)
    {
        // The lock is disposed when the method exits.
        using var @lock = await _locker.TryLockCut(@event.CutId, ct);

        var cut = await _dbContext.Cuts.NotDeleted().Where(c => c.Id == @event.CutId).SingleOrDefaultAsync(ct);

        // Returning rather than throwing lets the handler finish for cuts that are already gone.
        if (cut is null)
        {
            return;
        }

        // Completed creation and completed updating both leave the cut Ready.
        cut.Status = CutStatus.Ready;
        cut.UpdatedAt = DateTime.UtcNow;

        await _dbContext.SaveChangesAsync(ct);
    }

    public async Task Consume(CutUpdatingCompleteEvent @event, CancellationToken ct = default)
    {
        using var @lock = await _locker.TryLockCut(@event.CutId, ct);
        
        var cut = await _dbContext.Cuts.NotDeleted().Where(c => c.Id == @event.CutId).SingleOrDefaultAsync(ct);

        if (cut is null)
        {
            return;
        }

        // Setting Ready clears the Updating status that makes CutUpdater reject further edits.
        cut.Status = CutStatus.Ready;
        cut.UpdatedAt = DateTime.UtcNow;

        await _dbContext.SaveChangesAsync(ct);
    }

    public async Task Consume(CutDeletionCompleteEvent @event, CancellationToken ct = default)
    {
        using var @lock = await _locker.TryLockCut(@event.CutId, ct);
        
        var cut = await _dbContext.Cuts.NotDeleted().Where(c => c.Id == @event.CutId).SingleOrDefaultAsync(ct);

        if (cut is null)
        {
            return;
        }

        // Only cuts that are not yet deleted reach this point, so a repeated deletion event finds
        // nothing and returns.
        _dbContext.Cuts.Remove(cut);
        await _dbContext.SaveChangesAsync(ct);
    }
}
