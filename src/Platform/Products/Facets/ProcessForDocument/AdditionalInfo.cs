/*
 * Holds the UserInn and KktRegId strings that CommandHandler forwards to international facet
 * processing.
 */
namespace Platform.Products.Facets.ProcessForDocument;

public record AdditionalInfo(string UserInn, string KktRegId);
