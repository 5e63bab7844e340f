using System.ComponentModel.DataAnnotations.Schema;

namespace Platform.Products.Storage.Facets.TagsExport;

/// <summary>
/// A facet's tag link as the export of tags sees it: one live row per link, soft-deleted when the
/// link goes.
/// </summary>
[Table("facet_tag_export")]
public class FacetTagExport
{
    public Guid Id { get; set; }
    public Guid FacetId { get; set; }
    public Guid TagId { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
    public DateTimeOffset? DeletedAt { get; set; }
}
