/*
 * Reads facets from an Excel stream and reports the import's result.
 */
using Core.ExcelProcessing;

namespace Platform.Products.LegacyRussian.Facets.Importing;

public interface IExcelFacetImporter
{
    Task<ExcelImportResult> Import(Stream stream, CancellationToken ct = default);
}
