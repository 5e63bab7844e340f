/*
 * Registers the average's refresher and reader as scoped services. Registration alone never runs a
 * refresh, so something must call Refresh.
 */
using Platform.Products.LegacyRussian.Facets.MarkedUpByCutsPercent.Average;
using Microsoft.Extensions.DependencyInjection;

namespace Platform.Products.LegacyRussian.Facets.MarkedUpByCutsPercent;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddFacetsMarkedUpByCutsPercentProcessors(this IServiceCollection services)
    {
        services.AddScoped<Refresher>();
        services.AddScoped<Retriever>();
        return services;
    }
}
