/*
 * Cut change event with the type name cutDeletionComplete that carries only the cut id.
 */
namespace Platform.Products.LegacyRussian.Cuts.Deletion;

public class CutDeletionCompleteEvent(Guid cutId) : CutChangedEvent(cutId)
{
    public override string TypeName => "cutDeletionComplete";
}
