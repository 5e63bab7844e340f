/*
 * Request type holding only a settable Name string, null until assigned.
 */
namespace Platform.Products.LegacyRussian.Facets.Management;

public class CreateBrandOrTagRequest
{
    public string Name { get; set; }
}
