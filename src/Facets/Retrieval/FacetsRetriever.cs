/*
 * Reads facet records from the product database with EF Core on PostgreSQL and turns them into
 * mapped facet models for callers. GetQueryable turns a request into one filtered query, and
 * Count, GetPage and GetAll all build on it. GetFacets runs that query, reattaches tags and pairs
 * each stored entity with its AutoMapper result. GetPage can then enrich the mapped results in
 * place with cuts and analytical markup before yielding them. Separate paged lookups return the
 * KKT registration ids and INNs linked to a single facet.
 */
using System.Collections.Immutable;
using Platform.Products.Storage;
using Platform.Products.LegacyRussian.Cuts.Retrieval;
using Platform.Products.LegacyRussian.FacetAnalyticalMarkup.Retrieval;
using Platform.Products.LegacyRussian.FacetCuts.Retrieval;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using Core.Contracts.Http;
using Core.Storage.EntityFrameworkCore;
using AutoMapper;
using Core.Storage.EntityFrameworkCore.Http;
using Core.TextTransformation.QueryTranslation;
using Platform.Products.Storage.Facets.Kkts;
using Platform.Products.Storage.Facets.Inns;
using Platform.Products.Storage.Queries;
using Platform.Products.Storage.Facets;
using System.Text.RegularExpressions;
using Platform.Products.Storage.Facets.Cuts;
using Platform.Products.Storage.Facets.Tags;
using Platform.Products.Storage.Facets.Words;

namespace Platform.Products.LegacyRussian.Facets.Retrieval;

public class FacetsRetriever
{
    private readonly ProductDbContext _dbContext;
    private readonly IMapper _mapper;
    private readonly CutRetriever _cutRetriever;
    private readonly FacetCutRetriever _facetCutRetriever;
    private readonly FacetAnalyticalMarkupRetriever _analyticalMarkupRetriever;

    public FacetsRetriever(
        ProductDbContext dbContext,
        IMapper mapper,
        CutRetriever cutRetriever,
        FacetCutRetriever facetCutRetriever,
        FacetAnalyticalMarkupRetriever analyticalMarkupRetriever)
    {
        _dbContext = dbContext;
        _mapper = mapper;
        _cutRetriever = cutRetriever;
        _facetCutRetriever = facetCutRetriever;
        _analyticalMarkupRetriever = analyticalMarkupRetriever;
    }

    /// <summary>
    /// Loads one non-deleted facet with its tags and brand, returning null when no row matches.
    /// Unlike GetQueryable, this query is tracked by the context.
    /// </summary>
    public async Task<Storage.Facets.Facet?> Get(Guid id, CancellationToken ct = default)
    {
        var query = _dbContext
            .Facets
            .NotDeleted()
            .Include(o => o.FacetTags)
                .ThenInclude(o => o.Tag)
            .Include(x => x.Brand)
            .Where(o => o.Id == id);
        return await query.FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// Groups every matching row under one constant key so the database returns a single count row.
    /// When nothing matches there is no group, so the list is empty and the result falls back to 0.
    /// </summary>
    public async Task<uint> Count(GetFacetsRequest pageRequest, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        var query = GetQueryable(pageRequest)
            .GroupBy(f => true)
            .Select(f => new { Count = f.Count() });
        var result = await query.ToListAsync(ct);
        return (uint)(result.FirstOrDefault()?.Count ?? 0);
    }

    /// <summary>
    /// Sorting and paging are applied in the database before any rows load. Every row on the page
    /// is loaded and enriched before the first item is yielded.
    /// </summary>
    public async IAsyncEnumerable<Facet> GetPage(
        GetFacetsPageRequest pageRequest,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct = default)
    {
        var query = GetQueryable(pageRequest)
            .SortWithOptions(pageRequest)
            .PageWithOptions(pageRequest);
        var facets = await GetFacets(query, ct);
        
        // One materialized sequence goes to both enrichers and is then yielded, so the values they
        // set on each mapped result appear in the output.
        var icFacets = facets.ToImmutableArray();
        
        // Cuts are set before analytical markup, but neither step reads what the other writes.
        if (pageRequest.IncludeCuts)
        {
            await SetCuts(icFacets, ct);
        }
        
        if (pageRequest.IncludeAnalyticalMarkup)
        {
            await SetAnalyticalMarkup(icFacets, ct);
        }
        
        foreach (var facet in icFacets)
        {
            yield return facet.r;
        }
    }

    /// <summary>
    /// Uses the same filters and sort as GetPage with no paging, and returns the stored entities
    /// rather than the mapped models. Their tag collections are filled by GetFacets.
    /// </summary>
    public async Task<IEnumerable<Platform.Products.Storage.Facets.Facet>> GetAll(GetFacetsRequest pageRequest, CancellationToken ct = default)
    {
        var query = GetQueryable(pageRequest)
            .SortWithOptions(pageRequest);
        return (await GetFacets(query, ct)).Select(f => f.f).ToImmutableArray();
    }

    /// <summary>
    /// The query is deferred, so any database error surfaces at ToListAsync inside the try. After
    /// loading, SetTagsInFacets replaces each entity's tags from a separate query, and only then is
    /// each entity mapped. Mapping therefore sees those tags.
    /// </summary>
    private async Task<IEnumerable<(Platform.Products.Storage.Facets.Facet f, Facet r)>> GetFacets(IQueryable<Platform.Products.Storage.Facets.Facet> query, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        try
        {
            var queryResult = await query.Include(x => x.Brand).ToListAsync(ct);
            await SetTagsInFacets(queryResult, ct);
            return queryResult
                .Select(r =>
                {
                    var res = _mapper.Map<Facet>(r);
                    return (r, res);
                })
                .ToImmutableArray();
        }
        catch (PostgresException p)
        {
            // By operator precedence, the test is SQLSTATE 42601 (syntax error) and either the
            // gettoken_query routine or the tsquery.c source file. That means PostgreSQL rejected
            // the text-search query built from NameQuery, and the page is returned empty instead
            // of failing.
            if (p.Data.Contains("SqlState") && (string)p.Data["SqlState"]! == "42601" &&
                (p.Data.Contains("Routine") && (string)p.Data["Routine"]! == "gettoken_query" || p.File == "tsquery.c"))
            {
                return Array.Empty<(Platform.Products.Storage.Facets.Facet f, Facet r)>();
            }
            
            throw;
        }
    }

    /// <summary>
    /// Starts from untracked, non-deleted facets with their brand. Each request field adds a Where
    /// clause only when it is set, so all active filters combine with AND.
    /// </summary>
    private IQueryable<Platform.Products.Storage.Facets.Facet> GetQueryable(GetFacetsRequest pageRequest)
    {
        var query = _dbContext
            .Facets
            .AsNoTracking()
            .AsQueryable()
            .Include(x => x.Brand)
            .NotDeleted();

        if (!string.IsNullOrWhiteSpace(pageRequest.Name))
        {
            // The SQL pattern from the builder has its surrounding single quotes trimmed so it can
            // be passed as a plain regex pattern. The Npgsql provider turns the case-insensitive
            // Regex.IsMatch into a database regex match.
            var pattern = FacetNameSearchRegexBuilder.BuildSql(pageRequest.Name, pageRequest.ShouldTransposeLetters).Trim('\'');
            query = query.Where(f => Regex.IsMatch(f.Name, pattern, RegexOptions.IgnoreCase));
        }

        // A facet passes when at least one of its cut links is in the list. A null or empty list
        // adds no filter.
        if (pageRequest.CutIds?.Any() ?? false)
        {
            query = query
                .Where(f => _dbContext.FacetCuts.Any(fc => fc.FacetId == f.Id && pageRequest.CutIds.Contains(fc.CutId)));
        }
        
        if (pageRequest.WordIds?.Any() ?? false)
        {
            query = query
                .Where(f => _dbContext.FacetWords.Any(fw => fw.FacetId == f.Id && pageRequest.WordIds.Contains(fw.WordId)));
        }

        if (pageRequest.AnalyticalMarkupStatus != null)
        {
            // Both sides are cast to int? so the enum comparison can be translated to SQL.
            query = query.Where(f => (int?)f.AnalyticalMarkup.Status == (int?)pageRequest.AnalyticalMarkupStatus);
        }
        // The bound is inclusive despite the name. For example, 50 keeps a facet at exactly 50
        // percent, and so does the upper bound below.
        if (pageRequest.MarkedUpByCutsPercentMoreThan != null)
        {
            query = query
                .Where(f => f.MarkedUpByCutsPercent >= pageRequest.MarkedUpByCutsPercentMoreThan);
        }
        if (pageRequest.MarkedUpByCutsPercentLessThan != null)
        {
            query = query.Where(f => f.MarkedUpByCutsPercent <= pageRequest.MarkedUpByCutsPercentLessThan);
        }
        
        // Null means no filter, but an empty list matches no facet at all.
        if (pageRequest.Ids != null)
        {
            query = query.Where(o => pageRequest.Ids.Contains(o.Id));
        }
        
        if (pageRequest.Inns != null)
        {
            query = query.Where(o => o.Inns.Any(c => pageRequest.Inns.Contains(c.Inn)));
        }
        
        if (pageRequest.KktRegIds != null)
        {
            query = query.Where(o => o.Kkts.Any(k => pageRequest.KktRegIds.Contains(k.KktRegId)));
        }
        
        if (pageRequest.RetailerIds != null)
        {
            query = query.Where(o => pageRequest.RetailerIds.Contains(o.RetailerId));
        }
        
        if (pageRequest.IncludeProperties != null)
        {
            query = query.WhereIncludedProperties(pageRequest.IncludeProperties);
        }
        
        if (pageRequest.ExcludeProperties != null)
        {
            query = query.WhereExcludedProperties(pageRequest.ExcludeProperties);
        }
        
        // The marker text is compared after trimming and lower-casing and is never used as a tag
        // name. Each real tag adds its own Where, so a facet must carry every listed tag. A facet
        // with no tags passes all of them when the marker is present. For example, ["A","B","без
        // тегов"] keeps facets tagged with both A and B, plus untagged ones. The marker alone adds
        // no filter.
        if (pageRequest.IncludeTags != null)
        {
            var hasWithoutTags = pageRequest.IncludeTags.Any(x => x.Trim().ToLowerInvariant() == "без тегов");
            var requestTags = pageRequest.IncludeTags.Where(x => x.Trim().ToLowerInvariant() != "без тегов");
            foreach (var pageQueryIncludeTag in requestTags)
            {
                // Allow no tags or at least one tag in request
                query = query.Where(o => o.FacetTags.Any(t => t.Tag.Name == pageQueryIncludeTag) || !o.FacetTags.Any() && hasWithoutTags);
            }
        }

        // Drops facets carrying any listed tag. The marker additionally drops facets that have no
        // tags.
        if (pageRequest.ExcludeTags != null)
        {
            var hasWithoutTags = pageRequest.ExcludeTags.Any(x => x.Trim().ToLowerInvariant() == "без тегов");
            var requestTags = pageRequest.ExcludeTags.Where(x => x.Trim().ToLowerInvariant() != "без тегов");
            foreach (var pageQueryExcludeTag in requestTags)
            {
                query = query.Where(o => o.FacetTags.All(t => t.Tag.Name != pageQueryExcludeTag));
            }
            if (hasWithoutTags)
            {
                query = query.Where(x => x.FacetTags.Any());
            }
        }
        
        // Translates the user query into tsquery text and matches it against the stored NameTsv
        // using the russian_nostop configuration. With ShouldTransposeLetters set, the transposing
        // translator is used instead. Syntax errors from this query are caught in GetFacets.
        if (!string.IsNullOrWhiteSpace(pageRequest.NameQuery))
        {
            var translatedNameQuery = pageRequest.ShouldTransposeLetters
                ? CyrillicToLatinTransposingTsQueryTranslator.Translate(pageRequest.NameQuery)
                : CustomTsQueryTranslator.Translate(pageRequest.NameQuery);
            query = query.Where(o => o.NameTsv.Matches(EF.Functions.ToTsQuery("russian_nostop", translatedNameQuery)));
        }
        
        if (!string.IsNullOrWhiteSpace(pageRequest.Barcode))
        {
            // Case-insensitive substring match: the barcode text may appear anywhere in the stored
            // value.
            query = query.Where(o => EF.Functions.ILike(o.Barcode, $"%{pageRequest.Barcode}%"));
        }
        
        // Brand filtering runs only for a non-empty list. A BrandMode other than Include or
        // Exclude adds nothing.
        if (pageRequest.BrandNames != null && pageRequest.BrandNames.Any())
        {
            var hasWithoutBrand = pageRequest.BrandNames.Any(x => x.Trim().ToLowerInvariant() == "без бренда");
            var realRequestBrands = pageRequest.BrandNames.Where(x => x.Trim().ToLowerInvariant() != "без бренда");
            switch (pageRequest.BrandMode)
            {
                case BrandMode.Include:
                    // Keeps facets whose brand name is listed, plus brandless facets when the
                    // marker is present.
                    query = query.Where(o => realRequestBrands.Contains(o.Brand.Name) || o.BrandId == null && hasWithoutBrand);
                    break;
                case BrandMode.Exclude:
                    query = query.Where(o => !realRequestBrands.Contains(o.Brand.Name));
                    // The marker in exclude mode removes brandless facets.
                    if (hasWithoutBrand)
                    {
                        query = query.Where(x => x.BrandId != null);
                    }
                    break;
            }
        }
        
        // Both creation-date bounds are inclusive.
        if (pageRequest.CreatedAtFrom.HasValue)
        {
            query = query.Where(o => o.CreatedAt >= pageRequest.CreatedAtFrom.Value);
        }
        
        if (pageRequest.CreatedAtTo.HasValue)
        {
            query = query.Where(o => o.CreatedAt <= pageRequest.CreatedAtTo.Value);
        }

        if (pageRequest.FirstPublisherId != null)
        {
            query = query.Where(x => x.FirstPublisherId == pageRequest.FirstPublisherId);
        }
        
        // Markup flags are applied last, on top of all other filters.
        query = AddMarkupFilter(query, pageRequest);

        return query;
    }
    
    /// <summary>
    /// Loads the tags for all given facets in a single query, then assigns each facet its matching
    /// subset. A facet with no tags gets an empty list, replacing whatever collection it held
    /// before.
    /// </summary>
    private async Task SetTagsInFacets(IEnumerable<Platform.Products.Storage.Facets.Facet> facets, CancellationToken ct)
    {
        var facetIds = facets.Select(x => x.Id).ToArray();
        var facetTags = await _dbContext.FacetTags
            .Include(x => x.Tag)
            .Where(x => facetIds.Contains(x.FacetId))
            .ToListAsync(ct);

        foreach (var facet in facets)
        {
            facet.FacetTags = facetTags
                .Where(x => x.FacetId == facet.Id)
                .ToImmutableList();
        }
    }
    
    /// <summary>
    /// Runs three passes over a non-empty page; an empty page leaves Cuts, SuggestedCuts and
    /// NameWordParts exactly as mapped. The splitter regex is built once and reused to break names
    /// into non-empty parts in every pass.
    /// </summary>
    private async Task SetCuts(IEnumerable<(Platform.Products.Storage.Facets.Facet f, Facet r)> facets, CancellationToken ct)
    {
        var nameSplittingRegex = FacetNameSearchRegexBuilder.BuildRegex("^^*", false);
        if (facets.Any())
        {
            var icFacets = facets.ToImmutableArray();
            // Fetches the facet-to-cut links for the whole page in one call. It then loads each
            // linked cut once into a dictionary keyed by cut id.
            var facetCuts = await _facetCutRetriever
                .Enumerate(icFacets.Select(f => f.f.Id), ct)
                .ToListAsync(cancellationToken: ct);
            var facetIdToCutsMap = facetCuts
                .GroupBy(fc => fc.FacetId)
                .ToDictionary(fc => fc.Key, cuts => cuts.Select(fc => fc.CutId).ToImmutableArray());
            var cutsMap = await _cutRetriever.Enumerate(facetIdToCutsMap.Values.SelectMany(f => f), null, null, ct)
                .ToDictionaryAsync(c => c.Id, c => c, cancellationToken: ct);
            foreach (var facet in icFacets)
            {
                // A facet with no links gets an empty Cuts array. A facet whose linked cuts are
                // all missing from the map keeps its mapped Cuts unchanged.
                if (!facetIdToCutsMap.TryGetValue(facet.f.Id, out var cutIds))
                {
                    facet.r.Cuts = ImmutableArray<FacetCut>.Empty;
                    continue;
                }
                var cuts = new List<Cut>();
                foreach (var cutId in cutIds)
                {
                    if (cutsMap.TryGetValue(cutId, out var cut))
                    {
                        cuts.Add(cut);
                    }
                }
                if (cuts.Any())
                {
                    facet.r.Cuts = cuts.Select(c => new FacetCut(c,
                            nameSplittingRegex.Split(c.Name)
                                .Where(w => w != string.Empty)))
                        .ToImmutableArray();
                }
            }
            
            // Suggestions are drawn from cuts enumerated with only the InProcess status argument,
            // not from the page's links. Each cut name becomes a regex, so matching costs one
            // regex check per cut per facet. A facet with no match keeps its mapped SuggestedCuts.
            var cutRegexNamesToCuts = (await _cutRetriever.Enumerate(null, null, CutStatus.InProcess, ct).ToListAsync(ct))
                .Select(c => (FacetNameSearchRegexBuilder.BuildRegex($"^^{c.Name}*", false), c))
                .ToImmutableArray();
            foreach (var facet in icFacets)
            {
                var matchedSuggestedCuts = new List<Cut>();
                foreach (var (regex, cut) in cutRegexNamesToCuts)
                {
                    if (regex.IsMatch(facet.f.Name))
                    {
                        matchedSuggestedCuts.Add(cut);
                    }
                }
                if (matchedSuggestedCuts.Any())
                {
                    facet.r.SuggestedCuts = matchedSuggestedCuts.Select(c => new FacetCut(c, nameSplittingRegex.Split(c.Name).Where(w => w != string.Empty))).ToImmutableArray();
                }
            }
            
            // Every facet on the page gets its name split into word parts, whether or not it has
            // cuts.
            foreach (var facet in icFacets)
            {
                facet.r.NameWordParts = nameSplittingRegex.Split(facet.f.Name).Where(w => w != string.Empty).ToImmutableArray();
            }
        }
    }
    
    /// <summary>
    /// Fetches markup for all facet ids in one call, keyed by FacetId; a duplicate FacetId would
    /// make the dictionary build throw. A facet with no stored markup gets a NotMarkedUp record
    /// whose Id and FacetId both equal the facet id, stamped with the facet's UpdatedAt.
    /// </summary>
    private async Task SetAnalyticalMarkup(IEnumerable<(Platform.Products.Storage.Facets.Facet f, Facet r)> facets, CancellationToken ct)
    {
        if (!facets.Any())
        {
            return;
        }

        var facetIds = facets.Select(f => f.f.Id);
        var facetAnalyticalMarkups = await _analyticalMarkupRetriever.Enumerate(facetIds, ct).ToDictionaryAsync(fam => fam.FacetId, fam => fam, cancellationToken: ct);

        foreach (var facet in facets)
        {
            if (facetAnalyticalMarkups.TryGetValue(facet.f.Id, out var fam))
            {
                facet.r.AnalyticalMarkup = fam;
            }
            else
            {
                facet.r.AnalyticalMarkup = new Platform.Products.LegacyRussian.FacetAnalyticalMarkup.Retrieval.FacetAnalyticalMarkup
                {
                    Id = facet.f.Id,
                    FacetId = facet.f.Id,
                    Status = Platform.Products.LegacyRussian.FacetAnalyticalMarkup.Retrieval.FacetAnalyticalMarkupStatus.NotMarkedUp,
                    UpdatedAt = facet.f.UpdatedAt
                };
            }
        }
    }

    /// <summary>
    /// Here, markup means tags, a brand and properties. Properties count as empty when they are
    /// null or "{}".
    /// </summary>
    private static IQueryable<Platform.Products.Storage.Facets.Facet> AddMarkupFilter(IQueryable<Platform.Products.Storage.Facets.Facet> query, GetFacetsRequest pageRequest)
    {
        if (pageRequest.HasMarkup != null)
        {
            query = query.Include(x => x.FacetTags);
            // None requires all three to be empty, Some requires at least one, and All requires
            // all three. For example, a facet with a brand but no tags and "{}" properties passes
            // only Some.
            switch (pageRequest.HasMarkup.Value)
            {
                case HasMarkupType.None:
                    query = query.Where(x => x.FacetTags.Count == 0 && x.BrandId == null && (x.Properties == "{}" || x.Properties == null));
                    break;
                case HasMarkupType.Some:
                    query = query.Where(x => x.FacetTags.Count > 0 || x.BrandId != null || (x.Properties != "{}" && x.Properties != null));
                    break;
                case HasMarkupType.All:
                    query = query.Where(x => x.FacetTags.Count > 0 && x.BrandId != null && (x.Properties != "{}" && x.Properties != null));
                    break;
            }
        }
        // HasTags, HasBrand and HasProperties each narrow the result on their own and combine with
        // HasMarkup by AND.
        if (pageRequest.HasTags != null)
        {
            query = query.Include(x => x.FacetTags);
            query = pageRequest.HasTags.Value
                ? query.Where(x => x.FacetTags.Count > 0)
                : query.Where(x => x.FacetTags.Count == 0);
        }
        if (pageRequest.HasBrand != null)
        {
            query = pageRequest.HasBrand.Value
                ? query.Where(x => x.BrandId != null)
                : query.Where(x => x.BrandId == null);
        }
        if (pageRequest.HasProperties != null)
        {
            query = pageRequest.HasProperties.Value
                ? query.Where(x => x.Properties != "{}" && x.Properties != null)
                : query.Where(x => x.Properties == "{}" || x.Properties == null);
        }
        return query;
    }

    /// <summary>
    /// Returns the KKT registration ids of one facet, paged by the request. A non-blank RegId keeps
    /// only ids that start with it, ignoring case.
    /// </summary>
    public async Task<IPageableReadOnlyCollection<string>> GetKkts(Guid facetId, GetFacetsKktsPageRequest request, CancellationToken ct)
    {
        var kktsQuery = _dbContext
            .FacetKkts
            .AsQueryable()
            .Where(k => k.FacetId == facetId);

        if (!string.IsNullOrWhiteSpace(request.RegId))
        {
            kktsQuery = kktsQuery.Where(k => EF.Functions.ILike(k.KktRegId, $"{request.RegId}%"));
        }
        
        return await kktsQuery
            .Select(k => k.KktRegId)
            .ToPageableReadOnlyCollectionAsync(request, ct);
    }

    /// <summary>
    /// Works the same way as GetKkts but for the facet's INNs: an optional case-insensitive prefix
    /// filter, then paging.
    /// </summary>
    public async Task<IPageableReadOnlyCollection<string>> GetInns(Guid facetId, GetFacetsInnsPageRequest request, CancellationToken ct)
    {
        var innsQuery = _dbContext
            .FacetInn
            .AsQueryable()
            .Where(i => i.FacetId == facetId);

        if (!string.IsNullOrWhiteSpace(request.Inn))
        {
            innsQuery = innsQuery.Where(i => EF.Functions.ILike(i.Inn, $"{request.Inn}%"));
        }
        
        return await innsQuery
            .Select(x => x.Inn)
            .ToPageableReadOnlyCollectionAsync(request, ct);
    }
}
