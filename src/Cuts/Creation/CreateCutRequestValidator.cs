/*
 * Validates a cut creation request: the name must be 2 to 50 characters and must not match any cut
 * returned by NotDeleted, and at least one of Brands or Features must be non-empty. The rules of
 * FacetFeaturesAndBrandIdsValidator run as part of this validator too.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Platform.Products.Storage;
using Core.Storage.EntityFrameworkCore;

namespace Platform.Products.LegacyRussian.Cuts.Creation;

public class CreateCutRequestValidator : AbstractValidator<CreateCutRequest>
{
    public CreateCutRequestValidator(ProductDbContext dbContext)
    {
        RuleFor(x => x.Name)
            .NotNull()
            .NotEmpty()
            .WithMessage("missing")
            .MinimumLength(2)
            .WithMessage("tooShort")
            .MaximumLength(50)
            .WithMessage("tooLong")
            .MustAsync(async (name, ct) => name is null ||
                !await dbContext.Cuts.NotDeleted().AnyAsync(c => c.Name == name.ToLowerInvariant().Trim(), ct))
            .WithMessage("duplicate");

        RuleFor(x => x.Brands)
            .NotNull()
            .NotEmpty()
            .When(x => x.Features == null || x.Features.Any() == false)
            .WithMessage("missing");

        RuleFor(x => x.Features)
            .NotNull()
            .NotEmpty()
            .When(x => x.Brands == null || x.Brands.Any() == false)
            .WithMessage("missing");
        
        Include(new FacetFeaturesAndBrandIdsValidator(dbContext));
    }
}
