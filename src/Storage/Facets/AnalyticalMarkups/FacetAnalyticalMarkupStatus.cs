namespace Platform.Products.Storage.Facets.AnalyticalMarkups;

/// <summary>
/// Stored as its number; the values line up with the retrieval FacetAnalyticalMarkupStatus.
/// </summary>
public enum FacetAnalyticalMarkupStatus
{
    Unknown = 0,
    NotMarkedUp = 1,
    MarkedUpWithConflicts = 2,
    MarkedUpWithoutConflicts = 3,
    InProcess = 4
}
