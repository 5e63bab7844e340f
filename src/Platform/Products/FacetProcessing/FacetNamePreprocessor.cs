using System.Text.RegularExpressions;

namespace Platform.Products.FacetProcessing;

/// <summary>
/// Trims the name and folds each run of white space into one space. The seller and the line
/// position do not change the result.
/// </summary>
public class FacetNamePreprocessor : IFacetNamePreprocessor
{
    private static readonly Regex WhiteSpace = new(@"\s+", RegexOptions.Compiled);

    public string Process(string name) => WhiteSpace.Replace(name.Trim(), " ");

    public string Process(string name, string? userInn, uint position) => Process(name);
}
