/*
 * Holds the fields an update may change and the rules a new name must meet before a tag is saved.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Platform.Products.LegacyRussian.Tags.Retrieval;
using Platform.Products.Storage;

namespace Platform.Products.LegacyRussian.Tags.Updating;

public class UpdateTagRequest
{
    public string? Name { get; set; }
}

public class UpdateTagRequestValidator : AbstractValidator<UpdateTagRequest>
{
    public UpdateTagRequestValidator
    (
        Guid id,
        ProductDbContext dbContext,
        TagRetriever retriever
    )
    {
        // FluentValidation's length rules pass a null Name, so leaving it out is allowed. A name
        // matching any other tag fails as "duplicate", and this query has no deleted-tag filter.
        // The tag's own id is excluded, so saving a tag under its current name still passes.
        RuleFor(r => r.Name)
            .MinimumLength(2)
            .WithMessage("tooShort")
            .MaximumLength(100)
            .WithMessage("tooLong")
            .MustAsync(async (r, ct) => !await dbContext.Tags.AsQueryable().Where(t => t.Name == r && t.Id != id)
                .AnyAsync(ct))
            .WithMessage("duplicate");
    }
}
