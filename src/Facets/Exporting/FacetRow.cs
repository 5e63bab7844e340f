/*
 * Defines one row of the exported facet sheet; each ColumnName attribute gives the header text of
 * its column, and every cell holds text.
 */
using Core.ExcelProcessing;

namespace Platform.Products.LegacyRussian.Facets.Exporting;

public class FacetRow
{
    [ColumnName("Наименование")]
    public string Name { get; set; } = null!;
    
    [ColumnName("ИНН ритейлера")]
    public string? RetailerInn { get; set; }
    
    [ColumnName("Название ритейлера")]
    public string? RetailerName { get; set; }

    [ColumnName("Бренд")]
    public string? Brand { get; set; }
    
    [ColumnName("Теги")]
    public string? Tags { get; set; }
    
    /// <summary>
    /// Weight, volume and fat content stay as the raw text taken from the facet's properties.
    /// </summary>
    [ColumnName("Вес, гр.")]
    public string? Weight { get; set; }
    
    [ColumnName("Объем, мл.")]
    public string? Volume { get; set; }
    
    [ColumnName("Жирность, %")]
    public string? FatContent { get; set; }
}
