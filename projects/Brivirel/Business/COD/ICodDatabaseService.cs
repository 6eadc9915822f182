namespace Brivirel.Business.COD;

/// <summary>
/// Offline stands for an unreachable remote, not for missing local data; NoDatabase covers the case
/// where nothing is synced.
/// </summary>
public enum CodDatabaseState
{
    NoDatabase,
    UpToDate,
    IncrementalAvailable,
    CorrectionAvailable,
    Offline
}

/// <summary>
/// Background manager for the synced <c>cod.db</c>.
/// </summary>
public interface ICodDatabaseService
{
    bool IsConfigured { get; }

    bool HasDatabase { get; }

    CodDatabaseState State { get; }

    Models.COD.CodVersion? Remote { get; }

    Models.COD.CodVersion? Local { get; }

    string? UpdateNotes { get; }

    /// <summary>Human-readable failure while fetching <c>cod-version.json</c> (update banner only).</summary>
    string? LastManifestError { get; }

    bool IsDownloading { get; }

    double Progress { get; }

    string Status { get; }

    Exception? LastError { get; }

    /// <summary>
    /// Awaiting this observes the current download's completion or its failure.
    /// </summary>
    Task DownloadTask { get; }

    event EventHandler? StateChanged;

    event EventHandler? DownloadChanged;

    /// <summary>
    /// Paths must be set before refresh or download, which read the database file and the local
    /// version manifest.
    /// </summary>
    void SetPaths(string dbFilePath, string localVersionPath);

    Task<CodDatabaseState> RefreshAsync(CancellationToken ct = default);

    /// <summary>Removes local <c>cod.db</c> sidecars and re-checks state.</summary>
    Task<CodDatabaseState> DiscardCorruptDatabaseAsync(CancellationToken ct = default);

    /// <summary>
    /// Returns whether a new download started; callers watch DownloadTask and DownloadChanged for
    /// its progress.
    /// </summary>
    bool StartDownload();

    void CancelDownload();
}
