/*
 * Paging and sorting options for tag suggestions. The request declares page size limits of 1 to
 * 1000 with a default of 10, and it sorts tags by name or by creation time.
 */
using Core.Contracts.Http;
using Core.Storage.EntityFrameworkCore.Http;
using Platform.Products.Storage.Tags;

namespace Platform.Products.LegacyRussian.Facets.TagsManagement;

public class GetFacetTagsSuggestionsRequest : IPagingOptions, IQueryableSortOptions<Tag, GetFacetTagsSuggestionsRequest.TagSortType>
{
    public string Name { get; set; }
    public uint Page { get; set; }
    public uint? PageCount { get; set; }

    public uint MinPageCount => 1;
    public uint MaxPageCount => 1000;
    public uint DefaultPageCount => 10;

    public IOrderedQueryable<Tag> SortQueryable(IQueryable<Tag> source)
    {
        // Without an explicit direction, names sort ascending and creation times descending,
        // newest first. SortBy defaults to Name, and an undefined enum value throws.
        return SortBy switch
        {
            TagSortType.Name => source.OrderByWithOrderDirection(x => x.Name, SortDirection ?? SortOptionsDirection.Ascending),
            TagSortType.CreatedAt => source.OrderByWithOrderDirection(x => x.CreatedAt,
                SortDirection ?? SortOptionsDirection.Descending),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    public enum TagSortType
    {
        Name,
        CreatedAt,
    }

    public TagSortType SortBy { get; set; }
    public SortOptionsDirection? SortDirection { get; set; }
}
