/*
 * Names the kinds a library event can carry, maps a run outcome to its kind, and tells which path
 * levels each kind may point at, so the event log drops events aimed elsewhere.
 */
namespace Pelrenia.Workspace;

public static class LibraryEventKinds
{
    public const string ProjectCreated = "project_created";
    public const string ExperimentCreated = "experiment_created";
    public const string WorkCreated = "work_created";
    public const string WorkMoved = "work_moved";
    public const string WorkTrashed = "work_trashed";
    public const string DataImported = "data_imported";
    public const string InscriptionWritten = "inscription_written";
    public const string InscriptionEdited = "inscription_edited";
    public const string RunStarted = "run_started";
    public const string RunFinished = "run_finished";
    public const string RunStopped = "run_stopped";
    public const string RunCancelled = "run_cancelled";
    public const string ReportWritten = "report_written";

    /// <summary>
    /// Any outcome beyond these three, such as an undefined cast value, throws instead of producing
    /// a kind.
    /// </summary>
    public static string ForOutcome(LibraryRunOutcome outcome) =>
        outcome switch
        {
            LibraryRunOutcome.Finished => RunFinished,
            LibraryRunOutcome.Stopped => RunStopped,
            LibraryRunOutcome.Cancelled => RunCancelled,
            _ => throw new ArgumentOutOfRangeException(nameof(outcome), outcome, null),
        };

    /// <summary>
    /// Every kind other than project or experiment creation, an unknown string included, must name
    /// a work or a path inside one.
    /// </summary>
    internal static LibraryPathKind[] AcceptedLevels(string kind) =>
        kind switch
        {
            ProjectCreated => [LibraryPathKind.Project],
            ExperimentCreated => [LibraryPathKind.Experiment],
            _ => [LibraryPathKind.Work, LibraryPathKind.InsideWork],
        };
}
