/*
 * Replaces each facet's FirstPublisher name with the name held in the publisher database, ignoring
 * publishers whose DeletedAt is set. The single-facet overload leaves a facet untouched when no
 * live publisher matches. The batch overload clears FirstPublisher in that case and loads all
 * names in one query.
 */
using Core.Extensions;
using Platform.Publishers.Storage;
using Microsoft.EntityFrameworkCore;

namespace Platform.Products.LegacyRussian.Facets.Retrieval;

public class PublisherInfoEnricher
{
    private readonly PublisherDbContext _dbContext;

    public PublisherInfoEnricher(PublisherDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task MergeInto(Facet facet, CancellationToken ct = default)
    {
        Check.NotNull(facet, nameof(facet));

        if (facet.FirstPublisher is null)
        {
            return;
        }

        var name = await _dbContext.Publishers
            .AsQueryable()
            .Where(x => x.DeletedAt == null)
            .Where(x => x.Id == facet.FirstPublisher.Id)
            .Select(x => x.Name)
            .SingleOrDefaultAsync(ct);

        // A missing or deleted publisher leaves the existing FirstPublisher and its name as they
        // were.
        if (name is not null)
        {
            facet.FirstPublisher.Name = name;
        }
    }
    
    public async Task MergeInto(IEnumerable<Facet> facets, CancellationToken ct = default)
    {
        Check.NotNull(facets, nameof(facets));

        // This sequence is lazy and is enumerated once for the query and again in the loop. So
        // facets must yield the same objects each time, or the updates are lost.
        var facetsWithPublishers = facets
            .Where(x => x.FirstPublisher is not null);

        var publisherIds = facetsWithPublishers.Select(x => x.FirstPublisher.Id);

        var dict = await _dbContext.Publishers
            .AsQueryable()
            .Where(x => x.DeletedAt == null)
            .Where(x => publisherIds.Contains(x.Id))
            .Select(x => new
            {
                x.Id,
                x.Name
            })
            .ToDictionaryAsync(tuple => tuple.Id, ct);
        
        foreach (var facet in facetsWithPublishers)
        {
            if (!dict.ContainsKey(facet.FirstPublisher.Id))
            {
                facet.FirstPublisher = null;
            }
            else
            {
                facet.FirstPublisher.Name = dict[facet.FirstPublisher.Id].Name;
            }
        }
    }
}
