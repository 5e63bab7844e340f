/*
 * Tag data returned by FacetTagsCreator after a tag is saved.
 */
namespace Platform.Products.LegacyRussian.Facets.TagsManagement;

public class TagDto
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public DateTime CreatedAt { get; set; }
}
