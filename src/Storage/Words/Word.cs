/*
 * A word in table word; FacetsCount is stored as numeric because PostgreSQL has no unsigned
 * integers.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Platform.Products.Storage.Words;

[Table("word")]
public class Word
{
    public Guid Id { get; set; }
    public string Name { get; set; } = null!;
    public DateTime CreatedAt { get; set; }
    [Column(TypeName = "numeric")]
    public uint FacetsCount { get; set; }
}
