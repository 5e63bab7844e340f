/*
 * Links a facet to a tag in facet_tag, one row per pair by the composite key; Tag navigates to the
 * tag row.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using Platform.Products.Storage.Tags;

namespace Platform.Products.Storage.Facets.Tags;

[Table("facet_tag"), PrimaryKey(nameof(FacetId), nameof(TagId))]
public class FacetTag
{
    public Guid FacetId { get; set; }
    public Guid TagId { get; set; }
    public DateTime CreatedAt { get; set; }
    public Tag Tag { get; set; } = null!;
}
