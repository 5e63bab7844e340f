/*
 * Registers the facet feature creator and retriever as scoped services and returns the collection
 * so calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using Platform.Products.LegacyRussian.FacetFeatures.Creation;
using Platform.Products.LegacyRussian.FacetFeatures.Retrieval;

namespace Platform.Products.LegacyRussian.FacetFeatures;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddFacetFeatures(
        this IServiceCollection services)
    {
        return services
            .AddScoped<FacetFeatureCreator>()
            .AddScoped<FacetFeaturesRetriever>();
    }
}
