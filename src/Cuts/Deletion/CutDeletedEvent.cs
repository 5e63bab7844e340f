/*
 * Cut change event with the type name cutDeleted that carries only the cut id.
 */
namespace Platform.Products.LegacyRussian.Cuts.Deletion;

public class CutDeletedEvent(Guid cutId) : CutChangedEvent(cutId)
{
    public override string TypeName => "cutDeleted";
}
