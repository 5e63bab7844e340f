/*
 * Three unsigned totals, one each for one-, three- and six-month periods.
 */
namespace Platform.Products.LegacyRussian.Facets.Retrieval;

public class FacetTotalAmounts
{
    public ulong ForOneMonth { get; set; }
    
    public ulong ForThreeMonths { get; set; }
    
    public ulong ForSixMonths { get; set; }
}
