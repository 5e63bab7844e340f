/*
 * Soft-deletes tags by id. Tags not yet deleted get DeletedAt and UpdatedAt set, and the result
 * counts requested ids against affected ones.
 */
using Core.Contracts.Http;
using Microsoft.EntityFrameworkCore;
using Core.Storage.EntityFrameworkCore;
using Platform.Products.Storage;

namespace Platform.Products.LegacyRussian.Tags.Deletion;

public class TagDeleter
{
    private readonly ProductDbContext _dbContext;

    public TagDeleter(ProductDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<TotalAndAffectedCountDto> Delete(IEnumerable<Guid> ids)
    {
        var tags = await _dbContext.Tags
            .NotDeleted()
            .Where(t => ids.Contains(t.Id))
            .ToListAsync();

        // TotalCount counts the ids as given, including duplicates and unknown ids. For example,
        // [a, a, b] with b already deleted gives 3 and 1.
        var result = new TotalAndAffectedCountDto
        {
            TotalCount = (uint) ids.Count(),
            AffectedCount = (uint) tags.Count()
        };

        foreach (var tag in tags)
        {
            tag.DeletedAt = tag.UpdatedAt = DateTime.UtcNow;
        }

        try
        {
            await _dbContext.SaveChangesAsync();
        }
        catch (DbUpdateException)
        {
            // A failed save is not rethrown; the caller sees AffectedCount 0 instead.
            result.AffectedCount = 0;
        }

        return result;
    }
}
