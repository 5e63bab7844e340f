using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

namespace Platform.Products.Storage.Facets.Kkts;

/// <summary>
/// A cash register (by its registration id) that a facet was seen on.
/// </summary>
[Table("facet_kkt"), PrimaryKey(nameof(FacetId), nameof(KktRegId))]
public class FacetKkt
{
    public Guid FacetId { get; set; }
    public string KktRegId { get; set; } = null!;
}
