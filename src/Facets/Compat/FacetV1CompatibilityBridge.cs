/*
 * Keeps the campaign store's brands, tags and facets in line with the product store. EnsureBrand
 * and EnsureTag look an entry up by name in the campaign store and insert one with the given id
 * only when none exists, saving at once. EnsureFacet reads one facet from the product store, finds
 * every campaign facet with the same name, and for each copies the brand, syncs the tag links and
 * copies the properties, using the two ensure methods on the way and saving once at the end.
 */
using System.Collections.Immutable;
using Campaign.Storage;
using Microsoft.EntityFrameworkCore;
using Platform.Products.Storage;

namespace Platform.Products.LegacyRussian.Facets.Compat;

public sealed class FacetV1CompatibilityBridge(
    CampaignDbContext dbContext, 
    ProductDbContext facetsDbContext)
{
    public async Task<Brand> EnsureBrand(Guid id, string name)
    {
        // SingleOrDefaultAsync throws if two brands share the name; an existing row keeps its own
        // id, which may differ from the given one.
        var result = await dbContext.Brands.AsQueryable().SingleOrDefaultAsync(
            b => b.Name == name);

        if (result is null)
        {
            var time = DateTime.UtcNow;
            
            var newEntry = new Brand
            {
                Id = id,
                CreatedAt = time,
                UpdatedAt = time,
                Name = name
            };

            await dbContext.Brands.AddAsync(newEntry);
            await dbContext.SaveChangesAsync();

            return newEntry;
        }
        
        return result;
    }

    public async Task<Tag> EnsureTag(Guid id, string name)
    {
        var result = await dbContext.Tags.AsQueryable().SingleOrDefaultAsync(
            t => t.Name == name);
            
        if (result is null)
        {
            // Unlike a new brand, a new tag gets no UpdatedAt here.
            var newEntry = new Tag()
            {
                Id = id,
                CreatedAt = DateTime.UtcNow,
                Name = name
            };

            await dbContext.Tags.AddAsync(newEntry);
            await dbContext.SaveChangesAsync();

            return newEntry;
        }

        return result;
    }

    public async Task EnsureFacet(Guid id)
    {
        var newFacet = await facetsDbContext.Facets
            .AsNoTracking()
            .Include(f => f.FacetTags).ThenInclude(ft => ft.Tag)
            .Include(f => f.Brand)
            .SingleOrDefaultAsync(f => f.Id == id);

        // Matches by name, not id, so one product facet can update several campaign facets.
        var facets = await dbContext.Facets
            .Include(f => f.FacetTags).ThenInclude(ft => ft.Tag)
            .Include(f => f.Brand)
            .Where(f => f.Name == newFacet!.Name)
            .ToListAsync();
        
        if (facets is null)
        {
            throw new InvalidOperationException(
                $"Old facet does not exists: `{newFacet!.Name}`.");
        }

        foreach (var facet in facets)
        {
            if (newFacet!.Brand is not null)
            {
                var brandEntry = await EnsureBrand(newFacet.Brand.Id, newFacet.Brand.Name);
                
                facet.BrandId = brandEntry.Id;
                facet.UpdatedAt = DateTime.UtcNow;
            }
            else
            {
                // A product facet with no brand clears the campaign facet's brand.
                facet.BrandId = null;
                facet.UpdatedAt = DateTime.UtcNow;
            }
            
            // If the product facet has no tags, the campaign facet's tag links are left as they
            // are.
            if(newFacet!.FacetTags?.Any() == true)
            {
                var tags = newFacet.FacetTags
                    .Select(ft => ft.Tag)
                    .ToImmutableArray();

                var tagEntryIds = new List<Guid>();
                foreach (var tag in tags)
                {
                    // The ensured entry's id, not the product tag's id, is used for links, since a
                    // same-named tag may already exist there with another id.
                    var tagEntry = await EnsureTag(tag.Id, tag.Name);
                    tagEntryIds.Add(tagEntry.Id);

                    if (facet.FacetTags.All(ft => ft.TagId != tagEntry.Id))
                    {
                        await dbContext.FacetTags.AddAsync(
                            new()
                            {
                                FacetId = facet.Id,
                                TagId = tagEntry.Id,
                                CreatedAt = DateTime.UtcNow
                            });
                        
                        facet.UpdatedAt = DateTime.UtcNow;
                    }
                }

                // Removing leftovers.
                var tagEntries = facet.FacetTags
                    .Where(ft => !tagEntryIds.Contains(ft.TagId));

                // Example: links to A and B, product tags B and C: a link to C is added, A's is
                // removed, B's is kept.
                dbContext.FacetTags.RemoveRange(tagEntries);
            }

            if (newFacet.Properties is not null)
            {
                facet.Properties = newFacet.Properties;
                facet.UpdatedAt = DateTime.UtcNow;
            }
        }
        
        // EnsureBrand and EnsureTag save this same context, so some of the changes above may
        // already be written before this call.
        await dbContext.SaveChangesAsync();
    }
}
