/*
 * Validates a new tag name: it must be present, 2 to 100 characters long, and not used by any tag
 * that isn't deleted, so names of deleted tags can be reused.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Core.Storage.EntityFrameworkCore;
using Platform.Products.Storage;

namespace Platform.Products.LegacyRussian.Tags.Creation;

public class CreateTagRequestValidator : AbstractValidator<CreateTagRequest>
{
    public CreateTagRequestValidator(ProductDbContext dbContext)
    {
        RuleFor(r => r.Name)
            .NotNull()
            .NotEmpty().WithMessage("missing")
            .MinimumLength(2).WithMessage("tooShort")
            .MaximumLength(100).WithMessage("tooLong");
        // The When condition covers this rule, so a null name skips the database query.
        RuleFor(r => r.Name)
            .MustAsync(async (name, ct) =>
            {
                return !await dbContext.Tags.NotDeleted().AnyAsync(t => t.Name == name, ct);
            }).WithMessage("duplicate")
            .When(r => r.Name is { }, ApplyConditionTo.AllValidators);
    }
}
