/*
 * Creates a tag after validating the request against the same database context, then saves it and
 * returns its new id.
 */
using FluentValidation;
using Platform.Products.Storage.Tags;
using Platform.Products.Storage;

namespace Platform.Products.LegacyRussian.Tags.Creation;

public class TagCreator
{
    private readonly ProductDbContext _dbContext;

    public TagCreator(ProductDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<Guid> Create(CreateTagRequest request)
    {
        var validator = new CreateTagRequestValidator(_dbContext);

        // Validation failures throw ValidationException before anything is added. After this line
        // Name is known to be non-null, which the ! below relies on.
        await validator.ValidateAndThrowAsync(request);
        
        var tagId = Guid.NewGuid();
        
        var tag = new Tag
        {
            Id = tagId,
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow,
            Name = request.Name!,
        };

        await _dbContext.Tags.AddAsync(tag);
        await _dbContext.SaveChangesAsync();

        return tagId;
    }
}
