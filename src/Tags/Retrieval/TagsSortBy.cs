namespace Platform.Products.LegacyRussian.Tags.Retrieval;

/// <summary>
/// Поле по которому выполняется сортировка тэгов.
/// </summary>
public enum TagsSortBy
{
    /// <summary>
    /// Поле CreatedAt.
    /// </summary>
    CreatedAt = 0,
    
    /// <summary>
    /// Поле UpdatedAt.
    /// </summary>
    UpdatedAt = 1,
    
    /// <summary>
    /// Поле Name.
    /// </summary>
    Name = 2
}
