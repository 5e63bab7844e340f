/*
 * Update body in which a null list means that collection is left unchanged.
 */
namespace Platform.Products.LegacyRussian.Cuts.Updating;

public class UpdateCutRequest : IWithFeatureAndBrandIds
{
    public IdDto[]? Brands { get; set; }
    public IdDto[]? Features { get; set; }
}
