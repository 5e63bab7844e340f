namespace Platform.Products.LegacyRussian.Facets.Exporting;

/// <summary>
/// Bound from configuration. An unset ItemsLimit stays 0, and then any non-empty export fails the
/// count check.
/// </summary>
public class FacetsExportOptions
{
    /// <summary>
    /// <p>Лимит позиций на выгрузку в функции экспорта excel-документа фасетов.</p>
    /// </summary>
    public int ItemsLimit { get; set; }
}
