/*
 * A named cut in table cut with a status and timestamps. Its brands and features are held through
 * the cut_brand and cut_facetfeature join rows, and FacetCuts lists the facets linked to it. The
 * collections start empty, so a new cut can be filled before it is saved.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Platform.Products.Storage.Cuts.Brands;
using Platform.Products.Storage.Cuts.Features;
using Platform.Products.Storage.Facets.Cuts;

namespace Platform.Products.Storage.Cuts;

[Table("cut")]
public class Cut
{
    public Guid Id { get; set; }
    public string Name { get; set; } = null!;
    public CutStatus Status { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public DateTime? DeletedAt { get; set; }
    public ICollection<CutBrand> CutBrands { get; set; } = new List<CutBrand>();
    public ICollection<CutFacetFeature> CutFacetFeatures { get; set; } = new List<CutFacetFeature>();
    public ICollection<FacetCut> FacetCuts { get; set; } = new List<FacetCut>();
}
