/*
 * Registers one open-generic map, so a pageable collection of any element type converts to another
 * through the generic converter.
 */
using AutoMapper;
using Core.Contracts.Http;

namespace Platform.Products.LegacyRussian.Facets.Mapping;

public class PageableReadOnlyCollectionMappingProfile : Profile
{
    public PageableReadOnlyCollectionMappingProfile()
    {
        CreateMap(typeof(IPageableReadOnlyCollection<>), typeof(IPageableReadOnlyCollection<>))
            .ConvertUsing(typeof(PageableReadOnlyCollectionTypeConverter<,>));
    }
}
