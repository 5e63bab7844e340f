/*
 * Creates a facet feature by validating the request, normalizing the name to lowercase without
 * surrounding spaces, and deriving the id from that normalized name. It then inserts and saves the
 * entity and returns the new id.
 */
using FluentValidation;
using Platform.Products.Storage;

namespace Platform.Products.LegacyRussian.FacetFeatures.Creation;

public class FacetFeatureCreator
{
    private readonly ProductDbContext _dbContext;

    public FacetFeatureCreator(
        ProductDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<Guid> Create(
        CreateFacetFeatureRequest request,
        CancellationToken ct = default)
    {
        // Throws a ValidationException before anything is written if any rule fails.
        await new CreateFacetFeatureRequestValidator(_dbContext).ValidateAndThrowAsync(request, ct);

        var name = request.Name.ToLowerInvariant().Trim();
        // Because the name is normalized first, inputs that differ only in case or padding reach
        // the generator as the same string.
        var id = IdByNameGenerator.Generate(name);

        var featureEntity = new Storage.Facets.Features.FacetFeature
        {
            Id = id,
            Name = name,
            CreatedAt = DateTimeOffset.UtcNow
        };

        await _dbContext.FacetFeatures.AddAsync(featureEntity, ct);
        await _dbContext.SaveChangesAsync(ct);

        return id;
    }
}
