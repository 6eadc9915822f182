using System.Reactive.Concurrency;

using Pelrenia;

namespace Brivirel.ViewModels.Main;

/// <summary>
/// Serializes the asynchronous "draw a fit panel" operations of one pass and
/// throttles them — so that exactly one render is in flight at a time, the fit
/// is drawn at most once per <see cref="DefaultMinInterval"/>, and only the
/// latest posted chart is drawn.
/// </summary>
/// <remarks>
/// <see cref="Open"/> starts a new incarnation and retires the previous one:
/// operations posted by an earlier incarnation do nothing.
/// <see cref="CloseAsync"/> completes once the render in flight has finished.
/// </remarks>
internal sealed class FitLiveGate
{
    public static readonly TimeSpan DefaultMinInterval = TimeSpan.FromMilliseconds(500);

    private readonly Func<PelreniaChartData, Task> render;
    private readonly IScheduler scheduler;
    private readonly TimeSpan minInterval;
    private readonly Action<Exception> report;
    private readonly object sync = new();

    private PelreniaChartData? pending;
    private bool open;
    private bool waiting;
    private bool rendering;
    private int generation;
    private DateTimeOffset? lastRender;
    private TaskCompletionSource? idle;

    public FitLiveGate(
        Func<PelreniaChartData, Task> render,
        IScheduler scheduler,
        TimeSpan minInterval,
        Action<Exception> report)
    {
        this.render = render ?? throw new ArgumentNullException(nameof(render));
        this.scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
        this.report = report ?? throw new ArgumentNullException(nameof(report));
        this.minInterval = minInterval;
    }

    /// <summary>
    /// Starts a new incarnation of the pass; operations posted by earlier
    /// incarnations do nothing.
    /// </summary>
    public void Open()
    {
        lock (sync)
        {
            // Raising the generation makes every PumpAsync still scheduled from an earlier
            // incarnation return without drawing.
            generation++;
            open = true;
            waiting = false;
            pending = null;
            // Clearing lastRender lets the first post of the new incarnation be drawn with no
            // delay.
            lastRender = null;
        }
    }

    /// <summary>
    /// Closes the current incarnation, and completes once the render in flight
    /// (if any) has finished.
    /// </summary>
    public Task CloseAsync()
    {
        lock (sync)
        {
            // Closing also bumps the generation, so pumps that are still scheduled do nothing.
            generation++;
            open = false;
            waiting = false;
            pending = null;

            if (!rendering)
            {
                return Task.CompletedTask;
            }

            // One shared source serves every caller that closes during the same render; it runs
            // continuations asynchronously so none runs inside the lock.
            idle ??= new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            return idle.Task;
        }
    }

    /// <summary>
    /// Publishes a chart for the next render, which is scheduled (throttled)
    /// unless one is already in flight or waiting.
    /// </summary>
    public void Post(PelreniaChartData data)
    {
        int gen;
        TimeSpan due;
        lock (sync)
        {
            if (!open)
            {
                return;
            }

            // A newer chart replaces one that has not been drawn yet, so only the latest is
            // rendered.
            pending = data;

            if (rendering || waiting)
            {
                return;
            }

            waiting = true;
            gen = generation;
            due = DueTimeLocked();
        }

        // Scheduled outside the lock, so a scheduler that runs the action at once cannot re-enter
        // the lock while it is held.
        scheduler.Schedule(due, () => PumpAsync(gen));
    }

    private TimeSpan DueTimeLocked()
    {
        // For example, with a 500 ms interval and a last render 200 ms ago the wait is 300 ms; a
        // time already past is clamped to zero.
        DateTimeOffset due = lastRender is { } last ? last + minInterval : scheduler.Now;
        TimeSpan span = due - scheduler.Now;
        return span > TimeSpan.Zero ? span : TimeSpan.Zero;
    }

    private async Task PumpAsync(int gen)
    {
        PelreniaChartData? data;
        lock (sync)
        {
            // A pending wait that survived the incarnation draws nothing.
            if (gen != generation)
            {
                return;
            }

            waiting = false;
            if (!open || pending is null)
            {
                return;
            }

            data = pending;
            pending = null;
            rendering = true;
        }

        try
        {
            await render(data);
        }
        catch (Exception exception)
        {
            // The figure is supplementary; an error in drawing it must not stop
            // the pass or leave the gate closed.
            try
            {
                report(exception);
            }
            catch
            {
                // Reporting must never break the pass.
            }
        }

        int next;
        TimeSpan due;
        lock (sync)
        {
            rendering = false;
            TaskCompletionSource? drained = idle;
            idle = null;
            // The close waiter is completed even if the render failed, so CloseAsync always ends.
            drained?.TrySetResult();

            // A render that finished after a reopen does not delay the first post of the new
            // incarnation.
            if (gen == generation)
            {
                lastRender = scheduler.Now;
            }

            // Whatever accumulated while the render ran is drawn, throttled.
            if (!open || pending is null || waiting)
            {
                return;
            }

            waiting = true;
            next = generation;
            due = DueTimeLocked();
        }

        scheduler.Schedule(due, () => PumpAsync(next));
    }
}
