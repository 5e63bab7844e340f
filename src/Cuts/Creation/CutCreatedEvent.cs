/*
 * Announces a saved cut and carries its id and its stored lowercased name.
 */
namespace Platform.Products.LegacyRussian.Cuts.Creation;

public class CutCreatedEvent(Guid cutId, string cutName) : CutChangedEvent(cutId)
{
    public override string TypeName => "cutCreated";
    public string CutName { get; } = cutName;
}
