/*
 * Exposes settable arrays of brand ids and feature ids on implementing types.
 */
namespace Platform.Products.LegacyRussian.Cuts;

public interface IWithFeatureAndBrandIds
{
    IdDto[] Brands { get; set; }
    IdDto[] Features { get; set; }
}
