/*
 * Registers the cut services in dependency injection. One consumer class is registered three
 * times, once for each completion event, so creation, updating and deletion completions all reach
 * it. Most services are scoped, matching the scoped database context they take. CutLocker is a
 * singleton because its only state is the lock manager.
 */
using Core.Eventing;
using JetBrains.Annotations;
using Microsoft.Extensions.DependencyInjection;
using Platform.Products.LegacyRussian.Cuts.Creation;
using Platform.Products.LegacyRussian.Cuts.Deletion;
using Platform.Products.LegacyRussian.Cuts.Retrieval;
using Platform.Products.LegacyRussian.Cuts.StatusUpdatingByFacetCutsChangedEvent;
using Platform.Products.LegacyRussian.Cuts.Updating;

namespace Platform.Products.LegacyRussian.Cuts;

[PublicAPI]
public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddCuts(
        this IServiceCollection services)
    {
        return services
            .AddScoped<CutCreator>()
            .AddScoped<CutDeleter>()
            .AddScoped<CutRetriever>()
            .AddScoped<CutUpdater>()
            .AddSingleton<CutLocker>()
            .AddScoped<CutIdsRetriever>()
            .AddScoped<IEventConsumer<CutCreationCompleteEvent>, CutStatusUpdaterByCutCompletedEvents>()
            .AddScoped<IEventConsumer<CutUpdatingCompleteEvent>, CutStatusUpdaterByCutCompletedEvents>()
            .AddScoped<IEventConsumer<CutDeletionCompleteEvent>, CutStatusUpdaterByCutCompletedEvents>();
    }
}
