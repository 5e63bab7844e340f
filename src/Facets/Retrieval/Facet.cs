/*
 * Holds the read-side shape of a facet returned by retrieval. Its cuts and suggested cuts are
 * carried as FacetCut, which copies a Cut's fields and can also carry the word parts of the cut's
 * name.
 */
using System.Collections.Immutable;
using Core.Contracts.Http;
using Platform.Products.LegacyRussian.Cuts.Retrieval;

namespace Platform.Products.LegacyRussian.Facets.Retrieval;

public class Facet
{
  public Guid Id { get; set; }
  public DateTime CreatedAt { get; set; }
  public DateTime UpdatedAt { get; set; }
  public string? Name { get; set; }
  public string? Barcode { get; set; }
  public string? Gtin { get; set; }
  public IdNameDto? Brand { get; set; }
  public Guid? RetailerId { get; set; }
  public IdNameDto? Retailer { get; set; }
  public ICollection<IdNameDto>? Tags { get; set; }
  public IdNameDto? FirstPublisher { get; set; }
  public Dictionary<string, object>? Properties { get; set; }
  public FacetTotalAmounts? TotalAmount { get; set; }
  public IReadOnlyCollection<FacetCut>? Cuts { get; set; }
  public IReadOnlyCollection<FacetCut>? SuggestedCuts { get; set; }
  public IReadOnlyCollection<string>? NameWordParts { get; set; }
  public FacetAnalyticalMarkup.Retrieval.FacetAnalyticalMarkup? AnalyticalMarkup { get; set; }
  /// <summary>
  /// This is unsigned, so it cannot go negative, but nothing here caps it at 100.
  /// </summary>
  public uint MarkedUpByCutsPercent { get; set; }
}

public class FacetCut : Cut
{
  public IReadOnlyCollection<string>? NameWordParts { get; set; }

  /// <summary>
  /// The listed Cut fields are copied as plain assignments, so collections such as Brands and
  /// Features share their instances with the source cut.
  /// </summary>
  public FacetCut(Cut cut, IEnumerable<string>? nameWordParts = null)
  {
    Id = cut.Id;
    Name = cut.Name;
    CreatedAt = cut.CreatedAt;
    UpdatedAt = cut.UpdatedAt;
    Status = cut.Status;
    Brands = cut.Brands;
    Features = cut.Features;
    // A null sequence leaves NameWordParts null; otherwise the sequence is copied into an
    // immutable array, so later changes to the source do not show here.
    NameWordParts = nameWordParts?.ToImmutableArray();
  }
}
