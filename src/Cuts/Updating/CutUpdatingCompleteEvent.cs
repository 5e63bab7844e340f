/*
 * Event that marks a cut update as finished, named "cutUpdatingCompleteEvent".
 */
namespace Platform.Products.LegacyRussian.Cuts.Updating;

public class CutUpdatingCompleteEvent : CutChangedEvent
{
    public CutUpdatingCompleteEvent(Guid cutId) : base(cutId)
    {
    }

    public override string TypeName => "cutUpdatingCompleteEvent";
}
