/*
 * Paging request filtered by a single RegId. PageCount is optional, and the request exposes bounds
 * of 1 to 1000 and a default of 10.
 */
using Core.Contracts.Http;

namespace Platform.Products.LegacyRussian.Facets.Retrieval;

public class GetFacetsKktsPageRequest : IPagingOptions
{
    public string RegId { get; set; }
    
    public uint Page { get; set; }
    
    public uint? PageCount { get; set; }

    public uint MinPageCount => 1;
    
    public uint MaxPageCount => 1000;
    
    public uint DefaultPageCount => 10;
}
