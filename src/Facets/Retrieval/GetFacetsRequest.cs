/*
 * Carries the filters and sort choice for facet queries. The filter properties only hold values,
 * while SortQueryable turns SortBy and SortDirection into an ordered query. Each sort key has its
 * own default direction, used when SortDirection is null: descending for CreatedAt and for the
 * percent and amount keys, ascending for the rest. Brand sorting first separates facets with a
 * brand from those without one, then compares names. An undeclared SortBy value throws
 * ArgumentOutOfRangeException.
 */
using Core.Contracts.Http;
using Core.Storage.EntityFrameworkCore.Http;
using Platform.Products.Storage.Facets.AnalyticalMarkups;

namespace Platform.Products.LegacyRussian.Facets.Retrieval;

public class GetFacetsRequest : IQueryableSortOptions<Storage.Facets.Facet, GetFacetsRequest.FacetsQuerySortType>
{
    public IReadOnlyCollection<Guid> Ids { get; set; }
    
    public string Name { get; set; }
    
    public IEnumerable<string> ReceiptItemsNames { get; set; }
    
    public string NameQuery { get; set; }

    public IEnumerable<string> BrandNames { get; set; }

    public IEnumerable<Guid?> RetailerIds { get; set; }

    public BrandMode? BrandMode { get; set; }
    
    public string Barcode { get; set; }

    public DateTime? CreatedAtFrom { get; set; }

    public DateTime? CreatedAtTo { get; set; }

    public IEnumerable<string> Inns { get; set; }

    public IEnumerable<string> KktRegIds { get; set; }
    
    public IEnumerable<string> IncludeTags { get; set; }
    
    public IEnumerable<string> ExcludeTags { get; set; }

    public string IncludeProperties { get; set; }
    
    public string ExcludeProperties { get; set; }
    
    public Guid? FirstPublisherId { get; set; }
    
    public HasMarkupType? HasMarkup { get; set; }

    public bool? HasTags { get; set; }
    
    public bool? HasBrand { get; set; }
    
    public bool? HasProperties { get; set; }

    public bool ShouldTransposeLetters { get; set; }

    public Guid[] WordIds { get; set; }
    
    public uint? MarkedUpByCutsPercentMoreThan { get; set; }
    
    public uint? MarkedUpByCutsPercentLessThan { get; set; }
    
    public FacetAnalyticalMarkupStatus? AnalyticalMarkupStatus { get; set; }
    
    public bool IncludeCuts { get; set; }
    
    public bool IncludeAnalyticalMarkup { get; set; }
    
    public Guid[] CutIds { get; set; }
    
    /// <summary>
    /// The keys SortQueryable accepts. CreatedAt is declared first, so it has the value 0 and is
    /// the sort used when SortBy is never set.
    /// </summary>
    public enum FacetsQuerySortType
    {
        CreatedAt,
        Name,
        Brand,
        UpdatedAt,
        Barcode,
        Retailer,
        MarkedUpByCutsPercent,
        TotalAmountForOneMonth,
        TotalAmountForThreeMonths,
        TotalAmountForSixMonths
    }

    public FacetsQuerySortType SortBy { get; set; }
    
    /// <summary>
    /// Null means the chosen key's own default direction, not one global default.
    /// </summary>
    public SortOptionsDirection? SortDirection { get; set; }

    /// <summary>
    /// Only orders the query and adds no tiebreaker key, so facets with equal values have no
    /// defined order between them.
    /// </summary>
    public IOrderedQueryable<Storage.Facets.Facet> SortQueryable(IQueryable<Storage.Facets.Facet> source)
    {
        switch (SortBy)
        {
            // Defaults to ascending when no direction is given.
            case FacetsQuerySortType.Name:
                return source.OrderByWithOrderDirection(x => x.Name, SortDirection ?? SortOptionsDirection.Ascending);

            case FacetsQuerySortType.Brand:
                // Ascending puts branded rows first, then by brand name; descending puts unbranded
                // rows first. A null direction is ascending.
                return (SortDirection ?? SortOptionsDirection.Ascending) switch
                {
                    SortOptionsDirection.Ascending =>
                        source
                            .OrderByDescending(x => x.Brand != null)
                            .ThenBy(x => x.Brand.Name),
                    SortOptionsDirection.Descending =>
                        source
                            .OrderBy(x => x.Brand != null)
                            .ThenByDescending(x => x.Brand.Name),
                    _ => throw new ArgumentOutOfRangeException()
                };

            // The only date key that defaults to descending, so a request with no direction lists
            // the newest facets first.
            case FacetsQuerySortType.CreatedAt:
                return source.OrderByWithOrderDirection(x => x.CreatedAt, SortDirection ?? SortOptionsDirection.Descending);

            // Unlike CreatedAt, this defaults to ascending, so the oldest update comes first.
            case FacetsQuerySortType.UpdatedAt:
                return source.OrderByWithOrderDirection(x => x.UpdatedAt, SortDirection ?? SortOptionsDirection.Ascending);

            case FacetsQuerySortType.Barcode:
                return source.OrderByWithOrderDirection(x => x.Barcode, SortDirection ?? SortOptionsDirection.Ascending);

            // Orders by the RetailerId value itself, not by any retailer name, so the order
            // follows identifier values.
            case FacetsQuerySortType.Retailer:
                return source.OrderByWithOrderDirection(x => x.RetailerId, SortDirection ?? SortOptionsDirection.Ascending);

            // Defaults to descending: with no direction given, percents 80, 20 and 50 come out as
            // 80, 50, 20.
            case FacetsQuerySortType.MarkedUpByCutsPercent:
                return source.OrderByWithOrderDirection(
                    x => x.MarkedUpByCutsPercent,
                    SortDirection ?? SortOptionsDirection.Descending);

            // Each of the three amount keys sorts by its own stored column and defaults to
            // descending, so the largest total comes first.
            case FacetsQuerySortType.TotalAmountForOneMonth:
                return source.OrderByWithOrderDirection(
                    x => x.TotalAmountForOneMonth,
                    SortDirection ?? SortOptionsDirection.Descending);

            case FacetsQuerySortType.TotalAmountForThreeMonths:
                return source.OrderByWithOrderDirection(
                    x => x.TotalAmountForThreeMonths,
                    SortDirection ?? SortOptionsDirection.Descending);

            case FacetsQuerySortType.TotalAmountForSixMonths:
                return source.OrderByWithOrderDirection(
                    x => x.TotalAmountForSixMonths,
                    SortDirection ?? SortOptionsDirection.Descending);

            // Reached only for a value outside the declared members, such as
            // (FacetsQuerySortType)42.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
