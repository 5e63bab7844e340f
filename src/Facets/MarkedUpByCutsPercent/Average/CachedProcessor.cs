/*
 * Base for Refresher and Retriever, so both use one Redis key.
 */
namespace Platform.Products.LegacyRussian.Facets.MarkedUpByCutsPercent.Average;

public abstract class CachedProcessor
{
    protected const string CacheKey = "products.facets.marked-up-by-cuts-percent.average";

    protected CachedProcessor()
    {
    }
}
