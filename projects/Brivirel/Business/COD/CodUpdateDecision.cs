using System;
using Brivirel.Models.COD;

namespace Brivirel.Business.COD;

/// <summary>
/// Decides the COD database state, combining the published manifest
/// (<c>codd_version.json</c>) with the database's own embedded <c>PRAGMA user_version</c>.
/// Pure (no I/O) so the branch matrix is unit-testable.
/// </summary>
public static class CodUpdateDecision
{
    /// <param name="databasePresent">A local COD database exists on this device.</param>
    /// <param name="local">The local manifest, or <c>null</c> if none.</param>
    /// <param name="remote">The freshly fetched remote manifest, or <c>null</c> if the check failed.</param>
    /// <param name="localPeakFormatVersion">
    /// The database's SQLite <c>PRAGMA user_version</c>, or <c>null</c> if it could not be read
    /// (then only the manifests decide).
    /// </param>
    /// <param name="currentPeakFormatVersion">The version this build expects (<see cref="CodPeakPacking.CurrentFormatVersion"/>).</param>
    public static CodDatabaseState Decide(
        bool databasePresent,
        CodVersion? local,
        CodVersion? remote,
        int? localPeakFormatVersion,
        int currentPeakFormatVersion)
    {
        // a. Remote manifest unreachable → offline, can't tell what's out.
        if (remote == null || string.IsNullOrWhiteSpace(remote.Version))
            return CodDatabaseState.Offline;

        // No local DB yet (fresh install / cleared): there is nothing to be outdated.
        if (!databasePresent)
            return CodDatabaseState.NoDatabase;

        // b. Correction OUTRANKS an incremental: if the remote manifest declares a correction
        //    AND the DB's embedded version is below this build's expected version,
        //    the DB ships outdated peaks. Check first so a pending delta on an outdated DB
        //    can't hide it.
        bool correctionAvailable = !string.IsNullOrWhiteSpace(remote.LastCorrectionVersion);
        // An unreadable version (null) skips this check. A stamp below the current version while a
        // correction is published outranks every later branch.
        if (correctionAvailable && localPeakFormatVersion.HasValue)
        {
            int localFmt = localPeakFormatVersion.Value;
            // Example: a file with user_version 0 when the build expects 1 gives
            // CorrectionAvailable, even if its manifest matches the remote.
            if (localFmt < currentPeakFormatVersion)
                return CodDatabaseState.CorrectionAvailable;
        }
        // Outdated DB but manifest omits last_correction_version → degrade to plain incremental.

        // c. No local manifest at all but DB present → nothing to compare, treat as current.
        if (local == null || string.IsNullOrWhiteSpace(local.Version))
            return CodDatabaseState.UpToDate;

        // d/e. Local manifest present: is the latest correction already reflected locally?
        if (correctionAvailable &&
            string.Compare(local.Version, remote.LastCorrectionVersion, StringComparison.Ordinal) < 0)
        {
            // local predates the last correction → correction
            return CodDatabaseState.CorrectionAvailable;
        }

        // f. Local current with respect to correction. Remote version newer → incremental available.
        if (string.Compare(remote.Version, local.Version, StringComparison.Ordinal) > 0)
            return CodDatabaseState.IncrementalAvailable;

        // g. Versions equal / local newer.
        return CodDatabaseState.UpToDate;
    }
}
