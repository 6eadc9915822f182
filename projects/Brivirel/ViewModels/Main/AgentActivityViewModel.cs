/*
 * Reacts to batches of library events from an AI agent or assistant. It passes run start and end
 * events to the host, then either opens the work named by the last navigable event or shows a
 * notice describing the last event it can describe. Following stops when follow mode is off, the
 * model has unsaved edits or a run started from the interface is active; the last two add a reason
 * to the notice. ShowNotice and ClearNotice set the four notice properties together, and
 * GoToWorkCommand is enabled only while CanGoToWork is true.
 */
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Workspace;
using Brivirel.ViewModels.Base;

namespace Brivirel.ViewModels.Main;

public sealed partial class AgentActivityViewModel : ViewModelBase
{
    // Event kinds that lead to a work; others keep the current work.
    private static readonly HashSet<string> NavigableKinds = new(StringComparer.Ordinal)
    {
        "work_created", "work_moved",
        "data_imported",
        "inscription_written", "inscription_edited",
        "run_started", "run_finished", "run_stopped", "run_cancelled",
        "report_written"
    };

    /// <summary>
    /// The host holds the active work, the follow setting and the edit and run state, and it does
    /// all opening and line highlighting.
    /// </summary>
    private readonly IFollowAgentHost host;

    public AgentActivityViewModel(IFollowAgentHost host)
    {
        ArgumentNullException.ThrowIfNull(host);
        this.host = host;
        GoToWorkCommand = ReactiveCommand.CreateFromTask(GoToWorkAsync, this.WhenAnyValue(x => x.CanGoToWork));
        DismissCommand = ReactiveCommand.Create(ClearNotice);
    }

    [Reactive]
    public partial string NoticeText { get; private set; } = string.Empty;

    [Reactive]
    public partial bool HasNotice { get; private set; }

    [Reactive]
    public partial bool CanGoToWork { get; private set; }

    /// <summary>
    /// Unlike the other notice properties, this one raises no change notification.
    /// </summary>
    public string NoticeWorkCode { get; private set; }

    public ReactiveCommand<Unit, Unit> GoToWorkCommand { get; }

    public ReactiveCommand<Unit, Unit> DismissCommand { get; }

    public async Task OnAgentEventsAsync(IReadOnlyList<LibraryEvent> events)
    {
        if (events is null || events.Count == 0) return;

        // Run state is updated for every event before any early return, so the host's run tracking
        // stays current even when nothing is described or followed.
        foreach (LibraryEvent libraryEvent in events)
        {
            UpdateAgentRun(libraryEvent);
        }

        // A batch made only of kinds that Describe does not know returns here with no notice and
        // no navigation.
        LibraryEvent last = events.LastOrDefault(libraryEvent => Describe(libraryEvent) is not null);
        if (last is null) return;

        // The target can be earlier than the described event. For work_created followed by
        // work_trashed, the notice describes the trash but the target is the created work.
        LibraryEvent target = events.LastOrDefault(IsNavigable);
        if (target is null || !host.IsFollowEnabled)
        {
            // A target code is still stored with the notice, so the user can open that work
            // through GoToWorkCommand.
            ShowNotice(last, target?.Code, null);
            return;
        }

        string code = target.Code;
        bool inscription = IsInscription(target);
        // If the target is already the active work, no switch is needed. An inscription event
        // still calls OpenWorkAsync before highlighting lines, and the result of that call is
        // ignored.
        if (string.Equals(code, host.ActiveWorkCode, StringComparison.Ordinal))
        {
            if (inscription)
            {
                await host.OpenWorkAsync(code);
                ShowLines(target);
            }
            ClearNotice();
            return;
        }

        // Unsaved edits are checked before an active run, so their reason is the one shown when
        // both apply.
        if (host.HasUnsavedEdit)
        {
            ShowNotice(last, code, "Brivirel stayed on your work because the model has unsaved edits.");
            return;
        }

        if (host.IsGuiRunActive)
        {
            ShowNotice(last, code, "Brivirel stayed on your work because a run is in progress.");
            return;
        }

        if (!await host.OpenWorkAsync(code))
        {
            ShowNotice(last, code, "The work could not be opened. Reload the Library and try again.");
            return;
        }

        if (inscription)
        {
            ShowLines(target);
        }

        ClearNotice();
    }

    /// <summary>
    /// A listed kind without a non-blank code is never chosen as a target.
    /// </summary>
    internal static bool IsNavigable(LibraryEvent libraryEvent) =>
        !string.IsNullOrWhiteSpace(libraryEvent.Code) && NavigableKinds.Contains(libraryEvent.Kind);

    private static bool IsInscription(LibraryEvent libraryEvent) =>
        libraryEvent.Kind is "inscription_written" or "inscription_edited";

    internal static string Describe(LibraryEvent libraryEvent)
    {
        // Any source other than exactly "assistant", null included, is described as the agent.
        string actor = string.Equals(libraryEvent.Source, "assistant", StringComparison.Ordinal)
            ? "The AI assistant"
            : "The AI agent";
        string target = string.IsNullOrWhiteSpace(libraryEvent.ReadablePath)
            ? "a work"
            : libraryEvent.ReadablePath;
        string action = libraryEvent.Kind switch
        {
            "project_created" => "created the project " + target,
            "experiment_created" => "created the experiment " + target,
            "work_created" => "created the work " + target,
            "work_moved" => "moved the work " + target,
            "work_trashed" => "moved the work " + target + " to the trash",
            "data_imported" => string.IsNullOrWhiteSpace(libraryEvent.Detail)
                ? "imported a data file into " + target
                : "imported " + libraryEvent.Detail + " into " + target,
            "inscription_written" => "wrote the model of " + target,
            "inscription_edited" => libraryEvent.Lines is { } edited
                ? "edited the model of " + target + " (" + LinesText(edited) + ")"
                : "edited the model of " + target,
            "run_started" => "started a run in " + target,
            "run_finished" => "finished a run in " + target,
            "run_stopped" => "stopped a run in " + target,
            "run_cancelled" => "cancelled a run in " + target,
            "report_written" => "wrote a report in " + target,
            _ => null
        };
        // Unknown kinds give null. For example, work_created from the assistant with path P gives
        // "The AI assistant created the work P."
        return action is null ? null : actor + " " + action + ".";
    }

    private static string LinesText(LibraryLineRange lines) => lines.First == lines.Last
        ? "line " + lines.First.ToString(CultureInfo.InvariantCulture)
        : "lines " + lines.First.ToString(CultureInfo.InvariantCulture) + " to " + lines.Last.ToString(CultureInfo.InvariantCulture);

    private void UpdateAgentRun(LibraryEvent libraryEvent)
    {
        switch (libraryEvent.Kind)
        {
            case "run_started":
                host.SetAgentRun(libraryEvent.ReadablePath, true);
                host.AgentRunInWork(libraryEvent.Path, true);
                break;
            case "run_finished" or "run_stopped" or "run_cancelled":
                host.SetAgentRun(libraryEvent.ReadablePath, false);
                host.AgentRunInWork(libraryEvent.Path, false);
                break;
        }
    }

    private void ShowLines(LibraryEvent target)
    {
        // Highlighting needs both a line range and a non-blank path, so a written inscription
        // without lines highlights nothing.
        if (target.Lines is { } lines && !string.IsNullOrWhiteSpace(target.Path))
        {
            host.ShowEditedLines(target.Path, lines.First, lines.Last);
        }
    }

    private void ShowNotice(LibraryEvent libraryEvent, string workCode, string reason)
    {
        string detail = Describe(libraryEvent);
        NoticeText = reason is null ? detail : detail + " " + reason;
        NoticeWorkCode = string.IsNullOrWhiteSpace(workCode) ? null : workCode;
        CanGoToWork = NoticeWorkCode is not null;
        HasNotice = true;
    }

    private void ClearNotice()
    {
        HasNotice = false;
        NoticeText = string.Empty;
        NoticeWorkCode = null;
        CanGoToWork = false;
    }

    private async Task GoToWorkAsync()
    {
        string code = NoticeWorkCode;
        if (code is null) return;
        bool opened;
        try
        {
            opened = await host.OpenWorkAsync(code);
        }
        catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            // Only I/O, access and invalid-operation failures count as a failed open; any other
            // exception propagates to the command.
            opened = false;
        }
        if (opened)
        {
            ClearNotice();
        }
        else
        {
            // The notice stays visible, but with the code cleared the command is disabled until a
            // later batch shows a new notice.
            NoticeText = "The work could not be opened. Reload the Library and try again.";
            CanGoToWork = false;
            NoticeWorkCode = null;
        }
    }
}
