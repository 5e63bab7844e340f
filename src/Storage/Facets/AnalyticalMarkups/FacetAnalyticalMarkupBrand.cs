/*
 * A brand in a facet's analytical markup, one row per facet and brand. FacetId is both part of the
 * key and the foreign key to the markup row.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using Platform.Products.Storage.Brands;

namespace Platform.Products.Storage.Facets.AnalyticalMarkups;

[Table("facet_analyticalmarkup_brand"), PrimaryKey(nameof(FacetId), nameof(BrandId))]
public class FacetAnalyticalMarkupBrand
{
    public Guid FacetId { get; set; }
    public Guid BrandId { get; set; }
    public DateTime CreatedAt { get; set; }
    public Brand Brand { get; set; } = null!;
}
