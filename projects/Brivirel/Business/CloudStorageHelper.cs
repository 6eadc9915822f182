using System;
using System.IO;
using System.Linq;

namespace Brivirel.Business;

/// <summary>
/// File access for folders a sync client (OneDrive, Dropbox, iCloud and the like) may keep as
/// online-only placeholders: reading such a file asks the client to download it first.
/// </summary>
public static class CloudStorageHelper
{
    // FILE_ATTRIBUTE_OFFLINE, FILE_ATTRIBUTE_RECALL_ON_OPEN and FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS.
    private const int OfflineAttribute = 0x1000, RecallOnOpen = 0x40000, RecallOnDataAccess = 0x400000;

    // Win32 ERROR_CLOUD_FILE_PROVIDER_NOT_RUNNING (362) to ERROR_CLOUD_FILE_PROVIDER_TERMINATED (404).
    private const int FirstCloudError = 362, LastCloudError = 404;

    private static readonly string[] CloudFolderNames = ["OneDrive", "Dropbox", "Google Drive", "GoogleDrive", "iCloudDrive", "iCloud Drive", "Mobile Documents", "Box", "pCloud"];

    /// <summary>Whether a folder lies under a known sync client's folder.</summary>
    public static bool IsLikelyCloudPath(string? folder) =>
        !string.IsNullOrEmpty(folder) && folder.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
            .Any(part => CloudFolderNames.Any(name => part.StartsWith(name, StringComparison.OrdinalIgnoreCase)));

    /// <summary>Whether the file is a placeholder whose content the sync client fetches on access.</summary>
    public static bool HasRecallAttribute(string? path)
    {
        try
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path) && IsPlaceholder(File.GetAttributes(path));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>Whether any file under the folder is still online-only.</summary>
    public static bool HasOnlineOnlyContent(string folder)
    {
        if (!Directory.Exists(folder))
            return false;
        EnumerationOptions options = new() { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = 0 };
        return new DirectoryInfo(folder).EnumerateFiles("*", options).Any(f => IsPlaceholder(f.Attributes));
    }

    /// <summary>
    /// Reads the file once from start to end when it is a placeholder, so the sync client
    /// downloads it before SQLite opens it.
    /// </summary>
    public static void EnsureHydrated(string path)
    {
        if (!HasRecallAttribute(path))
            return;
        using FileStream stream = new(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        stream.CopyTo(Stream.Null);
    }

    /// <summary>Whether the exception is the sync client's "file not available" error.</summary>
    public static bool IsCloudUnavailable(IOException exception)
    {
        int code = exception.HResult & 0xFFFF;
        bool win32 = (exception.HResult & 0x7FFF0000) == 0x00070000;
        return win32 && code >= FirstCloudError && code <= LastCloudError;
    }

    /// <summary>The file's text, or null with the exception when it could not be read.</summary>
    public static string? TryReadAllText(string path, out Exception? exception)
    {
        exception = null;
        try
        {
            return File.ReadAllText(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            exception = ex;
            return null;
        }
    }

    /// <summary>Writes the text; false with the exception when it could not be written.</summary>
    public static bool TryWriteAllText(string path, string text, out Exception? exception)
    {
        exception = null;
        try
        {
            File.WriteAllText(path, text);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            exception = ex;
            return false;
        }
    }

    private static bool IsPlaceholder(FileAttributes attributes) =>
        ((int)attributes & (OfflineAttribute | RecallOnOpen | RecallOnDataAccess)) != 0;
}
