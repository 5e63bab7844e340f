// Stand-in for the company's Core.RabbitMqTransport library: no message broker can be had here, so
// each published message is logged and kept in memory.
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace Core.RabbitMqTransport;

public interface IBusPublisher<in T>
{
    Task Publish(T message);
}

public sealed class InMemoryBusPublisher<T>(ILogger<InMemoryBusPublisher<T>> logger) : IBusPublisher<T>
{
    public ConcurrentQueue<T> Published { get; } = new();

    public Task Publish(T message)
    {
        logger.LogInformation("Published {Message}", typeof(T).Name);
        Published.Enqueue(message);
        return Task.CompletedTask;
    }
}
