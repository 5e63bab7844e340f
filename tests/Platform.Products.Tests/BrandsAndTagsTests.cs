/*
 * Tests brand, facet tag and tag handling by passing each call, through the shared class fixture,
 * to the service or database context named as Run's first type argument. Creation, suggestion by
 * prefix, batch fetch, rename and soft deletion are checked both by what the calls return and by
 * reading the product and campaign databases afterwards. xUnit builds the fixture once for this
 * whole class, so data one test creates stays visible to the others. Each test's names start
 * differently, which keeps counts and suggestion lists apart.
 */
using Campaign.Storage;
using Core.Contracts.Http;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Platform.Products.LegacyRussian.Facets.BrandsManagement;
using Platform.Products.LegacyRussian.Facets.Management;
using Platform.Products.LegacyRussian.Facets.TagsManagement;
using Platform.Products.LegacyRussian.Tags.Creation;
using Platform.Products.LegacyRussian.Tags.Deletion;
using Platform.Products.LegacyRussian.Tags.Updating;
using Platform.Products.Storage;
using Xunit;
using SortType = Platform.Products.LegacyRussian.Facets.BrandsManagement.GetBrandSuggestionsRequest.BrandSortType;

namespace Platform.Products.Tests;

public class BrandsAndTagsTests(ProductsFixture<BrandsAndTagsTests> fixture) : IClassFixture<ProductsFixture<BrandsAndTagsTests>>
{
    private Task<BrandDto> Brand(string name) =>
        fixture.Run<BrandsCreator, BrandDto>(c => c.Create(new CreateBrandOrTagRequest { Name = name }));

    private Task<TagDto> FacetTag(string name) =>
        fixture.Run<FacetTagsCreator, TagDto>(c => c.Create(new CreateBrandOrTagRequest { Name = name }));

    private Task<Guid> Tag(string name) => fixture.Run<TagCreator, Guid>(c => c.Create(new CreateTagRequest { Name = name }));

    private Task<PageableReadOnlyCollection<IdNameDto>> BrandSuggestions(string name, SortType sort = SortType.Name, uint page = 0, uint? count = null) =>
        fixture.Run<BrandsRetriever, PageableReadOnlyCollection<IdNameDto>>(r => r.GetSuggestions(
            new GetBrandSuggestionsRequest { Name = name, SortBy = sort, Page = page, PageCount = count }));

    private Task<PageableReadOnlyCollection<IdNameDto>> TagSuggestions(string name) =>
        fixture.Run<FacetTagsRetriever, PageableReadOnlyCollection<IdNameDto>>(r => r.GetSuggestions(
            new GetFacetTagsSuggestionsRequest { Name = name }));

    /// <summary>
    /// The names are ordered so that the assertions do not depend on the order in which the
    /// retriever returns brands.
    /// </summary>
    private Task<List<string>> BrandsBatch(Guid[] ids, string[] names) =>
        fixture.Run<BrandsRetriever, List<string>>(async r => (await r.BulkGetBatch(
            new GetBrandsBatchRequest { Ids = ids, Names = names }, default)).Items!.Select(b => b.Name).Order().ToList());

    /// <summary>
    /// Items is dereferenced, so this must not be used on a page whose Items is null, as the
    /// blank-name pages are.
    /// </summary>
    private static string[] Names(PageableReadOnlyCollection<IdNameDto> page) => page.Items!.Select(i => i.Name).ToArray();

    [Fact]
    public async Task Brand_is_stored_and_mirrored_into_the_campaign_database()
    {
        var brand = await Brand("Савушкин");

        var stored = await fixture.Run<ProductDbContext, Storage.Brands.Brand>(db => db.Brands.SingleAsync(b => b.Id == brand.Id));
        var mirrored = await fixture.Run<CampaignDbContext, Campaign.Storage.Brand>(db => db.Brands.SingleAsync(b => b.Id == brand.Id));
        // Comparing one tuple checks the returned, stored and mirrored names together.
        Assert.Equal(("Савушкин", "Савушкин", "Савушкин"), (brand.Name, stored.Name, mirrored.Name));
        Assert.Null(stored.DeletedAt);
    }

    [Fact]
    public async Task Brands_are_suggested_by_prefix_sorted_and_paged_and_fetched_by_ids_and_names()
    {
        var first = await Brand("вкусвилл");
        var second = await Brand("вкусно");
        await Brand("вкуснотеево");

        // A leading space and capitals still match. By name, "вкусвилл" sorts before "вкусно",
        // which sorts before its longer extension.
        Assert.Equal(["вкусвилл", "вкусно", "вкуснотеево"], Names(await BrandSuggestions(" ВКУС")));
        // The sort by CreatedAt puts the newest first. With two per page, page 0 holds
        // "вкуснотеево" and "вкусно", and zero-based page 1 holds only "вкусвилл", while
        // TotalCount still counts all three.
        var newest = await BrandSuggestions("вкус", SortType.CreatedAt, 1, 2);
        Assert.Equal(3u, newest.TotalCount);
        Assert.Equal(["вкусвилл"], Names(newest));

        Assert.Equal(["вкусвилл", "вкусно"], await BrandsBatch([first.Id, second.Id], null));
        // The given names are matched after trimming, and a name with no brand is skipped.
        Assert.Equal(["вкусно"], await BrandsBatch(null, [" вкусно ", "нет такого"]));
        // With both ids and names given, only brands matching both lists are returned.
        Assert.Equal(["вкусвилл"], await BrandsBatch([first.Id, second.Id], ["вкусвилл"]));
    }

    [Fact]
    public async Task Facet_tag_is_stored_mirrored_and_suggested()
    {
        var tag = await FacetTag("молочное");

        var mirrored = await fixture.Run<CampaignDbContext, Campaign.Storage.Tag>(db => db.Tags.SingleAsync(t => t.Id == tag.Id));
        Assert.Equal("молочное", mirrored.Name);
        var suggestions = await TagSuggestions("Молоч");
        Assert.Equal(1u, suggestions.TotalCount);
        Assert.Equal([tag.Id], suggestions.Items!.Select(i => i.Id));
    }

    [Fact]
    public async Task Tag_is_created_renamed_bulk_renamed_and_soft_deleted()
    {
        var tag = await Tag("акция");
        var other = await Tag("скидка");

        await fixture.Run<TagUpdater>(u => u.Update(tag, new UpdateTagRequest { Name = "акции" }));
        var bulk = await fixture.Run<TagUpdater, TotalAndAffectedCountDto>(u => u.BulkUpdate([other, Guid.NewGuid()], new UpdateTagRequest { Name = "скидки" }));
        // TotalCount counts the ids given, and AffectedCount counts only the one that exists.
        Assert.Equal((2u, 1u), (bulk.TotalCount, bulk.AffectedCount));
        Assert.Equal(["акции", "скидки"], await TagNames(tag, other));

        // A repeated id and an unknown one still count toward TotalCount (3), but only one tag is
        // deleted.
        var deleted = await fixture.Run<TagDeleter, TotalAndAffectedCountDto>(d => d.Delete([tag, tag, Guid.NewGuid()]));
        Assert.Equal((3u, 1u), (deleted.TotalCount, deleted.AffectedCount));
        var rows = await fixture.Run<ProductDbContext, List<Storage.Tags.Tag>>(db => db.Tags.Where(t => t.Id == tag || t.Id == other).OrderBy(t => t.Name).ToListAsync());
        // Ordering by name puts "акции" first. Its row remains with DeletedAt set, while "скидки"
        // is untouched.
        Assert.Equal([true, false], rows.Select(t => t.DeletedAt is not null));
    }

    private Task<List<string>> TagNames(params Guid[] ids) =>
        fixture.Run<ProductDbContext, List<string>>(db => db.Tags.Where(t => ids.Contains(t.Id)).Select(t => t.Name).OrderBy(n => n).ToListAsync());

    /// <summary>
    /// Expects a FluentValidation ValidationException and returns its error messages, which the
    /// tests compare to short codes.
    /// </summary>
    private static async Task<string[]> Codes<T>(Func<Task<T>> call) =>
        (await Assert.ThrowsAsync<ValidationException>(call)).Errors.Select(e => e.ErrorMessage).ToArray();

    [Fact]
    public async Task Blank_or_reserved_brand_and_facet_tag_names_are_invalid_and_taken_ones_duplicate()
    {
        await Brand("бабушкино");
        await FacetTag("фермерское");

        // Each value is rejected by both creators: blank names and the two marker names, in any
        // case and with surrounding spaces.
        foreach (var name in new[] { null, "  ", " Без Бренда ", "БЕЗ ТЕГОВ" })
        {
            Assert.Equal(["invalid"], await Codes(() => Brand(name)));
            Assert.Equal(["invalid"], await Codes(() => FacetTag(name)));
        }
        Assert.Equal(["duplicate"], await Codes(() => Brand("бабушкино")));
        Assert.Equal(["duplicate"], await Codes(() => FacetTag("фермерское")));
    }

    [Fact]
    public async Task No_brand_and_no_tags_markers_come_first_for_prefixes_of_them_and_a_blank_name_gives_nothing()
    {
        var brand = await Brand("безлактозный");
        await FacetTag("безглютеновый");

        var suggestions = await BrandSuggestions("Без");
        Assert.Equal(2u, suggestions.TotalCount);
        // The "без бренда" marker comes first with Guid.Empty as its id and is included in
        // TotalCount.
        Assert.Equal([(Guid.Empty, "без бренда"), (brand.Id, "безлактозный")], suggestions.Items!.Select(i => (i.Id, i.Name)));
        Assert.Equal(["без бренда"], Names(await BrandSuggestions("без бренда")));
        // The no-tags marker is offered only for tags, and no brand starts with "без т". This page
        // has an empty Items, not a null one.
        Assert.Empty(Names(await BrandSuggestions("без т")));
        Assert.Equal(["без тегов"], Names(await TagSuggestions(" без т")));
        Assert.Empty(Names(await TagSuggestions("без б")));
        // A blank name gives a zero count and a null Items.
        foreach (var page in new[] { await BrandSuggestions(" "), await TagSuggestions("") })
            Assert.Equal((0u, null), (page.TotalCount, page.Items));
    }

    [Fact]
    public async Task Bad_tag_requests_give_the_validators_codes_and_unknown_or_deleted_tags_are_not_found()
    {
        var tag = await Tag("хит");
        var other = await Tag("новинка");

        // Contains is used because a null name may produce more codes than "missing".
        Assert.Contains("missing", await Codes(() => Tag(null)));
        Assert.Equal(["tooShort"], await Codes(() => Tag("х")));
        Assert.Equal(["tooLong"], await Codes(() => Tag(new string('х', 101))));
        Assert.Equal(["duplicate"], await Codes(() => Tag("хит")));
        Assert.Equal(["tooShort"], await Codes(() => Update(tag, "х")));
        Assert.Equal(["tooLong"], await Codes(() => Update(tag, new string('х', 101))));
        Assert.Equal(["duplicate"], await Codes(() => Update(tag, "новинка")));
        // An unknown id is reported as not found, not as a validation error.
        await Assert.ThrowsAsync<NotFoundException>(() => Update(Guid.NewGuid(), "сезон"));

        await fixture.Run<TagDeleter, TotalAndAffectedCountDto>(d => d.Delete([other]));
        await Assert.ThrowsAsync<NotFoundException>(() => Update(other, "сезон"));
        // Once a tag is deleted, its name can be used again, and the new tag gets a new id.
        Assert.NotEqual(other, await Tag("новинка"));
    }

    /// <summary>
    /// Returns true only so that the update has a result type that Run and Codes accept.
    /// </summary>
    private Task<bool> Update(Guid id, string name) =>
        fixture.Run<TagUpdater, bool>(async u => { await u.Update(id, new UpdateTagRequest { Name = name }); return true; });
}
