// Stand-in for the publishers service's storage: its own PostgreSQL database of publishers.
using Microsoft.EntityFrameworkCore;

namespace Platform.Publishers.Storage;

public class PublisherDbContext(DbContextOptions<PublisherDbContext> options) : DbContext(options)
{
    public DbSet<Publisher> Publishers => Set<Publisher>();
}

public class Publisher
{
    public Guid Id { get; set; }
    public string Name { get; set; } = null!;
    public DateTime? DeletedAt { get; set; }
}
