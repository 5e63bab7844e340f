// Stand-in for the international facet store, kept in Cassandra by the real service: no Cassandra
// server can be had here, so the facets are kept in memory.
using System.Collections.Concurrent;

namespace Platform.Products.Storage.Cassandra;

public record Facet(Guid Id, string Name, string Locality, string Language, string? Gtin, DateTimeOffset CreatedAt);

public record FacetCreate(Guid Id, string Name, string Locality, string Language, string? Gtin, DateTimeOffset CreatedAt);

public interface IFacetsStorage
{
    Task<Facet?> Get(string name, string locality, string language, string? gtin);
    Task<Facet> Create(FacetCreate facet);
    Task<IReadOnlyCollection<Facet>> EnumerateByIds(IEnumerable<Guid> ids);
}

public sealed class InMemoryFacetsStorage : IFacetsStorage
{
    private readonly ConcurrentDictionary<Guid, Facet> _facets = new();

    public Task<Facet?> Get(string name, string locality, string language, string? gtin) =>
        Task.FromResult(_facets.Values.FirstOrDefault(f =>
            f.Name == name && f.Locality == locality && f.Language == language && f.Gtin == gtin));

    public Task<Facet> Create(FacetCreate facet)
    {
        var created = new Facet(facet.Id, facet.Name, facet.Locality, facet.Language, facet.Gtin, facet.CreatedAt);
        _facets[created.Id] = created;
        return Task.FromResult(created);
    }

    public Task<IReadOnlyCollection<Facet>> EnumerateByIds(IEnumerable<Guid> ids) =>
        Task.FromResult<IReadOnlyCollection<Facet>>(ids.Where(_facets.ContainsKey).Select(id => _facets[id]).ToList());
}
