using Microsoft.EntityFrameworkCore;
using Platform.Products.Storage.Facets;

namespace Platform.Products.Storage.Queries;

public static class FacetPropertiesQueries
{
    /// <summary>
    /// Keeps the facets whose properties contain the given JSON object.
    /// </summary>
    public static IQueryable<Facet> WhereIncludedProperties(this IQueryable<Facet> facets, string properties) =>
        facets.Where(f => EF.Functions.JsonContains(f.Properties!, properties));

    /// <summary>
    /// Keeps the facets whose properties do not contain the given JSON object.
    /// </summary>
    public static IQueryable<Facet> WhereExcludedProperties(this IQueryable<Facet> facets, string properties) =>
        facets.Where(f => f.Properties == null || !EF.Functions.JsonContains(f.Properties, properties));
}
