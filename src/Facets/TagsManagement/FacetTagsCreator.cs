/*
 * Creates a facet tag. The request is validated, a tag with exactly the same name is rejected, the
 * new tag is saved through EF, and the compatibility bridge is told about it before the DTO is
 * returned.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Platform.Products.LegacyRussian.Facets.Compat;
using Platform.Products.LegacyRussian.Facets.Management;
using Platform.Products.LegacyRussian.Facets.Validation;
using Platform.Products.Storage;
using Platform.Products.Storage.Tags;

namespace Platform.Products.LegacyRussian.Facets.TagsManagement;

public class FacetTagsCreator
{
    private readonly ProductDbContext _dbContext;
    private readonly FacetV1CompatibilityBridge _compatBridge;

    public FacetTagsCreator(ProductDbContext dbContext, FacetV1CompatibilityBridge compatBridge)
    {
        _dbContext = dbContext;
        _compatBridge = compatBridge;
    }

    public async Task<TagDto> Create(CreateBrandOrTagRequest request)
    {
        await new CreateBrandOrTagRequestValidator().ValidateAndThrowAsync(request);

        var exists = await _dbContext.Tags.AnyAsync(t => t.Name == request.Name);

        // A duplicate is reported as a ValidationException with a name/duplicate failure, the same
        // exception type the validator throws.
        if (exists)
            throw new ValidationException(new[] { new FluentValidation.Results.ValidationFailure("name", "duplicate") });

        // The clock is read once so that CreatedAt and UpdatedAt start out equal.
        var now = DateTime.UtcNow;

        var tag = new Tag
        {
            Id = Guid.NewGuid(),
            Name = request.Name,
            CreatedAt = now,
            UpdatedAt = now,
        };

        await _dbContext.Tags.AddAsync(tag);
        await _dbContext.SaveChangesAsync();

        await _compatBridge.EnsureTag(tag.Id, tag.Name);

        return new TagDto { Id = tag.Id, Name = tag.Name, CreatedAt = tag.CreatedAt };
    }
}
