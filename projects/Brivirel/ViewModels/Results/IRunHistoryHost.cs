using System.Reactive;
using Pelrenia.Runs;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Everything a run-history view needs from its host: the journal under the work folder,
/// replacement of the editor text, notifications, and model visibility. The restore is just a
/// replacement of the editor content followed by a fresh run; one interface serves both the
/// branches view page and the side pane in Wyniki.
/// </summary>
public interface IRunHistoryHost
{
    /// <summary>
    /// Emits whenever this work folder's set of history items may have changed — a run saved
    /// or a record renamed here, on any run tab. Field changes on a record carry no signal:
    /// they touch only the section pinned in its title and editor, never the list.
    /// </summary>
    IObservable<Unit> HistoryChanges { get; }

    /// <summary>
    /// Each blocked-reason change while the engine is running, so the restore control and
    /// the side list enable/disable in step; empty when the block ends.
    /// </summary>
    IObservable<string> RestoreBlockedReasonChanges { get; }

    /// <summary>
    /// The run-history journal is kept under this folder, and HistoryChanges only covers this
    /// folder's records.
    /// </summary>
    string WorkFolder { get; }

    /// <summary>
    /// Restoring a run reads from this store, then replaces the editor text and starts a fresh run.
    /// </summary>
    IRunHistoryStore Store { get; }

    /// <summary>
    /// Replaces the editor with <paramref name="inscription"/>, reporting <paramref name="summary"/>,
    /// or <paramref name="noChangeSummary"/> when the text is already the same.
    /// </summary>
    Task<bool> WriteToEditorAsync(string inscription, string summary, string noChangeSummary);

    /// <summary>
    /// Brings the model back into view, for example after a restore has rewritten the editor.
    /// </summary>
    void ShowModel();

    /// <summary>Shows a message to the user with the given severity.</summary>
    void Notify(byte severity, string message);
}
