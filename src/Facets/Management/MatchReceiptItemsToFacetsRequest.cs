/*
 * Receipt items to match, with Inn and RetailerId both optional; ReceiptItems is null until a
 * caller assigns it.
 */
namespace Platform.Products.LegacyRussian.Facets.Management;

public class MatchReceiptItemsToFacetsRequest
{
    public string? Inn { get; set; }
    public Guid? RetailerId { get; set; }
    public ICollection<ReceiptNamePosition> ReceiptItems { get; set; } = null!;
}
