/*
 * Splits a facet name into lowercase words on runs of separator characters and drops pieces
 * shorter than two characters, which also removes the empty pieces left by leading or trailing
 * separators.
 */
using System.Collections.Immutable;
using System.Text.RegularExpressions;
using Platform.Products.LegacyRussian.Facets;

namespace Platform.Products.LegacyRussian.FacetWords;

public class FacetWordsExtractor
{
    private static readonly Regex SplitRegex = FacetNameSearchRegexBuilder.BuildSplitCharactersRegex();

    public IReadOnlyCollection<string> Extract(string facetName)
    {
        return SplitRegex.Split(facetName).Where(p => p.Length > 1).Select(p => p.ToLowerInvariant())
            .ToImmutableArray();
    }
}
