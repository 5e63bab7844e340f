/*
 * Defines one row read from an imported facet sheet, matched to columns by their ColumnName header
 * text; name and retailer id are declared non-nullable, the other columns may be empty.
 */
using Core.ExcelProcessing;
using Core.ExcelProcessing.Reading;

namespace Platform.Products.LegacyRussian.Facets.Importing;

public class FacetRow
{
    [ColumnName("Наименование")]
    [DefaultTrimming]
    public string Name { get; set; } = null!;
    
    [ColumnName("Идентификатор ритейлера")]
    [DefaultTrimming]
    public string RetailerId { get; set; } = null!;
    
    [ColumnName("Бренд")]
    [DefaultTrimming]
    public string? Brand { get; set; }
    
    /// <summary>
    /// Tags is the only column read without DefaultTrimming.
    /// </summary>
    [ColumnName("Теги")]
    public string? Tags { get; set; }
    
    [ColumnName("Вес, гр.")]
    [DefaultTrimming]
    public string? Weight { get; set; }

    [ColumnName("Объём, мл.")]
    [DefaultTrimming]
    public string? Volume { get; set; }

    [ColumnName("Жирность, %")]
    [DefaultTrimming]
    public string? FatContent { get; set; }
}
