using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using ReactiveUI.Primitives.Concurrency;

namespace Brivirel;

/// <summary>
/// RxSchedulers hands out sequencers, where view models that take a System.Reactive IScheduler
/// (tests pass their own) fall back to the UI one: this lets a sequencer stand as that scheduler.
/// </summary>
public sealed class SequencerScheduler(ISequencer sequencer) : IScheduler
{
    public DateTimeOffset Now => sequencer.Now;

    public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action) =>
        Schedule(state, TimeSpan.Zero, action);

    public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action) =>
        Schedule(state, dueTime - Now, action);

    public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
    {
        var work = new SingleAssignmentDisposable();
        var result = new SerialDisposable();
        work.Disposable = sequencer.Schedule(dueTime < TimeSpan.Zero ? TimeSpan.Zero : dueTime, () =>
        {
            if (!result.IsDisposed)
                result.Disposable = action(this, state);
        });
        return new CompositeDisposable(work, result);
    }
}

public static class SequencerSchedulerExtensions
{
    public static IScheduler AsScheduler(this ISequencer sequencer) => new SequencerScheduler(sequencer);
}
