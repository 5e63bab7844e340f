/*
 * Handles a MediatR query for facets by id. It passes the requested ids to the facet storage in a
 * single EnumerateByIds call. Each stored record is then mapped to a BasicFacet, with its locality
 * and language combined into a Localization.
 */
using System.Collections.Immutable;
using Platform.Products.Contracts.Facets;
using Platform.Products.Contracts.Facets.GetByIds;
using Platform.Products.Storage.Cassandra;
using Platform.Receipts.Primitives.Localizations;
using MediatR;

namespace Platform.Products.Facets.GetByIds;

public sealed class QueryHandler : IRequestHandler<Query, IReadOnlyCollection<BasicFacet>>
{
    private readonly IFacetsStorage _internationalStorage;

    public QueryHandler(IFacetsStorage internationalStorage)
    {
        _internationalStorage = internationalStorage;
    }

    public async Task<IReadOnlyCollection<BasicFacet>> Handle(
        Query request,
        CancellationToken cancellationToken)
    {
        var facetsIds = request.FacetIds;
        var internationalFacets = await _internationalStorage.EnumerateByIds(facetsIds);
        // Select keeps the storage's enumeration order, and ToImmutableArray materializes the
        // result, so the caller gets a fixed snapshot rather than a lazy sequence.
        return internationalFacets
            .Select(facet => new BasicFacet(
                facet.Id,
                facet.Name,
                new Localization(facet.Locality, facet.Language),
                facet.Gtin,
                facet.CreatedAt))
            .ToImmutableArray();
    }
}
