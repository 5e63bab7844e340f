/*
 * Creates a brand: it validates the request, rejects a name already in the product store, saves
 * the new brand there, then mirrors it into the campaign store through the compatibility bridge
 * and returns the brand's id, name and creation time.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.EntityFrameworkCore;
using Platform.Products.LegacyRussian.Facets.Compat;
using Platform.Products.LegacyRussian.Facets.Management;
using Platform.Products.LegacyRussian.Facets.Validation;
using Platform.Products.Storage;
using Platform.Products.Storage.Brands;

namespace Platform.Products.LegacyRussian.Facets.BrandsManagement;

public class BrandsCreator(
    ProductDbContext dbContext,
    FacetV1CompatibilityBridge compatBridge)
{
    public async Task<BrandDto> Create(CreateBrandOrTagRequest request)
    {
        await new CreateBrandOrTagRequestValidator().ValidateAndThrowAsync(request);

        // Any existing brand with exactly this name fails the call with a "duplicate" failure on
        // field "name".
        if (await dbContext.Brands.AnyAsync(b => b.Name == request.Name))
        {
            throw new ValidationException(
                new[]
                {
                    new ValidationFailure("name", "duplicate")
                });
        }
        
        var time = DateTime.UtcNow;
        
        var brand = new Brand
        {
            Id = Guid.NewGuid(),
            Name = request.Name,
            CreatedAt = time,
            UpdatedAt = time,
            DeletedAt = null
        };

        await dbContext.Brands.AddAsync(brand);
        await dbContext.SaveChangesAsync();
        // Runs only after the product save succeeds; if the campaign store already holds a brand
        // with this name, that row is kept and this id is not used there.
        await compatBridge.EnsureBrand(brand.Id, brand.Name);
        
        return new()
        {
            Id = brand.Id,
            Name = brand.Name,
            CreatedAt = brand.CreatedAt
        };
    }
}
