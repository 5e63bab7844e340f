/*
 * Two-valued brand switch: Include is stored as 0 and Exclude as 1.
 */
namespace Platform.Products.LegacyRussian.Facets.Retrieval;

public enum BrandMode
{
    Include = 0,
    Exclude = 1
}
