// Stand-in for the company's Core.ExcelProcessing library (Core.ExcelProcessing and
// Core.ExcelProcessing.Reading), which cannot be had here. Built on EPPlus 4.5.3.3 and covers only
// the members this solution uses.
using System.Reflection;
using Core.ExcelProcessing.Reading;
using Microsoft.EntityFrameworkCore;
using OfficeOpenXml;

namespace Core.ExcelProcessing
{
    /// <summary>
    /// Names the sheet column a property is written to or read from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ColumnNameAttribute : Attribute
    {
        public ColumnNameAttribute(string name) => Name = name;

        public string Name { get; }
    }

    /// <summary>
    /// Outcome of processing one imported row.
    /// </summary>
    public interface IRowProcessingResult { }

    /// <summary>
    /// The row was processed; counted as succeeded.
    /// </summary>
    public sealed class OkRowProcessingResult : IRowProcessingResult { }

    /// <summary>
    /// The row was rejected; counted as failed.
    /// </summary>
    public sealed class ErrorRowProcessingResult : IRowProcessingResult { }

    /// <summary>
    /// A generated workbook: its file name and .xlsx bytes.
    /// </summary>
    public sealed record ExcelFile(string FileName, byte[] Content);

    /// <summary>
    /// Counts of imported rows that succeeded and failed.
    /// </summary>
    public sealed record ExcelImportResult(uint SucceededCount, uint FailedCount);

    /// <summary>
    /// Writes the rows for a request to a one-sheet workbook, one column per [ColumnName] property.
    /// </summary>
    public abstract class BaseExcelExporter<TRequest, TRow>
    {
        protected abstract Task<IReadOnlyCollection<TRow>> GetRows(
            TRequest request, object? argument = null, CancellationToken ct = default);

        /// <summary>
        /// File name of the export; null falls back to "export.xlsx".
        /// </summary>
        protected virtual Task<string?> GetFileName(object? argument = null)
            => Task.FromResult<string?>(null);

        public async Task<ExcelFile> Export(TRequest request, object? argument = null, CancellationToken ct = default)
        {
            var rows = await GetRows(request, argument, ct);
            var columns = ColumnMap.Of(typeof(TRow));

            using var package = new ExcelPackage();
            var sheet = package.Workbook.Worksheets.Add("Sheet1");
            for (var c = 0; c < columns.Count; c++)
                sheet.Cells[1, c + 1].Value = columns[c].Name;

            var r = 2;
            foreach (var row in rows)
            {
                for (var c = 0; c < columns.Count; c++)
                {
                    var text = columns[c].Property.GetValue(row)?.ToString();
                    if (text != null)
                        sheet.Cells[r, c + 1].Value = text;
                }
                r++;
            }

            var fileName = await GetFileName(argument) ?? "export.xlsx";
            return new ExcelFile(fileName, package.GetAsByteArray());
        }
    }

    /// <summary>
    /// Reads the first sheet of a workbook into rows, matching headers to [ColumnName] string
    /// properties, and hands each non-empty row to <see cref="TryProcessRow"/>.
    /// </summary>
    public abstract class BaseExcelImporter<TRow, TDbContext>
        where TRow : new()
        where TDbContext : DbContext
    {
        protected BaseExcelImporter(TDbContext dbContext) => DbContext = dbContext;

        protected TDbContext DbContext { get; }

        protected abstract Task<IRowProcessingResult> TryProcessRow(TRow row);

        public async Task<ExcelImportResult> Import(Stream stream, CancellationToken ct = default)
        {
            using var package = new ExcelPackage(stream);
            var sheet = package.Workbook.Worksheets.FirstOrDefault();
            uint succeeded = 0, failed = 0;
            if (sheet?.Dimension == null)
                return new ExcelImportResult(succeeded, failed);

            int lastRow = sheet.Dimension.End.Row, lastColumn = sheet.Dimension.End.Column;

            // Column number -> property, for the headers that name a string property.
            var byName = ColumnMap.Of(typeof(TRow))
                .Where(x => x.Property.PropertyType == typeof(string) && x.Property.CanWrite)
                .ToDictionary(x => x.Name, x => x.Property);
            var mapped = new Dictionary<int, PropertyInfo>();
            for (var c = 1; c <= lastColumn; c++)
                if (byName.TryGetValue(sheet.Cells[1, c].Text.Trim(), out var property))
                    mapped[c] = property;

            for (var r = 2; r <= lastRow; r++)
            {
                ct.ThrowIfCancellationRequested();
                var isEmpty = true;
                for (var c = 1; c <= lastColumn && isEmpty; c++)
                    isEmpty = sheet.Cells[r, c].Text.Length == 0;
                if (isEmpty)
                    continue;

                var row = new TRow();
                foreach (var (column, property) in mapped)
                {
                    string? value = sheet.Cells[r, column].Text;
                    if (value.Length > 0 && property.IsDefined(typeof(DefaultTrimmingAttribute)))
                        value = value.Trim();
                    property.SetValue(row, value.Length == 0 ? null : value);
                }

                if (await TryProcessRow(row) is OkRowProcessingResult)
                    succeeded++;
                else
                    failed++;
            }

            return new ExcelImportResult(succeeded, failed);
        }
    }

    /// <summary>
    /// The [ColumnName] public properties of a type, in declaration order.
    /// </summary>
    internal static class ColumnMap
    {
        public static List<(string Name, PropertyInfo Property)> Of(Type type)
            => type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => (Attribute: p.GetCustomAttribute<ColumnNameAttribute>(), Property: p))
                .Where(x => x.Attribute != null)
                .Select(x => (x.Attribute!.Name, x.Property))
                .ToList();
    }
}

namespace Core.ExcelProcessing.Reading
{
    /// <summary>
    /// On import, the cell text is trimmed, and a value left empty becomes null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DefaultTrimmingAttribute : Attribute { }
}
