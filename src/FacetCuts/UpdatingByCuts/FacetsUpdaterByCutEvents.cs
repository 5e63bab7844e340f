/*
 * Turns cut-level markup events into facet-cut changes. Each consumer receives a set of facet ids
 * and a single cut id, and wraps the cut id in a one-element array. Created and deleted events go
 * straight to the batch creator and deleter. Updated events are re-emitted as a
 * FacetCutsChangedEvent for other consumers. No consumer keeps any state beyond its injected
 * dependency.
 */
using Core.Eventing;
using Platform.Products.LegacyRussian.FacetAnalyticalMarkup.UpdatingByCutChanged;
using Platform.Products.LegacyRussian.FacetCuts.Creation;
using Platform.Products.LegacyRussian.FacetCuts.Deletion;

namespace Platform.Products.LegacyRussian.FacetCuts.UpdatingByCuts;

public class FacetsUpdaterByCutCreatedEvent
    : IEventConsumer<AnalyticalMarkupStatusChangedByCutCreatedEvent>
{
    private readonly FacetCutCreator _facetCutCreator;

    public FacetsUpdaterByCutCreatedEvent(
        FacetCutCreator facetCutCreator)
    {
        _facetCutCreator = facetCutCreator;
    }

    public Task Consume(AnalyticalMarkupStatusChangedByCutCreatedEvent @event, CancellationToken ct = default)
    {
        // The single cut is wrapped so that it fits the batch signature, which takes a collection
        // of cuts.
        return _facetCutCreator.BatchCreate(@event.FacetIds, new[] { @event.CutId }, ct);
    }
}

public class FacetsUpdaterByCutDeletedEvent
    : IEventConsumer<AnalyticalMarkupStatusChangedByCutDeletedEvent>
{
    private readonly FacetCutDeleter _facetCutDeleter;

    public FacetsUpdaterByCutDeletedEvent(
        FacetCutDeleter facetCutDeleter)
    {
        _facetCutDeleter = facetCutDeleter;
    }

    public Task Consume(AnalyticalMarkupStatusChangedByCutDeletedEvent @event, CancellationToken ct = default)
    {
        return _facetCutDeleter.BatchDelete(@event.FacetIds, new[] { @event.CutId }, ct);
    }
}

public class FacetsUpdaterByCutUpdatedEvent
    : IEventConsumer<AnalyticalMarkupStatusChangedByCutUpdatedEvent>
{
    private readonly IEventEmitter<FacetCutsChangedEvent> _eventEmitter;

    public FacetsUpdaterByCutUpdatedEvent(
        IEventEmitter<FacetCutsChangedEvent> eventEmitter)
    {
        _eventEmitter = eventEmitter;
    }

    public Task Consume(AnalyticalMarkupStatusChangedByCutUpdatedEvent @event, CancellationToken ct = default)
    {
        // This path writes nothing to the database; it only forwards the facet ids, with this cut
        // as the only cut.
        return _eventEmitter.Emit(new FacetCutsChangedEvent(@event.FacetIds, new[] { @event.CutId }), ct);
    }
}
