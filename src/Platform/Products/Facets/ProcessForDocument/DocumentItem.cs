namespace Platform.Products.Facets.ProcessForDocument;

/// <summary>
/// One receipt line: position, raw name before preprocessing, and GTIN.
/// Position identifies the receipt line and becomes FacetMatch.Index.
/// </summary>
public sealed record DocumentItem(uint Position, string Name, string Gtin);
