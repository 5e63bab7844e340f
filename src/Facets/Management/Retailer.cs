/*
 * Retailer reference identified only by its Guid Id, which defaults to Guid.Empty.
 */
namespace Platform.Products.LegacyRussian.Facets.Management;

public class Retailer
{
    public Guid Id { get; set; }
}
