using System;
using System.Collections.Generic;

namespace Pelrenia.Workspace;

/// <summary>
/// One row of a compositional index (SPEC §10.4, README §3). Only works act as
/// paths, so this is always a work row: its `.Work` folder, its code, its
/// readable title path, and when the work was created. The numeric basis (SPEC
/// §13.6): the work's recorded χ² / Rwp, or null when not recorded.
/// </summary>
public sealed record LibraryWorkCandidate(
    string Folder,
    string Code,
    string ReadablePath,
    DateTime Created,
    float? Chi2,
    float? Rwp);

/// <summary>
/// The library-level resolver's status set (SPEC §7.2, §13.7).
/// </summary>
public enum LibraryWorkResolution
{
    Resolved,
    /// <summary>
    /// NoWorkField gives a null Error, like Resolved.
    /// </summary>
    NoWorkField,
    /// <summary>
    /// NotFound and Ambiguous are the only statuses that give a non-null Error.
    /// </summary>
    NotFound,
    Ambiguous
}

/// <summary>
/// The outcome of resolving a reference chain to one work. <see cref="Error"/>
/// carries the diagnostic error term for the not-found and ambiguous statuses
/// (SPEC §6 OQ-4, §7.2): `work_not_found` or `work_ambiguous`.
/// </summary>
public sealed record LibraryWorkResolveResult(
    LibraryWorkResolution Status,
    string? Folder,
    string? Code,
    string? ReadablePath,
    IReadOnlyList<LibraryWorkCandidate> Candidates)
{
    /// <remarks>SPEC §13.7: the not-found error string for the work level.</remarks>
    public const string WorkNotFound = "work_not_found";

    /// <remarks>SPEC §13.7: the ambiguous error string.</remarks>
    public const string WorkAmbiguous = "work_ambiguous";

    /// <summary>
    /// The error term -- <see cref="WorkNotFound"/> or <see cref="WorkAmbiguous"/> --
    /// or null for any other status.
    /// </summary>
    public string? Error => Status switch
    {
        LibraryWorkResolution.NotFound => WorkNotFound,
        LibraryWorkResolution.Ambiguous => WorkAmbiguous,
        _ => null
    };

    /// <summary>
    /// Not-found carries no folder, code or path and an empty candidate list, never null, so
    /// callers can enumerate Candidates without a check.
    /// </summary>
    internal static LibraryWorkResolveResult NotFound()
        => new(LibraryWorkResolution.NotFound, null, null, null, Array.Empty<LibraryWorkCandidate>());
}
