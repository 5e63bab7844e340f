/*
 * Collects the facet services into one call. It adds three grouped registrations from other
 * extension methods, then the compatibility bridge, the brand and tag creators and retrievers, and
 * the Excel exporter and importer behind their interfaces.
 */
using Microsoft.Extensions.DependencyInjection;
using Platform.Products.FacetProcessing;
using Platform.Products.LegacyRussian.Facets.BrandsManagement;
using Platform.Products.LegacyRussian.Facets.Compat;
using Platform.Products.LegacyRussian.Facets.Exporting;
using Platform.Products.LegacyRussian.Facets.Importing;
using Platform.Products.LegacyRussian.Facets.Management;
using Platform.Products.LegacyRussian.Facets.Retrieval;
using Platform.Products.LegacyRussian.Facets.MarkedUpByCutsPercent;
using Platform.Products.LegacyRussian.Facets.TagsManagement;

namespace Platform.Products.LegacyRussian.Facets;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddFacets(this IServiceCollection services)
    {
        // Each type added directly here is scoped, one instance per scope, except the name
        // preprocessor, which is a singleton shared by all scopes.
        return services
            .AddFacetsRetrieval()
            .AddFacetManagement()
            .AddFacetsMarkedUpByCutsPercentProcessors()
            .AddScoped<FacetV1CompatibilityBridge>()
            .AddScoped<BrandsCreator>()
            .AddScoped<BrandsRetriever>()
            .AddScoped<FacetTagsCreator>()
            .AddScoped<FacetTagsRetriever>()
            .AddScoped<IExcelFacetExporter, ExcelFacetExporter>()
            .AddScoped<IExcelFacetImporter, ExcelFacetImporter>()
            .AddSingleton<IFacetNamePreprocessor, FacetNamePreprocessor>();
    }
}
