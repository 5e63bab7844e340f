/*
 * Suggests tags whose names start with the typed text, sorted and paged as the request asks. A
 * reserved "без тегов" pseudo-entry is added when the text could be the start of that label.
 */
using System.Collections.Immutable;
using Core.Contracts.Http;
using Microsoft.EntityFrameworkCore;
using Core.Storage.EntityFrameworkCore.Http;
using Platform.Products.Storage;

namespace Platform.Products.LegacyRussian.Facets.TagsManagement;

public class FacetTagsRetriever
{
    private readonly ProductDbContext _dbContext;

    public FacetTagsRetriever(ProductDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<PageableReadOnlyCollection<IdNameDto>> GetSuggestions(
        GetFacetTagsSuggestionsRequest request,
        CancellationToken ct = default)
    {
        // Blank input runs no query: Items is null rather than empty, and TotalCount is 0.
        if (string.IsNullOrWhiteSpace(request.Name))
            return new PageableReadOnlyCollection<IdNameDto>
            {
                Items = null,
                TotalCount = 0,
            };

        // The trimmed, lowercased name is written back into the request, so the caller sees the
        // changed value. The label check below relies on this lowercase form, for example "Без"
        // becomes "без" and matches.
        request.Name = request.Name.Trim().ToLowerInvariant();

        var tags = (PageableReadOnlyCollection<IdNameDto>) await _dbContext.Tags
            .AsQueryable()
            .Where(o => EF.Functions.ILike(o.Name, $"{request.Name}%"))
            .SortWithOptions(request)
            .Select(o => new IdNameDto
            {
                Id = o.Id,
                Name = o.Name,
            })
            .ToPageableReadOnlyCollectionAsync(request, ct);

        // When the query is a prefix of the "без тегов" label, a pseudo-entry with Guid.Empty id
        // is put first on the first page. TotalCount grows by one to match.
        if ("без тегов".StartsWith(request.Name))
        {
            // Page is zero-based, so the first page can hold one item more than the page size.
            if (request.Page == 0)
                tags.Items = tags.Items.Prepend(new()
                    {
                        Id = Guid.Empty,
                        Name = "без тегов",
                    })
                    .ToImmutableArray();

            tags.TotalCount++;
        }

        return tags;
    }
}
