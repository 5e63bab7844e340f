/*
 * Reads facet features for lookups. It offers a paged list of id-name pairs ordered by name and
 * then id, a count, and a single feature by id. Both the list and the count lowercase and trim the
 * name filter and match stored names that start with it, so the count describes the same filter as
 * the list. Paging applies only when both page and pageCount are given.
 */
using Core.Contracts.Http;
using Microsoft.EntityFrameworkCore;
using Platform.Products.Storage;

namespace Platform.Products.LegacyRussian.FacetFeatures.Retrieval;

public class FacetFeature
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public DateTimeOffset CreatedAt { get; set; }
}

public class FacetFeaturesRetriever
{
    private readonly ProductDbContext _dbContext;

    public FacetFeaturesRetriever(
        ProductDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public IAsyncEnumerable<IdNameDto> EnumerateSuggestions(
        string name = null,
        uint? page = null,
        uint? pageCount = null)
    {
        var query = _dbContext.FacetFeatures.AsQueryable()
            .AsNoTracking()
            .OrderBy(ff => ff.Name)
            .ThenBy(ff => ff.Id)
            .AsQueryable();

        if (!string.IsNullOrWhiteSpace(name))
        {
            name = name.ToLowerInvariant().Trim();
            query = query.Where(ff => ff.Name.StartsWith(name));
        }
        
        // Page is zero-based, so page 2 with pageCount 10 skips 20 rows and takes 10.
        if (page.HasValue && pageCount.HasValue)
        {
            query = query.Skip((int)(page.Value * pageCount.Value))
                .Take((int)pageCount.Value);
        }

        // The query runs only when the caller enumerates the result, and each enumeration sends it
        // again.
        return query
            .Select(ff => new IdNameDto
            {
                Id = ff.Id,
                Name = ff.Name
            })
            .AsAsyncEnumerable();
    }

    public async Task<uint> Count(
        string name = null,
        CancellationToken ct = default)
    {
        IQueryable<Storage.Facets.Features.FacetFeature> query = _dbContext.FacetFeatures.AsQueryable();

        if (!string.IsNullOrWhiteSpace(name))
        {
            name = name.ToLowerInvariant().Trim();
            query = query.Where(ff => ff.Name.StartsWith(name));
        }

        return (uint) await query.CountAsync(ct);
    }

    public async Task<FacetFeature> Get(
        Guid id, 
        CancellationToken ct = default)
    {
        var entity = await _dbContext.FacetFeatures.AsQueryable()
            .Where(ff => ff.Id == id)
            .SingleOrDefaultAsync(ct);

        // A missing id throws NotFoundException instead of returning null.
        if (entity == null)
        {
            throw new NotFoundException();
        }

        return new FacetFeature
        {
            Id = entity.Id,
            Name = entity.Name,
            CreatedAt = entity.CreatedAt
        };
    }
}
