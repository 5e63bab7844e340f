using Microsoft.EntityFrameworkCore;

namespace Platform.Products.Storage;

/// <summary>
/// Creates the products schema in an empty database: the russian_nostop text search configuration
/// behind Facet.NameTsv, the model's tables, and the analytical markup row (NotMarkedUp) that the
/// database gives every facet on insert.
/// </summary>
public static class ProductSchema
{
    private const string TextSearch =
        """
        CREATE TEXT SEARCH DICTIONARY russian_nostop_stem (TEMPLATE = snowball, Language = russian);
        CREATE TEXT SEARCH CONFIGURATION russian_nostop (COPY = russian);
        ALTER TEXT SEARCH CONFIGURATION russian_nostop ALTER MAPPING FOR word, hword, hword_part WITH russian_nostop_stem;
        """;

    private const string MarkupRow =
        """
        CREATE FUNCTION facet_analyticalmarkup_insert() RETURNS trigger LANGUAGE plpgsql AS $$
        BEGIN
            INSERT INTO facet_analyticalmarkup (facet_id, status, updated_at) VALUES (NEW.id, 1, now());
            RETURN NEW;
        END $$;
        CREATE TRIGGER facet_analyticalmarkup_insert AFTER INSERT ON facet
            FOR EACH ROW EXECUTE FUNCTION facet_analyticalmarkup_insert();
        """;

    public static async Task ApplyAsync(ProductDbContext dbContext, CancellationToken ct = default)
    {
        await dbContext.Database.ExecuteSqlRawAsync(TextSearch, ct);
        await dbContext.Database.ExecuteSqlRawAsync(dbContext.Database.GenerateCreateScript(), ct);
        await dbContext.Database.ExecuteSqlRawAsync(MarkupRow, ct);
    }
}
