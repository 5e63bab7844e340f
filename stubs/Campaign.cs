// Stand-in for the campaign service's storage and contracts: its own PostgreSQL database, which
// the products service mirrors brands, tags and facets into, and the facet change event it reads.
using Microsoft.EntityFrameworkCore;

namespace Campaign.Storage
{
    public class CampaignDbContext(DbContextOptions<CampaignDbContext> options) : DbContext(options)
    {
        public DbSet<Brand> Brands => Set<Brand>();
        public DbSet<Tag> Tags => Set<Tag>();
        public DbSet<Facet> Facets => Set<Facet>();
        public DbSet<FacetTag> FacetTags => Set<FacetTag>();
    }

    public class Brand
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = null!;
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    public class Tag
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = null!;
        public DateTime CreatedAt { get; set; }
    }

    public class Facet
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = null!;
        public Guid? BrandId { get; set; }
        public Brand? Brand { get; set; }
        public string? Properties { get; set; }
        public DateTime UpdatedAt { get; set; }
        public ICollection<FacetTag> FacetTags { get; set; } = new List<FacetTag>();
    }

    [PrimaryKey(nameof(FacetId), nameof(TagId))]
    public class FacetTag
    {
        public Guid FacetId { get; set; }
        public Guid TagId { get; set; }
        public Tag Tag { get; set; } = null!;
        public DateTime CreatedAt { get; set; }
    }
}

namespace Campaign.Contracts
{
    public record FacetChangedEvent(FacetVersion OldValue, FacetVersion NewValue);

    public class FacetVersion
    {
        public Guid Id { get; set; }
        public string? Name { get; set; }
        public string? BrandName { get; set; }
        public Dictionary<string, object>? Properties { get; set; }
        public IReadOnlyCollection<string> Tags { get; set; } = [];
    }
}
