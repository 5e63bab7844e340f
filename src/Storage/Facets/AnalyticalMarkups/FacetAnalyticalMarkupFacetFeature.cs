/*
 * A feature in a facet's analytical markup, one row per facet and feature. As ProductDbContext
 * configures it, FacetId is also the foreign key to the facet_analyticalmarkup row.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using Platform.Products.Storage.Facets.Features;

namespace Platform.Products.Storage.Facets.AnalyticalMarkups;

[Table("facet_analyticalmarkup_facetfeature"), PrimaryKey(nameof(FacetId), nameof(FacetFeatureId))]
public class FacetAnalyticalMarkupFacetFeature
{
    public Guid FacetId { get; set; }
    public Guid FacetFeatureId { get; set; }
    public DateTime CreatedAt { get; set; }
    public FacetFeature FacetFeature { get; set; } = null!;
}
