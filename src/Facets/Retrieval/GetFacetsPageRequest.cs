/*
 * Adds paging to every filter and sort option of GetFacetsRequest, with PageCount bounds of 1 to
 * 1000 and a default of 10.
 */
using Core.Contracts.Http;

namespace Platform.Products.LegacyRussian.Facets.Retrieval;

public class GetFacetsPageRequest : GetFacetsRequest, IPagingOptions
{
    public uint Page { get; set; }
    
    public uint? PageCount { get; set; }

    public uint MinPageCount => 1;
    
    public uint MaxPageCount => 1000;
    
    public uint DefaultPageCount => 10;
}
