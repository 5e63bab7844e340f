// Stand-in for the company's internal Core.TextTransformation library, which cannot be had here.
// Only the members the product calls are provided: look-alike letter transposition and the
// translation of a user's search words into PostgreSQL to_tsquery text.

namespace Core.TextTransformation
{
    /// <summary>Swaps Cyrillic and Latin letters that look the same.</summary>
    public static class CyrillicToLatinLetterTransposer
    {
        // Each Cyrillic letter sits above its Latin twin. Lowercase n, t, s, d, w, b, r, f, v, u
        // must stay out: callers pass Regex.Escape output, whose escapes use them.
        private const string Cyrillic = "аекорсухАВЕКМНОРСТУХ";
        private const string Latin = "aekopcyxABEKMHOPCTYX";

        /// <summary>
        /// Returns the text, then the text with Cyrillic look-alikes made Latin, then with Latin
        /// look-alikes made Cyrillic; duplicates are dropped.
        /// </summary>
        public static IEnumerable<string> GetTransforms(string text)
        {
            return new[] { text, Swap(text, Cyrillic, Latin), Swap(text, Latin, Cyrillic) }.Distinct();
        }

        private static string Swap(string text, string from, string to)
        {
            var chars = text.ToCharArray();
            for (var i = 0; i < chars.Length; i++)
            {
                var index = from.IndexOf(chars[i]);
                if (index >= 0)
                {
                    chars[i] = to[index];
                }
            }
            return new string(chars);
        }
    }
}

namespace Core.TextTransformation.QueryTranslation
{
    /// <summary>Turns a user's search words into text for PostgreSQL to_tsquery.</summary>
    public static class CustomTsQueryTranslator
    {
        /// <summary>
        /// Quotes each word, marks a trailing * as a prefix match, joins adjacent operands with
        /// &amp; and passes the operators &amp; | ! ( ) through unchanged.
        /// </summary>
        public static string Translate(string query) => Translate(query, word => new[] { word });

        /// <summary>Translates the query, writing each word as the alternatives of its variants.</summary>
        internal static string Translate(string query, Func<string, IEnumerable<string>> variants)
        {
            var parts = new List<string>();
            var lastWasOperand = false;
            var i = 0;
            while (i < query.Length)
            {
                var c = query[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }

                if ("&|!()".Contains(c))
                {
                    // An operand before "(" or "!" with no operator between gets an implicit AND.
                    if (lastWasOperand && (c == '(' || c == '!'))
                    {
                        parts.Add("&");
                    }
                    parts.Add(c.ToString());
                    lastWasOperand = c == ')';
                    i++;
                    continue;
                }

                var start = i;
                while (i < query.Length && !char.IsWhiteSpace(query[i]) && !"&|!()".Contains(query[i]))
                {
                    i++;
                }
                var word = query[start..i];
                var suffix = "";
                if (word.EndsWith('*'))
                {
                    word = word[..^1];
                    suffix = ":*";
                }
                if (word.Length == 0)
                {
                    continue;
                }

                if (lastWasOperand)
                {
                    parts.Add("&");
                }
                var lexemes = variants(word).Select(v => Quote(v) + suffix).ToList();
                parts.Add(lexemes.Count == 1 ? lexemes[0] : "( " + string.Join(" | ", lexemes) + " )");
                lastWasOperand = true;
            }
            return string.Join(" ", parts);
        }

        // Inside a quoted tsquery value, quotes and backslashes are doubled.
        private static string Quote(string word) => "'" + word.Replace("\\", "\\\\").Replace("'", "''") + "'";
    }

    /// <summary>Like CustomTsQueryTranslator, but also matches look-alike letter variants of each word.</summary>
    public static class CyrillicToLatinTransposingTsQueryTranslator
    {
        /// <summary>
        /// Translates the query, writing each word as ( 'word' | 'variant' ... ) when it has
        /// Cyrillic/Latin look-alike variants.
        /// </summary>
        public static string Translate(string query) =>
            CustomTsQueryTranslator.Translate(query, CyrillicToLatinLetterTransposer.GetTransforms);
    }
}
