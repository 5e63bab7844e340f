namespace Platform.Products.Facets.ProcessForDocument;

/// <summary>
/// Position identifies the receipt line and becomes FacetMatch.Index.
/// </summary>
public record DocumentItem(uint Position, string Name, string Gtin);
