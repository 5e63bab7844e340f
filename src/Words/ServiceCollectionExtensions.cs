/*
 * Registers WordCreator and WordUpdater as scoped, so WordUpdater uses the ProductDbContext, and
 * the open connection, of the scope that resolves it.
 */
using Microsoft.Extensions.DependencyInjection;
using Platform.Products.LegacyRussian.Words.Creation;
using Platform.Products.LegacyRussian.Words.Updating;

namespace Platform.Products.LegacyRussian.Words;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddWords(this IServiceCollection services)
    {
        return services
            .AddScoped<WordCreator>()
            .AddScoped<WordUpdater>();
    }
}
