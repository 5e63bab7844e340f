/*
 * Adds words in bulk and yields their ids and names. Input shorter than two characters is dropped.
 * Each kept word gets an id from IdByNameGenerator and is inserted with a raw SQL statement on the
 * context's open connection. Nothing runs until the caller enumerates the result. All inserts
 * finish before the first pair is returned.
 */
using System.Collections.Immutable;
using System.Data.Common;
using Core.Storage.EntityFrameworkCore;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Platform.Products.Storage;
using Platform.Products.Storage.Words;

namespace Platform.Products.LegacyRussian.Words.Creation;

public class WordCreator
{
    private readonly ProductDbContext _dbContext;

    public WordCreator(ProductDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async IAsyncEnumerable<(Guid Id, string Name)> BatchCreate(IEnumerable<string> words)
    {
        // Example: ["a", "cat", "cat"] drops "a" and keeps two "cat" entities.
        ImmutableArray<Word> entities = words
            .Where(w => w.Length > 1)
            .Select(w => new Word()
            {
                Id = IdByNameGenerator.Generate(w),
                Name = w,
                CreatedAt = DateTime.UtcNow,
                FacetsCount = default,
            })
            .ToImmutableArray();

        DbConnection connection = await _dbContext.Database.GetOpenConnectionAsync();

        // Only Id and Name come from the entity. The database sets the creation time and a facets
        // count of zero, so the entity's CreatedAt is not stored.
        const string wordInsertSql =
            "INSERT INTO word (id, name, created_at, facets_count) VALUES (@Id, @Name, now() at time zone 'utc', 0) ON CONFLICT DO NOTHING";

        // A row that conflicts with an existing one is skipped without error, so a repeated word
        // inserts nothing new.
        foreach (Word entity in entities)
            await connection.ExecuteAsync(wordInsertSql, new { entity.Id, entity.Name });

        // Every kept word is yielded, even if its insert was skipped, so callers cannot tell new
        // words from existing ones.
        foreach (Word entity in entities)
            yield return (entity.Id, entity.Name);
    }
}
