using System;

namespace Pelrenia.Workspace;

/// <summary>
/// One interaction with the Library, as it goes into the Library's log.
/// </summary>
/// <param name="V">Schema version.</param>
/// <param name="Utc">When the interaction happened.</param>
/// <param name="Kind">The wire's name for this event — see <see cref="LibraryEventKinds"/>.</param>
/// <param name="Source">Whose action this was.</param>
/// <param name="Session">Which open that action came from.</param>
/// <param name="Code">The entry this is about.</param>
/// <param name="ReadablePath">The entry's readable path.</param>
/// <param name="Path">The entry's current folder.</param>
/// <param name="FromPath">Where an entry was moved from.</param>
/// <param name="RunId">A run line's pairing key.</param>
/// <param name="Lines">Which lines in the file this interaction wrote.</param>
/// <param name="Detail">What the user knew the file as.</param>
public sealed record LibraryEvent(
    int V,
    DateTime Utc,
    string? Kind,
    string? Source,
    string? Session,
    string? Code,
    string? ReadablePath,
    string? Path,
    string? FromPath,
    string? RunId,
    LibraryLineRange? Lines,
    string? Detail)
{
    /// <summary>The log's schema version.</summary>
    public const int CurrentVersion = 1;

    /// <summary>
    /// Every factory comes through here, so V is always CurrentVersion, Utc is left at
    /// default(DateTime), and Source and Session are left null; none of the three is known to these
    /// factories. Each optional field is filled by only some kinds: FromPath by work_moved and
    /// work_trashed, RunId by run_started and the run-end kinds, Lines by the two inscription
    /// kinds, Detail by data_imported and report_written. ProjectCreated puts the project's title
    /// in ReadablePath. Kind strings are written inline here, except a run's end, which comes from
    /// LibraryEventKinds.ForOutcome; the start and end records share the RunId passed in, which
    /// pairs them.
    /// </summary>
    private static LibraryEvent Of(string kind, string code, string readablePath, string path,
        string? fromPath = null, string? runId = null, LibraryLineRange? lines = null, string? detail = null)
        => new(CurrentVersion, default, kind, null, null, code, readablePath, path, fromPath, runId, lines, detail);

    /// <summary>A new Project.</summary>
    public static LibraryEvent ProjectCreated(string code, string title, string folder) => Of("project_created", code, title, folder);
    /// <summary>A new Experiment.</summary>
    public static LibraryEvent ExperimentCreated(string code, string readablePath, string folder) => Of("experiment_created", code, readablePath, folder);
    /// <summary>A new Work.</summary>
    public static LibraryEvent WorkCreated(string code, string readablePath, string folder) => Of("work_created", code, readablePath, folder);
    /// <summary>Where a Work was moved to, and from where.</summary>
    public static LibraryEvent WorkMoved(string code, string readablePath, string folder, string fromFolder) => Of("work_moved", code, readablePath, folder, fromPath: fromFolder);
    /// <summary>Trashed, not hard-deleted — so <c>folder</c> is the Trash folder, and <c>fromFolder</c> says where it was.</summary>
    public static LibraryEvent WorkTrashed(string code, string readablePath, string trashFolder, string fromFolder) => Of("work_trashed", code, readablePath, trashFolder, fromPath: fromFolder);
    /// <summary>An imported data file — <paramref name="fileName"/> is the name the user knew the file as.</summary>
    public static LibraryEvent DataImported(string code, string readablePath, string folder, string fileName) => Of("data_imported", code, readablePath, folder, detail: fileName);
    /// <summary>A written inscription — <paramref name="lines"/> is what this one interaction wrote.</summary>
    public static LibraryEvent InscriptionWritten(string code, string readablePath, string folder, LibraryLineRange lines) => Of("inscription_written", code, readablePath, folder, lines: lines);
    /// <summary>An edited inscription — <paramref name="lines"/> is what this one interaction wrote.</summary>
    public static LibraryEvent InscriptionEdited(string code, string readablePath, string folder, LibraryLineRange lines) => Of("inscription_edited", code, readablePath, folder, lines: lines);
    /// <summary>A run's start.</summary>
    public static LibraryEvent RunStarted(string code, string readablePath, string folder, string runId) => Of("run_started", code, readablePath, folder, runId: runId);
    /// <summary>A run's end, whichever way it ended — the kind comes from <see cref="LibraryEventKinds.ForOutcome"/>.</summary>
    public static LibraryEvent RunEnded(string code, string readablePath, string folder, string runId, LibraryRunOutcome outcome) => Of(LibraryEventKinds.ForOutcome(outcome), code, readablePath, folder, runId: runId);
    /// <summary>A written report.</summary>
    public static LibraryEvent ReportWritten(string code, string readablePath, string folder, string fileName) => Of("report_written", code, readablePath, folder, detail: fileName);
}
