namespace Platform.Products.LegacyRussian.Words.Retrieval;

/// <summary>
/// Поле по которому выполняется сортировка слов.
/// </summary>
public enum WordsSortBy
{
    /// <summary>
    /// Поле FacetsCount.
    /// </summary>
    FacetsCount = 0
}
