using Core.Eventing;
using Example;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Platform.Products.Storage;
using Platform.Retailers.Internal.Client;
using Xunit;

namespace Platform.Products.Tests;

/// <summary>
/// The container as the host builds it, over databases of the test class's own.
/// </summary>
public sealed class ProductsFixture<TTests> : IAsyncLifetime
{
    public static readonly Guid RetailerId = Guid.Parse("7e1a2c4d-0000-4000-8000-000000000001");

    public ServiceProvider Services { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        var settings = ProductsSettings.FromEnvironment("test_" + typeof(TTests).Name.ToLowerInvariant());
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["FacetsExport:ItemsLimit"] = "3" })
            .Build();
        Services = new ServiceCollection()
            .AddProductsHost(settings, configuration, new RetailerResponse { Id = RetailerId })
            .BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });
        await Services.CreateDatabasesAsync(settings);
    }

    public Task DisposeAsync() => Services.DisposeAsync().AsTask();

    /// <summary>
    /// Runs the call in a scope of its own, as one request of the host would.
    /// </summary>
    public async Task<TResult> Run<TService, TResult>(Func<TService, Task<TResult>> call) where TService : notnull
    {
        using var scope = Services.CreateScope();
        return await call(scope.ServiceProvider.GetRequiredService<TService>());
    }

    public Task Run<TService>(Func<TService, Task> call) where TService : notnull =>
        Run<TService, bool>(async service => { await call(service); return true; });

    public Task WhenEventsHandled() => Services.GetRequiredService<InProcessEventBus>().WhenIdle();

    /// <summary>
    /// Puts facets into the products database as existing data and gives their ids.
    /// </summary>
    public Task<Guid[]> AddFacets(params Storage.Facets.Facet[] facets) => Run<ProductDbContext, Guid[]>(async db =>
    {
        foreach (var facet in facets)
        {
            facet.Id = facet.Id == Guid.Empty ? Guid.NewGuid() : facet.Id;
            facet.CreatedAt = facet.CreatedAt == default ? DateTime.UtcNow : facet.CreatedAt;
            facet.UpdatedAt = facet.CreatedAt;
        }

        db.Facets.AddRange(facets);
        await db.SaveChangesAsync();
        return facets.Select(f => f.Id).ToArray();
    });
}
