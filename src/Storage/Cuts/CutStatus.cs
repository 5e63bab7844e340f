namespace Platform.Products.Storage.Cuts;

/// <summary>
/// Stored as its number. Unknown, Ready and Processing line up with the retrieval CutStatus.
/// </summary>
public enum CutStatus
{
    Unknown = 0,
    Ready = 1,
    Processing = 2,
    Updating = 3
}
