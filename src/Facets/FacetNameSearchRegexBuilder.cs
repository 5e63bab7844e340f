/*
 * Turns a facet name query with * and ^^ markers into a regex pattern, either as a quoted SQL
 * string literal or as a case-insensitive .NET Regex. GetInfoForSql and GetInfoForRegex read the
 * markers and produce a template with a {0} slot and a Regex.Escape'd node, so the query text
 * matches literally. The Build methods fill the slot with the node or, when transposition is on,
 * with an alternation of its letter variants. The same separator class also backs the
 * word-splitting regex.
 */
using System.Text.RegularExpressions;
using Core.TextTransformation;

namespace Platform.Products.LegacyRussian.Facets;

public static class FacetNameSearchRegexBuilder
{
    public static string BuildSql(string nameQuery, bool shouldTransposeLetters)
    {
        var (regexTemplate, node) = GetInfoForSql(nameQuery);

        string result;

        if (shouldTransposeLetters)
        {
            // All letter variants are joined into one grouped alternation in place of the node, so
            // the template's anchors apply to every variant.
            var transformedNodes = CyrillicToLatinLetterTransposer.GetTransforms(node).ToList();

            var nodesConcatted = $"({string.Join('|', transformedNodes)})";

            // Quotes are doubled after the join so the pattern stays inside the single-quoted
            // literal that the template already opens and closes.
            result = string.Format(regexTemplate, nodesConcatted.Replace("'", "''"));
        }
        else
        {
            result = string.Format(regexTemplate, node.Replace("'", "''"));
        }

        return result;
    }

    public static Regex BuildRegex(string nameQuery, bool shouldTransposeLetters)
    {
        var (regexTemplate, node) = GetInfoForRegex(nameQuery);

        string result;

        if (shouldTransposeLetters)
        {
            var transformedNodes = CyrillicToLatinLetterTransposer.GetTransforms(node).ToList();

            var nodesConcatted = $"({string.Join('|', transformedNodes)})";

            result = string.Format(regexTemplate, nodesConcatted);
        }
        else
        {
            result = string.Format(regexTemplate, node);
        }

        return new Regex(result, RegexOptions.IgnoreCase);
    }


    public static Regex BuildSplitCharactersRegex()
    {
        return new Regex(GetSplitCharactersForRegex(), RegexOptions.IgnoreCase | RegexOptions.Compiled);
    }

    private static (string regexTemplate, string node) GetInfoForSql(string requestName)
    {
        string regexTemplate = null;
        string node = null;

        // Branch order matters: "^^ab*" must be caught here, before the suffix-star branch would
        // treat it as a prefix query on the literal text "^^ab". This branch matches ab at the
        // start of the name or right after a run of separator characters.
        if (requestName.StartsWith("^^") && requestName.EndsWith("*"))
        {
            node = Regex.Escape(requestName.Substring(2, requestName.Length - 3));
            // Inside the SQL literal the separator class writes the quote as '' so the literal is
            // not closed early.
            regexTemplate = $@"'(^|[\s\.,\(\);\+!\?/\\&""'':\u00A0]+){{0}}'";
        }
        else if (requestName.StartsWith("*") && requestName.EndsWith("*") && requestName.Length > 2)
        {
            // The length checks send edge cases elsewhere: "**" becomes a suffix query for a
            // literal *, and a lone "*" falls through to an exact match.
            node = Regex.Escape(requestName.Substring(1, requestName.Length - 2));
            regexTemplate = $@"'{{0}}'";
        }
        else if (requestName.StartsWith("*") && requestName.Length > 1)
        {
            node = Regex.Escape(requestName.Substring(1, requestName.Length - 1));
            regexTemplate = $@"'{{0}}$'";
        }
        else if (requestName.EndsWith("*") && requestName.Length > 1)
        {
            node = Regex.Escape(requestName.Substring(0, requestName.Length - 1));
            regexTemplate = $@"'^{{0}}'";
        }
        else
        {
            node = Regex.Escape(requestName);
            // Without markers the whole query must equal the name, so "шар" becomes '^шар$'.
            regexTemplate = $@"'^{{0}}$'";
        }

        return (regexTemplate, node);
    }

    private static (string regexTemplate, string node) GetInfoForRegex(string requestName)
    {
        string regexTemplate = null;
        string node = null;

        if (requestName.StartsWith("^^") && requestName.EndsWith("*"))
        {
            node = Regex.Escape(requestName.Substring(2, requestName.Length - 3));
            regexTemplate = $@"(^|{GetSplitCharactersForRegex()}){{0}}";
        }
        else if (requestName.StartsWith("*") && requestName.EndsWith("*") && requestName.Length > 2)
        {
            node = Regex.Escape(requestName.Substring(1, requestName.Length - 2));
            regexTemplate = $@"{{0}}";
        }
        else if (requestName.StartsWith("*") && requestName.Length > 1)
        {
            node = Regex.Escape(requestName.Substring(1, requestName.Length - 1));
            regexTemplate = $@"{{0}}$";
        }
        else if (requestName.EndsWith("*") && requestName.Length > 1)
        {
            node = Regex.Escape(requestName.Substring(0, requestName.Length - 1));
            regexTemplate = $@"^{{0}}";
        }
        else
        {
            node = Regex.Escape(requestName);
            regexTemplate = $@"^{{0}}$";
        }

        return (regexTemplate, node);
    }

    private static string GetSplitCharactersForRegex()
    {
        return @"[\s\.,\(\);\+!\?/\\&""\':\u00A0]+";
    }
}
