/*
 * Checks that every brand and facet feature id in a request exists in the database. Each rule runs
 * only when its collection is non-null and non-empty, and it fails with "notFound".
 */
using System.Collections.Immutable;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Platform.Products.Storage;
using Platform.Products.Storage.Facets.Features;
using Core.Storage.EntityFrameworkCore;

namespace Platform.Products.LegacyRussian.Cuts;

public class FacetFeaturesAndBrandIdsValidator : AbstractValidator<IWithFeatureAndBrandIds>
{
    public FacetFeaturesAndBrandIdsValidator(ProductDbContext dbContext)
    {
        When(x => x.Brands?.Any() == true, () =>
        {
            RuleFor(x => x.Brands)
                .MustAsync(async (brands, ct) =>
                {
                    // Duplicates are removed before counting. For example, ids [A, A, B] become 2
                    // distinct ids, and if only A is found the count of 1 does not match 2, so the
                    // rule fails.
                    var ids = brands.Select(b => b.Id).Distinct().ToImmutableArray();
                    // Only brands that are not deleted count as found.
                    return await dbContext.Brands.NotDeleted()
                        .AsQueryable()
                        .Where(b => ids.Contains(b.Id)).CountAsync(ct) == ids.Length;
                })
                .WithMessage("notFound");
        });

        When(x => x.Features?.Any() == true, () =>
        {
            RuleFor(x => x.Features)
                .MustAsync(async (features, ct) =>
                {
                    var ids = features.Select(f => f.Id).Distinct().ToImmutableArray();
                    // Unlike brands, facet features are counted without a not-deleted filter.
                    return await dbContext.FacetFeatures.AsQueryable()
                        .Where(f => ids.Contains(f.Id)).CountAsync(ct) == ids.Length;
                })
                .WithMessage("notFound");
        });
    }
}
