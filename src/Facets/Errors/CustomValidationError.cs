/*
 * Holds one message describing a validation error.
 */
namespace Platform.Products.LegacyRussian.Facets.Errors;

public class CustomValidationError
{
    public string Message { get; set; }
}
