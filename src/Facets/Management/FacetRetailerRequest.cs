/*
 * Wrapper around an optional Retailer; the type allows Retailer to be null.
 */
namespace Platform.Products.LegacyRussian.Facets.Management;

public class FacetRetailerRequest
{
    public Retailer? Retailer { get; set; }
}
