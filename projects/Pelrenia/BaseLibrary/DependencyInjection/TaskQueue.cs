namespace BaseLibrary.DependencyInjection;

/// <inheritdoc cref="ITaskQueue"/>
public class TaskQueue : ITaskQueue
{
    private readonly Lock gate = new();
    private Task last = Task.CompletedTask;

    public Task Enqueue(Action action) => Enqueue<object?>(() => { action(); return null; });

    public Task<T> Enqueue<T>(Func<T> function)
    {
        lock (gate)
        {
            // Each item starts after the one before it has ended, whether that one failed or not.
            Task<T> next = last.ContinueWith(_ => function(), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
            last = next;
            return next;
        }
    }

    public Task WaitAllAsync()
    {
        Task current;
        lock (gate)
            current = last;
        return current.ContinueWith(_ => { }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
    }

    public void WaitAll() => WaitAllAsync().Wait();
}
