/*
 * Mean marked-up-by-cuts percent across facets, with the UTC time it was computed.
 */
namespace Platform.Products.LegacyRussian.Facets.MarkedUpByCutsPercent.Average;

public class Average
{
    public double Value { get; set; }
    
    public DateTimeOffset UpdatedAt { get; set; }
}
