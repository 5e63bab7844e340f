/*
 * Registers the facet-cut services for dependency injection: the retriever, creator and deleter,
 * plus three consumers that react to cut created, updated and deleted markup events. Everything is
 * scoped, so each scope gets its own instances.
 */
using Core.Eventing;
using Microsoft.Extensions.DependencyInjection;
using Platform.Products.LegacyRussian.FacetAnalyticalMarkup.UpdatingByCutChanged;
using Platform.Products.LegacyRussian.FacetCuts.Creation;
using Platform.Products.LegacyRussian.FacetCuts.Deletion;
using Platform.Products.LegacyRussian.FacetCuts.Retrieval;
using Platform.Products.LegacyRussian.FacetCuts.UpdatingByCuts;

namespace Platform.Products.LegacyRussian.FacetCuts;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Returns the same collection so that further registrations can be chained.
    /// </summary>
    public static IServiceCollection AddFacetCuts(
        this IServiceCollection services)
    {
        return services
            .AddScoped<FacetCutRetriever>()
            .AddScoped<FacetCutCreator>()
            .AddScoped<FacetCutDeleter>()
            .AddScoped<IEventConsumer<AnalyticalMarkupStatusChangedByCutCreatedEvent>, FacetsUpdaterByCutCreatedEvent>()
            .AddScoped<IEventConsumer<AnalyticalMarkupStatusChangedByCutUpdatedEvent>, FacetsUpdaterByCutUpdatedEvent>()
            .AddScoped<IEventConsumer<AnalyticalMarkupStatusChangedByCutDeletedEvent>, FacetsUpdaterByCutDeletedEvent>();
    }
}
