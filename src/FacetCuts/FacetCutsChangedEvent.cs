/*
 * Holds the facet ids and cut ids whose links changed, copying both sequences into immutable
 * arrays when constructed.
 */
using System.Collections.Immutable;

namespace Platform.Products.LegacyRussian.FacetCuts;

public class FacetCutsChangedEvent
{
    public IReadOnlyCollection<Guid> FacetIds { get; }
    public IReadOnlyCollection<Guid> CutId { get; }

    public FacetCutsChangedEvent(
        IEnumerable<Guid> facetIds,
        IEnumerable<Guid> cutIds)
    {
        FacetIds = facetIds.ToImmutableArray();
        // A null cut sequence becomes an empty array, but the facet ids get no such fallback.
        CutId = cutIds?.ToImmutableArray() ?? ImmutableArray<Guid>.Empty;
    }
}
