/*
 * Input for TagCreator; validation rejects a null Name.
 */
namespace Platform.Products.LegacyRussian.Tags.Creation;

public class CreateTagRequest
{
    public string? Name { get; set; }
}
