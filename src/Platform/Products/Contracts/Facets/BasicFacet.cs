using Platform.Receipts.Primitives.Localizations;

namespace Platform.Products.Contracts.Facets;

/// <summary>
/// A facet of the international store with the locality and language it belongs to.
/// </summary>
public record BasicFacet(Guid Id, string Name, Localization Localization, string? Gtin, DateTimeOffset CreatedAt);
