/*
 * Sets up a runnable host for the products library. ProductsSettings picks the PostgreSQL and
 * Redis servers and turns a name prefix into per-service database names. AddProductsHost fills the
 * DI container with three contexts on those databases, the library's modules and in-process
 * services. CreateDatabasesAsync then drops and rebuilds the databases with their schema. The
 * order is AddProductsHost, then building the provider, then CreateDatabasesAsync before any
 * request, because the contexts resolved there are the ones registered here.
 */
using Campaign.Storage;
using Core.Eventing;
using Core.Locking;
using Core.RabbitMqTransport;
using Core.RedisStorage;
using Core.Serialization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Npgsql;
using Platform.Products.LegacyRussian.Cuts;
using Platform.Products.LegacyRussian.FacetAnalyticalMarkup;
using Platform.Products.LegacyRussian.FacetCuts;
using Platform.Products.LegacyRussian.FacetFeatures;
using Platform.Products.LegacyRussian.FacetWords;
using Platform.Products.LegacyRussian.Facets;
using Platform.Products.LegacyRussian.Facets.Exporting;
using Platform.Products.LegacyRussian.Tags;
using Platform.Products.LegacyRussian.Words;
using Platform.Products.Storage;
using Platform.Products.Storage.Cassandra;
using Platform.Publishers.Storage;
using Platform.Retailers.Internal.Client;

namespace Example;

/// <summary>
/// Where the servers are: PRODUCTS_POSTGRES and PRODUCTS_REDIS, defaulting to this machine. Each
/// name prefix gets its own products, campaign and publishers databases.
/// </summary>
public sealed record ProductsSettings(string Postgres, string Redis, string Prefix)
{
    /// <summary>
    /// Only an unset variable takes the default, since ?? replaces null alone; a variable set to an
    /// empty string is passed on as it is.
    /// </summary>
    public static ProductsSettings FromEnvironment(string prefix) => new(
        Environment.GetEnvironmentVariable("PRODUCTS_POSTGRES") ?? "Host=127.0.0.1;Port=5432;Username=postgres",
        Environment.GetEnvironmentVariable("PRODUCTS_REDIS") ?? "127.0.0.1:6379",
        prefix);

    /// <summary>
    /// Keeps every key of Postgres and sets Database, replacing any given there; with Prefix
    /// "example" and name "products" the result ends in Database=example_products.
    /// </summary>
    public string Database(string name) =>
        new NpgsqlConnectionStringBuilder(Postgres) { Database = $"{Prefix}_{name}" }.ConnectionString;
}

/// <summary>
/// The part that the web host plays: the databases, and the container with the library's modules
/// and the stand-ins from stubs/.
/// </summary>
public static class ProductsHost
{
    /// <summary>
    /// The retailers are handed to one RetailersClient instance shared by the whole container; with
    /// none given it gets an empty array.
    /// </summary>
    public static IServiceCollection AddProductsHost(
        this IServiceCollection services, ProductsSettings settings, IConfiguration configuration,
        params RetailerResponse[] retailers)
    {
        // AutoMapper profiles and MediatR handlers are found only in this assembly, the one
        // holding ProductDbContext.
        var assembly = typeof(ProductDbContext).Assembly;
        // At LogLevel.Error the console shows errors only, so the event bus's failed consumers,
        // which it logs with LogError, still appear.
        return services
            .AddLogging(b => b.AddConsole().SetMinimumLevel(LogLevel.Error))
            .AddDbContext<ProductDbContext>(o => o.UseNpgsql(settings.Database("products")))
            .AddDbContext<CampaignDbContext>(o => o.UseNpgsql(settings.Database("campaign")))
            .AddDbContext<PublisherDbContext>(o => o.UseNpgsql(settings.Database("publishers")))
            .AddAutoMapper(_ => { }, assembly)
            .AddMediatR(c => c.RegisterServicesFromAssembly(assembly))
            .Configure<FacetsExportOptions>(configuration.GetSection("FacetsExport"))
            .AddCuts()
            .AddFacetCuts()
            .AddAnalyticalMarkup()
            .AddFacetFeatures()
            .AddFacetWords()
            .AddFacets()
            .AddTags()
            .AddWords()
            .AddInProcessEventBus()
            .AddSingleton<ILockManager, InProcessLockManager>()
            .AddSingleton<IRedisDatabaseProvider>(new RedisDatabaseProvider(settings.Redis))
            .AddSingleton(typeof(IBusPublisher<>), typeof(InMemoryBusPublisher<>))
            .AddSingleton(typeof(IJsonObjectConverter<>), typeof(JsonObjectConverter<>))
            .AddSingleton<IFacetsStorage, InMemoryFacetsStorage>()
            .AddSingleton(new RetailersClient(retailers));
    }

    /// <summary>
    /// Makes the three databases anew: the products schema through its own call, the other
    /// services' from their models.
    /// </summary>
    public static async Task CreateDatabasesAsync(this IServiceProvider services, ProductsSettings settings)
    {
        // Opens the server-level connection string, which has no prefixed database in it, because
        // PostgreSQL will not drop the database a session is connected to.
        await using (var connection = new NpgsqlConnection(settings.Postgres))
        {
            await connection.OpenAsync();
            foreach (var name in new[] { "products", "campaign", "publishers" })
            {
                // IF EXISTS lets the first run pass, and WITH (FORCE) ends other sessions still
                // open on that database so the drop can go ahead.
                await new NpgsqlCommand($"DROP DATABASE IF EXISTS {settings.Prefix}_{name} WITH (FORCE)", connection).ExecuteNonQueryAsync();
                await new NpgsqlCommand($"CREATE DATABASE {settings.Prefix}_{name}", connection).ExecuteNonQueryAsync();
            }
        }

        // AddDbContext registers the contexts as scoped, so they come from a scope that disposes
        // them when this method ends.
        using var scope = services.CreateScope();
        // Products goes through ProductSchema, not EnsureCreated, because its model needs the
        // russian_nostop text search configuration before the tables and the markup trigger after
        // them.
        await ProductSchema.ApplyAsync(scope.ServiceProvider.GetRequiredService<ProductDbContext>());
        // The database was just made empty, so EnsureCreatedAsync builds every table of this
        // context's model.
        await scope.ServiceProvider.GetRequiredService<CampaignDbContext>().Database.EnsureCreatedAsync();
        await scope.ServiceProvider.GetRequiredService<PublisherDbContext>().Database.EnsureCreatedAsync();
    }
}
