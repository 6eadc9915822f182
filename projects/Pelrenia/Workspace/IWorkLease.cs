namespace Pelrenia.Workspace;

/// <summary>
/// An advisory per-work-directory lease. It guarantees only the <em>daemon's own</em> invariant — that
/// no work directory is ever occupied by two daemon processes on one machine. It is advisory and coarse
/// (advisory file locking on NFS/SMB is unreliable): it says nothing about two <em>editors</em> editing
/// one checkout, which is governed solely by the <see cref="EditTarget"/> route.
/// </summary>
public interface IWorkLease
{
    /// <summary>Reads the lease state of a work directory without acquiring anything.</summary>
    LeaseState Inspect(string work);

    /// <summary>
    /// Takes the lease: writes it if the work directory is free or its current holder is stale (no live
    /// process), and reports why otherwise. Granting a lease a predecessor left behind — its writer
    /// dead, its live holder gone — is exactly what the takeover invariant requires, and the rewrite
    /// happens under an exclusive claim on the one bounded critical section, so of several concurrent
    /// claimants of a stale lease exactly one takes it and the winner's verdict cannot be stale.
    /// </summary>
    LeaseState TryAcquire(string work);

    /// <summary>Releases this instance's lease on a work directory, if it still holds one.</summary>
    /// <returns>True if a lease was held and released; false if nothing by this instance was held.</returns>
    bool Release(string work);

    /// <summary>Releases every work directory this instance holds. The daemon calls this on graceful shutdown.</summary>
    void ReleaseOwned();
}
