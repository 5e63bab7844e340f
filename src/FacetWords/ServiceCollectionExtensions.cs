/*
 * Registers the facet word services, with one extractor shared by the whole container and a
 * creator per scope.
 */
using Microsoft.Extensions.DependencyInjection;
using Platform.Products.LegacyRussian.FacetWords.Creation;

namespace Platform.Products.LegacyRussian.FacetWords;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddFacetWords(this IServiceCollection services)
    {
        return services
            .AddSingleton<FacetWordsExtractor>()
            .AddScoped<FacetWordsCreator>();
    }
}
