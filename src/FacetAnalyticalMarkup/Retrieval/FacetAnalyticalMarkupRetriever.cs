/*
 * Streams facet analytical markups from the product database, optionally limited to given facet
 * ids, and maps each stored row, with its linked brands and facet features, into a contract object
 * holding id-name pairs. The query is built lazily and runs only when the caller starts
 * enumerating.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Platform.Products.Storage;

namespace Platform.Products.LegacyRussian.FacetAnalyticalMarkup.Retrieval
{
    public class FacetAnalyticalMarkupRetriever
    {
        private readonly ProductDbContext _dbContext;

        public FacetAnalyticalMarkupRetriever(ProductDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async IAsyncEnumerable<FacetAnalyticalMarkup> Enumerate(
            IEnumerable<Guid>? facetIds = null,
            [EnumeratorCancellation] CancellationToken ct = default)
        {
            // Brand and FacetFeature are loaded eagerly because the mapping below reads their
            // Name; change tracking is skipped since the rows are only read.
            var faMarkups = _dbContext.FacetAnalyticalMarkups.AsNoTracking()
                .Include(fam => fam.Brands)
                .ThenInclude(famb => famb.Brand)
                .Include(fam => fam.FacetFeatures)
                .ThenInclude(famff => famff.FacetFeature)
                .AsQueryable();

            // Duplicate ids are dropped, and a null or empty sequence leaves the query unfiltered,
            // so every markup is returned.
            var facetIdsArray = facetIds?.Distinct().ToImmutableArray() ?? ImmutableArray<Guid>.Empty;

            if (facetIdsArray.Any())
                faMarkups = faMarkups.Where(fam => facetIdsArray.Contains(fam.FacetId));

            // Because ct is marked EnumeratorCancellation, a token the caller passes through
            // WithCancellation on the result also reaches this loop and can stop the read between
            // rows.
            await foreach (var facetAnalyticalMarkup in faMarkups.AsAsyncEnumerable().WithCancellation(ct))
            {
                // Id is filled from FacetId, so both properties carry the same value.
                yield return new FacetAnalyticalMarkup
                {
                    Id = facetAnalyticalMarkup.FacetId,
                    FacetId = facetAnalyticalMarkup.FacetId,
                    Status = (FacetAnalyticalMarkupStatus)facetAnalyticalMarkup.Status,
                    UpdatedAt = facetAnalyticalMarkup.UpdatedAt,
                    Brands = facetAnalyticalMarkup.Brands
                        .Select(famb => new Core.Contracts.Http.IdNameDto
                        {
                            Id = famb.BrandId,
                            Name = famb.Brand.Name
                        }).ToArray(),
                    Features = facetAnalyticalMarkup.FacetFeatures
                        .Select(famff => new Core.Contracts.Http.IdNameDto
                        {
                            Id = famff.FacetFeatureId,
                            Name = famff.FacetFeature.Name
                        }).ToArray()
                };
            }
        }
    }
}
