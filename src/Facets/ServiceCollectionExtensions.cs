using Microsoft.Extensions.DependencyInjection;
using Platform.Products.LegacyRussian.Facets.Management;
using Platform.Products.LegacyRussian.Facets.Retrieval;
using Platform.Products.LegacyRussian.Facets.MarkedUpByCutsPercent;

namespace Platform.Products.LegacyRussian.Facets;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddFacets(this IServiceCollection services)
    {
        // Single entry point for facet services. If two of these calls register the same service
        // type, the later one wins for single resolves.
        return services
            .AddFacetsRetrieval()
            .AddFacetManagement()
            .AddFacetsMarkedUpByCutsPercentProcessors();
    }
}
