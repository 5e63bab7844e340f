/*
 * Abstract base for facet request payloads in which every field is optional. TagsMode is a
 * non-nullable enum, so when it is not set it takes its zero value.
 */
namespace Platform.Products.LegacyRussian.Facets.Management;

public abstract class FacetRequestBase
{
    public Guid? RetailerId { get; set; }
    public FacetBrandRequest? Brand { get; set; }
    public string? Barcode { get; set; }
    public ICollection<FacetTagRequest>? Tags { get; set; }
    public Dictionary<string, object?>? Properties { get; set; }
    public FacetTagUpdateMode TagsMode { get; set; }
}
