/*
 * A plain pair that links one facet id to one cut id.
 */
namespace Platform.Products.LegacyRussian.FacetCuts.Retrieval;

public class FacetCut
{
    public Guid FacetId { get; set; }
    
    public Guid CutId { get; set; }
}
