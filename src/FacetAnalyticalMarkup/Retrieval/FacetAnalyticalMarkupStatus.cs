namespace Platform.Products.LegacyRussian.FacetAnalyticalMarkup.Retrieval;

/// <summary>
/// Состояние проверки аналитической разметки для фасетов.
/// </summary>
public enum FacetAnalyticalMarkupStatus
{
    /// <summary>
    /// Нет информации о состоянии проверки аналитической разметки.
    /// </summary>
    Unknown = 0,
    
    /// <summary>
    /// Аналитическая разметка отсутствует.
    /// </summary>
    NotMarkedUp = 1,
    
    /// <summary>
    /// Аналитическая разметка проверена и обнаружены расходождения с классификатором.
    /// </summary>
    MarkedUpWithConflicts = 2,

    /// <summary>
    /// Аналитическая разметка проверена и расходождений с классификатором не обнаружено.
    /// </summary>
    MarkedUpWithoutConflicts = 3,

    /// <summary>
    /// В процессе проверки аналитической разметки для фасетов.
    /// </summary>
    InProcess = 4
}
