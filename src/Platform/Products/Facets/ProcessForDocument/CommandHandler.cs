/*
 * Matches document items to facets by sending ProcessInternationalFacets through MediatR, then
 * flattens the result into FacetMatch records. Only Localization, AdditionalInfo and Items are
 * passed on.
 */
using System.Collections.Immutable;
using Core.Contracts;
using MediatR;
using Platform.Products.LegacyRussian.Facets.Management;

namespace Platform.Products.Facets.ProcessForDocument;

public sealed class CommandHandler(IMediator mediator) : IRequestHandler<Command, IReadOnlyCollection<FacetMatch>>
{
    public async Task<IReadOnlyCollection<FacetMatch>> Handle(Command request, CancellationToken cancellationToken)
    {
        var result = await mediator.Send(new ProcessInternationalFacets.Command(request.Localization, request.AdditionalInfo, request.Items), cancellationToken);
        
        // One facet result can cover several positions, and SelectMany emits one match per
        // position. For example, a facet at positions 1 and 3 gives two matches with Index 1 and 3
        // that share the same facet data.
        return result.SelectMany(item => item.Positions, (facet, index) => new FacetMatch(
            Index: index,
            Id: facet.Facet.Id,
            Name: facet.Facet.Name,
            Gtin: facet.Facet.Gtin,
            Tags: facet.Facet.Tags
                .Select(tag => new IdName { Id = tag.Id, Name = tag.Name })
                .ToImmutableArray(),
            Brand: facet.Facet.Brand is null
                ? null
                : new IdName { Id = facet.Facet.Brand.Id, Name = facet.Facet.Brand.Name }
        )).ToImmutableArray();
    }
}
