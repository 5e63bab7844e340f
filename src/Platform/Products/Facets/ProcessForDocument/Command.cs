/*
 * MediatR request to match the items of a document to facets under a localization, answered with a
 * collection of FacetMatch.
 */
using MediatR;
using Platform.Receipts.Primitives.Localizations;

namespace Platform.Products.Facets.ProcessForDocument;

public record Command(Localization Localization, IReadOnlyCollection<DocumentItem> Items, Guid? RetailerId, Guid PublisherId, AdditionalInfo AdditionalInfo) : IRequest<IReadOnlyCollection<FacetMatch>>;
