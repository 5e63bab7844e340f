// Stand-in for the company's Core.Storage.EntityFrameworkCore library: query helpers over EF Core
// for soft deletion, batching, sorting and paging.
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Core.Contracts.Http;
using Microsoft.EntityFrameworkCore;

namespace Core.Storage.EntityFrameworkCore
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// Keeps the entities whose DateTime DeletedAt is null.
        /// </summary>
        public static IQueryable<T> NotDeleted<T>(this IQueryable<T> source) where T : class? =>
            source.Where(e => EF.Property<DateTime?>(e!, "DeletedAt") == null);

        /// <summary>
        /// Keeps the entities whose DateTimeOffset DeletedAt is null.
        /// </summary>
        public static IQueryable<T> NotDeletedOffset<T>(this IQueryable<T> source) where T : class? =>
            source.Where(e => EF.Property<DateTimeOffset?>(e!, "DeletedAt") == null);

        /// <summary>
        /// Reads the query a batch at a time, each batch loaded whole before it is handed on, so the
        /// caller may use the same connection between batches.
        /// </summary>
        public static async IAsyncEnumerable<IReadOnlyCollection<T>> BatchAsync<T>(
            this IQueryable<T> source, uint size, [EnumeratorCancellation] CancellationToken ct = default)
        {
            for (var skip = 0; ; skip += (int)size)
            {
                var batch = await source.Skip(skip).Take((int)size).ToListAsync(ct);
                if (batch.Count > 0)
                    yield return batch;
                if (batch.Count < size)
                    yield break;
            }
        }

        public static void DetachAllEntities(this DbContext dbContext) => dbContext.ChangeTracker.Clear();
    }
}

namespace Core.Storage.EntityFrameworkCore.Http
{
    public interface IQueryableSortOptions<TEntity, TSort>
    {
        IOrderedQueryable<TEntity> SortQueryable(IQueryable<TEntity> source);
    }

    public static class QueryableHttpExtensions
    {
        public static IOrderedQueryable<T> SortWithOptions<T, TSort>(
            this IQueryable<T> source, IQueryableSortOptions<T, TSort> options) => options.SortQueryable(source);

        public static IOrderedQueryable<T> OrderByWithOrderDirection<T, TKey>(
            this IQueryable<T> source, Expression<Func<T, TKey>> key, SortOptionsDirection sortDirection) =>
            sortDirection == SortOptionsDirection.Descending ? source.OrderByDescending(key) : source.OrderBy(key);

        public static IQueryable<T> PageWithOptions<T>(this IQueryable<T> source, IPagingOptions options)
        {
            var pageCount = Math.Clamp(options.PageCount ?? options.DefaultPageCount, options.MinPageCount, options.MaxPageCount);
            return source.Skip((int)(options.Page * pageCount)).Take((int)pageCount);
        }

        /// <summary>
        /// The total count of the query and the one page that the options select.
        /// </summary>
        public static async Task<IPageableReadOnlyCollection<T>> ToPageableReadOnlyCollectionAsync<T>(
            this IQueryable<T> source, IPagingOptions options, CancellationToken ct = default) =>
            new PageableReadOnlyCollection<T>
            {
                TotalCount = (uint)await source.CountAsync(ct),
                Items = await source.PageWithOptions(options).ToListAsync(ct)
            };
    }
}
