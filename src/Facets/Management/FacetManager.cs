/*
 * Edits, copies and soft-deletes product facets in the database, and announces edits on a message
 * bus. An update validates the request and loads the facet with its tag links and brand. It then
 * snapshots the facet as a FacetVersion, merges the request into it and saves. Last, it publishes
 * a FacetChangedEvent that carries the before and after snapshots. The merge step saves on its own
 * and then calls the compatibility bridge, so each facet is committed separately, even in a batch.
 * Tag links are mirrored by FacetTagExport rows: a row is added with each new link and
 * soft-deleted with each removed one.
 */
#nullable enable

using AutoMapper;
using Core.Contracts.Http;
using Core.RabbitMqTransport;
using Core.Serialization;
using Core.Storage.EntityFrameworkCore;
using FluentValidation;
using Campaign.Contracts;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Platform.Products.Storage;
using Platform.Products.Storage.Facets.Tags;
using Platform.Products.Storage.Facets.TagsExport;
using Platform.Products.LegacyRussian.Facets.Compat;
using Platform.Products.LegacyRussian.Facets.Retrieval;
using FacetEntity = Platform.Products.Storage.Facets.Facet;

namespace Platform.Products.LegacyRussian.Facets.Management;

public class FacetManager
{
    private readonly ProductDbContext _dbContext;
    private readonly PublisherInfoEnricher _publisherInfoEnricher;
    private readonly IMapper _mapper;
    /// <summary>
    /// Turns the facet's stored Properties text into a dictionary and back; it is used both for
    /// merging and for building snapshots.
    /// </summary>
    private readonly IJsonObjectConverter<Dictionary<string, object>> _propertiesConverter;
    private readonly IBusPublisher<FacetChangedEvent> _facetChangedPublisher;
    private readonly ILogger<FacetManager> _logger;
    /// <summary>
    /// Called with the facet id right after each save made by the merge step.
    /// </summary>
    private readonly FacetV1CompatibilityBridge _compatBridge;

    public FacetManager(
        ProductDbContext dbContext,
        PublisherInfoEnricher publisherInfoEnricher,
        IMapper mapper,
        IJsonObjectConverter<Dictionary<string, object>> propertiesConverter,
        IBusPublisher<FacetChangedEvent> facetChangedPublisher,
        ILogger<FacetManager> logger,
        FacetV1CompatibilityBridge compatBridge)
    {
        _dbContext = dbContext;
        _publisherInfoEnricher = publisherInfoEnricher;
        _mapper = mapper;
        _propertiesConverter = propertiesConverter;
        _facetChangedPublisher = facetChangedPublisher;
        _logger = logger;
        _compatBridge = compatBridge;
    }

    /// <summary>
    /// Updates one facet. A facet with a RetailerId counts as retailer-specific, and only this
    /// overload lets the request move it to another retailer. A missing or soft-deleted facet
    /// throws FacetNotFoundException.
    /// </summary>
    public async Task<Facet> Update(Guid facetId, UpdateFacetRequest request)
    {
        await new UpdateFacetRequestValidator().ValidateAndThrowAsync(request);

        try
        {
            var facetEntity = await _dbContext.Facets
                .NotDeleted()
                .Include(o => o.FacetTags)
                .ThenInclude(o => o.Tag)
                .Include(o => o.Brand)
                .FirstOrDefaultAsync(o => o.Id == facetId);

            if (facetEntity is null)
                throw new FacetNotFoundException();

            // Taken before the merge changes the tracked entity. The tag names are copied into an
            // array and the properties are deserialized into a new dictionary, so the snapshot
            // keeps the old state.
            var oldValue = CreateFacetVersion(facetEntity);
            var isParticularFacet = facetEntity.RetailerId is not null;
            facetEntity = await MergeUpdateRequestIntoDbFacet(request, facetEntity, isParticularFacet);
            var newValue = CreateFacetVersion(facetEntity);

            // Published only after the merge has saved, so a failed save sends no event.
            await PublishFacetChanged(oldValue, newValue);

            var result = _mapper.Map<Facet>(facetEntity);
            await _publisherInfoEnricher.MergeInto(result);

            return result;
        }
        catch (DbUpdateException ex)
        {
            // Any database update failure, not only a clash of unique values, is reported as a
            // name and retailer conflict. Validation errors from the request or from a missing
            // brand pass through unchanged.
            _logger.LogError(ex, "Db update exception occured on updating facets");
            throw new FacetNameAndRetailerInnConflictException();
        }
    }

    /// <summary>
    /// Applies the same request to many facets. Ids that are missing or soft-deleted are skipped
    /// silently: for ids A, B and C where only A and C exist, TotalCount is 3 and AffectedCount is
    /// 2. Duplicate ids also count toward the total. The retailer is never changed here, because
    /// the merge is called with its default isParticularFacet of false.
    /// </summary>
    public async Task<TotalAndAffectedCountDto> Update(IEnumerable<Guid> facetsIds, UpdateFacetRequest request)
    {
        await new UpdateFacetRequestValidator().ValidateAndThrowAsync(request);

        var updated = new List<(FacetVersion oldValue, FacetVersion newValue)>();
        try
        {
            // Loaded without tracking; the merge attaches each entity through Update before it
            // saves it.
            var facetEntities = await _dbContext.Facets
                .NotDeleted()
                .Where(o => facetsIds.Contains(o.Id))
                .Include(o => o.FacetTags)
                .ThenInclude(o => o.Tag)
                .Include(x => x.Brand)
                .AsNoTracking()
                .ToListAsync();

            var affectedCount = 0u;
            foreach (var facetEntity in facetEntities)
            {
                var oldValue = CreateFacetVersion(facetEntity);
                var newEntity = await MergeUpdateRequestIntoDbFacet(request, facetEntity);
                var newValue = CreateFacetVersion(newEntity);
                updated.Add((oldValue, newValue));

                affectedCount++;
                _dbContext.DetachAllEntities();
            }
            // Events go out only after every facet has been saved, in the order the facets were
            // loaded.
            foreach (var tuple in updated)
            {
                await PublishFacetChanged(tuple.oldValue, tuple.newValue);
            }
            return new TotalAndAffectedCountDto
            {
                TotalCount = (uint)facetsIds.Count(),
                AffectedCount = affectedCount,
            };
        }
        catch (DbUpdateException ex)
        {
            _logger.LogError(ex, "Db update exception occured on updating facets");
            // The facets saved before the failure still announce their change.
            foreach (var tuple in updated)
                await PublishFacetChanged(tuple.oldValue, tuple.newValue);
            throw new FacetNameAndRetailerInnConflictException();
        }
    }

    /// <summary>
    /// Copies a facet, with its tag links, as a new facet for the given retailer and returns it. No
    /// change event is published, no export rows are written and the result is not enriched with
    /// publisher info. The source is read without the NotDeleted filter, so a soft-deleted facet
    /// can be copied; the copy starts undeleted.
    /// </summary>
    public async Task<Facet> CreateSeparateForRetailer(Guid facetId, Guid retailerId)
    {
        var facet = await _dbContext.Facets
            .AsNoTracking()
            .Include(f => f.FacetTags)
            .FirstOrDefaultAsync(f => f.Id == facetId);

        if (facet is null)
        {
            throw new FacetNotFoundException();
        }
        // Rejects the copy when a facet with the same name already exists for the target retailer;
        // no NotDeleted filter is applied to this check.
        if (await _dbContext.Facets.AsQueryable().AnyAsync(c => c.Name == facet.Name && c.RetailerId == retailerId))
        {
            throw new ValidationException(new[] { new FluentValidation.Results.ValidationFailure("facet", "duplicate") });
        }


        var now = DateTime.UtcNow;

        // The untracked source entity is reused as the new row. A fresh id and fresh timestamps
        // make Add insert it instead of touching the original.
        facet.Id = Guid.NewGuid();
        facet.CreatedAt = now;
        facet.UpdatedAt = now;
        facet.DeletedAt = null;

        if (facet.RetailerId is not null)
        {
            if (facet.RetailerId.Value == retailerId)
            {
                throw new ValidationException(new[] { new FluentValidation.Results.ValidationFailure("retailerId", "duplicate") });
            }
        }

        var newFacetTags = new List<FacetTag>();

        // Links are rebuilt to point at the new id, because the loaded links still reference the
        // source facet.
        if (facet.FacetTags != null)
        {
            foreach (var ft in facet.FacetTags)
            {
                var newFacetTag = new FacetTag
                {
                    FacetId = facet.Id,
                    TagId = ft.TagId,
                    CreatedAt = now,
                };
                newFacetTags.Add(newFacetTag);
            }
        }

        facet.FacetTags = newFacetTags;
        facet.RetailerId = retailerId;

        _dbContext.Facets.Add(facet);

        await _dbContext.SaveChangesAsync();

        return _mapper.Map<Facet>(facet);
    }

    /// <summary>
    /// Soft-deletes a retailer-specific facet by stamping DeletedAt and UpdatedAt. A generic facet,
    /// which has no RetailerId, is refused with a validation failure and left as it is. A missing
    /// or already deleted facet throws FacetNotFoundException.
    /// </summary>
    public async Task Delete(Guid facetId)
    {
        var facetEntity = await _dbContext.Facets.NotDeleted().FirstOrDefaultAsync(o => o.Id == facetId);

        if (facetEntity is null)
            throw new FacetNotFoundException();

        if (facetEntity.RetailerId is not null)
        {
            facetEntity.DeletedAt = DateTime.UtcNow;
            facetEntity.UpdatedAt = DateTime.UtcNow;
        }
        else
        {
            throw new ValidationException(new[] { new FluentValidation.Results.ValidationFailure("@", "invalid") });
        }

        await _dbContext.SaveChangesAsync();
    }

    /// <param name="isParticularFacet">Whether this is an particular's facet or generic one, it changes retailers update logic</param>
    // CAN'T BE NULLABLE: method can't return null and it doesn't have to since entity should be valid later in logic
    private async Task<FacetEntity> MergeUpdateRequestIntoDbFacet(UpdateFacetRequest request, FacetEntity facetEntity, bool isParticularFacet = false)
    {
        // Each non-null request field is merged into the entity, and a null field leaves the
        // stored value as it is. The method ends by saving and then calling the compatibility
        // bridge, so callers get back a persisted entity.
        if (request.Barcode is not null)
            facetEntity.Barcode = request.Barcode;

        if (request.Properties is not null)
        {
            // The request's properties are merged into the stored set instead of replacing it.
            var existingProperties = _propertiesConverter.Deserialize(facetEntity.Properties);
            existingProperties.MergeWith(request.Properties);

            facetEntity.Properties = _propertiesConverter.Serialize(existingProperties);
        }

        if (request.Tags is not null)
        {
            // tags can not be null in database but can be empty or with existing ids
            var tagsIds = request.Tags
                .Where(c => c.Id is not null && c.Id != Guid.Empty)
                .Select(c => c.Id!.Value);

            // Ids that are null or Guid.Empty are dropped from tagsIds. The query is lazy and is
            // evaluated again wherever it is used.
            switch (request.TagsMode)
            {
                // Add keeps the existing links and links each requested tag the facet lacks.
                // Remove drops the links to the listed tags. Default replaces the whole set: a
                // facet linked to A and B, given a request for B and C, loses A, keeps B and gains
                // C.
                case FacetTagUpdateMode.Add:
                    foreach (var facetTag in request.Tags)
                    {
                        // add tag to facet only if there is not such tag yet
                        if (facetEntity.FacetTags is not null && facetEntity.FacetTags.Any(o => o.Tag.Id == facetTag.Id))
                            continue;
                            
                        // check if tag exist in db async
                        var tag = await _dbContext.Tags.AsQueryable().SingleOrDefaultAsync(o => o.Id == facetTag.Id);
                        // A tag found neither in the database nor among the tags the context
                        // tracks locally is skipped without error.
                        if (tag is null)
                            // check if tag exist in change tracker local entities
                            tag = _dbContext.Tags.Local.SingleOrDefault(x => x.Id == facetTag.Id);

                        if (tag is not null)
                        {
                            // Each new link gets a matching export row, so the export table
                            // follows the link table.
                            _dbContext.Add(new FacetTag
                            {
                                FacetId = facetEntity.Id,
                                TagId = tag.Id,
                                CreatedAt = DateTime.UtcNow,
                            });

                            _dbContext.Add(new FacetTagExport
                            {
                                Id = Guid.NewGuid(),
                                FacetId = facetEntity.Id,
                                TagId = tag.Id,
                                CreatedAt = DateTimeOffset.UtcNow,
                                UpdatedAt = DateTimeOffset.UtcNow,
                                DeletedAt = null,
                            });
                        }
                    }
                    break;

                case FacetTagUpdateMode.Remove:
                    var facetTagsToRemove = facetEntity.FacetTags
                        .Where(o => tagsIds.Contains(o.Tag.Id))
                        .ToList();

                    // Links are deleted outright, while their export rows are only soft-deleted.
                    // Both changes are written by the save at the end of this method.
                    _dbContext.RemoveRange(facetTagsToRemove);
                    await FacetTagsExportSoftDelete(facetTagsToRemove);
                    break;
                
                case FacetTagUpdateMode.Default:
                    if (facetEntity.FacetTags is not null)
                    {
                        var unlistedFacetTags = facetEntity.FacetTags
                            .Where(o => !tagsIds.Contains(o.Tag.Id))
                            .ToList();

                        _dbContext.RemoveRange(unlistedFacetTags);
                        await FacetTagsExportSoftDelete(unlistedFacetTags);
                    }

                    // add only tags which the facet does not have yet
                    var tagsIdsToAdd = tagsIds
                        .Where(o => !facetEntity.FacetTags.Select(t => t.Tag.Id).Contains(o));

                    foreach (var tagId in tagsIdsToAdd)
                    {
                        // check if tag exist in db async
                        var tag = await _dbContext.Tags.AsQueryable().SingleOrDefaultAsync(o => o.Id == tagId);
                        if (tag is null)
                            // check if tag exist in change tracker local entities
                            tag = _dbContext.Tags.Local.SingleOrDefault(x => x.Id == tagId);

                        if (tag is not null)
                        {
                            _dbContext.Add(new FacetTag
                            {
                                FacetId = facetEntity.Id,
                                TagId = tag.Id,
                                CreatedAt = DateTime.UtcNow,
                            });

                            _dbContext.Add(new FacetTagExport
                            {
                                Id = Guid.NewGuid(),
                                FacetId = facetEntity.Id,
                                TagId = tag.Id,
                                CreatedAt = DateTimeOffset.UtcNow,
                                UpdatedAt = DateTimeOffset.UtcNow,
                                DeletedAt = null,
                            });
                        }
                    }
                    break;
            }
        }

        // A brand with an Id must name an existing, undeleted brand, or a validation failure is
        // thrown. A brand without an Id clears the facet's brand, and no brand leaves it
        // unchanged.
        if (request.Brand is not null)
        {
            if (request.Brand.Id is not null)
            {
                var brand = await _dbContext.Brands
                .AsQueryable()
                .NotDeleted()
                .SingleOrDefaultAsync(x => x.Id == request.Brand.Id);

                if (brand is null)
                    throw new ValidationException(new[] { new FluentValidation.Results.ValidationFailure("brand", "notFound") });

                facetEntity.BrandId = brand.Id;
                facetEntity.Brand = brand;
            }
            else
            {
                if (facetEntity.BrandId is not null)
                {
                    facetEntity.BrandId = null;
                    facetEntity.Brand = null;
                }
            }
        }

        // For a retailer's facet a given RetailerId moves it to that retailer; a null one leaves it
        // unchanged, as for the other fields.
        if (request.RetailerId is not null && isParticularFacet)
            facetEntity.RetailerId = request.RetailerId;

        // Update marks the whole entity as modified, which also attaches the untracked entities
        // passed in by the batch update.
        facetEntity.UpdatedAt = DateTime.UtcNow;
        _dbContext.Facets.Update(facetEntity);

        await _dbContext.SaveChangesAsync();
        // Runs only after the save succeeded, with the saved facet id.
        await _compatBridge.EnsureFacet(facetEntity.Id);

        return facetEntity;
    }

    /// <summary>
    /// Publishes one event holding both snapshots; callers invoke it only after saving.
    /// </summary>
    private async Task PublishFacetChanged(FacetVersion oldValue, FacetVersion newValue)
    {
        var evt = new FacetChangedEvent(oldValue, newValue);
        await _facetChangedPublisher.Publish(evt);
    }

    /// <summary>
    /// Needs FacetTags loaded with their Tag, since tag names are read from them. A null brand
    /// gives a null BrandName, and null properties give null Properties.
    /// </summary>
    private FacetVersion CreateFacetVersion(FacetEntity facet)
    {
        return new FacetVersion
        {
            Id = facet.Id,
            BrandName = facet.Brand?.Name,
            Name = facet.Name,
            Properties = facet.Properties is not null
                ? _propertiesConverter.Deserialize(facet.Properties)
                : null,
            Tags = facet.FacetTags.Select(o => o.Tag.Name).ToArray(),
        };
    }
    
    private async Task FacetTagsExportSoftDelete(IEnumerable<FacetTag> facetTagsToRemove)
    {
        // Finds the live export row for each removed link by facet and tag id, then stamps
        // UpdatedAt and DeletedAt. More than one live row for the same pair makes
        // SingleOrDefaultAsync throw. Nothing is saved here; the caller's save writes the changes.
        foreach (var facetTagToRemove in facetTagsToRemove)
        {
            var facetTagExport = await _dbContext.FacetTagsExport.NotDeletedOffset()
                .Where(x => x.FacetId == facetTagToRemove.FacetId)
                .Where(x => x.TagId == facetTagToRemove.TagId)
                .SingleOrDefaultAsync();

            if (facetTagExport is not null)
            {
                facetTagExport.UpdatedAt = DateTimeOffset.UtcNow;
                facetTagExport.DeletedAt = DateTimeOffset.UtcNow;
            }
        }
    }
}
