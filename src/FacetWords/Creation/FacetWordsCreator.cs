/*
 * Links a facet to the words in its name. The name is split into words, the words are passed to
 * WordCreator.BatchCreate, a facet_word row is inserted for each word it returns, and the facet
 * counts of those words are then incremented through WordUpdater. The Dapper statements run on a
 * connection taken from the EF context's database facade.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using Platform.Products.LegacyRussian.Words.Creation;
using Platform.Products.Storage;
using Platform.Products.LegacyRussian.Words.Updating;

namespace Platform.Products.LegacyRussian.FacetWords.Creation;

public class FacetWordsCreator
{
    private readonly ProductDbContext _dbContext;
    private readonly FacetWordsExtractor _extractor;
    private readonly WordCreator _wordCreator;
    private readonly WordUpdater _wordUpdater;

    public FacetWordsCreator(
        ProductDbContext dbContext,
        FacetWordsExtractor extractor,
        WordCreator wordCreator,
        WordUpdater wordUpdater
    )
    {
        _dbContext = dbContext;
        _extractor = extractor;
        _wordCreator = wordCreator;
        _wordUpdater = wordUpdater;
    }

    public async Task CreateForFacetName(Guid facetId, string normalizedFacetName)
    {
        var words = _extractor.Extract(normalizedFacetName);

        var createdWords = await _wordCreator.BatchCreate(words).ToListAsync();

        var connection = await _dbContext.Database.GetOpenConnectionAsync();

        foreach (var word in createdWords)
        {
            // ON CONFLICT DO NOTHING lets a facet/word pair that already exists pass without an
            // error, and created_at comes from the database clock in UTC.
            await connection.ExecuteAsync(
                "INSERT INTO facet_word (facet_id, word_id, created_at) VALUES (@FacetId, @WordId, now() at time zone 'utc') ON CONFLICT DO NOTHING",
                new { FacetId = facetId, WordId = word.Id }
            );
        }

        await _wordUpdater.BatchIncrementFacetCounts(createdWords.Select(w => w.Id));
    }
}
