// The host's part, in short: settings from the environment, the schema, the container; then two
// existing facets, and a feature, a brand and a cut made through the library.
using Core.Eventing;
using Example;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Platform.Products.LegacyRussian.Cuts;
using Platform.Products.LegacyRussian.Cuts.Creation;
using Platform.Products.LegacyRussian.Cuts.Retrieval;
using Platform.Products.LegacyRussian.FacetAnalyticalMarkup.Retrieval;
using Platform.Products.LegacyRussian.FacetFeatures.Creation;
using Platform.Products.LegacyRussian.Facets.BrandsManagement;
using Platform.Products.LegacyRussian.Facets.Management;
using Platform.Products.Storage;
using Platform.Products.Storage.Facets;

// With prefix "example" the databases are example_products, example_campaign and
// example_publishers.
var settings = ProductsSettings.FromEnvironment("example");
// AddProductsHost binds this key to FacetsExportOptions through the FacetsExport section.
var configuration = new ConfigurationBuilder()
    .AddInMemoryCollection(new Dictionary<string, string?> { ["FacetsExport:ItemsLimit"] = "10000" })
    .Build();
// await using disposes the provider and its singletons when the program ends.
await using var services = new ServiceCollection().AddProductsHost(settings, configuration).BuildServiceProvider();
// Every run starts from empty databases, as the previous run's ones are dropped.
await services.CreateDatabasesAsync(settings);

// Each call resolves its service in a fresh scope, disposed once the call is awaited, so steps
// share no tracked entities or DbContext.
async Task<T> Run<TService, T>(Func<TService, Task<T>> call) where TService : notnull
{
    using var scope = services.CreateScope();
    return await call(scope.ServiceProvider.GetRequiredService<TService>());
}

Facet[] facets = [new() { Name = "Молоко Простоквашино 2,5%" }, new() { Name = "Кефир Домик в деревне 1%" }];
// The facets are inserted directly with ids and times set in code; the database trigger gives each
// one a NotMarkedUp markup row. SaveChangesAsync returns the row count, hence int.
await Run<ProductDbContext, int>(db =>
{
    foreach (var facet in facets)
        (facet.Id, facet.CreatedAt, facet.UpdatedAt) = (Guid.NewGuid(), DateTime.UtcNow, DateTime.UtcNow);
    db.Facets.AddRange(facets);
    return db.SaveChangesAsync();
});

var feature = await Run<FacetFeatureCreator, Guid>(c => c.Create(new CreateFacetFeatureRequest { Name = "Молочное" }));
var brand = await Run<BrandsCreator, BrandDto>(c => c.Create(new CreateBrandOrTagRequest { Name = "Простоквашино" }));
var cutId = await Run<CutCreator, Guid>(c => c.Create(new CreateCutRequest
    { Name = "Молоко", Brands = [new IdDto { Id = brand.Id }], Features = [new IdDto { Id = feature }] }));
// Events emitted by the calls above are only queued. This waits until the bus worker has handled
// them, and anything their consumers emitted, so the reads below see the results.
await services.GetRequiredService<InProcessEventBus>().WhenIdle();

var cut = await Run<CutRetriever, Cut>(r => r.Get(cutId));
Console.WriteLine($"cut {cut.Name}: {cut.Status}; brands: {string.Join(", ", cut.Brands.Select(b => b.Name))}; features: {string.Join(", ", cut.Features.Select(f => f.Name))}");
// ToListAsync gives a ValueTask here, and AsTask turns it into the Task that Run expects.
var markups = await Run<FacetAnalyticalMarkupRetriever, List<FacetAnalyticalMarkup>>(r => r.Enumerate(facets.Select(f => f.Id)).ToListAsync().AsTask());
foreach (var facet in facets)
{
    // Single throws if a facet has no markup row or more than one; the insert trigger makes
    // exactly one per facet.
    var markup = markups.Single(m => m.FacetId == facet.Id);
    Console.WriteLine($"facet {facet.Name}: {markup.Status}; brands: {string.Join(", ", markup.Brands.Select(b => b.Name))}; features: {string.Join(", ", markup.Features.Select(f => f.Name))}");
}
