/*
 * Payload for a facet insert; Name is typed non-null but stays null until assigned.
 */
namespace Platform.Products.LegacyRussian.Facets.Management;

public class FacetToInsert
{
    public string Name { get; set; } = null!;

    public string? Barcode { get; set; } = null;
}
