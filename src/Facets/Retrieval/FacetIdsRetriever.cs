/*
 * Streams the ids of facets, optionally narrowed by a name word start, a cut, or both. Enumerate
 * picks one of four queries (raw SQL when a filter is given), then applies NotDeleted and an
 * id-only projection. It reads the result through BatchAsync with PageSize and yields ids one by
 * one as each batch arrives.
 */
using Core.Storage.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Platform.Products.Storage;
using StorageFacet = Platform.Products.Storage.Facets.Facet;

namespace Platform.Products.LegacyRussian.Facets.Retrieval;

public class FacetIdsRetriever
{
  private const uint PageSize = 10000;

  private readonly ProductDbContext _dbContext;

  public FacetIdsRetriever(ProductDbContext dbContext)
  {
    _dbContext = dbContext;
  }

  public async IAsyncEnumerable<Guid> Enumerate(
    string? nameWordStart = null,
    Guid? cutId = null,
    [System.Runtime.CompilerServices.EnumeratorCancellation]
    CancellationToken ct = default)
  {
    // Table names are read from the EF model so the raw SQL uses the mapped names; the
    // null-forgiving operator assumes both entity types are mapped.
    var facetTableName = _dbContext.Model.FindEntityType(typeof(StorageFacet))!.GetTableName();
    var facetCutTableName = _dbContext.Model.FindEntityType(typeof(Storage.Facets.Cuts.FacetCut))!.GetTableName();

    IQueryable<StorageFacet> queryable;

    // A whitespace-only word start counts as absent, so it falls through to the cut-only or
    // unfiltered query.
    if (!string.IsNullOrWhiteSpace(nameWordStart) && cutId != null)
    {
      // The word start gets a leading ^^ and a trailing * before being built into a SQL
      // expression, which ~* then matches case-insensitively.
      var regex = FacetNameSearchRegexBuilder.BuildSql("^^" + nameWordStart + "*", false);

      queryable = _dbContext.Facets.FromSqlRaw(
        $"select f.* from {facetTableName} f " +
        $"inner join {facetCutTableName} fc on fc.facet_id = f.id " +
        $"where fc.cut_id = '{cutId.ToString()}' and f.name ~* ({regex})");
    }
    else if (!string.IsNullOrWhiteSpace(nameWordStart))
    {
      var regex = FacetNameSearchRegexBuilder.BuildSql("^^" + nameWordStart + "*", false);

      queryable = _dbContext.Facets.FromSqlRaw(
        $"select f.* from {facetTableName} f " +
        $"where f.name ~* ({regex})");
    }
    else if (cutId != null)
    {
      queryable = _dbContext.Facets.FromSqlRaw(
        $"select f.* from {facetTableName} f " +
        $"inner join {facetCutTableName} fc on fc.facet_id = f.id " +
        $"where fc.cut_id = '{cutId.ToString()}'");
    }
    else
    {
      queryable = _dbContext.Facets.AsQueryable();
    }

    // This step runs after every branch, so raw SQL results also pass through the NotDeleted
    // filter.
    queryable = queryable
      .AsNoTracking()
      .NotDeleted()
      .Select(f => new StorageFacet { Id = f.Id });

    await foreach (var batch in queryable.BatchAsync(PageSize, ct))
    {
      foreach (var facet in batch)
      {
        yield return facet.Id;
      }
    }
  }
}
