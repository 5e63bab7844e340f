/*
 * Links a facet to a word in facet_word, one row per pair; neither end has a navigation property.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

namespace Platform.Products.Storage.Facets.Words;

[Table("facet_word"), PrimaryKey(nameof(FacetId), nameof(WordId))]
public class FacetWord
{
    public Guid FacetId { get; set; }
    public Guid WordId { get; set; }
    public DateTime CreatedAt { get; set; }
}
