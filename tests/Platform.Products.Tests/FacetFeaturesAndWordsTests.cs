/*
 * Integration tests for facet features and for the words taken from facet names, using one
 * ProductsFixture shared by the class. Features are created through FacetFeatureCreator and read
 * through FacetFeaturesRetriever. Words are written by FacetWordsCreator and read straight from
 * ProductDbContext.
 */
using Core.Contracts.Http;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Platform.Products.LegacyRussian.FacetFeatures.Creation;
using Platform.Products.LegacyRussian.FacetFeatures.Retrieval;
using Platform.Products.LegacyRussian.FacetWords.Creation;
using Platform.Products.Storage;
using Xunit;
using StorageFacet = Platform.Products.Storage.Facets.Facet;

namespace Platform.Products.Tests;

public class FacetFeaturesAndWordsTests(ProductsFixture<FacetFeaturesAndWordsTests> fixture) : IClassFixture<ProductsFixture<FacetFeaturesAndWordsTests>>
{
    private Task<Guid> Feature(string name) =>
        fixture.Run<FacetFeatureCreator, Guid>(c => c.Create(new CreateFacetFeatureRequest { Name = name }));

    private Task<List<string>> Suggestions(string name, uint? page = null, uint? count = null) =>
        fixture.Run<FacetFeaturesRetriever, List<string>>(r => r.EnumerateSuggestions(name, page, count).Select(f => f.Name).ToListAsync().AsTask());

    [Fact]
    public async Task Feature_is_created_suggested_counted_and_read()
    {
        // Padded, capitalised input is stored trimmed and lower-cased, and the id is derived from
        // that name. Two features start with об; page 1 of size 1 returns the second by name, and
        // Count sees both.
        var id = await Feature(" Обезжиренный ");
        await Feature("обжаренный");
        await Feature("сладкий");

        Assert.Equal(IdByNameGenerator.Generate("обезжиренный"), id);
        Assert.Equal(["обжаренный"], await Suggestions("об", 1, 1));
        Assert.Equal(2u, await fixture.Run<FacetFeaturesRetriever, uint>(r => r.Count("об")));
        Assert.Equal("обезжиренный", (await fixture.Run<FacetFeaturesRetriever, FacetFeature>(r => r.Get(id))).Name);
        await Assert.ThrowsAsync<NotFoundException>(() => fixture.Run<FacetFeaturesRetriever, FacetFeature>(r => r.Get(Guid.NewGuid())));
    }

    [Fact]
    public async Task Facet_name_words_are_stored_linked_and_counted()
    {
        var (milk, kefir) = (await fixture.AddFacets(
            new StorageFacet { Name = "Молоко Домик в деревне" },
            new StorageFacet { Name = "Кефир Домик" })) switch { var ids => (ids[0], ids[1]) };

        // Words are counted per facet, so the word shared by both names gets 2. The one-letter
        // word is not linked to the first facet.
        await fixture.Run<FacetWordsCreator>(c => c.CreateForFacetName(milk, "молоко домик в деревне"));
        await fixture.Run<FacetWordsCreator>(c => c.CreateForFacetName(kefir, "кефир домик"));

        Assert.Equal([("деревне", 1u), ("домик", 2u), ("кефир", 1u), ("молоко", 1u)], await Words("молоко", "домик", "деревне", "кефир"));
        Assert.Equal(["деревне", "домик", "молоко"], await LinkedWords(milk));
    }

    [Fact]
    public async Task Bad_feature_names_give_the_validators_codes()
    {
        await Feature("копчёный");

        // Distinct collapses repeated codes for one field. For features, 256 characters is too
        // long.
        async Task<string[]> Codes(string name) =>
            (await Assert.ThrowsAsync<ValidationException>(() => Feature(name))).Errors.Select(e => e.ErrorMessage).Distinct().ToArray();

        Assert.Equal(["missing"], await Codes(null));
        Assert.Equal(["tooShort"], await Codes("к"));
        Assert.Equal(["tooLong"], await Codes(new string('к', 256)));
        Assert.Equal(["duplicate"], await Codes(" КОПЧЁНЫЙ "));
    }

    /// <summary>
    /// Tuple literals cannot appear in an expression tree, so the rows are loaded first and turned
    /// into tuples in memory.
    /// </summary>
    private Task<List<(string, uint)>> Words(params string[] names) => fixture.Run<ProductDbContext, List<(string, uint)>>(async db =>
        (await db.Words.Where(w => names.Contains(w.Name)).OrderBy(w => w.Name).ToListAsync()).Select(w => (w.Name, w.FacetsCount)).ToList());

    private Task<List<string>> LinkedWords(Guid facetId) => fixture.Run<ProductDbContext, List<string>>(db =>
        db.FacetWords.Where(l => l.FacetId == facetId).Join(db.Words, l => l.WordId, w => w.Id, (l, w) => w.Name).OrderBy(n => n).ToListAsync());
}
