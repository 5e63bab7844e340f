/*
 * Integration tests for the cut workflow. They run against one ProductsFixture that IClassFixture
 * shares across the class, so each test uses its own facet, brand and cut names. Every service
 * call goes through fixture.Run, which is given the service or DbContext type and a lambda over
 * it. Each create, update or delete of a cut is followed by WhenEventsHandled before anything is
 * asserted, because facet links and analytical markup are read only after that wait. Cut statuses
 * are written straight into the database to reach the locked paths.
 */
using Core.Contracts.Http;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Platform.Products.LegacyRussian.Cuts;
using Platform.Products.LegacyRussian.Cuts.Creation;
using Platform.Products.LegacyRussian.Cuts.Deletion;
using Platform.Products.LegacyRussian.Cuts.Retrieval;
using Platform.Products.LegacyRussian.Cuts.Updating;
using Platform.Products.LegacyRussian.FacetAnalyticalMarkup.Retrieval;
using Platform.Products.LegacyRussian.FacetCuts.Retrieval;
using Platform.Products.LegacyRussian.FacetFeatures.Creation;
using Platform.Products.LegacyRussian.Facets.BrandsManagement;
using Platform.Products.LegacyRussian.Facets.Management;
using Platform.Products.Storage;
using Xunit;
using StorageCutStatus = Platform.Products.Storage.Cuts.CutStatus;
using StorageFacet = Platform.Products.Storage.Facets.Facet;

namespace Platform.Products.Tests;

public class CutsTests(ProductsFixture<CutsTests> fixture) : IClassFixture<ProductsFixture<CutsTests>>
{
    private Task<Guid> Brand(string name) =>
        fixture.Run<BrandsCreator, Guid>(async c => (await c.Create(new CreateBrandOrTagRequest { Name = name })).Id);

    private Task<Guid> Feature(string name) =>
        fixture.Run<FacetFeatureCreator, Guid>(c => c.Create(new CreateFacetFeatureRequest { Name = name }));

    /// <summary>
    /// Creates a cut with at most one brand and one feature. A missing argument sends a null list
    /// rather than an empty one, because an empty brand list is rejected by validation (see the
    /// codes test). It waits for event handling before returning the id, so callers can read links
    /// and markup at once.
    /// </summary>
    private async Task<Guid> CreateCut(string name, Guid? brand = null, Guid? feature = null)
    {
        var id = await fixture.Run<CutCreator, Guid>(c => c.Create(new CreateCutRequest
        {
            Name = name,
            Brands = brand is null ? null : [new IdDto { Id = brand.Value }],
            Features = feature is null ? null : [new IdDto { Id = feature.Value }]
        }));
        await fixture.WhenEventsHandled();
        return id;
    }

    /// <summary>
    /// SingleAsync makes this throw unless exactly one markup comes back for the facet, so even a
    /// facet with no cut is expected to have a markup row.
    /// </summary>
    private Task<FacetAnalyticalMarkup> Markup(Guid facetId) =>
        fixture.Run<FacetAnalyticalMarkupRetriever, FacetAnalyticalMarkup>(r => r.Enumerate([facetId]).SingleAsync().AsTask());

    private Task<Cut> GetCut(Guid id) => fixture.Run<CutRetriever, Cut>(r => r.Get(id));

    [Fact]
    public async Task Cut_is_created_updated_and_deleted_with_its_facets_links_and_markup()
    {
        // The switch with a var pattern only turns the returned id array into a tuple inside one
        // expression. The test relies on the ids coming back in the order the facets were passed.
        var (milk, kefir) = (await fixture.AddFacets(
            new StorageFacet { Name = "Молоко Простоквашино 2,5%" },
            new StorageFacet { Name = "Кефир Домик" })) switch { var ids => (ids[0], ids[1]) };
        var brand = await Brand("простоквашино");
        var feature = await Feature("молочное");

        // The padded, capitalised name checks normalisation. The stored name is the trimmed
        // lower-case form, and the id is IdByNameGenerator.Generate of that form.
        var cutId = await CreateCut("  Молоко ", brand, feature);

        var cut = await GetCut(cutId);
        Assert.Equal(("молоко", IdByNameGenerator.Generate("молоко"), CutStatus.Ready), (cut.Name, cut.Id, cut.Status));
        // Both facets are queried, but only the one whose name contains the cut's word is expected
        // to get a link.
        var links = await fixture.Run<FacetCutRetriever, List<FacetCut>>(r => r.Enumerate([milk, kefir]).ToListAsync().AsTask());
        Assert.Equal([(milk, cutId)], links.Select(l => (l.FacetId, l.CutId)));
        var markup = await Markup(milk);
        // The linked facet's markup carries the cut's brand and feature, while the unlinked
        // facet's markup stays empty.
        Assert.Equal(FacetAnalyticalMarkupStatus.MarkedUpWithoutConflicts, markup.Status);
        Assert.Equal(["простоквашино"], markup.Brands.Select(b => b.Name));
        Assert.Equal(["молочное"], markup.Features.Select(f => f.Name));
        Assert.Empty((await Markup(kefir)).Brands);

        var otherBrand = await Brand("домик в деревне");
        // The update sends only Brands, and the markup then shows just the new brand, so the brand
        // list is replaced rather than merged.
        await fixture.Run<CutUpdater>(u => u.Update(cutId, new UpdateCutRequest { Brands = [new IdDto { Id = otherBrand }] }));
        await fixture.WhenEventsHandled();

        Assert.Equal(CutStatus.Ready, (await GetCut(cutId)).Status);
        Assert.Equal(["домик в деревне"], (await Markup(milk)).Brands.Select(b => b.Name));

        // After deletion the link goes away, along with every brand and feature it added to the
        // markup, and the cut itself is reported as not found.
        await fixture.Run<CutDeleter>(d => d.Delete(cutId));
        await fixture.WhenEventsHandled();

        Assert.Empty(await fixture.Run<FacetCutRetriever, List<FacetCut>>(r => r.Enumerate([milk]).ToListAsync().AsTask()));
        markup = await Markup(milk);
        Assert.Empty(markup.Brands);
        Assert.Empty(markup.Features);
        await Assert.ThrowsAsync<NotFoundException>(() => GetCut(cutId));
    }

    [Fact]
    public async Task Cuts_are_read_by_id_name_prefix_facet_and_status()
    {
        // One facet whose name holds both cut names; one cut carries a brand and the other a
        // feature.
        var facet = (await fixture.AddFacets(new StorageFacet { Name = "Сыр плавленый Hochland" }))[0];
        var brand = await Brand("хохланд");
        var feature = await Feature("плавленый");
        var cheese = await CreateCut("сыр", brand);
        var processed = await CreateCut("сыр плавленый", feature: feature);

        var cut = await GetCut(cheese);
        Assert.Equal(["хохланд"], cut.Brands.Select(b => b.Name));
        Assert.Empty(cut.Features);
        // Suggestions trim the query and ignore case. Both cuts match " СЫР", and page 1 of size 1
        // returns "сыр плавленый" rather than "сыр", so pages count from zero.
        Assert.Equal(["сыр плавленый"], await fixture.Run<CutRetriever, List<string>>(r =>
            r.EnumerateSuggestions(" СЫР", 1, 1).Select(c => c.Name).ToListAsync().AsTask()));
        Assert.Equal(2u, await fixture.Run<CutRetriever, uint>(r => r.Count("сыр")));
        // Enumerate combines its filters. By facet, both cuts come back; by id, only the named
        // one; and asking for InProcess drops a cut that is Ready.
        Assert.Equal(new[] { cheese, processed }.Order(), (await Enumerate(facetId: facet)).Order());
        Assert.Equal([processed], await Enumerate(ids: [processed]));
        Assert.Empty(await Enumerate(ids: [cheese], status: CutStatus.InProcess));
        Assert.Equal([cheese], await Enumerate(ids: [cheese], status: CutStatus.Ready));

        // CutIds matches cuts against a facet name by word order. "сыр" matches both names, while
        // "сыр плавленый" does not match the reversed "Плавленый сыр".
        Assert.Equal(new[] { cheese, processed }.Order(), (await CutIds("Сыр плавленый Hochland")).Order());
        Assert.Equal([cheese], await CutIds("Плавленый сыр"));
    }

    /// <summary>
    /// Unused filters are passed as null, and the test expects a null filter to restrict nothing.
    /// </summary>
    private Task<List<Guid>> Enumerate(Guid[]? ids = null, Guid? facetId = null, CutStatus? status = null) =>
        fixture.Run<CutRetriever, List<Guid>>(r => r.Enumerate(ids, facetId, status).Select(c => c.Id).ToListAsync().AsTask());

    private Task<List<Guid>> CutIds(string facetName) =>
        fixture.Run<CutIdsRetriever, List<Guid>>(r => r.Enumerate(facetName).ToListAsync().AsTask());

    [Fact]
    public async Task Markup_drops_every_cut_whose_name_prefixes_another_and_deleting_one_cut_keeps_the_other_links()
    {
        // Three nested cut names all link to one facet. The markup keeps only the longest name's
        // contribution, so the brand of the shortest cut and the feature of the middle one do not
        // appear.
        var facet = (await fixture.AddFacets(new StorageFacet { Name = "Хлеб бородинский нарезной" }))[0];
        var bread = await CreateCut("хлеб", await Brand("хлебозавод"));
        var borodinsky = await CreateCut("хлеб бородинский", feature: await Feature("ржаной"));
        var sliced = await CreateCut("хлеб бородинский нарезной", feature: await Feature("нарезной"));

        var markup = await Markup(facet);
        Assert.Empty(markup.Brands);
        Assert.Equal(["нарезной"], markup.Features.Select(f => f.Name));

        // Deleting the middle cut removes only its own link. The markup still reflects the longest
        // cut, which already hid the other two.
        await fixture.Run<CutDeleter>(d => d.Delete(borodinsky));
        await fixture.WhenEventsHandled();

        Assert.Equal(new[] { bread, sliced }.Order(), (await fixture.Run<FacetCutRetriever, List<Guid>>(r => r.Enumerate([facet]).Select(l => l.CutId).ToListAsync().AsTask())).Order());
        markup = await Markup(facet);
        Assert.Empty(markup.Brands);
        Assert.Equal(["нарезной"], markup.Features.Select(f => f.Name));
    }

    [Fact]
    public async Task Bad_cut_requests_give_the_validators_codes()
    {
        var brand = await Brand("валидный");
        await CreateCut("валидация", brand);

        // Collects the error messages of the ValidationException a create request raises. name!
        // only silences the nullability warning so that a null name can be sent.
        async Task<string[]> Codes(string? name, Guid[]? brands, Guid[]? features) =>
            (await Assert.ThrowsAsync<ValidationException>(() => fixture.Run<CutCreator, Guid>(c => c.Create(new CreateCutRequest
            {
                Name = name!,
                Brands = brands?.Select(id => new IdDto { Id = id }).ToArray(),
                Features = features?.Select(id => new IdDto { Id = id }).ToArray()
            })))).Errors.Select(e => e.ErrorMessage).ToArray();

        // Name rules: null is missing, one letter is too short, 51 letters is too long, and a
        // padded upper-case copy of an existing name counts as a duplicate once normalised.
        Assert.Contains("missing", await Codes(null, [brand], null));
        Assert.Contains("tooShort", await Codes("в", [brand], null));
        Assert.Contains("tooLong", await Codes(new string('в', 51), [brand], null));
        Assert.Contains("duplicate", await Codes(" ВАЛИДАЦИЯ ", [brand], null));
        // An empty brand list with no features gives exactly two missing codes; any other codes in
        // that result are filtered out before comparing.
        Assert.Equal(["missing", "missing"], (await Codes("новый", [], null)).Where(c => c == "missing"));
        // Each list holding an unknown id yields one notFound, even when a known id sits beside it
        // in the same list.
        Assert.Equal(["notFound"], await Codes("новый", [Guid.NewGuid()], null));
        Assert.Equal(["notFound"], await Codes("новый", null, [Guid.NewGuid()]));
        Assert.Equal(["notFound", "notFound"], await Codes("новый", [brand, Guid.NewGuid()], [await Feature("валидное"), Guid.NewGuid()]));
    }

    [Fact]
    public async Task A_cut_in_progress_is_locked_and_an_unknown_cut_is_not_found()
    {
        var brand = await Brand("замок");
        var cutId = await CreateCut("замок", brand);
        var update = new UpdateCutRequest { Brands = [new IdDto { Id = brand }] };

        // Storage statuses are written directly, skipping the services. Updating blocks an update
        // and Processing blocks a deletion, each with the single code locked.
        await SetStatus(cutId, StorageCutStatus.Updating);
        Assert.Equal(CutStatus.Updating, (await GetCut(cutId)).Status);
        var locked = await Assert.ThrowsAsync<ValidationException>(() => fixture.Run<CutUpdater>(u => u.Update(cutId, update)));
        Assert.Equal("locked", locked.Errors.Single().ErrorMessage);

        await SetStatus(cutId, StorageCutStatus.Processing);
        locked = await Assert.ThrowsAsync<ValidationException>(() => fixture.Run<CutDeleter>(d => d.Delete(cutId)));
        Assert.Equal("locked", locked.Errors.Single().ErrorMessage);

        // Unknown ids raise NotFoundException, not a validation error.
        await Assert.ThrowsAsync<NotFoundException>(() => fixture.Run<CutUpdater>(u => u.Update(Guid.NewGuid(), update)));
        await Assert.ThrowsAsync<NotFoundException>(() => fixture.Run<CutDeleter>(d => d.Delete(Guid.NewGuid())));
    }

    /// <summary>
    /// ExecuteUpdateAsync runs one UPDATE in the database without loading or tracking the cut.
    /// </summary>
    private Task SetStatus(Guid cutId, StorageCutStatus status) =>
        fixture.Run<ProductDbContext>(db => db.Cuts.Where(c => c.Id == cutId).ExecuteUpdateAsync(s => s.SetProperty(c => c.Status, status)));
}
