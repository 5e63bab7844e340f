/*
 * Holds a cut name and optional brand and feature id lists for creating a cut.
 */
namespace Platform.Products.LegacyRussian.Cuts.Creation;

public class CreateCutRequest : IWithFeatureAndBrandIds
{
    public string Name { get; set; }
    public IdDto[]? Brands { get; set; }
    public IdDto[]? Features { get; set; }
}
