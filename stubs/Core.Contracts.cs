// Stand-in for the company's Core.Contracts library: the shared contract types that the products
// service reads and returns.
namespace Core.Contracts
{
    public class IdName
    {
        public Guid Id { get; set; }
        public string? Name { get; set; }
    }
}

namespace Core.Contracts.Http
{
    public class IdNameDto
    {
        public Guid Id { get; set; }
        public string? Name { get; set; }
    }

    public class NotFoundException : Exception;

    public interface IPageableReadOnlyCollection<T>
    {
        uint TotalCount { get; }
        IReadOnlyCollection<T>? Items { get; }
    }

    public class PageableReadOnlyCollection<T> : IPageableReadOnlyCollection<T>
    {
        public uint TotalCount { get; set; }
        public IReadOnlyCollection<T>? Items { get; set; }
    }

    /// <summary>
    /// Page is zero-based; an unset PageCount takes DefaultPageCount, and any PageCount is clamped
    /// to MinPageCount..MaxPageCount.
    /// </summary>
    public interface IPagingOptions
    {
        uint Page { get; }
        uint? PageCount { get; }
        uint MinPageCount { get; }
        uint MaxPageCount { get; }
        uint DefaultPageCount { get; }
    }

    public class TotalAndAffectedCountDto
    {
        public uint TotalCount { get; set; }
        public uint AffectedCount { get; set; }
    }

    public enum SortOptionsDirection
    {
        Ascending,
        Descending
    }
}
