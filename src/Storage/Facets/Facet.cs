/*
 * A facet row in table facet, together with its brand, first publisher, sales totals over one,
 * three and six months, and percent marked up by cuts. ProductDbContext makes Name unique per
 * RetailerId, treating nulls as equal, so two shared facets cannot share a name. The database
 * trigger adds its AnalyticalMarkup row on insert. Tags, cuts, cash registers and seller INNs hang
 * off the facet through composite-key rows.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NpgsqlTypes;
using Platform.Products.Storage.Brands;
using Platform.Products.Storage.Facets.AnalyticalMarkups;
using Platform.Products.Storage.Facets.Cuts;
using Platform.Products.Storage.Facets.Inns;
using Platform.Products.Storage.Facets.Kkts;
using Platform.Products.Storage.Facets.Tags;

namespace Platform.Products.Storage.Facets;

/// <summary>
/// A facet of a retailer when RetailerId is set, a shared one otherwise. Properties hold a JSON
/// object; NameTsv is computed by the database from Name.
/// </summary>
[Table("facet")]
public class Facet
{
    public Guid Id { get; set; }
    public string Name { get; set; } = null!;
    public string? Barcode { get; set; }
    public Guid? BrandId { get; set; }
    public Brand? Brand { get; set; }
    public Guid? RetailerId { get; set; }
    public Guid? FirstPublisherId { get; set; }
    [Column(TypeName = "jsonb")]
    public string? Properties { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public DateTime? DeletedAt { get; set; }
    public NpgsqlTsVector NameTsv { get; set; } = null!;
    /// <summary>
    /// PostgreSQL has no unsigned integer types, so these uint and ulong values are stored as
    /// numeric, which holds their full range.
    /// </summary>
    [Column(TypeName = "numeric")]
    public uint MarkedUpByCutsPercent { get; set; }
    [Column(TypeName = "numeric")]
    public ulong TotalAmountForOneMonth { get; set; }
    [Column(TypeName = "numeric")]
    public ulong TotalAmountForThreeMonths { get; set; }
    [Column(TypeName = "numeric")]
    public ulong TotalAmountForSixMonths { get; set; }
    public ICollection<FacetTag> FacetTags { get; set; } = new List<FacetTag>();
    public ICollection<FacetCut> FacetCuts { get; set; } = new List<FacetCut>();
    public ICollection<FacetKkt> Kkts { get; set; } = new List<FacetKkt>();
    public ICollection<FacetInn> Inns { get; set; } = new List<FacetInn>();
    public FacetAnalyticalMarkup? AnalyticalMarkup { get; set; }
}
