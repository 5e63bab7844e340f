/*
 * Removes the links between the given facets and the given cuts, issuing one DELETE per facet on
 * the context's open connection. It then emits a FacetCutsChangedEvent naming them.
 */
using System.Collections.Immutable;
using Core.Eventing;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Platform.Products.Storage;

namespace Platform.Products.LegacyRussian.FacetCuts.Deletion;

public class FacetCutDeleter
{
	private readonly ProductDbContext _dbContext;
	private readonly IEventEmitter<FacetCutsChangedEvent> _eventEmitter;

	public FacetCutDeleter(
		ProductDbContext dbContext,
		IEventEmitter<FacetCutsChangedEvent> eventEmitter
	)
	{
		_dbContext = dbContext;
		_eventEmitter = eventEmitter;
	}

	public async Task BatchDelete(
		IEnumerable<Guid> facetIds,
		IEnumerable<Guid> cutIds,
		CancellationToken ct = default
	)
	{
		// The cut ids are sent as a single array parameter and matched with ANY, so an empty cut
		// list deletes nothing for any facet.
		var idsArray = facetIds.ToImmutableArray();
		var cutIdsArray = cutIds.ToImmutableArray();

		var connection = await _dbContext.Database.GetOpenConnectionAsync(ct);

		// Each facet loses only its links to the given cuts.
		foreach (var fid in idsArray)
			await connection.ExecuteAsync(
				"DELETE FROM facet_cut WHERE facet_id = @FacetId AND cut_id = ANY(@CutIds)",
				new
				{
					FacetId = fid,
					CutIds = cutIdsArray
				}
			);

		// The event is raised even when no rows matched.
		await _eventEmitter.Emit(new FacetCutsChangedEvent(idsArray, cutIdsArray), ct);
	}
}
