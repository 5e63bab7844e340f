/*
 * Parameterless exception that carries no message or data, so catching code can tell it apart only
 * by its type.
 */
namespace Platform.Products.LegacyRussian.Facets.Management;

public class FacetNameAndRetailerInnConflictException : Exception
{
    public FacetNameAndRetailerInnConflictException()
    {
        
    }
}
