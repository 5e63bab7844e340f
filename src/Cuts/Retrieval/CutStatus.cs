namespace Platform.Products.LegacyRussian.Cuts.Retrieval;

/// <summary>
/// Состояние среза.
/// </summary>
public enum CutStatus
{
    /// <summary>
    /// Нет информации о состоянии среза.
    /// </summary>
    Unknown = 0,
    
    /// <summary>
    /// Срез готов к использованию.
    /// </summary>
    Ready = 1,
    
    /// <summary>
    /// Срез в процесса создания.
    /// </summary>
    InProcess = 2,

    /// <summary>
    /// Срез в процессе обновления.
    /// </summary>
    Updating = 3
}
