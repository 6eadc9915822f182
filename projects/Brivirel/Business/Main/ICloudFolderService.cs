namespace Brivirel.Business.Main;

/// <summary>
/// Abstraction for touching cloud-sync folders from the business layer.
/// </summary>
public interface ICloudFolderService
{
    /// <summary>True if the folder still holds online-only (dehydrated) content.</summary>
    bool HasOnlineOnlyContent(string folder);

    /// <summary>
    /// Pins a folder so its content stays on disk and waits until its content has been downloaded.
    /// </summary>
    Task PinAndWaitForHydrationAsync(string folderPath,
        IProgress<CloudSyncProgress> progress = null,
        TimeSpan? timeout = null,
        CancellationToken cancellationToken = default);
}
