/*
 * Data shape for a tag returned by the retrieval side.
 */
namespace Platform.Products.LegacyRussian.Tags.Retrieval;

public class Tag
{
    public Guid Id { get; set; }

    public string Name { get; set; } = null!;

    public DateTime CreatedAt { get; set; }

    public DateTime UpdatedAt { get; set; }
}
