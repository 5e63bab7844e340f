using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

namespace Platform.Products.Storage.Facets.Inns;

/// <summary>
/// A taxpayer number (INN) of a seller that a facet was seen with.
/// </summary>
[Table("facet_inn"), PrimaryKey(nameof(FacetId), nameof(Inn))]
public class FacetInn
{
    public Guid FacetId { get; set; }
    public string Inn { get; set; } = null!;
}
