/*
 * Integration tests for moving facets through Excel workbooks. Export builds a sheet from the
 * chosen facets. Import reads rows, creates or updates facets, and is checked against the product
 * database, its tag export rows and the facet copy held in the campaign database. Workbooks are
 * built and read in memory with EPPlus, so the tests compare plain cell text. All tests share one
 * ProductsFixture through IClassFixture, which is why every test uses its own facet names and
 * Shown looks facets up by exact name.
 */
using CampaignDbContext = Campaign.Storage.CampaignDbContext;
using Core.ExcelProcessing;
using Core.Storage.EntityFrameworkCore;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using OfficeOpenXml;
using Platform.Products.LegacyRussian.Facets.Exporting;
using Platform.Products.LegacyRussian.Facets.Importing;
using Platform.Products.LegacyRussian.Facets.Retrieval;
using Platform.Products.Storage;
using Platform.Products.Storage.Brands;
using Platform.Products.Storage.Facets.Tags;
using Platform.Products.Storage.Tags;
using Xunit;
using StorageFacet = Platform.Products.Storage.Facets.Facet;

namespace Platform.Products.Tests;

public class ExcelTests(ProductsFixture<ExcelTests> fixture) : IClassFixture<ProductsFixture<ExcelTests>>
{
    /// <summary>
    /// The seven columns an import expects, in order. The exported sheet has eight, because the
    /// retailer is split over two columns.
    /// </summary>
    private static readonly string[] ImportHeader = ["Наименование", "Идентификатор ритейлера", "Бренд", "Теги", "Вес, гр.", "Объём, мл.", "Жирность, %"];

    /// <summary>
    /// Each call makes a new tag with a fresh id, so two calls with the same name give two distinct
    /// tags sharing that name.
    /// </summary>
    private static FacetTag Link(string tag) => new() { Tag = new Tag { Id = Guid.NewGuid(), Name = tag, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow } };

    private static Brand NewBrand(string name) => new() { Id = Guid.NewGuid(), Name = name, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };

    private Task<ExcelFile> Export(IReadOnlyCollection<Guid> ids) =>
        fixture.Run<IExcelFacetExporter, ExcelFile>(e => e.Export(new GetFacetsRequest { Ids = ids, SortBy = GetFacetsRequest.FacetsQuerySortType.Name }));

    /// <summary>
    /// Reads every used row of the first sheet, columns 1 to 8, as text. Column 5 holds tags and is
    /// sorted so the comparison does not depend on tag order.
    /// </summary>
    private static string[][] Cells(ExcelFile file)
    {
        using var package = new ExcelPackage(new MemoryStream(file.Content));
        var sheet = package.Workbook.Worksheets.First();
        return Enumerable.Range(1, sheet.Dimension.End.Row)
            .Select(r => Enumerable.Range(1, 8).Select(c => c == 5 ? Sorted(sheet.Cells[r, c].Text) : sheet.Cells[r, c].Text).ToArray()).ToArray();
    }

    // Tags come in no set order; sorting keeps the ", " joins to compare.
    private static string Sorted(string tags) => string.Join(", ", tags.Split(", ").Order());

    /// <summary>
    /// Writes the header as row 1 and each given row below it; null cells stay empty. The package
    /// is saved to bytes before the using block disposes it, and a fresh stream over those bytes
    /// goes to the importer.
    /// </summary>
    private Task<ExcelImportResult> Import(params string[][] rows)
    {
        using var package = new ExcelPackage();
        var sheet = package.Workbook.Worksheets.Add("Фасеты");
        foreach (var (row, r) in rows.Prepend(ImportHeader).Select((row, r) => (row, r)))
            for (var c = 0; c < row.Length; c++)
                sheet.Cells[r + 1, c + 1].Value = row[c];
        var content = package.GetAsByteArray();
        return fixture.Run<IExcelFacetImporter, ExcelImportResult>(i => i.Import(new MemoryStream(content)));
    }

    /// <summary>
    /// Finds the facet by exact name and retailer, where a null retailerId selects a facet with no
    /// retailer. It then reloads the facet through FacetsRetriever so that brand and tags come with
    /// it.
    /// </summary>
    private async Task<StorageFacet> Shown(string name, Guid? retailerId = null)
    {
        var id = await fixture.Run<ProductDbContext, Guid>(db => db.Facets.Where(f => f.Name == name && f.RetailerId == retailerId).Select(f => f.Id).SingleAsync());
        return (await fixture.Run<FacetsRetriever, StorageFacet>(r => r.Get(id)))!;
    }

    /// <summary>
    /// Reads the campaign database's copy of a facet with its brand and tags, to see what an import
    /// mirrored.
    /// </summary>
    private Task<Campaign.Storage.Facet> Mirrored(string name) => fixture.Run<CampaignDbContext, Campaign.Storage.Facet>(db =>
        db.Facets.Include(f => f.Brand).Include(f => f.FacetTags).ThenInclude(t => t.Tag).SingleAsync(f => f.Name == name));

    /// <summary>
    /// Seeds the campaign database with a facet of the given name, brand and tags, so an import
    /// touching the product facet of that name has a copy to update.
    /// </summary>
    private Task AddCampaignFacet(string name, string brand, params string[] tags) => fixture.Run<CampaignDbContext>(async db =>
    {
        var facet = new Campaign.Storage.Facet { Id = Guid.NewGuid(), Name = name, UpdatedAt = DateTime.UtcNow, Brand = new() { Id = Guid.NewGuid(), Name = brand } };
        foreach (var tag in tags)
            facet.FacetTags.Add(new() { Tag = new() { Id = Guid.NewGuid(), Name = tag, CreatedAt = DateTime.UtcNow }, CreatedAt = DateTime.UtcNow });
        db.Facets.Add(facet);
        await db.SaveChangesAsync();
    });

    /// <summary>
    /// Tag ids of the facet's export rows that NotDeletedOffset keeps.
    /// </summary>
    private Task<Guid[]> LiveExports(Guid facetId) => fixture.Run<ProductDbContext, Guid[]>(db =>
        db.FacetTagsExport.NotDeletedOffset().Where(e => e.FacetId == facetId).Select(e => e.TagId).ToArrayAsync());

    private static string[] TagNames(StorageFacet facet) => facet.FacetTags.Select(t => t.Tag.Name).Order().ToArray();

    [Fact]
    public async Task Export_writes_the_header_and_a_row_per_selected_facet()
    {
        // Three facets, of which only the first two are exported. One has a brand, two tags and
        // all three properties; the other's only property is null.
        var ids = await fixture.AddFacets(
            new StorageFacet { Name = "Экспорт молоко", Brand = NewBrand("простоквашино"), FacetTags = [Link("молочное"), Link("акция")],
                Properties = """{"weight": "930", "volume": "1000", "fatContent": "2.5"}""" },
            new StorageFacet { Name = "Экспорт хлеб", Properties = """{"weight": null}""" },
            new StorageFacet { Name = "Экспорт не выбран" });

        var file = await Export(ids[..2]);

        // The file name is a bracketed timestamp followed by a fixed suffix.
        Assert.Matches(@"^\[\d{4}\.\d{2}\.\d{2}-\d{2}:\d{2}\] - Facets\.xlsx$", file.FileName);
        // Rows follow the name sort from the request, a null property becomes an empty cell, and a
        // facet without a retailer leaves both retailer columns empty.
        Assert.Equal([
            ["Наименование", "ИНН ритейлера", "Название ритейлера", "Бренд", "Теги", "Вес, гр.", "Объем, мл.", "Жирность, %"],
            ["Экспорт молоко", "", "", "простоквашино", "акция, молочное", "930", "1000", "2.5"],
            ["Экспорт хлеб", "", "", "", "", "", "", ""]], Cells(file));
    }

    [Fact]
    public async Task Export_allows_exactly_the_item_limit_and_refuses_more()
    {
        var ids = await fixture.AddFacets(Enumerable.Range(1, 4).Select(i => new StorageFacet { Name = $"Лимит {i}" }).ToArray());

        // Three facets export as a header plus three rows, while four are refused with
        // tooManyEntries, so the limit in force here is three.
        Assert.Equal(4, Cells(await Export(ids[..3])).Length);
        var refused = await Assert.ThrowsAsync<ValidationException>(() => Export(ids));
        Assert.Equal("tooManyEntries", refused.Errors.Single().ErrorMessage);
    }

    [Fact]
    public async Task Import_creates_a_facet_updates_another_and_fails_a_row_without_a_name()
    {
        await fixture.AddFacets(new StorageFacet { Name = "Импорт кефир", Brand = NewBrand("старый"), FacetTags = [Link("старое")],
            Properties = """{"weight": "500", "volume": "900"}""" });
        await AddCampaignFacet("Импорт кефир", "старый", "старое", "скидка");
        var retailer = ProductsFixture<ExcelTests>.RetailerId.ToString();

        // The first row creates a facet: its name is trimmed with inner spaces collapsed, and its
        // tags are split on commas and lower-cased. The second row updates the existing facet by
        // name; its trailing comma adds no tag and its null volume keeps the stored 900. The third
        // row has no name and fails.
        var result = await Import(
            ["  Импорт   сметана ", retailer, "Импорт бренд", "Молочное, скидка", "300", null, "20"],
            ["Импорт кефир", null, "домик", "кисломолочное, скидка,", "1000", null, "3.2"],
            [null, retailer, "ничей", "ничье"]);

        // Two rows applied and one failed.
        Assert.Equal(new ExcelImportResult(2, 1), result);
        var created = await Shown("Импорт сметана", ProductsFixture<ExcelTests>.RetailerId);
        Assert.Equal("Импорт бренд", created.Brand?.Name);
        Assert.Equal(["молочное", "скидка"], TagNames(created));
        var updated = await Shown("Импорт кефир");
        Assert.Equal("домик", updated.Brand?.Name);
        Assert.Equal(["кисломолочное", "скидка"], TagNames(updated));
        // Properties are merged: weight and fat content are replaced or added, while volume keeps
        // its old value.
        Assert.Equal(new Dictionary<string, string> { ["weight"] = "1000", ["volume"] = "900", ["fatContent"] = "3.2" },
            JsonConvert.DeserializeObject<Dictionary<string, string>>(updated.Properties));

        // After the update, the facet's live export rows list exactly its current tags. The
        // campaign copy matches in brand, in tags and in the Properties string.
        Assert.Equal(updated.FacetTags.Select(t => t.TagId).Order(), (await LiveExports(updated.Id)).Order());
        var mirror = await Mirrored("Импорт кефир");
        Assert.Equal("домик", mirror.Brand?.Name);
        Assert.Equal(["кисломолочное", "скидка"], mirror.FacetTags.Select(t => t.Tag.Name).Order());
        Assert.Equal(updated.Properties, mirror.Properties);

        // The updated facet sorts first by name, so row 1 of the export is its row.
        var file = await Export([created.Id, updated.Id]);
        Assert.Equal(["Импорт кефир", "", "", "домик", "кисломолочное, скидка", "1000", "900", "3.2"], Cells(file)[1]);
    }

    [Fact]
    public async Task Import_fails_bad_retailers_and_a_doubled_tag_alone_and_markers_clear_brand_and_tags()
    {
        // Setup: a facet with a brand, a tag and a live export row for that tag; a second facet
        // with its own brand and tag; two separate tags that share one name; and a campaign copy
        // of the first facet.
        var link = Link("маркерный");
        var id = (await fixture.AddFacets(new StorageFacet { Name = "Маркеры", Brand = NewBrand("маркерный"), FacetTags = [link] }))[0];
        await fixture.AddFacets(new StorageFacet { Name = "Маркеры ряженка", Brand = NewBrand("прежний"), FacetTags = [Link("прежний")] });
        await fixture.Run<ProductDbContext>(db =>
        {
            db.Tags.AddRange(Link("дубль").Tag, Link("дубль").Tag);
            db.FacetTagsExport.Add(new() { Id = Guid.NewGuid(), FacetId = id, TagId = link.Tag.Id, CreatedAt = DateTimeOffset.UtcNow, UpdatedAt = DateTimeOffset.UtcNow });
            return db.SaveChangesAsync();
        });
        await AddCampaignFacet("Маркеры", "маркерный");

        // Rows: a retailer that is not a Guid, an unknown retailer Guid, a tag name held by two
        // tags, and the no-brand and no-tags markers for the first facet.
        var result = await Import(
            ["Маркеры ритейлер", "не-guid"],
            ["Маркеры ритейлер", Guid.NewGuid().ToString()],
            ["Маркеры ряженка", null, "Новобренд", "дубль"],
            ["Маркеры", null, "Без бренда", "без тегов"]);

        // Only the marker row applies. The row with the ambiguous tag fails as a whole, so its
        // brand change is not kept either.
        Assert.Equal(new ExcelImportResult(1, 3), result);
        var kept = await Shown("Маркеры ряженка");
        Assert.Equal(("прежний", "прежний"), (kept.Brand?.Name, TagNames(kept).Single()));
        // The markers clear the brand and every tag, remove the tag's export row and clear the
        // brand on the campaign copy. The failed retailer rows create no facet.
        var cleared = await Shown("Маркеры");
        Assert.Null(cleared.Brand);
        Assert.Empty(cleared.FacetTags);
        Assert.Empty(await LiveExports(id));
        Assert.Null((await Mirrored("Маркеры")).Brand);
        Assert.False(await fixture.Run<ProductDbContext, bool>(db => db.Facets.AnyAsync(f => f.Name == "Маркеры ритейлер")));
    }
}
