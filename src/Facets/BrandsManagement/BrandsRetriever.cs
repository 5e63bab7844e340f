/*
 * Serves brand lookups over non-deleted brands. GetSuggestions does a case-insensitive prefix
 * match, sorts and pages the results using the request, and may add a synthetic no-brand entry.
 * BulkGetBatch filters by optional id and name lists and pages the id-name pairs. The request
 * types supply the paging limits. The suggestion request also provides SortQueryable, which orders
 * by name or by creation date.
 */
using Core.Contracts.Http;
using Core.Storage.EntityFrameworkCore;
using Core.Storage.EntityFrameworkCore.Http;
using Microsoft.EntityFrameworkCore;
using Platform.Products.Storage;
using System.Collections.Immutable;

namespace Platform.Products.LegacyRussian.Facets.BrandsManagement;

public class BrandsRetriever
{
    private readonly ProductDbContext _dbContext;

    public BrandsRetriever(
        ProductDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<PageableReadOnlyCollection<IdNameDto>> GetSuggestions(
        GetBrandSuggestionsRequest request,
        CancellationToken ct = new())
    {
        // A blank name returns without querying, with a zero count and Items set to null rather
        // than empty.
        if (string.IsNullOrWhiteSpace(request.Name))
        {
            return new PageableReadOnlyCollection<IdNameDto>
            {
                Items = null,
                TotalCount = 0
            };
        }

        // This changes the caller's request object, and the normalized name is later tested
        // against the no-brand text.
        request.Name = request.Name.Trim().ToLowerInvariant();

        // ILike with a trailing % gives a case-insensitive prefix match; for example, "ab" becomes
        // the pattern "ab%".
        var query =

            from brand in _dbContext.Brands.AsQueryable()

            where brand.DeletedAt == null
                && EF.Functions.ILike(brand.Name, string.Format("{0}%", request.Name))

            select brand;

        var queryResult = (PageableReadOnlyCollection<IdNameDto>)await query.SortWithOptions(request)
            .Select(brand => new IdNameDto
            {
                Id = brand.Id,
                Name = brand.Name
            })
            .ToPageableReadOnlyCollectionAsync(request, ct);

        // Any prefix of the "no brand" text, such as "без", adds a synthetic entry with Guid.Empty
        // as its id. It is placed first on the first page and counted in TotalCount.
        if ("без бренда".StartsWith(request.Name))
        {
            // Since the entry is added on top of the paged results, the first page can return one
            // item more than the page size.
            if (request.Page == 0)
                queryResult.Items = queryResult.Items.Prepend(
                    new IdNameDto
                    {
                        Id = Guid.Empty,
                        Name = "без бренда"
                    }).ToImmutableArray();

            queryResult.TotalCount += 1;
        }

        return queryResult;
    }

    public async Task<PageableReadOnlyCollection<IdNameDto>> BulkGetBatch(
        GetBrandsBatchRequest request,
        CancellationToken ct)
    {
        var query = _dbContext.Brands
            .AsQueryable()
            .NotDeleted();

        // A null or empty Ids list applies no id filter, rather than a filter that matches
        // nothing.
        if (request.Ids?.Any() == true)
        {
            query = query.Where(x => request.Ids.Contains(x.Id));
        }

        if (request.Names?.Any() == true)
        {
            // Names are trimmed but not lowercased, unlike in suggestions. When both filters are
            // given, they combine as AND.
            request.Names = request.Names.Select(x => x.Trim());
            query = query.Where(x => request.Names.Contains(x.Name));
        }

        // With neither filter given, all non-deleted brands are paged.
        return (PageableReadOnlyCollection<IdNameDto>)await query
            .Select(x => new IdNameDto
            {
                Id = x.Id,
                Name = x.Name
            })
            .ToPageableReadOnlyCollectionAsync(request, ct);
    }
}

/// <summary>
/// Paging options for the batch lookup, with a page size limited to 1 through 1000 and a default of
/// 10, plus optional id and name filters.
/// </summary>
public class GetBrandsBatchRequest : IPagingOptions
{
    public uint Page { get; set; }
    public uint? PageCount { get; set; }
    public uint MinPageCount { get; } = 1;
    public uint MaxPageCount { get; } = 1000;
    public uint DefaultPageCount { get; } = 10;

    public IEnumerable<Guid> Ids { get; set; }
    public IEnumerable<string> Names { get; set; }
}

public class GetBrandSuggestionsRequest
    : IPagingOptions, IQueryableSortOptions<Storage.Brands.Brand, GetBrandSuggestionsRequest.BrandSortType>
{
    public string Name { get; set; }

    public uint Page { get; set; }
    public uint? PageCount { get; set; }
    public uint MinPageCount => 1;
    public uint MaxPageCount => 1000;
    public uint DefaultPageCount => 10;

    /// <summary>
    /// Name sorts ascending and CreatedAt sorts descending unless SortDirection is set. Any other
    /// enum value throws ArgumentOutOfRangeException.
    /// </summary>
    public IOrderedQueryable<Storage.Brands.Brand> SortQueryable(
        IQueryable<Storage.Brands.Brand> source) => SortBy switch
        {
            BrandSortType.Name => source.OrderByWithOrderDirection(x => x.Name,
                sortDirection: SortDirection ?? SortOptionsDirection.Ascending),
            BrandSortType.CreatedAt => source.OrderByWithOrderDirection(x => x.CreatedAt,
                sortDirection: SortDirection ?? SortOptionsDirection.Descending),
            _ => throw new ArgumentOutOfRangeException()
        };

    /// <summary>
    /// When not set, this defaults to Name, the enum's first member.
    /// </summary>
    public BrandSortType SortBy { get; set; }
    public SortOptionsDirection? SortDirection { get; set; }

    public enum BrandSortType
    {
        Name,
        CreatedAt
    }
}
