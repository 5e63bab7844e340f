/*
 * Imports spreadsheet rows that describe product facets into the product database, one row at a
 * time. For each row, the name is preprocessed and an optional retailer id is checked against the
 * retailers service. A facet with the same name and retailer is then found or created, and brand,
 * tags and properties are applied only when the row supplies them. Tag links are mirrored in an
 * export table whose records are soft-deleted rather than removed. A successful row is saved and
 * handed to the compatibility bridge; any failure is logged, pending changes are detached and the
 * row counts as an error.
 */
using Core.ExcelProcessing;
using Core.Serialization;
using Core.Storage.EntityFrameworkCore;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Platform.Products.FacetProcessing;
using Platform.Products.LegacyRussian.Facets.Compat;
using Platform.Products.Storage;
using Platform.Products.Storage.Brands;
using Platform.Products.Storage.Facets;
using Platform.Products.Storage.Facets.Tags;
using Platform.Products.Storage.Facets.TagsExport;
using Platform.Products.Storage.Tags;
using Platform.Retailers.Internal.Client;

namespace Platform.Products.LegacyRussian.Facets.Importing;

public class ExcelFacetImporter : BaseExcelImporter<FacetRow, ProductDbContext>, IExcelFacetImporter
{
    private readonly FacetV1CompatibilityBridge _compatBridge;
    private readonly IJsonObjectConverter<JObject> _jsonObjectConverter;
    private readonly IFacetNamePreprocessor _facetNamePreprocessor;
    private readonly RetailersClient _retailersClient;
    private readonly ILogger<ExcelFacetImporter> _logger;

    public ExcelFacetImporter(ProductDbContext dbContext, IJsonObjectConverter<JObject> jsonObjectConverter, IFacetNamePreprocessor facetNamePreprocessor, RetailersClient retailersClient, ILogger<ExcelFacetImporter> logger, FacetV1CompatibilityBridge compatBridge) : base(dbContext)
    {
        _jsonObjectConverter = jsonObjectConverter;
        _retailersClient = retailersClient;
        _compatBridge = compatBridge;
        _facetNamePreprocessor = facetNamePreprocessor;
        _logger = logger;
    }

    /// <summary>
    /// Every exception inside the try block ends up as an error result, so one bad row does not
    /// stop the import; a blank name fails before anything is logged.
    /// </summary>
    protected override async Task<IRowProcessingResult> TryProcessRow(FacetRow row)
    {
        if (string.IsNullOrWhiteSpace(row.Name))
            return new ErrorRowProcessingResult();

        // The processed name is what the facet lookup below matches on and what gets stored.
        row.Name = _facetNamePreprocessor.Process(row.Name);

        try
        {
            var properties = new JObject();

            RetailerResponse? retailerResponse = null;
            if (!string.IsNullOrWhiteSpace(row.RetailerId))
            {
                // A retailer id that is not a GUID raises a validation error, which the outer
                // catch turns into an error result.
                if (!Guid.TryParse(row.RetailerId, out Guid retailerIdParsed))
                    throw new ValidationException([new ValidationFailure("retailerId", "invalid")]);

                try
                {
                    retailerResponse = await _retailersClient.GetByIdAsync(retailerIdParsed);
                    properties["retailerId"] = retailerResponse.Id;
                }
                catch (ApiException)
                {
                    throw new Core.Contracts.Http.NotFoundException();
                }
            }

            var name = row.Name;
            // Only measurements present in the row are added, so after the merge below, absent
            // columns keep their stored values.
            if (row.Weight != null) properties["weight"] = row.Weight;
            if (row.Volume != null) properties["volume"] = row.Volume;
            if (row.FatContent != null) properties["fatContent"] = row.FatContent;
            var retailerId = retailerResponse?.Id;

            // A null retailer id matches facets with no retailer; the tracked-but-unsaved set is
            // searched only when the database query finds nothing.
            var facetEntity = await DbContext.Facets.Include(o => o.FacetTags).ThenInclude(o => o.Tag).FirstOrDefaultAsync(o => o.Name == name && o.RetailerId == retailerId) ?? DbContext.Facets.Local.FirstOrDefault(o => o.Name == name && o.RetailerId == retailerId);

            if (facetEntity == null)
            {
                facetEntity = new Facet { Id = Guid.NewGuid(), CreatedAt = DateTime.UtcNow, FacetTags = new List<FacetTag>(), Name = name };
                DbContext.Facets.Add(facetEntity);
            }

            // Importing a previously soft-deleted facet revives it.
            facetEntity.DeletedAt = null;
            facetEntity.UpdatedAt = DateTime.UtcNow;
            facetEntity.RetailerId = retailerId;
 

            TryUpdateFacetEntityField(facetEntity, row.Name, (facet, val) =>
            {
                facet.Name = val;
            });

            
            await TryUpdateFacetEntityFieldAsync(facetEntity, row.Brand, async (facet, val) =>
            {
                var brand = await DbContext.Brands.AsQueryable()
                    .FirstOrDefaultAsync(o => o.Name == val) ?? DbContext.Brands.Local.FirstOrDefault(o => o.Name == val);

                // The lookup uses the value exactly as given, but the placeholder check ignores
                // case and surrounding spaces; the placeholder clears the brand instead of
                // creating one.
                if (brand == null && val.Trim().ToLowerInvariant() != "без бренда")
                {
                    var now = DateTime.UtcNow;
                    brand = new Brand { Id = Guid.NewGuid(), Name = val, CreatedAt = now, UpdatedAt = now };
                    DbContext.Add(brand);
                }

                // When no brand was found and none was created, both the navigation and the key
                // are cleared.
                facet.Brand = brand;
                facet.BrandId = brand?.Id;
            });


            await TryUpdateFacetEntityFieldAsync(facetEntity, row.Tags, async (facet, val) =>
            {
                // For example, "Milk, DAIRY ,,milk" yields ["milk", "dairy"]: names are
                // lowercased, trimmed, and both empty and repeated entries are dropped.
                var tagsFromFile = val.Split(',')
                    .Select(o => o.ToLowerInvariant().Trim([' ', '\n', '\r', '\t', '\0']))
                    .Where(o => o.Length > 0)
                    .Distinct()
                    .ToList();

                if (facet.FacetTags != null)
                {
                    // Existing links are compared by tag name against the normalized list; a row
                    // holding only the placeholder tag therefore removes every link and adds none.
                    var facetTagsToRemove = facet.FacetTags.Where(o => !tagsFromFile.Contains(o.Tag.Name)).ToList();
                    if (facetTagsToRemove.Count > 0)
                    {
                        DbContext.RemoveRange(facetTagsToRemove);
                        await FacetTagsExportSoftDelete(facetTagsToRemove);
                    }
                }

                var tags = tagsFromFile.Where(t => t.Trim().ToLowerInvariant() != "без тегов");
                foreach (var facetTag in tags.Where(o => !facet.FacetTags.Select(t => t.Tag.Name).Contains(o)))
                {
                    // SingleOrDefaultAsync throws if two tags share the name, which fails the row
                    // through the outer catch.
                    var tagEntity = await DbContext.Tags.AsQueryable().SingleOrDefaultAsync(x => x.Name == facetTag) ?? DbContext.Tags.Local.SingleOrDefault(x => x.Name == facetTag);
                    if (tagEntity == null)
                    {
                        var now = DateTime.UtcNow;
                        tagEntity = new Tag
                        {
                            Id = Guid.NewGuid(),
                            CreatedAt = now,
                            UpdatedAt = now,
                            Name = facetTag
                        };
                        DbContext.Tags.Add(tagEntity);
                    }

                    DbContext.FacetTags.Add(new FacetTag
                    {
                        FacetId = facet.Id,
                        TagId = tagEntity.Id,
                        CreatedAt = DateTime.UtcNow
                    });

                    // Each new link gets a matching export record, just as each removed link has
                    // its export record soft-deleted.
                    DbContext.Add(new FacetTagExport
                    {
                        Id = Guid.NewGuid(),
                        FacetId = facetEntity.Id,
                        TagId = tagEntity.Id,
                        CreatedAt = DateTimeOffset.UtcNow,
                        UpdatedAt = DateTimeOffset.UtcNow,
                        DeletedAt = null,
                    });
                }
            });

            // The properties object is never null, so this merge always runs; for example, a
            // stored {"weight":1,"volume":2} merged with a row weight of 5 becomes
            // {"weight":5,"volume":2}.
            TryUpdateFacetEntityField(facetEntity, properties, (facet, val) =>
            {
                var properties = !string.IsNullOrWhiteSpace(facet.Properties) ? _jsonObjectConverter.Deserialize(facet.Properties) : [];
                properties.Merge(val);

                facet.Properties = _jsonObjectConverter.Serialize(properties);
            });

            // Saving first means the bridge is called with a facet that already exists in the
            // database.
            await DbContext.SaveChangesAsync();
 
            await _compatBridge.EnsureFacet(facetEntity.Id);
 
            return new OkRowProcessingResult();
        }
        catch (Exception ex)
        {
            // Detaching keeps this row's pending changes from being saved by a later row that
            // shares the context.
            _logger.LogError(ex, "Failed to import facet row `{Name}`", row.Name);
            // What the failed row left pending must not be saved by the next row.
            DbContext.DetachAllEntities();
            return new ErrorRowProcessingResult();
        }
    }


    /// <summary>
    /// Looks up the one non-deleted export record for each removed link and marks it deleted,
    /// skipping links that have none; the caller's SaveChangesAsync persists these changes.
    /// </summary>
    private async Task FacetTagsExportSoftDelete(IEnumerable<FacetTag> facetTagsToRemove)
    {
        foreach (var facetTagToRemove in facetTagsToRemove)
        {
            var facetTagExport = await DbContext.FacetTagsExport.NotDeletedOffset().Where(x => x.FacetId == facetTagToRemove.FacetId).Where(x => x.TagId == facetTagToRemove.TagId).SingleOrDefaultAsync();
            if (facetTagExport != null)
            {
                facetTagExport.UpdatedAt = DateTimeOffset.UtcNow;
                facetTagExport.DeletedAt = DateTimeOffset.UtcNow;
            }
        }
    }

    /// <summary>
    /// A null value means the row left the column empty, so the stored field stays as it is.
    /// </summary>
    private static void TryUpdateFacetEntityField<T>(Facet facet, T value, Action<Facet, T> updateFunc) where T : class
    {
        if (value == null)
            return;
        updateFunc(facet, value);
    }

    /// <summary>
    /// Async counterpart of the helper above, for updates that query the database.
    /// </summary>
    private static async Task TryUpdateFacetEntityFieldAsync<T>(Facet facet, T value, Func<Facet, T, Task> updateFunc) where T : class
    {
        if (value == null)
            return;
        await updateFunc(facet, value);
    }
}
