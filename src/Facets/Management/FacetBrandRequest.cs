/*
 * Request type holding one nullable Guid Id, null when not supplied.
 */
namespace Platform.Products.LegacyRussian.Facets.Management;

public class FacetBrandRequest
{
    public Guid? Id { get; set; }
}
