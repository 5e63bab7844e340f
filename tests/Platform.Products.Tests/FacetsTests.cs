/*
 * Integration tests for reading, filtering, sorting and changing facets through FacetsRetriever,
 * FacetManager and FacetIdsRetriever. Results are checked against the product database, the
 * campaign database copy and the published FacetChangedEvent. Facets are seeded directly through
 * fixture.AddFacets with brands and tags built in memory. The class shares one ProductsFixture, so
 * reads are narrowed to the test's own ids, mostly through Names. Filters are probed by giving
 * each facet one distinguishing trait and asserting which names survive. Cut-related tests create
 * cuts through CutCreator and wait for event handling before reading links or markup.
 */
using Campaign.Contracts;
using CampaignDbContext = Campaign.Storage.CampaignDbContext;
using Core.RabbitMqTransport;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Platform.Products.LegacyRussian.Cuts;
using Platform.Products.LegacyRussian.Cuts.Creation;
using Platform.Products.LegacyRussian.FacetAnalyticalMarkup.Retrieval;
using Platform.Products.LegacyRussian.Facets.Management;
using Platform.Products.LegacyRussian.Facets.Retrieval;
using Platform.Products.Storage;
using Platform.Products.Storage.Brands;
using Platform.Products.Storage.Facets.Tags;
using Platform.Products.Storage.Facets.TagsExport;
using Platform.Products.Storage.Tags;
using Platform.Publishers.Storage;
using Xunit;
using StorageFacet = Platform.Products.Storage.Facets.Facet;

namespace Platform.Products.Tests;

public class FacetsTests(ProductsFixture<FacetsTests> fixture) : IClassFixture<ProductsFixture<FacetsTests>>
{
    private static Brand NewBrand(string name) => new() { Id = Guid.NewGuid(), Name = name, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };

    private static Tag NewTag(string name) => new() { Id = Guid.NewGuid(), Name = name, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };

    /// <summary>
    /// Builds one unsaved link per tag, with both the navigation and TagId filled in.
    /// </summary>
    private static ICollection<FacetTag> Tagged(params Tag[] tags) =>
        tags.Select(t => new FacetTag { Tag = t, TagId = t.Id, CreatedAt = DateTime.UtcNow }).ToList();

    private Task<List<Facet>> Page(GetFacetsPageRequest request) =>
        fixture.Run<FacetsRetriever, List<Facet>>(r => r.GetPage(request).ToListAsync().AsTask());

    /// <summary>
    /// The names of the facets among ids that the filter keeps, in the request's order.
    /// </summary>
    private async Task<string?[]> Names(Guid[] ids, GetFacetsPageRequest request)
    {
        request.Ids = ids;
        // A page of 100 holds every facet a test seeds, so the filter, not paging, decides what
        // comes back.
        request.PageCount ??= 100;
        return (await Page(request)).Select(f => f.Name).ToArray();
    }

    [Fact]
    public async Task Facets_are_read_as_a_page_counted_listed_and_got()
    {
        var brand = NewBrand("домик");
        // The deleted facet must be left out of the page, the count and GetAll, and Get returns
        // null for it.
        var ids = await fixture.AddFacets(
            new StorageFacet { Name = "Ряженка Домик", Brand = brand, FacetTags = Tagged(NewTag("кисломолочное")), Properties = """{"fatContent": 4}""" },
            new StorageFacet { Name = "Ряженка Простая" },
            new StorageFacet { Name = "Ряженка Удалённая", DeletedAt = DateTime.UtcNow });

        var page = await Page(new GetFacetsPageRequest { Ids = ids, SortBy = GetFacetsRequest.FacetsQuerySortType.Name, PageCount = 1 });
        var facet = Assert.Single(page);
        // The cast unboxes, so an integer property has to come back as a long.
        Assert.Equal(("Ряженка Домик", "домик", "кисломолочное", 4L),
            (facet.Name, facet.Brand!.Name, facet.Tags!.Single().Name, (long)facet.Properties!["fatContent"]));
        // Sorted by name with one item per page, the request without Page gives the first name and
        // Page = 1 gives the second, so pages count from zero.
        Assert.Equal(["Ряженка Простая"], (await Page(new GetFacetsPageRequest
            { Ids = ids, SortBy = GetFacetsRequest.FacetsQuerySortType.Name, PageCount = 1, Page = 1 })).Select(f => f.Name));
        Assert.Equal(2u, await fixture.Run<FacetsRetriever, uint>(r => r.Count(new GetFacetsRequest { Ids = ids })));
        var all = await fixture.Run<FacetsRetriever, IEnumerable<StorageFacet>>(r => r.GetAll(new GetFacetsRequest { Ids = ids }));
        Assert.Equal(2, all.Count());
        Assert.Equal("домик", (await fixture.Run<FacetsRetriever, StorageFacet?>(r => r.Get(ids[0])))!.Brand!.Name);
        Assert.Null(await fixture.Run<FacetsRetriever, StorageFacet?>(r => r.Get(ids[2])));
    }

    [Fact]
    public async Task Updating_a_facet_merges_the_request_publishes_the_change_and_mirrors_it()
    {
        // The publisher lives in its own database and is linked only by id. The added tag and the
        // new brand are saved first because the request refers to them by id, while kept and
        // dropped are saved along with the facet.
        var publisher = new Publisher { Id = Guid.NewGuid(), Name = "Издатель" };
        await fixture.Run<PublisherDbContext>(db => { db.Publishers.Add(publisher); return db.SaveChangesAsync(); });
        var (kept, dropped, added) = (NewTag("оставить"), NewTag("убрать"), NewTag("добавить"));
        var brand = NewBrand("новый бренд");
        await fixture.Run<ProductDbContext>(db => { db.AddRange(added, brand); return db.SaveChangesAsync(); });
        var id = (await fixture.AddFacets(new StorageFacet
        {
            Name = "Творог 5%", FirstPublisherId = publisher.Id, FacetTags = Tagged(kept, dropped),
            Properties = """{"weight": 200, "volume": 1}"""
        }))[0];
        // A campaign copy with the same name gives the update something to mirror.
        await fixture.Run<CampaignDbContext>(db => { db.Facets.Add(new Campaign.Storage.Facet { Id = Guid.NewGuid(), Name = "Творог 5%" }); return db.SaveChangesAsync(); });

        // The tag list holds kept and added, so dropped is removed; a null property value deletes
        // that key.
        var result = await fixture.Run<FacetManager, Facet>(m => m.Update(id, new UpdateFacetRequest
        {
            Barcode = "4600000000001",
            Brand = new FacetBrandRequest { Id = brand.Id },
            Tags = [new FacetTagRequest { Id = kept.Id }, new FacetTagRequest { Id = added.Id }],
            Properties = new() { ["weight"] = 180, ["volume"] = null }
        }));

        Assert.Equal(("4600000000001", "новый бренд", "Издатель"), (result.Barcode, result.Brand!.Name, result.FirstPublisher!.Name));
        Assert.Equal(["weight"], result.Properties!.Keys);
        Assert.Equal(new[] { "добавить", "оставить" }, result.Tags!.Select(t => t.Name).Order());
        var exports = await fixture.Run<ProductDbContext, List<FacetTagExport>>(db => db.FacetTagsExport.Where(e => e.FacetId == id).ToListAsync());
        // Afterwards only the added tag has a live export row for this facet.
        Assert.Equal([added.Id], exports.Where(e => e.DeletedAt == null).Select(e => e.TagId));
        // The cast needs the fixture to register the in-memory publisher. Single picks this
        // facet's event out of those that other tests published.
        var published = ((InMemoryBusPublisher<FacetChangedEvent>)fixture.Services.GetRequiredService<IBusPublisher<FacetChangedEvent>>())
            .Published.Single(e => e.NewValue.Id == id);
        Assert.Equal((null, "новый бренд"), (published.OldValue.BrandName, published.NewValue.BrandName));
        var mirrored = await fixture.Run<CampaignDbContext, Campaign.Storage.Facet>(db =>
            db.Facets.Include(f => f.Brand).Include(f => f.FacetTags).ThenInclude(t => t.Tag).SingleAsync(f => f.Name == "Творог 5%"));
        // The campaign copy gets the new brand and tags, and its Properties string holds only the
        // remaining key.
        Assert.Equal(("новый бренд", """{"weight": 180}"""), (mirrored.Brand!.Name, mirrored.Properties));
        Assert.Equal(new[] { "добавить", "оставить" }, mirrored.FacetTags.Select(t => t.Tag.Name).Order());
    }

    [Fact]
    public async Task Tags_are_added_and_removed_by_mode_and_the_brand_and_retailer_follow_the_request()
    {
        var (first, second) = (NewTag("первый"), NewTag("второй"));
        await fixture.Run<ProductDbContext>(db => { db.AddRange(first, second); return db.SaveChangesAsync(); });
        var otherRetailer = Guid.NewGuid();
        var id = (await fixture.AddFacets(new StorageFacet
            { Name = "Сметана Режимы", Brand = NewBrand("старый"), RetailerId = ProductsFixture<FacetsTests>.RetailerId }))[0];
        Task<Facet> Update(UpdateFacetRequest request) => fixture.Run<FacetManager, Facet>(m => m.Update(id, request));

        // In Add mode the listed tags join the facet's tags; a FacetBrandRequest without an id
        // clears the brand.
        var facet = await Update(new UpdateFacetRequest
        {
            TagsMode = FacetTagUpdateMode.Add, Tags = [new FacetTagRequest { Id = first.Id }, new FacetTagRequest { Id = second.Id }],
            Brand = new FacetBrandRequest(), RetailerId = otherRetailer
        });
        Assert.Equal((2, null, otherRetailer), (facet.Tags!.Count, facet.Brand, facet.RetailerId));

        // Remove mode drops only the listed tag. Leaving RetailerId out keeps the retailer set
        // before, and the removed tag loses its live export row.
        facet = await Update(new UpdateFacetRequest { TagsMode = FacetTagUpdateMode.Remove, Tags = [new FacetTagRequest { Id = first.Id }] });
        Assert.Equal(["второй"], facet.Tags!.Select(t => t.Name));
        Assert.Equal(otherRetailer, facet.RetailerId);
        var live = await fixture.Run<ProductDbContext, List<Guid>>(db =>
            db.FacetTagsExport.Where(e => e.FacetId == id && e.DeletedAt == null).Select(e => e.TagId).ToListAsync());
        Assert.Equal([second.Id], live);
    }

    [Fact]
    public async Task Updating_an_unknown_facet_or_brand_with_empty_ids_or_into_a_name_and_retailer_clash_fails()
    {
        // Same name under two retailers; moving the second facet onto the first one's retailer
        // would make name and retailer collide.
        var ids = await fixture.AddFacets(new StorageFacet { Name = "Сметана Дубль", RetailerId = ProductsFixture<FacetsTests>.RetailerId },
            new StorageFacet { Name = "Сметана Дубль", RetailerId = Guid.NewGuid() });
        await Assert.ThrowsAsync<FacetNameAndRetailerInnConflictException>(() => fixture.Run<FacetManager, Facet>(m =>
            m.Update(ids[1], new UpdateFacetRequest { RetailerId = ProductsFixture<FacetsTests>.RetailerId })));

        // An unknown id with an empty request raises FacetNotFoundException. Empty Guids, by
        // contrast, fail validation with two invalid codes even for an unknown facet id, so that
        // check comes before the facet lookup.
        await Assert.ThrowsAsync<FacetNotFoundException>(() =>
            fixture.Run<FacetManager, Facet>(m => m.Update(Guid.NewGuid(), new UpdateFacetRequest())));
        var invalid = await Assert.ThrowsAsync<ValidationException>(() => fixture.Run<FacetManager, Facet>(m => m.Update(Guid.NewGuid(),
            new UpdateFacetRequest { Brand = new FacetBrandRequest { Id = Guid.Empty }, Tags = [new FacetTagRequest { Id = Guid.Empty }] })));
        Assert.Equal(["invalid", "invalid"], invalid.Errors.Select(e => e.ErrorMessage));
        var unknownBrand = await Assert.ThrowsAsync<ValidationException>(() => fixture.Run<FacetManager, Facet>(m =>
            m.Update(ids[0], new UpdateFacetRequest { Brand = new FacetBrandRequest { Id = Guid.NewGuid() } })));
        Assert.Equal("notFound", unknownBrand.Errors.Single().ErrorMessage);
    }

    [Fact]
    public async Task Updating_many_facets_counts_the_ids_given_and_the_facets_changed()
    {
        var ids = await fixture.AddFacets(
            new StorageFacet { Name = "Масло Много 1" },
            new StorageFacet { Name = "Масло Много 2" },
            new StorageFacet { Name = "Масло Много 3", DeletedAt = DateTime.UtcNow });

        // The random id and the deleted facet count among the four ids given but not among the two
        // facets changed. Ordering by name puts the deleted facet last, with its barcode
        // untouched.
        var counts = await fixture.Run<FacetManager, Core.Contracts.Http.TotalAndAffectedCountDto>(m =>
            m.Update([..ids, Guid.NewGuid()], new UpdateFacetRequest { Barcode = "111" }));

        Assert.Equal((4u, 2u), (counts.TotalCount, counts.AffectedCount));
        Assert.Equal(["111", "111", null], await fixture.Run<ProductDbContext, List<string?>>(db =>
            db.Facets.Where(f => ids.Contains(f.Id)).OrderBy(f => f.Name).Select(f => f.Barcode).ToListAsync()));
    }

    [Fact]
    public async Task A_facet_is_copied_for_another_retailer_once()
    {
        var tag = NewTag("копия");
        var id = (await fixture.AddFacets(new StorageFacet { Name = "Йогурт Копия", FacetTags = Tagged(tag) }))[0];
        var retailer = Guid.NewGuid();

        // The copy gets a new id, the same name, the target retailer and the source's tag links. A
        // second copy for that retailer fails as duplicate.
        var copy = await fixture.Run<FacetManager, Facet>(m => m.CreateSeparateForRetailer(id, retailer));

        Assert.NotEqual(id, copy.Id);
        Assert.Equal(("Йогурт Копия", retailer), (copy.Name, copy.RetailerId));
        Assert.Equal([tag.Id], await fixture.Run<ProductDbContext, List<Guid>>(db =>
            db.FacetTags.Where(t => t.FacetId == copy.Id).Select(t => t.TagId).ToListAsync()));
        var duplicate = await Assert.ThrowsAsync<ValidationException>(() =>
            fixture.Run<FacetManager, Facet>(m => m.CreateSeparateForRetailer(id, retailer)));
        Assert.Equal("duplicate", duplicate.Errors.Single().ErrorMessage);
    }

    [Fact]
    public async Task Only_a_retailers_facet_is_deleted_and_softly()
    {
        var ids = await fixture.AddFacets(
            new StorageFacet { Name = "Кефир Сети", RetailerId = ProductsFixture<FacetsTests>.RetailerId },
            new StorageFacet { Name = "Кефир Общий" });

        // A facet with a retailer is deleted softly: its row stays with DeletedAt set but drops
        // out of the page. A facet without a retailer is refused with invalid.
        await fixture.Run<FacetManager>(m => m.Delete(ids[0]));
        var shared = await Assert.ThrowsAsync<ValidationException>(() => fixture.Run<FacetManager>(m => m.Delete(ids[1])));

        Assert.Equal("invalid", shared.Errors.Single().ErrorMessage);
        Assert.Equal(["Кефир Общий"], await Names(ids, new GetFacetsPageRequest()));
        Assert.True(await fixture.Run<ProductDbContext, bool>(db => db.Facets.AnyAsync(f => f.Id == ids[0] && f.DeletedAt != null)));
    }

    [Fact]
    public async Task Names_match_patterns_with_or_without_transposed_letters_and_full_text_queries()
    {
        // Two names are spelled with different letters that resemble the Cyrillic ones, so a
        // Cyrillic pattern finds them only when ShouldTransposeLetters is set.
        var ids = await fixture.AddFacets(
            new StorageFacet { Name = "Соус томатный" },
            new StorageFacet { Name = "COYC сырный" },
            new StorageFacet { Name = "Кетчуп к соусу" },
            new StorageFacet { Name = "Кетчуп к COYCу" });

        // In Name, a star marks the open end, ignoring case: соус* matches names starting with
        // соус, and *соусу matches names ending with it.
        Assert.Equal(["Соус томатный"], await Names(ids, new GetFacetsPageRequest { Name = "соус*" }));
        Assert.Equal(["COYC сырный", "Соус томатный"], await Names(ids, new GetFacetsPageRequest
            { Name = "соус*", ShouldTransposeLetters = true, SortBy = GetFacetsRequest.FacetsQuerySortType.Name }));
        Assert.Equal(["Кетчуп к соусу"], await Names(ids, new GetFacetsPageRequest { Name = "*соусу" }));
        // NameQuery is a full-text query. An inflected word form still finds томатный, two prefix
        // terms must both match, and a malformed query returns nothing instead of throwing.
        Assert.Equal(["Соус томатный"], await Names(ids, new GetFacetsPageRequest { NameQuery = "томатные" }));
        Assert.Equal(["COYC сырный"], await Names(ids, new GetFacetsPageRequest { NameQuery = "соус* сыр*", ShouldTransposeLetters = true }));
        Assert.Empty(await Names(ids, new GetFacetsPageRequest { NameQuery = "соус &" }));
    }

    [Fact]
    public async Task Brand_and_tag_names_are_included_or_excluded_with_their_no_brand_and_no_tags_markers()
    {
        var (sweet, salty) = (NewTag("сладкое"), NewTag("солёное"));
        var ids = await fixture.AddFacets(
            new StorageFacet { Name = "Печенье А", Brand = NewBrand("бренд а"), FacetTags = Tagged(sweet) },
            new StorageFacet { Name = "Печенье Б", Brand = NewBrand("бренд б"), FacetTags = Tagged(sweet, salty) },
            new StorageFacet { Name = "Печенье В" });
        Task<string?[]> Select(GetFacetsPageRequest request)
        {
            request.SortBy = GetFacetsRequest.FacetsQuerySortType.Name;
            return Names(ids, request);
        }

        // The no-brand marker is matched after trimming and ignoring case. Include keeps the named
        // brand plus facets without a brand; Exclude drops both.
        Assert.Equal(["Печенье А", "Печенье В"], await Select(new GetFacetsPageRequest { BrandNames = ["бренд а", " Без бренда"], BrandMode = BrandMode.Include }));
        Assert.Equal(["Печенье Б"], await Select(new GetFacetsPageRequest { BrandNames = ["бренд а", "без бренда"], BrandMode = BrandMode.Exclude }));
        // Several IncludeTags require all of them, so only the facet with both tags matches. The
        // no-tags marker adds untagged facets as an alternative. ExcludeTags drops any facet with
        // a listed tag and, with the marker, every untagged facet.
        Assert.Equal(["Печенье Б"], await Select(new GetFacetsPageRequest { IncludeTags = ["сладкое", "солёное"] }));
        Assert.Equal(["Печенье Б", "Печенье В"], await Select(new GetFacetsPageRequest { IncludeTags = ["солёное", "без тегов"] }));
        Assert.Equal(["Печенье А"], await Select(new GetFacetsPageRequest { ExcludeTags = ["солёное", "без тегов"] }));
    }

    [Fact]
    public async Task Markup_presence_flags_and_properties_select_facets()
    {
        var ids = await fixture.AddFacets(
            new StorageFacet { Name = "Вода Полная", Brand = NewBrand("вода"), FacetTags = Tagged(NewTag("вода")), Properties = """{"volume": 500}""" },
            new StorageFacet { Name = "Вода Свойства", Properties = """{"volume": 1000, "gas": true}""" },
            new StorageFacet { Name = "Вода Пустая", Properties = "{}" },
            new StorageFacet { Name = "Вода Удалённая", Properties = """{"volume": 500}""", DeletedAt = DateTime.UtcNow });
        Task<string?[]> Select(GetFacetsPageRequest request)
        {
            request.SortBy = GetFacetsRequest.FacetsQuerySortType.Name;
            return Names(ids, request);
        }

        // Markup here means brand, tags and properties: None needs all three absent, Some at least
        // one, and All all three. An empty JSON object counts as no properties, and the deleted
        // facet never appears.
        Assert.Equal(["Вода Пустая"], await Select(new GetFacetsPageRequest { HasMarkup = HasMarkupType.None }));
        Assert.Equal(["Вода Полная", "Вода Свойства"], await Select(new GetFacetsPageRequest { HasMarkup = HasMarkupType.Some }));
        Assert.Equal(["Вода Полная"], await Select(new GetFacetsPageRequest { HasMarkup = HasMarkupType.All }));
        Assert.Equal(["Вода Пустая", "Вода Свойства"], await Select(new GetFacetsPageRequest { HasTags = false }));
        Assert.Equal(["Вода Полная"], await Select(new GetFacetsPageRequest { HasBrand = true }));
        Assert.Equal(["Вода Пустая"], await Select(new GetFacetsPageRequest { HasProperties = false }));
        // IncludeProperties keeps facets whose properties contain the given pair.
        // ExcludeProperties drops them, and facets lacking the key stay.
        Assert.Equal(["Вода Полная"], await Select(new GetFacetsPageRequest { IncludeProperties = """{"volume": 500}""" }));
        Assert.Equal(["Вода Полная", "Вода Пустая"], await Select(new GetFacetsPageRequest { ExcludeProperties = """{"gas": true}""" }));
    }

    [Fact]
    public async Task Facets_are_selected_by_their_relations_dates_and_markup()
    {
        var publisher = Guid.NewGuid();
        var ids = await fixture.AddFacets(
            new StorageFacet
            {
                Name = "Чай Связи", RetailerId = ProductsFixture<FacetsTests>.RetailerId, FirstPublisherId = publisher, MarkedUpByCutsPercent = 80,
                Kkts = [new() { KktRegId = "0001" }], Inns = [new() { Inn = "7700000001" }], CreatedAt = DateTime.UtcNow.AddDays(-10)
            },
            new StorageFacet { Name = "Чай Без Связей", MarkedUpByCutsPercent = 20 });
        // Writes the markup status column of the first facet directly in SQL, so the status filter
        // at the end has a facet to match.
        await fixture.Run<ProductDbContext>(db => db.Database.ExecuteSqlRawAsync(
            "UPDATE facet_analyticalmarkup SET status = 3 WHERE facet_id = {0}", ids[0]));
        var linked = new[] { "Чай Связи" };

        Assert.Equal(linked, await Names(ids, new GetFacetsPageRequest { Inns = ["7700000001"] }));
        Assert.Equal(linked, await Names(ids, new GetFacetsPageRequest { KktRegIds = ["0001"] }));
        Assert.Equal(linked, await Names(ids, new GetFacetsPageRequest { RetailerIds = [ProductsFixture<FacetsTests>.RetailerId] }));
        Assert.Equal(linked, await Names(ids, new GetFacetsPageRequest { FirstPublisherId = publisher }));
        Assert.Equal(linked, await Names(ids, new GetFacetsPageRequest { CreatedAtTo = DateTime.UtcNow.AddDays(-1) }));
        Assert.Equal(["Чай Без Связей"], await Names(ids, new GetFacetsPageRequest { CreatedAtFrom = DateTime.UtcNow.AddDays(-1) }));
        // The percent bounds are inclusive: more than 80 keeps the facet at exactly 80, and less
        // than 20 keeps the one at exactly 20.
        Assert.Equal(linked, await Names(ids, new GetFacetsPageRequest { MarkedUpByCutsPercentMoreThan = 80 }));
        Assert.Equal(["Чай Без Связей"], await Names(ids, new GetFacetsPageRequest { MarkedUpByCutsPercentLessThan = 20 }));
        Assert.Equal(linked, await Names(ids, new GetFacetsPageRequest
            { AnalyticalMarkupStatus = Platform.Products.Storage.Facets.AnalyticalMarkups.FacetAnalyticalMarkupStatus.MarkedUpWithoutConflicts }));
    }

    [Fact]
    public async Task Each_sort_key_has_its_default_direction()
    {
        var old = DateTime.UtcNow.AddDays(-1);
        // Each key orders the two facets differently. Сок А has barcode 1, a brand, a retailer, 90
        // percent and the larger three-month amount. Сок Б is created earlier and is larger in the
        // one- and six-month amounts.
        var ids = await fixture.AddFacets(
            new StorageFacet { Name = "Сок Б", Barcode = "2", CreatedAt = old, MarkedUpByCutsPercent = 10, TotalAmountForOneMonth = 5, TotalAmountForThreeMonths = 1, TotalAmountForSixMonths = 9 },
            new StorageFacet { Name = "Сок А", Barcode = "1", Brand = NewBrand("сок"), RetailerId = ProductsFixture<FacetsTests>.RetailerId, MarkedUpByCutsPercent = 90, TotalAmountForOneMonth = 1, TotalAmountForThreeMonths = 5, TotalAmountForSixMonths = 1 });
        Task<string?[]> Sorted(GetFacetsRequest.FacetsQuerySortType sortBy, Core.Contracts.Http.SortOptionsDirection? direction = null) =>
            Names(ids, new GetFacetsPageRequest { SortBy = sortBy, SortDirection = direction });
        string?[] ab = ["Сок А", "Сок Б"], ba = ["Сок Б", "Сок А"];

        // Traced defaults: CreatedAt (the reverse of its Ascending result), the percent and the
        // amounts come back largest first. Name, Barcode, Retailer and Brand come back ascending,
        // with the facet lacking a retailer or brand last.
        Assert.Equal(ab, await Sorted(GetFacetsRequest.FacetsQuerySortType.CreatedAt));
        Assert.Equal(ba, await Sorted(GetFacetsRequest.FacetsQuerySortType.CreatedAt, Core.Contracts.Http.SortOptionsDirection.Ascending));
        Assert.Equal(ab, await Sorted(GetFacetsRequest.FacetsQuerySortType.Name));
        Assert.Equal(ab, await Sorted(GetFacetsRequest.FacetsQuerySortType.Barcode));
        Assert.Equal(ba, await Sorted(GetFacetsRequest.FacetsQuerySortType.UpdatedAt));
        Assert.Equal(ab, await Sorted(GetFacetsRequest.FacetsQuerySortType.Retailer));
        Assert.Equal(ba, await Sorted(GetFacetsRequest.FacetsQuerySortType.Retailer, Core.Contracts.Http.SortOptionsDirection.Descending));
        Assert.Equal(ab, await Sorted(GetFacetsRequest.FacetsQuerySortType.MarkedUpByCutsPercent));
        Assert.Equal(ba, await Sorted(GetFacetsRequest.FacetsQuerySortType.TotalAmountForOneMonth));
        Assert.Equal(ab, await Sorted(GetFacetsRequest.FacetsQuerySortType.TotalAmountForThreeMonths));
        Assert.Equal(ba, await Sorted(GetFacetsRequest.FacetsQuerySortType.TotalAmountForSixMonths));
        Assert.Equal(ab, await Sorted(GetFacetsRequest.FacetsQuerySortType.Brand, Core.Contracts.Http.SortOptionsDirection.Ascending));
        Assert.Equal(ba, await Sorted(GetFacetsRequest.FacetsQuerySortType.Brand, Core.Contracts.Http.SortOptionsDirection.Descending));
        Assert.Equal(ab, await Sorted(GetFacetsRequest.FacetsQuerySortType.Brand));
    }

    [Fact]
    public async Task Kkts_and_inns_of_a_facet_are_paged_by_prefix()
    {
        // RegId matches by prefix ignoring case, so AB1 and ab2 count while CD3 does not, and
        // TotalCount reports both although the page holds one. Inn also matches by prefix, so only
        // 7701 starts with 77.
        var id = (await fixture.AddFacets(new StorageFacet
        {
            Name = "Квас Кассы", Kkts = [new() { KktRegId = "AB1" }, new() { KktRegId = "ab2" }, new() { KktRegId = "CD3" }],
            Inns = [new() { Inn = "7701" }, new() { Inn = "5001" }]
        }))[0];

        var kkts = await fixture.Run<FacetsRetriever, Core.Contracts.Http.IPageableReadOnlyCollection<string>>(r =>
            r.GetKkts(id, new GetFacetsKktsPageRequest { RegId = "ab", PageCount = 1 }, default));
        var inns = await fixture.Run<FacetsRetriever, Core.Contracts.Http.IPageableReadOnlyCollection<string>>(r =>
            r.GetInns(id, new GetFacetsInnsPageRequest { Inn = "77" }, default));

        Assert.Equal((2u, 1), (kkts.TotalCount, kkts.Items!.Count));
        Assert.Equal(["7701"], inns.Items!);
    }

    /// <summary>
    /// Saves a brand named after the cut directly in the database, then creates the cut with that
    /// brand and waits for event handling so links and markup exist.
    /// </summary>
    private async Task<Guid> Cut(string name)
    {
        var brand = NewBrand(name);
        await fixture.Run<ProductDbContext>(db => { db.Brands.Add(brand); return db.SaveChangesAsync(); });
        var id = await fixture.Run<CutCreator, Guid>(c => c.Create(new CreateCutRequest { Name = name, Brands = [new IdDto { Id = brand.Id }] }));
        await fixture.WhenEventsHandled();
        return id;
    }

    [Fact]
    public async Task A_page_includes_cuts_suggested_cuts_word_parts_and_markup_and_is_selected_by_cut_and_word()
    {
        var ids = await fixture.AddFacets(new StorageFacet { Name = "Пельмени Сибирские" }, new StorageFacet { Name = "Вареники, вишня" });
        var dumplings = await Cut("пельмени");
        var pending = await Cut("вареники");
        // The second cut is set to Processing, the second facet's markup row is deleted, and two
        // word links are added to that facet with ids that have no Word rows.
        await fixture.Run<ProductDbContext>(db => db.Cuts.Where(c => c.Id == pending)
            .ExecuteUpdateAsync(u => u.SetProperty(c => c.Status, Storage.Cuts.CutStatus.Processing)));
        await fixture.Run<ProductDbContext>(db => db.FacetAnalyticalMarkups.Where(m => m.FacetId == ids[1]).ExecuteDeleteAsync());
        var (word, otherWord) = (Guid.NewGuid(), Guid.NewGuid());
        await fixture.Run<ProductDbContext>(db =>
        {
            db.FacetWords.AddRange(new Storage.Facets.Words.FacetWord { FacetId = ids[1], WordId = word, CreatedAt = DateTime.UtcNow },
                new Storage.Facets.Words.FacetWord { FacetId = ids[1], WordId = otherWord, CreatedAt = DateTime.UtcNow });
            return db.SaveChangesAsync();
        });

        var page = await Page(new GetFacetsPageRequest
            { Ids = ids, SortBy = GetFacetsRequest.FacetsQuerySortType.Name, IncludeCuts = true, IncludeAnalyticalMarkup = true });

        // Sorted by name, the dumplings-with-cherry facet comes first.
        var (varenyky, pelmeni) = (page[0], page[1]);
        // NameWordParts splits the name into its words and the separators between them.
        Assert.Equal(["Вареники", ", ", "вишня"], varenyky.NameWordParts!);
        Assert.Equal(["вареники"], varenyky.Cuts!.Select(c => c.Name));
        // A cut in Processing still shows among the facet's cuts and suggested cuts. With its
        // markup row removed, the facet reports NotMarkedUp.
        Assert.Equal(["вареники"], varenyky.SuggestedCuts!.Select(c => c.Name));
        Assert.Equal(FacetAnalyticalMarkupStatus.NotMarkedUp, varenyky.AnalyticalMarkup!.Status);
        Assert.Equal(["пельмени"], pelmeni.Cuts!.Select(c => c.Name));
        Assert.Equal(["пельмени"], pelmeni.AnalyticalMarkup!.Brands.Select(b => b.Name));
        Assert.Equal(["Пельмени Сибирские"], await Names(ids, new GetFacetsPageRequest { CutIds = [dumplings] }));
        // WordIds filters by the facet-word links alone, so the word ids need no Word rows.
        Assert.Equal(["Вареники, вишня"], await Names(ids, new GetFacetsPageRequest { WordIds = [word, otherWord] }));
        // Linking the first facet to the pending cut as well means one facet matches both cuts;
        // Count still gives 2, one per facet.
        await fixture.Run<ProductDbContext>(db =>
        {
            db.FacetCuts.Add(new Storage.Facets.Cuts.FacetCut { FacetId = ids[0], CutId = pending, CreatedAt = DateTime.UtcNow });
            return db.SaveChangesAsync();
        });
        Assert.Equal(2u, await fixture.Run<FacetsRetriever, uint>(r => r.Count(new GetFacetsRequest { Ids = ids, CutIds = [dumplings, pending] })));
    }

    [Fact]
    public async Task Facet_ids_are_enumerated_by_name_word_start_by_cut_or_both()
    {
        var ids = await fixture.AddFacets(
            new StorageFacet { Name = "Сырок глазированный" },
            new StorageFacet { Name = "Глазированный сырок" },
            new StorageFacet { Name = "Сырок удалённый", DeletedAt = DateTime.UtcNow });
        var cut = await Cut("глазированный сырок");
        Task<List<Guid>> Enumerate(string? nameWordStart = null, Guid? cutId = null) =>
            fixture.Run<FacetIdsRetriever, List<Guid>>(r => r.Enumerate(nameWordStart, cutId).ToListAsync().AsTask());

        // The name filter matches the start of any word, not only the first word, and leaves out
        // the deleted facet. Intersect ignores facets that other tests in the class added.
        Assert.Equal(ids[..2].Order(), (await Enumerate("сыр")).Intersect(ids).Order());
        // The cut links only the facet whose words follow the cut's order. Both filters together
        // must hold, so a word start that no linked facet has yields nothing.
        Assert.Equal([ids[1]], await Enumerate(cutId: cut));
        Assert.Equal([ids[1]], await Enumerate("глаз", cut));
        Assert.Empty(await Enumerate("ванильный", cut));
    }
}
