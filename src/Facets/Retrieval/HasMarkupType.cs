namespace Platform.Products.LegacyRussian.Facets.Retrieval;

/// <summary>
/// Тип выборки для признака присутствия аналитической разметки у фасета.
/// </summary>
public enum HasMarkupType
{
    /// <summary>
    /// Разметка отсутствует.
    /// </summary>
    None = 0,
    
    /// <summary>
    /// Разметка присутсвует.
    /// </summary>
    Some = 1,
    
    /// <summary>
    /// Все.
    /// </summary>
    All = 2
}
