/*
 * Streams facet-cut links from the database as FacetCut values, read without change tracking and
 * optionally limited to a set of facets.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Platform.Products.Storage;

namespace Platform.Products.LegacyRussian.FacetCuts.Retrieval;

public class FacetCutRetriever
{
	private readonly ProductDbContext _dbContext;

	public FacetCutRetriever(ProductDbContext dbContext)
	{
		_dbContext = dbContext;
	}

	public async IAsyncEnumerable<FacetCut> Enumerate(
		IEnumerable<Guid>? facetIds = null,
		[EnumeratorCancellation] CancellationToken ct = default
	)
	{
		var query = _dbContext.FacetCuts.AsNoTracking().AsQueryable();

		// A null or empty facetIds applies no filter, so every facet_cut row is returned.
		// Duplicates are dropped first: [a, a, b] filters on [a, b].
		var facetIdsArray = facetIds?.Distinct().ToImmutableArray() ?? ImmutableArray<Guid>.Empty;
		if (facetIdsArray.Any())
			query = query.Where(fc => facetIdsArray.Contains(fc.FacetId));

		// Rows are yielded as they are read, and ct stops the enumeration whether it arrives as
		// the parameter or through WithCancellation.
		await foreach (var item in query.AsAsyncEnumerable().WithCancellation(ct))
			yield return new FacetCut
			{
				FacetId = item.FacetId,
				CutId = item.CutId
			};
	}
}
