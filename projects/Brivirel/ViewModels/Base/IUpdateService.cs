namespace Brivirel.ViewModels.Base;

/// <summary>
/// The program's update feed: checks for a newer version and downloads it, to be applied at the next start.
/// </summary>
public interface IUpdateService {

    bool IsInstalled { get; }

    string? CurrentVersion { get; }

    string? PendingUpdateVersion { get; }

    /// <summary>The version available, or null when up to date, not installed or the feed fails.</summary>
    Task<string?> CheckForUpdatesAsync(CancellationToken ct = default);

    /// <summary>True when a verified package of the pending update is staged.</summary>
    Task<bool> DownloadPendingAsync(CancellationToken ct = default);
}
