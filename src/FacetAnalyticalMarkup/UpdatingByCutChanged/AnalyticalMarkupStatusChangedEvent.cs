/*
 * Events raised when facets' analytical-markup status changes because a cut was created, deleted
 * or updated. All three derive from an abstract base that carries the affected facet ids and the
 * cut id. Only the creation event also carries the cut's name.
 */
using System.Collections.Immutable;

namespace Platform.Products.LegacyRussian.FacetAnalyticalMarkup.UpdatingByCutChanged;

public class AnalyticalMarkupStatusChangedByCutCreatedEvent : AnalyticalMarkupStatusChangedEvent
{
	public string CutName { get; }

	public AnalyticalMarkupStatusChangedByCutCreatedEvent(
		IEnumerable<Guid> facetIds,
		Guid cutId,
		string cutName
	)
		: base(facetIds, cutId)
	{
		CutName = cutName;
	}
}

public class AnalyticalMarkupStatusChangedByCutDeletedEvent : AnalyticalMarkupStatusChangedEvent
{
	public AnalyticalMarkupStatusChangedByCutDeletedEvent(
		IEnumerable<Guid> facetIds,
		Guid cutId
	)
		: base(facetIds, cutId) { }
}

public class AnalyticalMarkupStatusChangedByCutUpdatedEvent : AnalyticalMarkupStatusChangedEvent
{
	public AnalyticalMarkupStatusChangedByCutUpdatedEvent(
		IEnumerable<Guid> facetIds,
		Guid cutId
	)
		: base(facetIds, cutId) { }
}

public abstract class AnalyticalMarkupStatusChangedEvent
{
	public IReadOnlyCollection<Guid> FacetIds { get; }
	public Guid CutId { get; }

	public AnalyticalMarkupStatusChangedEvent(IEnumerable<Guid> facetIds, Guid cutId)
	{
		// The ids are copied into an immutable array, so the sequence is enumerated only once and
		// later changes to the caller's collection don't reach the event.
		FacetIds = facetIds.ToImmutableArray();
		CutId = cutId;
	}
}
