/*
 * Starts the deletion of a cut. While holding the per-cut lock, it loads the cut and rejects it if
 * it is missing or still Processing. Otherwise it marks the cut Processing, saves, and emits
 * CutDeletedEvent. The row is not removed here, and only its status and update time change.
 */
using Core.Contracts.Http;
using Core.Eventing;
using Core.Storage.EntityFrameworkCore;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Platform.Products.Storage;
using Platform.Products.Storage.Cuts;

namespace Platform.Products.LegacyRussian.Cuts.Deletion;

public class CutDeleter
{
    private readonly ProductDbContext _dbContext;
    private readonly IEventEmitter<CutDeletedEvent> _eventEmitter;
    private readonly CutLocker _locker;

    public CutDeleter(ProductDbContext dbContext, IEventEmitter<CutDeletedEvent> eventEmitter, CutLocker locker)
    {
        _dbContext = dbContext;
        _eventEmitter = eventEmitter;
        _locker = locker;
    }

    public async Task Delete(Guid id)
    {
        // The lock is acquired before the read, so the status check and the status change below
        // both happen within the lock's lifetime.
        using var @lock = await _locker.TryLockCut(id);
        
        var cut = await _dbContext.Cuts.NotDeleted()
            .SingleOrDefaultAsync(c => c.Id == id);
        if (cut is null)
        {
            throw new NotFoundException();
        }

        // A cut that is still Processing fails with a "locked" error on "@". This covers a cut
        // CutCreator has just created and one whose deletion has already begun.
        if (cut.Status == CutStatus.Processing)
        {
            throw new ValidationException(new[]
            {
                new FluentValidation.Results.ValidationFailure("@", "locked"),
            });
        }

        cut.Status = CutStatus.Processing;
        cut.UpdatedAt = DateTime.UtcNow;
        await _dbContext.SaveChangesAsync();
        await _eventEmitter.Emit(new CutDeletedEvent(cut.Id));
    }
}
