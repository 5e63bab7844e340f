/*
 * Links each given facet to each given cut by inserting one facet_cut row per pair through Dapper,
 * using the context's open connection. It then emits a FacetCutsChangedEvent naming the facets and
 * cuts.
 */
using System.Collections.Immutable;
using Core.Eventing;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Platform.Products.Storage;

namespace Platform.Products.LegacyRussian.FacetCuts.Creation;

public class FacetCutCreator
{
	private readonly ProductDbContext _dbContext;
	private readonly IEventEmitter<FacetCutsChangedEvent> _eventEmitter;

	public FacetCutCreator(
		ProductDbContext dbContext,
		IEventEmitter<FacetCutsChangedEvent> eventEmitter
	)
	{
		_dbContext = dbContext;
		_eventEmitter = eventEmitter;
	}

	public async Task BatchCreate(
		IEnumerable<Guid> facetIds,
		IEnumerable<Guid> cutIds,
		CancellationToken ct = default
	)
	{
		var facetIdsArray = facetIds.ToImmutableArray();
		var cutIdsArray = cutIds.ToImmutableArray();

		// This is the cross product of the two lists: 2 facets and 3 cuts give 6 pairs, and each
		// pair is inserted by its own statement.
		var resultingItems = facetIdsArray
			.SelectMany(fid => cutIdsArray, (fid, cutId) => (fid, cutId))
			.ToImmutableArray();

		var connection = await _dbContext.Database.GetOpenConnectionAsync(ct);

		// ON CONFLICT DO NOTHING turns re-linking an existing pair into a no-op instead of an
		// error. created_at is stamped in UTC by the database.
		foreach (var i in resultingItems)
			await connection.ExecuteAsync(
				"INSERT INTO facet_cut (facet_id, cut_id, created_at) " +
				"VALUES (@FacetId, @CutId, now() at time zone 'utc') " +
				"ON CONFLICT DO NOTHING",
				new
				{
					FacetId = i.fid,
					CutId = i.cutId
				}
			);

		// The event is emitted even when nothing was inserted, for example when either list is
		// empty.
		await _eventEmitter.Emit(new FacetCutsChangedEvent(facetIdsArray, cutIds), ct);
	}
}
