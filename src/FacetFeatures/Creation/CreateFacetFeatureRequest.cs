/*
 * Validates a request to create a facet feature. The name must be present and 2 to 255 characters
 * long. When it is not blank, it must also not equal any stored feature name once it has been
 * lowercased and trimmed.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Platform.Products.Storage;

namespace Platform.Products.LegacyRussian.FacetFeatures.Creation;

public class CreateFacetFeatureRequest
{
    public string Name { get; set; }
}

public class CreateFacetFeatureRequestValidator : AbstractValidator<CreateFacetFeatureRequest>
{
    public CreateFacetFeatureRequestValidator(ProductDbContext dbContext)
    {
        RuleFor(x => x.Name)
            .NotNull().WithMessage("missing")
            .NotEmpty().WithMessage("missing")
            .MaximumLength(255).WithMessage("tooLong")
            .MinimumLength(2).WithMessage("tooShort");

        // Blank names skip the database check, since they already fail the rules above.
        When(x => !string.IsNullOrWhiteSpace(x.Name), () =>
        {
            RuleFor(x => x.Name)
                .MustAsync(async (name, ct) => await dbContext.FacetFeatures.AsQueryable()
                    .AllAsync(ff => ff.Name != name.ToLowerInvariant().Trim(), ct))
                .WithMessage("duplicate");
        });
    }
}
