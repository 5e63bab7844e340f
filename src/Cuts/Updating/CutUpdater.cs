/*
 * Applies an update request to a cut's brands and features. The request is validated against the
 * database first, and then the cut's lock is taken. Under the lock the cut is loaded with its
 * links, and the update is refused if the cut is missing or already Updating. Changed link sets
 * are saved with status Updating, and then a CutUpdatedEvent is emitted. The matching completion
 * event later returns the cut to Ready.
 */
using Core.Contracts.Http;
using Core.Eventing;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Platform.Products.Storage;
using Platform.Products.Storage.Cuts;
using Platform.Products.Storage.Cuts.Brands;
using Platform.Products.Storage.Cuts.Features;
using Core.Storage.EntityFrameworkCore;

namespace Platform.Products.LegacyRussian.Cuts.Updating;
#nullable enable

public class CutUpdater
{
    private readonly ProductDbContext _dbContext;
    private readonly IEventEmitter<CutUpdatedEvent> _eventEmitter;
    private readonly CutLocker _locker;

    public CutUpdater(ProductDbContext dbContext, IEventEmitter<CutUpdatedEvent> eventEmitter, CutLocker locker)
    {
        _dbContext = dbContext;
        _eventEmitter = eventEmitter;
        _locker = locker;
    }

    public async Task Update(Guid id, UpdateCutRequest request)
    {
        // Validation runs before the lock is taken, so ids that do not exist fail without locking
        // the cut.
        await new UpdateCutRequestValidator(_dbContext).ValidateAndThrowAsync(request);
        
        using var @lock = await _locker.TryLockCut(id);
        
        var cut = await _dbContext.Cuts.NotDeleted()
            .Include(c => c.CutBrands).ThenInclude(cb => cb.Brand)
            .Include(c => c.CutFacetFeatures).ThenInclude(cff => cff.FacetFeature)
            .Where(c => c.Id == id)
            .SingleOrDefaultAsync();

        if (cut == null)
        {
            // A cut that does not exist, or is deleted, produces NotFoundException.
            throw new NotFoundException();
        }

        // A cut already marked Updating is rejected until a completion event sets it back to
        // Ready.
        if (cut.Status == CutStatus.Updating)
        {
            // The "@" property name and the "locked" message report a failure for the whole
            // request, not for a field.
            throw new ValidationException(new[] { new FluentValidation.Results.ValidationFailure("@", "locked") });
        }

        var updated = false;

        // A null list leaves the brands unchanged, while an empty array clears them all.
        if (request.Brands != null)
        {
            cut.CutBrands.Clear();
            // The loaded links are cleared, and the navigation is replaced with new link rows
            // built from the requested ids.
            cut.CutBrands = request.Brands
                .Distinct()
                .Select(b => new CutBrand { CutId = id, BrandId = b.Id })
                .ToHashSet();
            updated = true;
        }

        if (request.Features != null)
        {
            cut.CutFacetFeatures.Clear();
            cut.CutFacetFeatures = request.Features
                .Distinct()
                .Select(f => new CutFacetFeature { CutId = id, FacetFeatureId = f.Id })
                .ToHashSet();
            updated = true;
        }
        
        // If both lists are null, nothing is saved and no event is emitted. For example, Brands =
        // [] with Features = null saves an empty brand set, sets the status to Updating and emits
        // one event.
        if (updated)
        {
            cut.Status = CutStatus.Updating;
            cut.UpdatedAt = DateTime.UtcNow;
            await _dbContext.SaveChangesAsync();
            // The event is emitted after the save succeeds, so a failed save emits nothing.
            await _eventEmitter.Emit(new CutUpdatedEvent(cut.Id));
        }
    }
}
