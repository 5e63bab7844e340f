namespace Platform.Products.LegacyRussian.Facets.Management;

/// <summary>
/// Режим модификации тегов.
/// </summary>
public enum FacetTagUpdateMode
{
    /// <summary>
    /// Если тегов нет, то добавляет их, если тег уже есть, то обновляет его.
    /// </summary>
    Default = 0,
    
    /// <summary>
    /// Добавление тегов к существующему списку.
    /// </summary>
    Add = 1,
    
    /// <summary>
    /// Удаление тегов из существующего списка.
    /// </summary>
    Remove = 2
}
