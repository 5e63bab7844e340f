/*
 * A join row in cut_brand linking a cut to a brand. The composite key on both ids lets each pair
 * appear once, and Cut and Brand navigate to the two ends.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using Platform.Products.Storage.Brands;

namespace Platform.Products.Storage.Cuts.Brands;

[Table("cut_brand"), PrimaryKey(nameof(CutId), nameof(BrandId))]
public class CutBrand
{
    public Guid CutId { get; set; }
    public Guid BrandId { get; set; }
    public DateTime CreatedAt { get; set; }
    public Cut Cut { get; set; } = null!;
    public Brand Brand { get; set; } = null!;
}
