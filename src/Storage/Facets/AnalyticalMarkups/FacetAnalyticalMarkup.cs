using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Platform.Products.Storage.Facets.AnalyticalMarkups;

/// <summary>
/// One row per facet, made by the database when the facet is inserted.
/// </summary>
[Table("facet_analyticalmarkup")]
public class FacetAnalyticalMarkup
{
    [Key]
    public Guid FacetId { get; set; }
    public FacetAnalyticalMarkupStatus Status { get; set; }
    public DateTime UpdatedAt { get; set; }
    public ICollection<FacetAnalyticalMarkupBrand> Brands { get; set; } = new List<FacetAnalyticalMarkupBrand>();
    public ICollection<FacetAnalyticalMarkupFacetFeature> FacetFeatures { get; set; } = new List<FacetAnalyticalMarkupFacetFeature>();
}
