/*
 * Update request with no members beyond its base, and a validator that rejects Guid.Empty ids on
 * the brand and the tags.
 */
using FluentValidation;

namespace Platform.Products.LegacyRussian.Facets.Management;

public sealed class UpdateFacetRequest : FacetRequestBase;

public sealed class UpdateFacetRequestValidator : AbstractValidator<UpdateFacetRequest>
{
    public UpdateFacetRequestValidator()
    {
        RuleFor(x => x.Brand)
            .Must(brand => brand == null || brand.Id != Guid.Empty)
            .WithMessage("invalid");

        // RuleForEach skips a null Tags collection; a null entry or a tag whose Id is null passes,
        // and only Guid.Empty fails.
        RuleForEach(x => x.Tags)
            .Must(tag => tag == null || tag.Id != Guid.Empty)
            .WithMessage("invalid");
    }
}
