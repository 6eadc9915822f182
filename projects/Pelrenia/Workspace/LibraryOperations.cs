namespace Pelrenia.Workspace;

/// <summary>
/// The outcome of <see cref="WorkspaceService.CreateLibraryWork"/> — the creation of one
/// work inside the library. Always check <see cref="Error"/> before using
/// the rest of the record.
/// </summary>
/// <param name="Error">Null on success; on failure an <see cref="ErrorCodes"/> code.</param>
/// <param name="ErrorDetail">Failure explanation, when the code alone is not enough.</param>
/// <param name="WorkFolder">Absolute folder of the created work, or null on failure.</param>
/// <param name="WorkCode">The generated work code, or null on failure.</param>
/// <param name="WorkTitle">The work's title as actually stored.</param>
/// <param name="WorkTitleAdjusted">
/// True when the stored title differs from the requested one.
/// </param>
/// <param name="ProjectCode">The project the work was filed under, or null on failure.</param>
/// <param name="ProjectTitle">The project's title (existing, or created on this call).</param>
/// <param name="ProjectCreated">True when the project did not exist and was created.</param>
/// <param name="ExperimentCode">The experiment the work was filed under, or null on failure.</param>
/// <param name="ExperimentTitle">The experiment's title (existing, or created on this call).</param>
/// <param name="ExperimentCreated">True when the experiment did not exist and was created.</param>
public sealed record LibraryCreateResult(
    string? Error,
    string? ErrorDetail,
    string? WorkFolder,
    string? WorkCode,
    string WorkTitle,
    bool WorkTitleAdjusted,
    string? ProjectCode,
    string ProjectTitle,
    bool ProjectCreated,
    string? ExperimentCode,
    string ExperimentTitle,
    bool ExperimentCreated)
{
    /// <summary>
    /// Failure results null every code and the folder and clear every flag, so an Error check alone
    /// never leaves a half-filled success. The requested title, project and experiment are echoed
    /// back so the caller can report what was attempted.
    /// </summary>
    internal static LibraryCreateResult Failed(string error, string detail,
        string title, string project, string experiment) => new(
        Error: error, ErrorDetail: detail, WorkFolder: null, WorkCode: null,
        WorkTitle: title, WorkTitleAdjusted: false, ProjectCode: null,
        ProjectTitle: project, ProjectCreated: false, ExperimentCode: null,
        ExperimentTitle: experiment, ExperimentCreated: false);
}

/// <summary>
/// The outcome of <see cref="WorkspaceService.DeleteLibraryWork"/>. A soft delete: the
/// work folder is moved into the library Trash. Always check <see cref="Error"/> first.
/// </summary>
public sealed record LibraryDeleteResult(
    string? Error,
    string? ErrorDetail,
    string? TrashFolder,
    string? WorkCode,
    string WorkTitle)
{
    /// <summary>
    /// A failed delete never has a Trash folder. The code and title default to null and empty for
    /// failures raised before the work is identified, for example when the lookup itself fails.
    /// </summary>
    internal static LibraryDeleteResult Failed(
        string error, string detail, string? code = null, string title = "") => new(
        Error: error, ErrorDetail: detail, TrashFolder: null,
        WorkCode: code, WorkTitle: title);
}

/// <summary>
/// The outcome of <see cref="WorkspaceService.MoveLibraryWork"/> — re-homing a work under
/// a new experiment, possibly a new project. Always check <see cref="Error"/> first.
/// </summary>
public sealed record LibraryMoveResult(
    string? Error,
    string? ErrorDetail,
    string? WorkFolder,
    string? WorkCode,
    string? WorkTitle,
    string? ExperimentCode,
    string? ExperimentTitle,
    string? ProjectCode,
    string? ProjectTitle)
{
    /// <summary>
    /// Failed move results put empty strings, not null, in ExperimentTitle and ProjectTitle, though
    /// both are nullable. The work code and title are passed through when the caller already knows
    /// which work the failure concerns. Otherwise the code stays null and the title empty.
    /// </summary>
    internal static LibraryMoveResult Failed(
        string error, string detail, string? code = null, string title = "") => new(
        Error: error, ErrorDetail: detail, WorkFolder: null, WorkCode: code,
        WorkTitle: title, ExperimentCode: null, ExperimentTitle: string.Empty,
        ProjectCode: null, ProjectTitle: string.Empty);
}

/// <summary>
/// Provenance for a work sitting in the library Trash.
/// </summary>
/// <param name="SchemaVersion">Schema version, currently
/// <see cref="CurrentSchema"/>.</param>
/// <param name="OriginalFolder">The work folder before it was moved into the Trash.</param>
/// <param name="WorkCode">The work's code.</param>
/// <param name="WorkTitle">The work's title.</param>
/// <param name="ExperimentCode">The work's experiment code.</param>
/// <param name="ProjectCode">The work's project code.</param>
/// <param name="DeletedAtUtc">When the work was moved to the Trash.</param>
/// <param name="Reason">Why it was deleted.</param>
public sealed record DeletedWorkInfo(
    int SchemaVersion,
    string OriginalFolder,
    string WorkCode,
    string WorkTitle,
    string ExperimentCode,
    string ProjectCode,
    DateTime DeletedAtUtc,
    string Reason)
{
    /// <summary>The <see cref="SchemaVersion"/> this build writes.</summary>
    public const int CurrentSchema = 1;
}
