/*
 * Rejects empty brand or tag names and names that, once trimmed and lowercased, equal a reserved
 * label.
 */
using FluentValidation;
using Platform.Products.LegacyRussian.Facets.Management;

namespace Platform.Products.LegacyRussian.Facets.Validation;

public class CreateBrandOrTagRequestValidator : AbstractValidator<CreateBrandOrTagRequest>
{
    public CreateBrandOrTagRequestValidator()
    {
        RuleFor(x => x.Name)
            .NotEmpty().WithMessage("invalid")
            .Must(name =>
            {
                // Must still runs after NotEmpty fails, so a null name has to pass through here
                // without throwing.
                name = name?.Trim().ToLowerInvariant();

                return name != "без бренда" && name != "без тегов";
            })
            .WithMessage("invalid");
    }
}
