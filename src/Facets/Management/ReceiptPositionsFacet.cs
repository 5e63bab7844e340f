/*
 * Pairs one Facet with the receipt positions it matched; both properties stay null until assigned.
 */
using Platform.Products.LegacyRussian.Facets.Retrieval;

namespace Platform.Products.LegacyRussian.Facets.Management;

public class ReceiptPositionsFacet
{
    public ICollection<uint> Positions { get; set; } = null!;
    public Facet Facet { get; set; } = null!;
}
