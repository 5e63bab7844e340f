/*
 * Tag reference by optional Id; UpdateFacetRequestValidator rejects Guid.Empty here but accepts
 * null.
 */
namespace Platform.Products.LegacyRussian.Facets.Management;

public class FacetTagRequest
{
    public Guid? Id { get; set; }
}
