/*
 * An EF Core context over the products tables, with one DbSet per entity, each a Set<T>() call
 * that holds no state of its own. OnConfiguring adds snake_case naming on top of the options given
 * through DI. OnModelCreating adds what the attributes cannot express: the generated text search
 * column, the name uniqueness rule, and the one-to-one markup with its two child collections.
 * ProductSchema builds the database from this model.
 */
using Microsoft.EntityFrameworkCore;
using Platform.Products.Storage.Brands;
using Platform.Products.Storage.Cuts;
using Platform.Products.Storage.Facets;
using Platform.Products.Storage.Facets.AnalyticalMarkups;
using Platform.Products.Storage.Facets.Cuts;
using Platform.Products.Storage.Facets.Features;
using Platform.Products.Storage.Facets.Inns;
using Platform.Products.Storage.Facets.Kkts;
using Platform.Products.Storage.Facets.Tags;
using Platform.Products.Storage.Facets.TagsExport;
using Platform.Products.Storage.Facets.Words;
using Platform.Products.Storage.Tags;
using Platform.Products.Storage.Words;

namespace Platform.Products.Storage;

/// <summary>
/// The products database. Tables are named on the entities; columns are the snake_case of their
/// properties.
/// </summary>
public class ProductDbContext(DbContextOptions<ProductDbContext> options) : DbContext(options)
{
    public DbSet<Cut> Cuts => Set<Cut>();
    public DbSet<Brand> Brands => Set<Brand>();
    public DbSet<Tag> Tags => Set<Tag>();
    public DbSet<Word> Words => Set<Word>();
    public DbSet<Facet> Facets => Set<Facet>();
    public DbSet<FacetFeature> FacetFeatures => Set<FacetFeature>();
    public DbSet<FacetCut> FacetCuts => Set<FacetCut>();
    public DbSet<FacetWord> FacetWords => Set<FacetWord>();
    public DbSet<FacetTag> FacetTags => Set<FacetTag>();
    public DbSet<FacetTagExport> FacetTagsExport => Set<FacetTagExport>();
    public DbSet<FacetKkt> FacetKkts => Set<FacetKkt>();
    public DbSet<FacetInn> FacetInn => Set<FacetInn>();
    public DbSet<FacetAnalyticalMarkup> FacetAnalyticalMarkups => Set<FacetAnalyticalMarkup>();

    /// <summary>
    /// Runs for every context instance. This maps properties to column names such as facets_count
    /// and facet_id, the names the raw SQL in WordUpdater and ProductSchema relies on.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) =>
        optionsBuilder.UseSnakeCaseNamingConvention();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Npgsql makes NameTsv a stored generated column over Name under russian_nostop, so that
        // configuration must exist before the table is created.
        modelBuilder.Entity<Facet>().HasGeneratedTsVectorColumn(f => f.NameTsv, "russian_nostop", f => new { f.Name });
        // NULLS NOT DISTINCT: two shared facets (RetailerId null) named "Milk" conflict, as would
        // two of one retailer, while one "Milk" per retailer is allowed.
        modelBuilder.Entity<Facet>().HasIndex(f => new { f.Name, f.RetailerId }).IsUnique().AreNullsDistinct(false);
        // The markup's key FacetId is also its foreign key to the facet, which makes the relation
        // one-to-one; its brand and feature rows hang off the same FacetId.
        modelBuilder.Entity<Facet>().HasOne(f => f.AnalyticalMarkup).WithOne().HasForeignKey<FacetAnalyticalMarkup>(m => m.FacetId);
        modelBuilder.Entity<FacetAnalyticalMarkup>().HasMany(m => m.Brands).WithOne().HasForeignKey(b => b.FacetId);
        modelBuilder.Entity<FacetAnalyticalMarkup>().HasMany(m => m.FacetFeatures).WithOne().HasForeignKey(f => f.FacetId);
    }
}
