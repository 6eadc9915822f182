using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading.Tasks;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using BaseLibrary;

namespace Brivirel.ViewModels.Main;

/// <summary>
/// What the person sees when a run stops unexpectedly, in place of the raw exception text.
/// It says what stopped, why, and what to do next. Exception text goes into the details
/// copied to the clipboard instead.
/// </summary>
public sealed record RunFailureNotice(byte Severity, string What, string Why, string Next)
{
    /// <summary>
    /// The sentence shown in the run panel and repeated in the notification.
    /// </summary>
    public string Message =>
        What + " " + Why + " " + Next;
}


/// <summary>
/// Fixed wordings.
/// </summary>
internal static class RunFailureText
{
    /// <summary>
    /// The generic wording for a run that stopped (constructed once, reused by every run
    /// failure that carries no more specific notice).
    /// </summary>
    internal static RunFailureNotice Generic { get; } = new(
        3,
        "An internal error occurred.",
        "It does not point to a line of your model.",
        "Run again; if it repeats, copy the details and send them with Help > Send feedback.");


    internal enum ChartSerie
    {
        Phases,
        Backgrounds,
        Reflections,
        White,
    }


    /// <summary>
    /// The noun that names a run in the person's own words: the mode's name for a known
    /// mode, otherwise "run".
    /// </summary>
    internal static string ModeNoun(char mode)
    {
        // Any other letter, including an unknown one, gets the neutral noun, so the mode-name
        // lookup is only asked about these five.
        return mode is 'W' or 'S' or 'T' or 'M' or 'I'
            ? RunBarViewModel.ModeName(mode)
            : "run";
    }


    internal static RunFailureNotice Unexpected(char mode)
    {
        return new RunFailureNotice(
            3,
            "The " + ModeNoun(mode) + " stopped unexpectedly.",
            "An internal error occurred in the engine. It does not point to a line of your model.",
            "The model keeps the last accepted values. Copy the details and send them with Help > Send feedback.");
    }


    internal static RunFailureNotice ChartWarning(ChartSerie serie)
    {
        string what = serie switch
        {
            ChartSerie.Phases => "The phase profiles could not be drawn.",
            ChartSerie.Backgrounds => "The background profiles could not be drawn.",
            ChartSerie.Reflections => "The reflection markers could not be drawn.",
            ChartSerie.White => "The white radiation profile could not be drawn.",
            _ => throw new ArgumentOutOfRangeException(nameof(serie)),
        };
        // Severity 2 marks a chart-only failure that leaves the fit intact, below the 3 used for a
        // stopped run.
        return new RunFailureNotice(
            2,
            what,
            "An internal error occurred while reading them from the results.",
            "The fit and the results are not affected. Run again to redraw.");
    }


    /// <summary>
    /// A small catalogue: the wordings the run path reports, keyed by the unlocalized
    /// message they are reported with. Any other message falls back to the generic notice.
    /// </summary>
    internal static RunFailureNotice ForReport(string userMessage)
    {
        // Matching is exact and case-sensitive on the unlocalized text; a changed or translated
        // message silently falls back to the generic notice.
        return userMessage switch
        {
            "Unable to retrieve phase profile data" => ChartWarning(ChartSerie.Phases),
            "Unable to retrieve background profile data" => ChartWarning(ChartSerie.Backgrounds),
            "Unable to retrieve reflections data" => ChartWarning(ChartSerie.Reflections),
            "Unable to retrieve white radiation data" => ChartWarning(ChartSerie.White),
            _ => Generic,
        };
    }
}


/// <summary>
/// Everything known about a failure that is kept for the clipboard but never shown.
/// </summary>
internal sealed record RunFailureContext(
    RunFailureEnvironment Environment,
    DateTimeOffset Time,
    char? Mode,
    int? Cycle,
    RunFailureNotice Notice,
    string? ModelState,
    Exception? Exception);


/// <summary>
/// Builds the plain-text block the copy action puts on the clipboard. Exception messages
/// and stacks are scrubbed before they are written.
/// </summary>
internal static class RunFailureDetails
{
    internal static string Build(RunFailureContext context, ITelemetryScrubber scrubber)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(scrubber);
        var text = new StringBuilder();
        // The null-conditional keeps a missing environment from throwing; each field then prints
        // as "unknown".
        Line(text, "Brivirel version", context.Environment?.BrivirelVersion);
        Line(text, "Pelrenia version", context.Environment?.PelreniaVersion);
        Line(text, "System", context.Environment?.System);
        // The invariant culture and a fixed pattern give the same text on every machine, for
        // example "2024-03-05 14:07:09 +01:00".
        Line(text, "Time", context.Time.ToString(
            "yyyy-MM-dd HH:mm:ss zzz",
            CultureInfo.InvariantCulture));
        // The same word the run panel and the notification use, not a value letter,
        // so a pasted report reads like the screen.
        Line(text, "Mode", context.Mode is { } mode ? RunFailureText.ModeNoun(mode) : null);
        Line(text, "Cycle", context.Cycle?.ToString(CultureInfo.InvariantCulture));
        Line(text, "What", context.Notice.What);
        Line(text, "Why", context.Notice.Why);
        Line(text, "Next", context.Notice.Next);
        Line(text, "Model state", context.ModelState);
        Exception? current = context.Exception;
        const int MaximumDepth = 8;
        // The loop writes the outer exception plus at most eight inner ones, nine blocks in all; a
        // deeper or cyclic InnerException chain is cut off there instead of growing the text
        // without end.
        for (int depth = 0; current != null && depth <= MaximumDepth; depth++)
        {
            if (depth > 0)
            {
                text.Append("Inner exception ")
                    .Append(depth.ToString(CultureInfo.InvariantCulture))
                    .AppendLine();
            }
            Line(text, "Exception type", current.GetType().FullName);
            // Message and stack both pass through the scrubber; only the type name is written
            // unscrubbed.
            Line(text, "Message", scrubber.Scrub(current.Message));
            Line(text, "Stack", scrubber.Scrub(current.StackTrace));
            current = current.InnerException;
        }
        return text.ToString();
    }


    private static void Line(StringBuilder text, string label, string? value)
    {
        text.Append(label)
            .Append(": ")
            .AppendLine(string.IsNullOrWhiteSpace(value) ? "unknown" : value);
    }
}


public sealed record RunFinished(char Mode, bool HasResult, double? Chi2, float? Rwp) : RunEvent(Mode);


public sealed record RunFailureEnvironment(string BrivirelVersion, string PelreniaVersion, string System);


/// <summary>
/// The report-or-notice decision for a run failure, kept apart from the file
/// viewmodel so it can be tested without a workspace. The notice is chosen by the
/// unlocalized message the failure was reported with.
/// </summary>
internal static class RunFailureReporter
{
    internal static async Task ReportAsync(
        IRunFailureReportHost host,
        Exception ex,
        string messageExtra,
        string userMessage,
        ITelemetryScrubber scrubber,
        DateTimeOffset time)
    {
        ArgumentNullException.ThrowIfNull(host);
        ArgumentNullException.ThrowIfNull(ex);
        ArgumentNullException.ThrowIfNull(scrubber);
        // An environment failure has its own notification, which replaces both telemetry and the
        // run-failure notice.
        if (host.TryNotifyEnvironmentFailure(ex))
        {
            return;
        }
        // Once the telemetry send reports success, no notice is shown; the notice and copyable
        // details are the fallback for a send that did not go through.
        if (await host.SendTelemetryAsync(ex, messageExtra))
        {
            return;
        }
        // A reported failure carries no run mode, cycle or model state.
        var notice = RunFailureText.ForReport(userMessage);
        string details = RunFailureDetails.Build(
            new RunFailureContext(host.FailureEnvironment, time, null, null,
                notice, null, ex),
            scrubber);
        host.NotifyRunFailure(notice, details);
    }
}


/// <summary>
/// Signals that tell the run history when to re-read, and whether restoring older results
/// is blocked while the AI agent runs on the work folder.
/// </summary>
internal sealed class RunHistoryHostSignals : IDisposable
{
    private readonly Subject<Unit> _changed = new();
    private readonly BehaviorSubject<AgentRunState> _agentRun = new(new AgentRunState(false, null));
    private readonly BehaviorSubject<string?> _workFolder = new(null);

    /// <param name="runEvents">
    /// Run events; every finished run counts as a change.
    /// </param>
    public RunHistoryHostSignals(
        IObservable<RunEvent> runEvents,
        IObservable<Unit> resultsRead,
        IScheduler uiScheduler)
    {
        ArgumentNullException.ThrowIfNull(runEvents);
        ArgumentNullException.ThrowIfNull(resultsRead);
        ArgumentNullException.ThrowIfNull(uiScheduler);
        // A finished run counts as a change whether or not it produced a result; other run events
        // are dropped here.
        Changes = Observable.Merge(
                runEvents.OfType<RunFinished>().Select(_ => Unit.Default),
                resultsRead,
                _changed)
            .ObserveOn(uiScheduler);
    }

    /// <summary>
    /// Finished runs, read results and reported work or agent changes, observed on the
    /// UI scheduler.
    /// </summary>
    public IObservable<Unit> Changes { get; }

    /// <summary>
    /// Reports the work folder this window now works on and publishes a change.
    /// </summary>
    public void WorkChanged(string? folder)
    {
        // The folder is stored before the change is published, so a subscriber that reacts to the
        // change and reads the restore-blocked reason already sees the new folder.
        _workFolder.OnNext(folder);
        _changed.OnNext(Unit.Default);
    }

    /// <summary>
    /// Reports that an AI agent run starts or stops on a folder, or on none. Publishes a
    /// change when stopping, so the history reads the finished run.
    /// </summary>
    public void AgentRun(string? folder, bool running)
    {
        _agentRun.OnNext(new AgentRunState(running, folder));
        // Starting a run publishes no change, because history only gains something new when the
        // agent stops.
        if (!running)
        {
            _changed.OnNext(Unit.Default);
        }
    }

    /// <summary>
    /// The editor's reason why restoring is blocked; when it has none, the agent blocks
    /// restoring while it runs on the work folder, or when either folder is unknown.
    /// </summary>
    public IObservable<string?> RestoreBlockedReason(IObservable<string?> editorBlockedReason)
    {
        ArgumentNullException.ThrowIfNull(editorBlockedReason);
        // CombineLatest emits nothing until the editor's reason has produced a value; the two
        // subjects already hold their initial states, so the first editor value yields a result at
        // once.
        return editorBlockedReason
            .CombineLatest(_agentRun, _workFolder, (reason, agent, work) =>
                reason ?? (BlocksWork(agent, work) ? "The AI agent is running on this work." : null))
            .DistinctUntilChanged();
    }

    private static bool BlocksWork(AgentRunState agent, string? work)
    {
        // An unknown agent folder or an unknown work folder counts as a match, so a running agent
        // blocks restoring unless both folders are known and differ.
        return agent.Running && (agent.Folder == null || work == null || SameFolder(agent.Folder, work));
    }

    /// <summary>
    /// The same directory written two ways: with or without a trailing separator, with
    /// or without <c>./</c> segments, different letter case or different separators.
    /// Compares the normalized full paths, ignoring case.
    /// </summary>
    internal static bool SameFolder(string a, string b)
    {
        static string Normalize(string path)
        {
            try
            {
                return Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
            }
            catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
            {
                // A value no file operation accepted cannot have named this folder anyway.
                return path;
            }
        }
        // Both sides are normalized the same way, so "C:\Work\", "c:/work" and "C:\Work\.\" all
        // compare equal; a path that failed to normalize is compared as written.
        return string.Equals(Normalize(a), Normalize(b), StringComparison.OrdinalIgnoreCase);
    }

    public void Dispose()
    {
        // Completing and disposing the subjects ends Changes and RestoreBlockedReason for their
        // subscribers; calling the reporting methods after this throws.
        _changed.Dispose();
        _agentRun.Dispose();
        _workFolder.Dispose();
    }

    private sealed record AgentRunState(bool Running, string? Folder);
}
