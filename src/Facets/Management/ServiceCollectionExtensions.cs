/*
 * Registers FacetManager for dependency injection with scoped lifetime, so each scope shares one
 * instance, and returns the same collection for chaining.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Platform.Products.LegacyRussian.Facets.Management;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddFacetManagement(this IServiceCollection services)
    {
        services.AddScoped<FacetManager>();

        return services;
    }
}
