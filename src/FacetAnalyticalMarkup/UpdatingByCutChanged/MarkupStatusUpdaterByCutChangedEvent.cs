/*
 * Reacts to a cut being created, updated or deleted by marking every affected facet's markup as
 * InProcess, in batches. Each handler streams facet ids from the retriever and groups them into
 * batches of up to 10,000. For each batch it commits the status update in its own transaction and
 * then emits a per-batch event with the ids and the cut id. After the last batch it emits one
 * completion event for the cut. For 25,000 facets this gives batches of 10,000, 10,000 and 5,000,
 * so three status events and then one completion event.
 */
using System.Collections.Immutable;
using Core.AsyncEnumerableExtensions;
using Core.Eventing;
using Platform.Products.LegacyRussian.Cuts.Creation;
using Platform.Products.LegacyRussian.Cuts.Deletion;
using Platform.Products.LegacyRussian.Cuts.Updating;
using Platform.Products.LegacyRussian.Facets.Retrieval;
using Platform.Products.LegacyRussian.FacetAnalyticalMarkup.Retrieval;
using Platform.Products.LegacyRussian.FacetAnalyticalMarkup.Updating;
using Platform.Products.Storage;

namespace Platform.Products.LegacyRussian.FacetAnalyticalMarkup.UpdatingByCutChanged;

public class MarkupStatusUpdaterByCutChangedEvent(
    ProductDbContext dbContext,
    FacetIdsRetriever idsRetriever,
    FacetAnalyticalMarkupUpdater facetAnalyticalMarkupUpdater,
    IEventEmitter<AnalyticalMarkupStatusChangedByCutCreatedEvent> createdEventEmitter,
    IEventEmitter<AnalyticalMarkupStatusChangedByCutUpdatedEvent> updatedEventEmitter,
    IEventEmitter<AnalyticalMarkupStatusChangedByCutDeletedEvent> deletedEventEmitter,
    IEventEmitter<CutCreationCompleteEvent> cutCreationCompleteEmitter,
    IEventEmitter<CutUpdatingCompleteEvent> cutUpdatingCompleteEmitter,
    IEventEmitter<CutDeletionCompleteEvent> cutDeletionCompleteEmitter
) :
    IEventConsumer<CutCreatedEvent>,
    IEventConsumer<CutUpdatedEvent>,
    IEventConsumer<CutDeletedEvent>
{
    /// <summary>
    /// Transactions are per batch, so a failure partway leaves the earlier batches committed. The
    /// exception then skips the completion event.
    /// </summary>
    public async Task Consume(CutCreatedEvent @event, CancellationToken ct = default)
    {
        // Created cuts select facets by cut name; updated and deleted cuts select by
        // cutId with the cut id.
        await foreach (var ids in idsRetriever.Enumerate(@event.CutName, ct: ct).BatchAsync(10_000u, ct))
        {
            // The batch is copied into an immutable array once, so the SQL update and the emitted
            // event carry the same ids.
            var idsBatch = ids.ToImmutableArray();
            // Disposing the transaction at the end of each iteration rolls it back if the commit
            // was never reached.
            await using var transaction = await dbContext.Database.BeginTransactionAsync(ct);
            await facetAnalyticalMarkupUpdater.BatchUpdateStatus(idsBatch, FacetAnalyticalMarkupStatus.InProcess, ct);
            await transaction.CommitAsync(ct);
            // The event is emitted only after the commit, so its consumers can read the InProcess
            // status.
            await createdEventEmitter.Emit(new AnalyticalMarkupStatusChangedByCutCreatedEvent(idsBatch, @event.CutId, @event.CutName), ct);
        }

        // This runs even when no batch was yielded, so a cut that matches no facets still gets its
        // completion event.
        await cutCreationCompleteEmitter.Emit(new CutCreationCompleteEvent(@event.CutId), ct);
    }

    public async Task Consume(CutUpdatedEvent @event, CancellationToken ct = default)
    {
        // Updated cuts select facets by cut id. The ids may already have been stamped earlier and
        // are set to InProcess again.
        await foreach (var ids in idsRetriever.Enumerate(cutId: @event.CutId, ct: ct).BatchAsync(10_000u, ct))
        {
            var idsBatch = ids.ToImmutableArray();
            await using var transaction = await dbContext.Database.BeginTransactionAsync(ct);
            await facetAnalyticalMarkupUpdater.BatchUpdateStatus(idsBatch, FacetAnalyticalMarkupStatus.InProcess, ct);
            await transaction.CommitAsync(ct);
            await updatedEventEmitter.Emit(new AnalyticalMarkupStatusChangedByCutUpdatedEvent(idsBatch, @event.CutId), ct);
        }

        // This fires only after every batch has been committed and its event emitted.
        await cutUpdatingCompleteEmitter.Emit(new CutUpdatingCompleteEvent(@event.CutId), ct);
    }
    
    public async Task Consume(CutDeletedEvent @event, CancellationToken ct = default)
    {
        // Deleted cuts also select by cut id. This relies on the retriever still finding facets
        // linked to the cut.
        await foreach (var ids in idsRetriever.Enumerate(cutId: @event.CutId, ct: ct).BatchAsync(10_000u, ct))
        {
            var idsBatch = ids.ToImmutableArray();
            await using var transaction = await dbContext.Database.BeginTransactionAsync(ct);
            await facetAnalyticalMarkupUpdater.BatchUpdateStatus(idsBatch, FacetAnalyticalMarkupStatus.InProcess, ct);
            await transaction.CommitAsync(ct);
            await deletedEventEmitter.Emit(new AnalyticalMarkupStatusChangedByCutDeletedEvent(idsBatch, @event.CutId), ct);
        }

        // This signals that markup statuses are settled for the deleted cut.
        await cutDeletionCompleteEmitter.Emit(new CutDeletionCompleteEvent(@event.CutId), ct);
    }
}
