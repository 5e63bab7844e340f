/*
 * MediatR request: a collection of facet ids in, their BasicFacet records out.
 */
using MediatR;

namespace Platform.Products.Contracts.Facets.GetByIds;

public record Query(IReadOnlyCollection<Guid> FacetIds) : IRequest<IReadOnlyCollection<BasicFacet>>;
