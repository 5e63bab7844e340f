/*
 * Updates tags one at a time or in bulk on a shared database context. Each id is checked against
 * the request validator before the live tag is loaded, stamped with the current UTC time and
 * saved. A tag that is missing or marked deleted raises NotFoundException. The bulk path counts
 * successes and keeps going after a failure, then clears the context so the next save starts
 * clean.
 */
using Core.Contracts.Http;
using Core.Storage.EntityFrameworkCore;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Platform.Products.LegacyRussian.Tags.Retrieval;
using Platform.Products.Storage;

namespace Platform.Products.LegacyRussian.Tags.Updating;

public class TagUpdater
{
    private readonly ProductDbContext _dbContext;
    private readonly TagRetriever _retriever;
    private readonly ILogger<TagUpdater> _logger;

    public TagUpdater
    (
        ProductDbContext dbContext,
        TagRetriever retriever,
        ILogger<TagUpdater> logger
    )
    {
        _dbContext = dbContext;
        _retriever = retriever;
        _logger = logger;
    }

    public async Task Update(Guid id, UpdateTagRequest request)
    {
        // Validation runs before the load, so a bad name throws before the database read for the
        // tag.
        await new UpdateTagRequestValidator(id, _dbContext, _retriever)
            .ValidateAndThrowAsync(request);

        // Only live tags qualify, so updating a soft-deleted id reports not found.
        Storage.Tags.Tag? entity = await _dbContext.Tags
            .NotDeleted()
            .Where(t => t.Id == id)
            .SingleOrDefaultAsync();

        if (entity == null)
            throw new NotFoundException();

        // The timestamp is set even when Name is null, so an empty request still saves and bumps
        // UpdatedAt.
        entity.UpdatedAt = DateTime.UtcNow;

        if (request.Name != null)
            entity.Name = request.Name;

        await _dbContext.SaveChangesAsync();
    }

    public async Task<TotalAndAffectedCountDto> BulkUpdate(Guid[] ids, UpdateTagRequest request)
    {
        // Example: three ids where one is missing give TotalCount 3 and AffectedCount 2, with the
        // failure only logged.
        var result = new TotalAndAffectedCountDto
        {
            TotalCount = (uint) ids.Length,
        };

        foreach (Guid id in ids)
        {
            try
            {
                // BulkUpdateEntity does the same steps as Update, so each id is validated and
                // saved on its own.
                await BulkUpdateEntity(id, request);
                result.AffectedCount += 1;
            }
            catch (Exception exception)
            {
                // Any exception is caught, including validation and not-found errors, so one bad
                // id never stops the loop.
                _logger.LogError(exception, $"Failed to update tag id = `{id}`");
                // A failed save must not be retried by the next id's save.
                _dbContext.DetachAllEntities();
            }
        }

        return result;
    }

    private async Task BulkUpdateEntity(Guid id, UpdateTagRequest request)
    {
        await new UpdateTagRequestValidator(id, _dbContext, _retriever)
            .ValidateAndThrowAsync(request);

        Storage.Tags.Tag? entity = await _dbContext.Tags
            .NotDeleted()
            .Where(t => t.Id == id)
            .SingleOrDefaultAsync();

        if (entity == null)
            throw new NotFoundException();

        entity.UpdatedAt = DateTime.UtcNow;

        if (request.Name != null)
            entity.Name = request.Name;

        await _dbContext.SaveChangesAsync();
    }
}
