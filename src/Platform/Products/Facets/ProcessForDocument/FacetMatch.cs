using Core.Contracts;

namespace Platform.Products.Facets.ProcessForDocument;

/// <summary>
/// Ties one receipt line position to its facet, legacy tags and brand.
/// </summary>
public record FacetMatch(
    uint Position,
    Guid FacetId,
    string Name,
    string Gtin,
    IReadOnlyCollection<IdName> LegacyTags,
    IdName? LegacyBrand);
