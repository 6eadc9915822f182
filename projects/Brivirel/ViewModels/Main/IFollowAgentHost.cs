namespace Brivirel.ViewModels.Main;

using System.Threading.Tasks;

/// <summary>
/// The host side of the "Follow the agent" play-along mode (ASK-9): what the
/// <see cref="AskPanelViewModel"/> asks of the shell — the open work, the
/// line highlight and the run flags (DP169).
/// </summary>
public interface IFollowAgentHost
{
    /// <summary>Whether "Follow the agent" is switched on — a single switch, named alike
    /// everywhere (DP170); on, the agent's run obeys DP177's rule.</summary>
    bool IsFollowEnabled { get; }

    /// <summary>The code of the work open on the <see cref="Brivirel.ViewModels.Pelrenia.PelreniaViewModel"/>
    /// now; <see langword="null"/> when none is open.</summary>
    string? ActiveWorkCode { get; }

    /// <summary>Whether the open work has unsaved edits — the agent's run has been
    /// offered already (DP168), and the race refusal (DP170) applies.</summary>
    bool HasUnsavedEdit { get; }

    /// <summary>Whether the run menu's run is running (DP176): the agent's Walk and Fit play
    /// through it, so they refuse to start a second run while it holds the work folder.</summary>
    bool IsGuiRunActive { get; }

    /// <summary>Opens the work with the given code — the shell's own open, it fills
    /// the model into the script grid — and reports whether it was opened;
    /// <see langword="false"/> when no work of that code is found (DP169).</summary>
    /// <param name="code">The code of the work to open.</param>
    Task<bool> OpenWorkAsync(string code);

    /// <summary>Highlights the line range the agent writes, in the work's own edit
    /// colour; <paramref name="workFolder"/> identifies the work (DP169). It never opens
    /// a page by itself (DP182 rule 2), and the highlight is kept until it is shown or
    /// the next answer.</summary>
    void ShowEditedLines(string workFolder, int firstLine, int lastLine);

    /// <summary>Flags on the Pelrenia that the readable's run is underway (DP169) — the
    /// shell forwards it to the Pelrenia's <c>SetRunBusy</c> so the status says it and
    /// <c>Break</c> is enabled.</summary>
    void SetAgentRun(string readablePath, bool running);

    /// <summary>Flags on the Diffractogram rail's run button that the agent's readable's
    /// run is underway in the work open on the Pelrenia (DP195–DP196). The default
    /// implementation does nothing — a shell with no Diffractogram to flag, a test.</summary>
    void AgentRunInWork(string workFolder, bool running) {}
}
