namespace Platform.Products.LegacyRussian.Facets;

static class StringDictionaryExtensions
{
    //Source is modified
    internal static void MergeWith(this IDictionary<string, object> source, IDictionary<string, object> other)
    {
        // Non-null values overwrite or add entries. Keys absent from other stay untouched in
        // source.
        foreach (var pair in other)
        {
            if (pair.Value is not null)
            {
                if (source.ContainsKey(pair.Key))
                    source[pair.Key] = pair.Value;
                else
                    source.Add(pair.Key, pair.Value);
            }
            else
            {
                //#important This behavior is here to enable facet remove when using "nulls" update
                source.Remove(pair.Key);
            }
        }
    }
}
