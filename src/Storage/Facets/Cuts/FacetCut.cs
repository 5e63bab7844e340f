/*
 * Links a facet to a cut in facet_cut, one row per pair by the composite key; only the cut end has
 * a navigation property.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using Platform.Products.Storage.Cuts;

namespace Platform.Products.Storage.Facets.Cuts;

[Table("facet_cut"), PrimaryKey(nameof(FacetId), nameof(CutId))]
public class FacetCut
{
    public Guid FacetId { get; set; }
    public Guid CutId { get; set; }
    public DateTime CreatedAt { get; set; }
    public Cut Cut { get; set; } = null!;
}
