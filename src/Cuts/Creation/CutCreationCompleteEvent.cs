/*
 * Cut change event with the type name cutCreationComplete that carries only the cut id.
 */
namespace Platform.Products.LegacyRussian.Cuts.Creation;

public class CutCreationCompleteEvent(Guid cutId) : CutChangedEvent(cutId)
{
    public override string TypeName => "cutCreationComplete";
}
