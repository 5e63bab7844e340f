/*
 * Carries a brand's id, name and creation time back to callers.
 */
namespace Platform.Products.LegacyRussian.Facets.BrandsManagement;

public class BrandDto
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public DateTime CreatedAt { get; set; }
}
