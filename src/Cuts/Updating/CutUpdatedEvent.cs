/*
 * Event for a changed cut, named "cutUpdated".
 */
namespace Platform.Products.LegacyRussian.Cuts.Updating;

public class CutUpdatedEvent : CutChangedEvent
{
    public CutUpdatedEvent(Guid cutId) : base(cutId)
    {
    }

    public override string TypeName => "cutUpdated";
}
