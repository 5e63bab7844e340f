/*
 * Builds the rows of a facet Excel export. It first counts the matching facets and refuses the
 * export when the count passes the configured limit, then loads them all, flattens each facet's
 * brand, tags and JSON properties into text cells, and names the file after the current local
 * time.
 */
using System.Collections.Immutable;
using Core.ExcelProcessing;
using Core.Serialization;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.Extensions.Options;
using Platform.Products.LegacyRussian.Facets.Retrieval;

namespace Platform.Products.LegacyRussian.Facets.Exporting;

public class ExcelFacetExporter :
    BaseExcelExporter<GetFacetsRequest, FacetRow>,
    IExcelFacetExporter
{
    protected override async Task<IReadOnlyCollection<FacetRow>> GetRows(
        GetFacetsRequest request, object? argument = null, CancellationToken ct = default)
    {
        // Equal to the limit still passes: with ItemsLimit 1000, 1000 matches are exported and
        // 1001 fail with "tooManyEntries" on "@".
        if (await _facetsRetriever.Count(request, ct) > _exportOptions.ItemsLimit)
        {
            throw new ValidationException(
                new[] 
                { 
                    new ValidationFailure("@", "tooManyEntries") 
                });
        }
        
        var facets = await _facetsRetriever.GetAll(request, ct);

        // The mapping query is deferred; ToImmutableList runs it once here.
        return MapFacetToFacetRow(facets).ToImmutableList();
    }

    private IEnumerable<FacetRow> MapFacetToFacetRow(IEnumerable<Storage.Facets.Facet> facets)
    {
        // Properties is JSON. A facet with no properties, or one missing a key or holding null
        // for it, gets empty weight, volume and fat cells.
        return from facet in facets
            let properties = facet.Properties is not null 
                ? _propertiesConverter.Deserialize(facet.Properties) 
                : null
            select new FacetRow()
            {
                Name = facet.Name!,
                Brand = facet.Brand?.Name,
                Tags = facet.FacetTags.Aggregate(
                    string.Empty, 
                    (result, item) => result + item.Tag.Name + ", ").TrimEnd(',', ' '),
                Weight = properties?.ContainsKey("weight") == true
                    ? properties["weight"]?.ToString()
                    : null,
                Volume = properties?.ContainsKey("volume") == true
                    ? properties["volume"]?.ToString()
                    : null,
                FatContent = properties?.ContainsKey("fatContent") == true
                    ? properties["fatContent"]?.ToString()
                    : null
            };
    }

    /// <summary>
    /// Uses server local time, written in brackets as year.month.day-hour:minute.
    /// </summary>
    protected override Task<string?> GetFileName(object? argument = null) 
        => Task.FromResult<string?>($"[{DateTime.Now:yyyy.MM.dd-HH:mm}] - Facets.xlsx");

    /// <summary>
    /// Turns a facet's Properties JSON into a key-to-value map.
    /// </summary>
    private readonly IJsonObjectConverter<Dictionary<string, object?>> _propertiesConverter;
    private readonly FacetsExportOptions _exportOptions;
    private readonly FacetsRetriever _facetsRetriever;

    public ExcelFacetExporter(
        IJsonObjectConverter<Dictionary<string, object?>> propertiesConverter,
        IOptions<FacetsExportOptions> exportOptions, 
        FacetsRetriever facetsRetriever)
    {
        _propertiesConverter = propertiesConverter;
        _exportOptions = exportOptions.Value;
        _facetsRetriever = facetsRetriever;
    }
}
