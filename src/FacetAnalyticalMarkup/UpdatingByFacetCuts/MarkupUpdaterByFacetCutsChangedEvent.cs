/*
 * Handles a change in which cuts are linked to facets. It rebuilds the markup of the affected
 * facets from their cuts, then sets each facet's status to marked up without conflicts. Both steps
 * run inside one transaction opened on the injected ProductDbContext.
 */
using Core.Eventing;
using Platform.Products.LegacyRussian.FacetAnalyticalMarkup.Merging;
using Platform.Products.LegacyRussian.FacetAnalyticalMarkup.Retrieval;
using Platform.Products.LegacyRussian.FacetAnalyticalMarkup.Updating;
using Platform.Products.LegacyRussian.FacetCuts;
using Platform.Products.Storage;

namespace Platform.Products.LegacyRussian.FacetAnalyticalMarkup.UpdatingByFacetCuts;

public class MarkupUpdaterByFacetCutsChangedEvent
	: IEventConsumer<FacetCutsChangedEvent>
{
	private readonly ProductDbContext _dbContext;
	private readonly FacetAnalyticalMarkupFromCutsMerger _markupMerger;
	private readonly FacetAnalyticalMarkupUpdater _updater;

	public MarkupUpdaterByFacetCutsChangedEvent(
		ProductDbContext dbContext,
		FacetAnalyticalMarkupFromCutsMerger markupMerger,
		FacetAnalyticalMarkupUpdater updater
	)
	{
		_dbContext = dbContext;
		_markupMerger = markupMerger;
		_updater = updater;
	}

	public async Task Consume(FacetCutsChangedEvent @event, CancellationToken ct = default)
	{
		// With await using, the transaction is disposed when the method exits; if merging or the
		// status update throws before the commit, disposal rolls both back.
		await using var transaction = await _dbContext.Database.BeginTransactionAsync(ct);

		await _markupMerger.BatchMerge(@event.FacetIds, ct);

		// The status is set only after the merge, so facets are flagged once their markup has been
		// rebuilt in the same transaction.
		await _updater.BatchUpdateStatus(
			@event.FacetIds,
			FacetAnalyticalMarkupStatus.MarkedUpWithoutConflicts,
			ct
		);

		await transaction.CommitAsync(ct);
	}
}
