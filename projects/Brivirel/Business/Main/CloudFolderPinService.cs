/*
 * Pins a folder tree and waits until no file in it is still online-only. The method first sets the
 * pinned attribute on the folder and on every entry below it. It then polls the files once a
 * second and reports how many are downloaded, until none is waiting. The wait ends with a
 * TimeoutException at the deadline, or with an OperationCanceledException when the token is
 * cancelled.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Brivirel.Business.Main;

/// <summary>How far the download of a pinned cloud folder has come.</summary>
public sealed record CloudSyncProgress(int Downloaded, int Total, string Message);

/// <summary>
/// Marks a cloud-synced folder "always keep on this device" and waits until the sync client has
/// downloaded every online-only file in it.
/// </summary>
public static class CloudFolderPinService
{
    // FILE_ATTRIBUTE_PINNED and FILE_ATTRIBUTE_UNPINNED.
    private const int Pinned = 0x80000, Unpinned = 0x100000;
    /// <summary>
    /// Used when no timeout is passed: the wait stops thirty minutes after the attributes are set.
    /// </summary>
    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(30);
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);

    public static async Task PinAndWaitForHydrationAsync(string folderPath, IProgress<CloudSyncProgress>? progress = null,
        TimeSpan? timeout = null, CancellationToken cancellationToken = default)
    {
        DirectoryInfo folder = new(folderPath);
        if (!folder.Exists)
            throw new DirectoryNotFoundException($"The folder \"{folderPath}\" does not exist.");

        // With AttributesToSkip set to 0, hidden and system entries are pinned too.
        // IgnoreInaccessible skips directories that cannot be read instead of throwing.
        EnumerationOptions options = new() { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = 0 };
        // The folder itself comes first, followed by all of its descendants.
        FileSystemInfo[] entries = [folder, .. folder.EnumerateFileSystemInfos("*", options)];
        foreach (FileSystemInfo entry in entries)
            entry.Attributes = (FileAttributes)(((int)entry.Attributes | Pinned) & ~Unpinned);

        // The list of files is fixed here, so files that appear later are not waited for.
        FileInfo[] files = entries.OfType<FileInfo>().ToArray();
        DateTime deadline = DateTime.UtcNow + (timeout ?? DefaultTimeout);
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            int waiting = files.Count(f => CloudStorageHelper.HasRecallAttribute(f.FullName));
            progress?.Report(new CloudSyncProgress(files.Length - waiting, files.Length,
                $"Downloaded {files.Length - waiting} of {files.Length} files…"));
            // A folder with no files returns after one report saying 0 of 0.
            if (waiting == 0)
                return;
            // The deadline is checked after reporting, so the final count still reaches progress
            // before the timeout is thrown.
            if (DateTime.UtcNow >= deadline)
                throw new TimeoutException($"{waiting} files of \"{folderPath}\" are still online-only.");
            await Task.Delay(PollInterval, cancellationToken).ConfigureAwait(false);
        }
    }
}
