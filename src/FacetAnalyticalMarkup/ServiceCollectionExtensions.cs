/*
 * Registers the analytical-markup services with the dependency-injection container, all as scoped
 * services. The retriever, updater and merger are registered as concrete types. Facet-cut changes
 * are routed to MarkupUpdaterByFacetCutsChangedEvent. MarkupStatusUpdaterByCutChangedEvent is
 * registered three times, once for each of the cut created, updated and deleted events, so one
 * class handles all three. Each registration is separate, so a scope can hold one instance per
 * event interface.
 */
using Core.Eventing;
using Microsoft.Extensions.DependencyInjection;
using Platform.Products.LegacyRussian.Cuts.Creation;
using Platform.Products.LegacyRussian.Cuts.Deletion;
using Platform.Products.LegacyRussian.Cuts.Updating;
using Platform.Products.LegacyRussian.FacetAnalyticalMarkup.Merging;
using Platform.Products.LegacyRussian.FacetAnalyticalMarkup.Retrieval;
using Platform.Products.LegacyRussian.FacetAnalyticalMarkup.Updating;
using Platform.Products.LegacyRussian.FacetAnalyticalMarkup.UpdatingByCutChanged;
using Platform.Products.LegacyRussian.FacetAnalyticalMarkup.UpdatingByFacetCuts;
using Platform.Products.LegacyRussian.FacetCuts;

namespace Platform.Products.LegacyRussian.FacetAnalyticalMarkup;

public static class ServiceCollectionExtensions
{
	public static IServiceCollection AddAnalyticalMarkup(this IServiceCollection services)
	{
		// Returning the same collection lets the caller chain further registrations.
		return services
			.AddScoped<FacetAnalyticalMarkupRetriever>()
			.AddScoped<FacetAnalyticalMarkupUpdater>()
			.AddScoped<FacetAnalyticalMarkupFromCutsMerger>()
			.AddScoped<IEventConsumer<FacetCutsChangedEvent>, MarkupUpdaterByFacetCutsChangedEvent>()
			.AddScoped<IEventConsumer<CutCreatedEvent>, MarkupStatusUpdaterByCutChangedEvent>()
			.AddScoped<IEventConsumer<CutUpdatedEvent>, MarkupStatusUpdaterByCutChangedEvent>()
			.AddScoped<IEventConsumer<CutDeletedEvent>, MarkupStatusUpdaterByCutChangedEvent>();
	}
}
