/*
 * Abstract base for cut change events, carrying the cut's id and a type name.
 */
namespace Platform.Products.LegacyRussian.Cuts;

public abstract class CutChangedEvent
{
    protected CutChangedEvent(Guid cutId)
    {
        CutId = cutId;
    }

    public abstract string TypeName { get; }
    public Guid CutId { get; }
}
