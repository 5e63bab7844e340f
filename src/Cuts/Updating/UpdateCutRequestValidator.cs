/*
 * Validates an update request by reusing the shared brand and feature existence checks.
 */
using FluentValidation;
using Platform.Products.Storage;

namespace Platform.Products.LegacyRussian.Cuts.Updating;

public class UpdateCutRequestValidator : AbstractValidator<UpdateCutRequest>
{
    public UpdateCutRequestValidator(ProductDbContext dbContext)
    {
        Include(new FacetFeaturesAndBrandIdsValidator(dbContext));
    }
}
