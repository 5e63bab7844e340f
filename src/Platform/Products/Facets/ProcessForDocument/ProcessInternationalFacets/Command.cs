/*
 * MediatR request to resolve facets for a receipt's items within one localization, returning each
 * facet with the item positions it covers.
 */
using Platform.Products.LegacyRussian.Facets.Management;
using Platform.Receipts.Primitives.Localizations;
using MediatR;

namespace Platform.Products.Facets.ProcessForDocument.ProcessInternationalFacets;

public record Command(
    Localization Localization,
    AdditionalInfo? AdditionalInfo,
    IReadOnlyCollection<DocumentItem> Items) : IRequest<IReadOnlyCollection<ReceiptPositionsFacet>>;
