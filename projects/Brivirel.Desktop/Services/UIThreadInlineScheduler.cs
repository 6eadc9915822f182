using System;
using System.Diagnostics;
using Avalonia.Threading;
using ReactiveUI.Primitives.Concurrency;

namespace Brivirel.Desktop.Services;

/// <summary>
/// ReactiveUI's main-thread sequencer: work scheduled from the UI thread runs inline at once; from any
/// other thread it is posted to the Avalonia dispatcher. Work due later waits on a dispatcher timer.
/// </summary>
public sealed class UIThreadInlineScheduler : ISequencer
{
    public static UIThreadInlineScheduler Instance { get; } = new();

    private UIThreadInlineScheduler()
    {
    }

    public DateTimeOffset Now => DateTimeOffset.Now;

    public long Timestamp => Stopwatch.GetTimestamp();

    public void Schedule(IWorkItem item)
    {
        if (Dispatcher.UIThread.CheckAccess())
            item.Execute();
        else
            Dispatcher.UIThread.Post(item.Execute);
    }

    public void Schedule(IWorkItem item, long dueTimestamp)
    {
        TimeSpan due = Stopwatch.GetElapsedTime(Timestamp, dueTimestamp);
        if (dueTimestamp <= Timestamp)
            Schedule(item);
        else
            Dispatcher.UIThread.Post(() => DispatcherTimer.RunOnce(item.Execute, due));
    }
}
