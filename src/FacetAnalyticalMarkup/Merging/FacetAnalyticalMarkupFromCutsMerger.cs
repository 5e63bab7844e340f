/*
 * Rebuilds the analytical markup of facets from their cuts. For each requested facet it drops any
 * cut whose name is a prefix of another cut's name, then gathers the distinct brand ids and
 * facet-feature ids of the cuts that remain. It uses those ids to replace the facet's rows in the
 * brand and facet-feature link tables. Reading goes through EF Core without tracking. Writing goes
 * through Dapper on the context's open connection: old rows are deleted for every requested id,
 * then new rows are inserted in batches of 1,000.
 */
using System.Collections.Immutable;

using Core.Extensions;
using Core.Storage.EntityFrameworkCore;

using Dapper;

using Microsoft.EntityFrameworkCore;

using Platform.Products.Storage;
using Platform.Products.Storage.Cuts.Features;

namespace Platform.Products.LegacyRussian.FacetAnalyticalMarkup.Merging;

public class FacetAnalyticalMarkupFromCutsMerger
{
    private readonly ProductDbContext _dbContext;

    public FacetAnalyticalMarkupFromCutsMerger(ProductDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    /// <summary>
    /// Ids with no matching non-deleted facet still have their link rows deleted but get none
    /// inserted, so their markup ends up empty.
    /// </summary>
    public async Task BatchMerge(IEnumerable<Guid> facetIds, CancellationToken ct = default)
    {
        // The ids are materialised once so the sequence is enumerated a single time, though it is
        // used by both the query filter and the delete batches.
        var idsArray = facetIds.ToImmutableArray();

        var facetWithCuts = await _dbContext.Facets
            .NotDeleted()
            .AsNoTracking()
            .Include(f => f.FacetCuts)
            .ThenInclude(fc => fc.Cut)
            .ThenInclude(c => c.CutBrands)
            .Include(f => f.FacetCuts)
            .ThenInclude(fc => fc.Cut)
            .ThenInclude(c => c.CutFacetFeatures)
            .Where(f => idsArray.Contains(f.Id))
            .Select(f => new
            {
                f.Id,
                Cuts = f.FacetCuts.Select(fc => fc.Cut)
            })
            .ToListAsync(ct);

        var aggregates = new List<(Guid FacetId, ImmutableArray<Guid> BrandIds, ImmutableArray<Guid> FacetFeatureIds)>();

        foreach (var facet in facetWithCuts)
        {
            // The copy is pruned instead of the sequences being iterated, so no list changes while
            // a loop is running over it.
            var remainingCuts = new List<Storage.Cuts.Cut>(facet.Cuts);

            // Every ordered pair of cuts is compared. With cuts "A" and "AB", "AB" starts with
            // "A", so "A" is dropped and only "AB" contributes. Two different cuts with the same
            // name each drop the other.
            foreach (var cut in facet.Cuts)
            {
                foreach (var otherCut in facet.Cuts)
                {
                    // Если существует куст, имя которого является префиксом имени текущего куста,
                    // удаляем prefix-куст
                    if (cut.Name.StartsWith(otherCut.Name) && cut != otherCut)
                    {
                        // Remove takes out the first equal item; a cut that was already removed is
                        // simply not found again.
                        remainingCuts.Remove(otherCut);
                    }
                }
            }

            aggregates.Add((
                facet.Id,
                [.. remainingCuts.SelectMany(c => c.CutBrands).Select(cb => cb.BrandId).Distinct()],
                [.. remainingCuts.SelectMany(c => c.CutFacetFeatures).Select(cff => cff.FacetFeatureId).Distinct()]));
        }

        // dapper
        var db = await _dbContext.Database.GetOpenConnectionAsync(ct);

        // All old rows are deleted for every requested id before any insert runs.
        foreach (var ids in idsArray.Batch(1_000))
        {
            var idsBatch = ids.ToImmutableArray();

            await db.ExecuteAsync(
                "DELETE FROM facet_analyticalmarkup_facetfeature WHERE facet_id = ANY(@Ids)",
                new { Ids = idsBatch });

            await db.ExecuteAsync(
                "DELETE FROM facet_analyticalmarkup_brand WHERE facet_id = ANY(@Ids)",
                new { Ids = idsBatch });
        }

        // Each batch also refreshes updated_at. That UPDATE only touches facet_analyticalmarkup
        // rows that already exist and creates none.
        foreach (var batch in aggregates.Batch(1_000))
        {
            var batchArray = batch.ToImmutableArray();

            // This flattens the batch to one (facet, feature) pair per row; a facet with no
            // features adds no pairs.
            var facetFeatures = batchArray
                .SelectMany(i => i.FacetFeatureIds, (t, ffid) => new { t.FacetId, FeatureId = ffid })
                .ToImmutableArray();

            // unnest over the two arrays pairs elements by position. Both arrays come from the
            // same flattened list, so the pairs stay aligned.
            await db.ExecuteAsync(
                """
                INSERT INTO facet_analyticalmarkup_facetfeature (facet_id, facet_feature_id, created_at) 
                      SELECT unnest(@FacetIds), unnest(@FeatureIds), now() AT TIME ZONE 'utc'
                """,
                new
                {
                    FacetIds = facetFeatures.Select(ff => ff.FacetId).ToImmutableArray(),
                    FeatureIds = facetFeatures.Select(ff => ff.FeatureId).ToImmutableArray(),
                });

            var brands = batchArray
                .SelectMany(i => i.BrandIds, (t, bid) => new { t.FacetId, BrandId = bid })
                .ToImmutableArray();
            
            // This uses the same positional pairing as the feature insert, applied to brands.
            await db.ExecuteAsync(
                """
                INSERT INTO facet_analyticalmarkup_brand (facet_id, brand_id, created_at) 
                      SELECT unnest(@FacetIds), unnest(@BrandIds), now() AT TIME ZONE 'utc'
                """,
                new
                {
                    FacetIds = brands.Select(ff => ff.FacetId).ToImmutableArray(),
                    BrandIds = brands.Select(ff => ff.BrandId).ToImmutableArray(),
                });

            // Обновляем updated_at id "шников
            await db.ExecuteAsync(
                """
                UPDATE facet_analyticalmarkup SET updated_at = now() AT TIME ZONE 'utc' WHERE facet_id = ANY(@FacetIds)
                """,
                new
                {
                    FacetIds = batchArray.Select(i => i.FacetId).ToImmutableArray()
                });
        }
    }
}
