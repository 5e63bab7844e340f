namespace Platform.Products.FacetProcessing;

/// <summary>
/// Cleans a receipt line or sheet name before facets are looked up by it.
/// </summary>
public interface IFacetNamePreprocessor
{
    string Process(string name);

    string Process(string name, string? userInn, uint position);
}
