/*
 * A tag in table tag, linked to facets by facet_tag rows, with the same columns as Brand.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Platform.Products.Storage.Tags;

[Table("tag")]
public class Tag
{
    public Guid Id { get; set; }
    public string Name { get; set; } = null!;
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public DateTime? DeletedAt { get; set; }
}
