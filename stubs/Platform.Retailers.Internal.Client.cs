// Stand-in for the retailers service's client: no retailers service can be had here, so it knows
// the retailers it is given and answers ApiException for any other id.
namespace Platform.Retailers.Internal.Client;

public class RetailerResponse
{
    public Guid Id { get; set; }
}

public class ApiException(string message) : Exception(message);

public class RetailersClient(IEnumerable<RetailerResponse> retailers)
{
    private readonly Dictionary<Guid, RetailerResponse> _retailers = retailers.ToDictionary(r => r.Id);

    public Task<RetailerResponse> GetByIdAsync(Guid id) =>
        _retailers.TryGetValue(id, out var retailer)
            ? Task.FromResult(retailer)
            : throw new ApiException($"Retailer {id} not found.");
}
