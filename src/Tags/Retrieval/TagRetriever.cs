namespace Platform.Products.LegacyRussian.Tags.Retrieval;

/// <summary>
/// Handed to the tag validators; none of them reads tags through it yet.
/// </summary>
public class TagRetriever;
