// Stand-in for the receipts service's primitives: the locality and language of a receipt.
namespace Platform.Receipts.Primitives.Localizations;

public record Localization(string LocalityId, string LanguageId);
