/*
 * Sets up an AutoMapper map from the storage facet entity to the HTTP facet contract. It builds
 * id-name objects for the publisher, brand and tags, hands the properties to a resolver, and
 * leaves cuts and markup unmapped.
 */
namespace Platform.Products.LegacyRussian.Facets.Mapping;

using AutoMapper;
using Core.Contracts.Http;
using Retrieval;

public class StorageFacetToFacetDtoMappingProfile : Profile
{
    /// <summary>
    /// All mapping rules are registered here, so they take effect when AutoMapper creates this
    /// profile.
    /// </summary>
    public StorageFacetToFacetDtoMappingProfile()
    {
        // MemberList.None turns off unmapped-member validation. FirstPublisher gets only an Id,
        // with Name left unset. Each FacetTag's Tag must be loaded for Name to be read.
        // TotalAmount gathers the one-, three- and six-month totals into one object.
        CreateMap<Platform.Products.Storage.Facets.Facet, Facet>(MemberList.None)
            .ForMember(dest => dest.Properties, opt => opt.MapFrom<FacetPropertiesValueResolver>())
            .ForMember(dest => dest.FirstPublisher,
                opt => opt.MapFrom(src => src.FirstPublisherId != null
                    ? new IdNameDto { Id = src.FirstPublisherId.Value }
                    : null))
            .ForMember(dest => dest.Tags,
                opt => opt.MapFrom(src => src.FacetTags != null
                    ? src.FacetTags.Select(x => new IdNameDto { Id = x.TagId, Name = x.Tag.Name }).ToArray()
                    : null))
            .ForMember(dest => dest.Brand, opt => opt.MapFrom(src => src.Brand != null
                ? new IdNameDto { Id = src.Brand.Id, Name = src.Brand.Name }
                : null))
            .ForMember(dest => dest.Cuts, opt => opt.Ignore())
            .ForMember(dest => dest.AnalyticalMarkup, opt => opt.Ignore())
            .ForMember(dest => dest.TotalAmount,
                opt => opt.MapFrom(src => src != null
                    ? new FacetTotalAmounts
                    {
                        ForOneMonth = src.TotalAmountForOneMonth,
                        ForThreeMonths = src.TotalAmountForThreeMonths,
                        ForSixMonths = src.TotalAmountForSixMonths
                    }
                    : new FacetTotalAmounts()))
            .ForMember(dest => dest.MarkedUpByCutsPercent,
                opt => opt.MapFrom<uint>(src => src != null ? src.MarkedUpByCutsPercent : 0u));
    }
}
