/*
 * Builds an Excel file from the facets a GetFacetsRequest selects, with an optional untyped
 * argument.
 */
using Core.ExcelProcessing;
using Platform.Products.LegacyRussian.Facets.Retrieval;

namespace Platform.Products.LegacyRussian.Facets.Exporting;

public interface IExcelFacetExporter
{
    Task<ExcelFile> Export(GetFacetsRequest request, object? argument = null, CancellationToken ct = default);
}
