/*
 * A join row in cut_facetfeature linking a cut to a facet feature, one per pair by the composite
 * key. Unlike the brand join, its CreatedAt is a DateTimeOffset.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using Platform.Products.Storage.Facets.Features;

namespace Platform.Products.Storage.Cuts.Features;

[Table("cut_facetfeature"), PrimaryKey(nameof(CutId), nameof(FacetFeatureId))]
public class CutFacetFeature
{
    public Guid CutId { get; set; }
    public Guid FacetFeatureId { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public Cut Cut { get; set; } = null!;
    public FacetFeature FacetFeature { get; set; } = null!;
}
