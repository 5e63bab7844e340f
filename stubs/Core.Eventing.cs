// Stand-in for the company's Core.Eventing library: an in-process event bus in place of the
// company's event transport.
using System.Threading.Channels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Core.Eventing;

public interface IEventEmitter<in T>
{
    Task Emit(T @event, CancellationToken ct = default);
}

public interface IEventConsumer<in T>
{
    Task Consume(T @event, CancellationToken ct = default);
}

/// <summary>
/// Emit only queues the event. One background worker hands the events, in order, to every
/// registered IEventConsumer of their type, each consumer in a DI scope of its own; a consumer that
/// throws is logged and the bus goes on.
/// </summary>
public sealed class InProcessEventBus
{
    private readonly Channel<(Type Type, object Event)> _queue = Channel.CreateUnbounded<(Type, object)>();
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<InProcessEventBus> _logger;
    private readonly object _sync = new();
    private int _pending;
    private TaskCompletionSource _idle = new();

    public InProcessEventBus(IServiceScopeFactory scopeFactory, ILogger<InProcessEventBus> logger)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
        _idle.SetResult();
        _ = Task.Run(Work);
    }

    public void Enqueue<T>(T @event)
    {
        lock (_sync)
        {
            if (_pending++ == 0)
                _idle = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        _queue.Writer.TryWrite((typeof(T), @event!));
    }

    /// <summary>
    /// Completes once every queued event, and every event those consumers emitted, is handled.
    /// </summary>
    public Task WhenIdle()
    {
        lock (_sync)
            return _idle.Task;
    }

    private async Task Work()
    {
        await foreach (var (type, @event) in _queue.Reader.ReadAllAsync())
        {
            var consumerType = typeof(IEventConsumer<>).MakeGenericType(type);
            var consume = consumerType.GetMethod(nameof(IEventConsumer<object>.Consume))!;
            int count;
            using (var scope = _scopeFactory.CreateScope())
                count = scope.ServiceProvider.GetServices(consumerType).Count();

            for (var i = 0; i < count; i++)
            {
                using var scope = _scopeFactory.CreateScope();
                var consumer = scope.ServiceProvider.GetServices(consumerType).ElementAt(i)!;
                try
                {
                    await (Task)consume.Invoke(consumer, [@event, CancellationToken.None])!;
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "{Consumer} failed on {Event}", consumer.GetType().Name, type.Name);
                }
            }

            lock (_sync)
            {
                if (--_pending == 0)
                    _idle.SetResult();
            }
        }
    }
}

public sealed class EventEmitter<T>(InProcessEventBus bus) : IEventEmitter<T>
{
    public Task Emit(T @event, CancellationToken ct = default)
    {
        bus.Enqueue(@event);
        return Task.CompletedTask;
    }
}

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddInProcessEventBus(this IServiceCollection services) =>
        services
            .AddSingleton<InProcessEventBus>()
            .AddSingleton(typeof(IEventEmitter<>), typeof(EventEmitter<>));
}
