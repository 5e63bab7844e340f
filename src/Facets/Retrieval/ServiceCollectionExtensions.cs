/*
 * Registers the enricher and both facet retrievers as scoped services, one instance per
 * dependency-injection scope.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Platform.Products.LegacyRussian.Facets.Retrieval;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddFacetsRetrieval(this IServiceCollection services)
    {
        services.AddScoped<PublisherInfoEnricher>();
        services.AddScoped<FacetsRetriever>();
        services.AddScoped<FacetIdsRetriever>();
        
        return services;
    }
}
