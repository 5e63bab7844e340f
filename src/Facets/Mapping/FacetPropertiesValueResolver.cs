/*
 * Turns a stored facet's Properties JSON string into a dictionary during AutoMapper mapping, using
 * the injected converter.
 */
using AutoMapper;
using Core.Serialization;
using Platform.Products.LegacyRussian.Facets.Retrieval;

namespace Platform.Products.LegacyRussian.Facets.Mapping;

public class FacetPropertiesValueResolver : IValueResolver<Storage.Facets.Facet, Facet, Dictionary<string, object>>
{
    private readonly IJsonObjectConverter<Dictionary<string, object>> _converter;

    public FacetPropertiesValueResolver(IJsonObjectConverter<Dictionary<string, object>> converter)
    {
        _converter = converter;
    }

    public Dictionary<string, object> Resolve(Storage.Facets.Facet source, Facet destination,
        Dictionary<string, object> destMember, ResolutionContext context)
    {
        // Null, empty or whitespace-only text yields a null dictionary, and the converter is never
        // called.
        if (string.IsNullOrWhiteSpace(source.Properties))
        {
            return null;
        }

        return _converter.Deserialize(source.Properties);
    }
}
