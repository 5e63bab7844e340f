using Core.Contracts;

namespace Platform.Products.Facets.ProcessForDocument;

/// <summary>
/// Ties one receipt line index to its facet, tags and brand.
/// </summary>
public record FacetMatch(
    uint Index,
    Guid Id,
    string Name,
    string Gtin,
    IReadOnlyCollection<IdName> Tags,
    IdName? Brand);
