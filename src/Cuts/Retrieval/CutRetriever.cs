/*
 * Reads cuts from the product database without change tracking and turns them into contract
 * objects. Get and Enumerate share one query that skips deleted cuts and eagerly loads brands and
 * facet features, then pass each row through a single mapper. EnumerateSuggestions and Count build
 * a lighter query with the same name-prefix filter, so a page of suggestions and its total are
 * counted over the same rows. The async iterator bodies start running only when the caller begins
 * enumerating.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using Core.Contracts.Http;
using Core.Storage.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Platform.Products.Storage;
using Platform.Products.Storage.Cuts.Features;
using IdNameDto = Core.Contracts.Http.IdNameDto;

namespace Platform.Products.LegacyRussian.Cuts.Retrieval;

public class CutRetriever
{
    private readonly ProductDbContext _dbContext;

    public CutRetriever(ProductDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<Cut> Get(
        Guid id,
        CancellationToken ct = default)
    {
        // SingleOrDefaultAsync throws if more than one row has this id; no match gives null, which
        // becomes NotFoundException.
        var cut = await GetFullQueryable()
            .Where(c => c.Id == id)
            .SingleOrDefaultAsync(ct);

        if (cut == null)
        {
            throw new NotFoundException();
        }

        return MapStorageEntityToContract(cut);
    }
        
    public async IAsyncEnumerable<CutIdNameDto> EnumerateSuggestions(
        string? name = null,
        uint? page = null,
        uint? pageCount = null,
        [EnumeratorCancellation] CancellationToken ct = default)
    {
        var cuts = _dbContext.Cuts
            .AsNoTracking()
            .NotDeleted()
            .OrderBy(c => c.Name)
            .AsQueryable();
        
        if (!string.IsNullOrWhiteSpace(name))
        {
            // The filter is trimmed and lowercased before the prefix comparison; Count normalizes
            // the same way so both methods match the same cuts.
            name = name.ToLowerInvariant().Trim();
            cuts = cuts.Where(c => c.Name.StartsWith(name));            
        }

        if (page.HasValue && pageCount.HasValue)
        {
            // Page is zero-based: page 2 with pageCount 10 skips 20 rows and takes 10. Paging
            // applies only when both values are given; otherwise every matching cut is returned,
            // still ordered by name.
            cuts = cuts.Skip((int)(page * pageCount)).Take((int)pageCount);
        }

        await foreach (var cut in cuts.AsAsyncEnumerable().WithCancellation(ct))
        {
            yield return new CutIdNameDto
            {
                Id = cut.Id,
                Name = cut.Name,
                Status = (CutStatus)cut.Status
            };
        }
    }

    public async Task<uint> Count(
        string? name = null,
        CancellationToken ct = default)
    {
        var cuts = _dbContext.Cuts
            .AsNoTracking()
            .NotDeleted()
            .AsQueryable();
        if (!string.IsNullOrWhiteSpace(name))
        {
            name = name.ToLowerInvariant().Trim();
            cuts = cuts.Where(c => c.Name.StartsWith(name));
        }

        // No ordering or paging here, so this is the total across all pages of the matching
        // non-deleted cuts.
        return (uint)await cuts.CountAsync(ct);
    }

    public async IAsyncEnumerable<Cut> Enumerate(
        IEnumerable<Guid>? ids = null,
        Guid? facetId = null,
        CutStatus? status = null,
        [EnumeratorCancellation] CancellationToken ct = default)
    {
        var cuts = GetFullQueryable();

        if (status.HasValue)
        {
            cuts = cuts.Where(c => c.Status == (Storage.Cuts.CutStatus)status.Value);
        }

        // Duplicate ids are dropped. A null or empty list means no id filter at all, not an empty
        // result.
        var idsArray = ids?.Distinct().ToImmutableArray() ?? ImmutableArray<Guid>.Empty;
        if (idsArray.Any())
        {
            cuts = cuts
                .Where(c => idsArray.Contains(c.Id));
        }

        if (facetId.HasValue)
        {
            // Keeps cuts linked to this facet through FacetCuts; every filter given is combined
            // with the others, so a cut must pass all of them.
            cuts = cuts
                .Where(c => c.FacetCuts.Any(fc => fc.FacetId == facetId.Value));
        }

        await foreach (var cut in cuts
                           .AsAsyncEnumerable()
                           .WithCancellation(ct))
        {
            yield return MapStorageEntityToContract(cut);
        }
    }

    /// <summary>
    /// Brands and facet features are loaded eagerly because the mapper reads those navigation
    /// properties after the query has run.
    /// </summary>
    private IQueryable<Platform.Products.Storage.Cuts.Cut> GetFullQueryable() =>
            _dbContext.Cuts
                .AsNoTracking()
                .Include(c => c.CutBrands)
                .ThenInclude(cb => cb.Brand)
                .Include(c => c.CutFacetFeatures)
                .ThenInclude(cff => cff.FacetFeature)
                .NotDeleted()
                .AsQueryable();

        /// <summary>
        /// Status is converted by a numeric cast, so the storage and contract CutStatus enums must
        /// keep the same underlying values.
        /// </summary>
        private static Cut MapStorageEntityToContract(Platform.Products.Storage.Cuts.Cut cut) =>
            new()
            {
                Id = cut.Id,
                Name = cut.Name,
                CreatedAt = cut.CreatedAt,
                UpdatedAt = cut.UpdatedAt,
                Status = (CutStatus)cut.Status,
                Brands = cut.CutBrands
                    .Select(cb => cb.Brand)
                    .Select(b => new IdNameDto
                    {
                        Id = b.Id,
                        Name = b.Name
                    })
                    .ToArray(),
                Features = cut.CutFacetFeatures
                    .Select(cff => cff.FacetFeature)
                    .Select(f => new IdNameDto
                    {
                        Id = f.Id,
                        Name = f.Name
                    })
                    .ToArray()
            };
}
