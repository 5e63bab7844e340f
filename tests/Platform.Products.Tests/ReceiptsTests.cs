/*
 * Drives the products service through MediatR and the class fixture's container, against databases
 * created for this test class alone. Receipt lines are matched to facets, those facets are read
 * back by id, and the cached average marked-up-by-cuts percent is refreshed and then read. Each
 * fixture call runs in a new scope, as one request of the host would.
 */
using Core.RedisStorage;
using MediatR;
using Platform.Products.Contracts.Facets;
using Platform.Products.Facets.ProcessForDocument;
using Platform.Products.LegacyRussian.Facets.MarkedUpByCutsPercent.Average;
using Platform.Receipts.Primitives.Localizations;
using Xunit;
using GetByIds = Platform.Products.Contracts.Facets.GetByIds.Query;
using StorageFacet = Platform.Products.Storage.Facets.Facet;

namespace Platform.Products.Tests;

public class ReceiptsTests(ProductsFixture<ReceiptsTests> fixture) : IClassFixture<ProductsFixture<ReceiptsTests>>
{
    /// <summary>
    /// Every call sends the fixture's retailer, fixed additional info and a new Guid, so two calls
    /// with the same items differ only in that Guid.
    /// </summary>
    private Task<IReadOnlyCollection<FacetMatch>> Process(Localization localization, params DocumentItem[] items) =>
        fixture.Run<IMediator, IReadOnlyCollection<FacetMatch>>(m => m.Send(new Command(
            localization, items, ProductsFixture<ReceiptsTests>.RetailerId, Guid.NewGuid(), new AdditionalInfo("7700000000", "0000000001"))));

    [Fact]
    public async Task Lines_with_one_cleaned_name_and_gtin_share_a_facet_and_a_receipt_sent_again_gets_the_same_ids()
    {
        var ru = new Localization("ru-msk", "ru");
        DocumentItem[] receipt =
        [
            new(1, "Молоко  Домик 2,5%", "4600000000011"),
            new(2, " Молоко Домик\t2,5% ", "4600000000011"),
            new(3, "Молоко Домик 2,5%", "4600000000028")
        ];

        var first = (await Process(ru, receipt)).OrderBy(m => m.Index).ToList();
        // This second send gets a new Guid, yet the asserts below expect the same index-to-id
        // pairs.
        var again = (await Process(ru, receipt)).OrderBy(m => m.Index).ToList();

        Assert.Equal([1u, 2u, 3u], first.Select(m => m.Index));
        Assert.Equal(first[0].Id, first[1].Id);
        Assert.NotEqual(first[0].Id, first[2].Id);
        // All three names come back with inner whitespace collapsed to single spaces and the ends
        // trimmed.
        Assert.Equal(["Молоко Домик 2,5%"], first.Select(m => m.Name).Distinct());
        Assert.Equal(["4600000000011", "4600000000011", "4600000000028"], first.Select(m => m.Gtin));
        Assert.Equal(first.Select(m => (m.Index, m.Id)), again.Select(m => (m.Index, m.Id)));
    }

    [Fact]
    public async Task Get_by_ids_gives_each_held_facet_with_its_localization()
    {
        var kz = new Localization("kz-ala", "kk");
        var matches = await Process(kz, new DocumentItem(1, "Нан", "4870000000012"), new DocumentItem(2, "Сүт", "4870000000029"));
        var ids = matches.Select(m => m.Id).ToArray();

        // A random id sits between the two known ones, and only the two held facets are expected
        // back.
        var facets = await fixture.Run<IMediator, IReadOnlyCollection<BasicFacet>>(m => m.Send(new GetByIds([ids[0], Guid.NewGuid(), ids[1]])));

        Assert.Equal(
            new[] { (ids[0], "Нан", "4870000000012"), (ids[1], "Сүт", "4870000000029") }.Order(),
            facets.Select(f => (f.Id, f.Name, f.Gtin)).Order());
        Assert.All(facets, f => Assert.Equal(kz, f.Localization));
    }

    [Fact]
    public async Task The_average_marked_up_by_cuts_percent_is_absent_until_refreshed_and_then_read_back()
    {
        await fixture.AddFacets(
            new StorageFacet { Name = "Сыр", MarkedUpByCutsPercent = 10 },
            new StorageFacet { Name = "Хлеб", MarkedUpByCutsPercent = 25 },
            new StorageFacet { Name = "Чай", MarkedUpByCutsPercent = 26 });
        // Removes any average already in Redis so that the null check holds whatever ran before.
        await fixture.Run<IRedisDatabaseProvider>(p => p.GetDatabase().KeyDeleteAsync("products.facets.marked-up-by-cuts-percent.average"));
        Assert.Null(await fixture.Run<Retriever, Average?>(r => r.Get()));
        var before = DateTimeOffset.UtcNow;

        await fixture.Run<Refresher>(r => r.Refresh());
        var average = await fixture.Run<Retriever, Average>(r => r.Get());

        // (10 + 25 + 26) / 3 = 61 / 3 ≈ 20.333, checked to nine decimal places.
        Assert.Equal((10 + 25 + 26) / 3.0, average.Value, 9);
        // UpdatedAt must fall between the moment before Refresh ran and now.
        Assert.InRange(average.UpdatedAt, before, DateTimeOffset.UtcNow);
    }
}
