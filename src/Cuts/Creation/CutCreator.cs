/*
 * Creates a cut. It validates the request, builds a cut in the Processing state with brand and
 * feature link rows, then takes the per-cut lock, saves the cut and emits CutCreatedEvent.
 * Validation throws on failure before anything is locked or stored.
 */
using Core.Eventing;
using FluentValidation;
using Platform.Products.Storage;
using Platform.Products.Storage.Cuts;
using Platform.Products.Storage.Cuts.Brands;
using Platform.Products.Storage.Cuts.Features;

namespace Platform.Products.LegacyRussian.Cuts.Creation;

public class CutCreator
{
    private readonly ProductDbContext _dbContext;
    private readonly IEventEmitter<CutCreatedEvent> _eventEmitter;
    private readonly CutLocker _locker;

    public CutCreator(ProductDbContext dbContext, IEventEmitter<CutCreatedEvent> eventEmitter, CutLocker locker)
    {
        _dbContext = dbContext;
        _eventEmitter = eventEmitter;
        _locker = locker;
    }
    
    public async Task<Guid> Create(CreateCutRequest request)
    {
        await new CreateCutRequestValidator(_dbContext).ValidateAndThrowAsync(request);
        // This is the same lowercase-then-trim form the duplicate check uses, so " Milk " is
        // stored as "milk".
        var name = request.Name.ToLowerInvariant().Trim();
        // The id is derived from the normalized name before saving, so the link rows below can
        // already reference it.
        var id = IdByNameGenerator.Generate(name);
        var newCut = new Cut()
            {
                Id = id,
                Name = name,
                Status = CutStatus.Processing,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow,
                CutBrands = request.Brands?.Distinct().Select(b => new CutBrand()
                {
                    CutId = id,
                    BrandId = b.Id,
                    CreatedAt = DateTime.UtcNow
                }).ToList() ?? new List<CutBrand>(),
                CutFacetFeatures = request.Features?.Distinct().Select(f => new CutFacetFeature()
                {
                    CutId = id,
                    FacetFeatureId = f.Id,
                    CreatedAt = DateTimeOffset.UtcNow,
                }).ToList() ?? new List<CutFacetFeature>()
            };

        // The lock is taken only after validation and is disposed when the method returns, so both
        // the save and the event emit happen while it is held.
        using var @lock = await _locker.TryLockCut(id);
        await _dbContext.Cuts.AddAsync(newCut);
        await _dbContext.SaveChangesAsync();
        await _eventEmitter.Emit(new CutCreatedEvent(newCut.Id, newCut.Name));

        return id;
    }
}
