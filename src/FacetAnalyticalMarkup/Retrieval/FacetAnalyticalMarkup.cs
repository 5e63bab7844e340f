/*
 * Holds one facet's analytical markup record: its identifiers, status, brand and feature id-name
 * pairs, and last update time.
 */
using Core.Contracts.Http;

namespace Platform.Products.LegacyRussian.FacetAnalyticalMarkup.Retrieval;

public class FacetAnalyticalMarkup
{
    public Guid Id { get; set; }
    
    public Guid FacetId { get; set; }
    
    public FacetAnalyticalMarkupStatus Status { get; set; }
    
    public IdNameDto[] Brands { get; set; }

    public IdNameDto[] Features { get; set; }
    
    public DateTime UpdatedAt { get; set; }
}
