// Stand-in for the company's Core.Extensions and Core.AsyncEnumerableExtensions libraries.
using System.Runtime.CompilerServices;

namespace Core.Extensions
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<IReadOnlyCollection<T>> Batch<T>(this IEnumerable<T> source, int size) =>
            source.Chunk(size);
    }

    public static class Check
    {
        public static T NotNull<T>(T value, string parameterName) =>
            value ?? throw new ArgumentNullException(parameterName);
    }
}

namespace Core.AsyncEnumerableExtensions
{
    public static class AsyncEnumerableExtensions
    {
        public static async IAsyncEnumerable<IReadOnlyCollection<T>> BatchAsync<T>(
            this IAsyncEnumerable<T> source, uint size, [EnumeratorCancellation] CancellationToken ct = default)
        {
            var batch = new List<T>((int)size);
            await foreach (var item in source.WithCancellation(ct))
            {
                batch.Add(item);
                if (batch.Count == size)
                {
                    yield return batch;
                    batch = new List<T>((int)size);
                }
            }

            if (batch.Count > 0)
                yield return batch;
        }
    }
}
