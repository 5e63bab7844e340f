/*
 * Receipt item name paired with its position, which is unsigned and so cannot be negative.
 */
namespace Platform.Products.LegacyRussian.Facets.Management;

public class ReceiptNamePosition
{
    public uint Position { get; set; }
    public string Name { get; set; } = null!;
}
