/*
 * Resolves a facet for each receipt item in a given localization. Items are first grouped by
 * preprocessed name plus GTIN, so each distinct pair reaches storage once. For each group the
 * facet is fetched by name, locality, language and GTIN; if it is absent, it is created with a new
 * id and the current UTC time. Each result carries the facet, an empty tag list, no brand, and the
 * positions of the group's items.
 */
using Platform.Products.FacetProcessing;
using Platform.Products.LegacyRussian.Facets.Management;
using Platform.Products.Storage.Cassandra;
using MediatR;

namespace Platform.Products.Facets.ProcessForDocument.ProcessInternationalFacets;

public sealed class CommandHandler : IRequestHandler<Command, IReadOnlyCollection<ReceiptPositionsFacet>>
{
    private readonly IFacetsStorage _internationalStorage;
    private readonly IFacetNamePreprocessor _namePreprocessor;

    public CommandHandler(IFacetsStorage internationalStorage, IFacetNamePreprocessor namePreprocessor)
    {
        _internationalStorage = internationalStorage;
        _namePreprocessor = namePreprocessor;
    }

    public async Task<IReadOnlyCollection<ReceiptPositionsFacet>> Handle(
        Command request,
        CancellationToken cancellationToken)
    {
        // группировка в пределах одного чека, чтобы избежать нескольких обращений к хранилищу
        var facetGtinToPositions = new Dictionary<FacetGtin, List<uint>>();
        // A null AdditionalInfo gives a null UserInn, which is passed to the name preprocessor as
        // is.
        var userInn = request.AdditionalInfo?.UserInn;
        foreach (var item in request.Items)
        {
            // FacetGtin is a record, so items whose processed name and GTIN are equal produce
            // equal keys and share one entry. For example, positions 1 and 4 with the same
            // processed name and GTIN yield one key holding [1, 4].
            var facetGtin = new FacetGtin(
                _namePreprocessor.Process(item.Name, userInn, item.Position),
                item.Gtin);
            if (facetGtinToPositions.ContainsKey(facetGtin))
            {
                facetGtinToPositions[facetGtin].Add(item.Position);
            }
            else
            {
                facetGtinToPositions.Add(facetGtin, new List<uint>(new[] { item.Position }));
            }
        }

        // The capacity equals the number of distinct keys, since exactly one result is added per
        // key.
        var result = new List<ReceiptPositionsFacet>(facetGtinToPositions.Count);
        foreach (var nameToPosition in facetGtinToPositions)
        {
            var dbFacet = await _internationalStorage.Get(
                nameToPosition.Key.Name,
                request.Localization.LocalityId,
                request.Localization.LanguageId,
                nameToPosition.Key.Gtin);
            // A missing facet is created on the spot, so every group ends up with a facet and a
            // result entry.
            if (dbFacet is null)
            {
                dbFacet = await _internationalStorage.Create(new FacetCreate(
                    Guid.NewGuid(),
                    nameToPosition.Key.Name,
                    request.Localization.LocalityId,
                    request.Localization.LanguageId,
                    nameToPosition.Key.Gtin,
                    DateTimeOffset.UtcNow));
            }

            // This handler assigns neither tags nor a brand; Tags starts empty and Brand stays
            // null.
            result.Add(new ReceiptPositionsFacet
            {
                Facet = new LegacyRussian.Facets.Retrieval.Facet
                {
                    Id = dbFacet.Id,
                    Name = dbFacet.Name,
                    Tags = new List<Core.Contracts.Http.IdNameDto>(),
                    Brand = null,
                    Gtin = dbFacet.Gtin
                },
                Positions = nameToPosition.Value
            });
        }

        return result;
    }

    // оптимальнее передавать в хранилище именно два поля, чтобы был меньше аллокаций
    private record FacetGtin(string Name, string Gtin);
}
