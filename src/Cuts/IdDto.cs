namespace Platform.Products.LegacyRussian.Cuts;

/// <summary>
/// A reference by id, compared by value.
/// </summary>
public record IdDto
{
    public Guid Id { get; set; }
}
