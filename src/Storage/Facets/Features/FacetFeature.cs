/*
 * A facet feature in table facet_feature; its CreatedAt, unlike Brand's, is a DateTimeOffset.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Platform.Products.Storage.Facets.Features;

[Table("facet_feature")]
public class FacetFeature
{
    public Guid Id { get; set; }
    public string Name { get; set; } = null!;
    public DateTimeOffset CreatedAt { get; set; }
}
