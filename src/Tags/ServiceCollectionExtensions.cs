/*
 * Registers the tag retriever, deleter, updater, creator and sort-lock manager as scoped services,
 * so each scope gets its own instance of each and the updater and validator share that scope's
 * database context.
 */
using Microsoft.Extensions.DependencyInjection;
using Platform.Products.LegacyRussian.Tags.Creation;
using Platform.Products.LegacyRussian.Tags.Deletion;
using Platform.Products.LegacyRussian.Tags.Retrieval;
using Platform.Products.LegacyRussian.Tags.Updating;

namespace Platform.Products.LegacyRussian.Tags;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddTags(this IServiceCollection services)
    {
        // The chain works because each AddScoped call returns the same collection it was given.
        return services
            .AddScoped<TagRetriever>()
            .AddScoped<TagDeleter>()
            .AddScoped<TagUpdater>()
            .AddScoped<TagCreator>()
            .AddScoped<TagLockManager>();
    }
}
