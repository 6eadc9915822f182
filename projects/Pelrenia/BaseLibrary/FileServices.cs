/*
 * Supplies the file-system helpers behind IFileServices, grouped into text reading and writing,
 * single-file operations, folder operations, name handling and content checks. FileServices only
 * bundles the five parts; each can be replaced through the constructor and otherwise gets the
 * default class defined here. The defaults call System.IO directly, except a few members that pass
 * through to FileMethods. Most queries answer a missing file with a neutral value such as null, 0,
 * false or DateTime.MinValue, while copy and write operations let System.IO exceptions propagate.
 */
using System.Text;

namespace BaseLibrary;

/// <summary>
/// The file services; a part given as null is the default implementation below.
/// </summary>
public class FileServices(IFileServicesText? text = null, IFileServicesFile? file = null, IFileServicesDirectory? directory = null,
    IFileServicesName? name = null, IFileServicesCheck? check = null) : IFileServices
{
    public IFileServicesText Text { get; } = text ?? new FileServicesText();
    public IFileServicesFile File { get; } = file ?? new FileServicesFile();
    public IFileServicesDirectory Directory { get; } = directory ?? new FileServicesDirectory();
    public IFileServicesName Name { get; } = name ?? new FileServicesName();
    public IFileServicesCheck Check { get; } = check ?? new FileServicesCheck();
}

public class FileServicesText : IFileServicesText
{
    public string? ReadTXT(string path) => FileMethods.ReadTXT(path);

    /// <summary>
    /// Returns null only for a missing file; a read error such as a locked file still throws.
    /// </summary>
    public async Task<string?> ReadTXTAsync(string path) => System.IO.File.Exists(path) ? await System.IO.File.ReadAllTextAsync(path) : null;

    /// <summary>
    /// Writes UTF-8 without a byte order mark; the result is always true, because a failure
    /// surfaces as an exception rather than as false.
    /// </summary>
    public bool WriteTXT(string path, string text)
    {
        System.IO.File.WriteAllText(path, text, new UTF8Encoding(false));
        return true;
    }

    public async Task<bool> WriteTXTAsync(string path, string text)
    {
        await System.IO.File.WriteAllTextAsync(path, text, new UTF8Encoding(false));
        return true;
    }
}

public class FileServicesFile : IFileServicesFile
{
    public bool TryDeleteFile(string path)
    {
        try
        {
            if (System.IO.File.Exists(path))
            {
                // On Windows a read-only file makes File.Delete throw UnauthorizedAccessException,
                // so the attributes are reset first.
                System.IO.File.SetAttributes(path, FileAttributes.Normal);
                System.IO.File.Delete(path);
            }
            // A missing file also counts as success: true means the file is no longer there.
            return true;
        }
        catch (System.Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>
    /// A missing file reports 0 bytes, the same as an empty one.
    /// </summary>
    public long FileSize(string path) => System.IO.File.Exists(path) ? new FileInfo(path).Length : 0;

    /// <summary>
    /// GetLastWriteTime gives local time; DateTime.MinValue marks a missing file.
    /// </summary>
    public DateTime FileLastModification(string path) => System.IO.File.Exists(path) ? System.IO.File.GetLastWriteTime(path) : DateTime.MinValue;

    public bool VerifyIfEncrypted(string path) => System.IO.File.Exists(path) && System.IO.File.GetAttributes(path).HasFlag(FileAttributes.Encrypted);

    public void CopyConserveTime(string source, string destination, bool overwrite, bool onlyIfDifferentDate = false)
    {
        DateTime written = System.IO.File.GetLastWriteTime(source);
        // With onlyIfDifferentDate, an existing destination whose last-write time equals the
        // source's is taken as current and left untouched.
        if (onlyIfDifferentDate && System.IO.File.Exists(destination) && System.IO.File.GetLastWriteTime(destination) == written)
            return;
        System.IO.File.Copy(source, destination, overwrite);
        // Both times are set explicitly so the destination matches the source whatever File.Copy
        // kept.
        System.IO.File.SetCreationTime(destination, System.IO.File.GetCreationTime(source));
        System.IO.File.SetLastWriteTime(destination, written);
    }

    public async Task CopyFileSafeLinuxAsync(string source, string destination, bool overwrite)
    {
        // This check runs before the copy; a destination created meanwhile still makes the final
        // Move throw when overwrite is false.
        if (!overwrite && System.IO.File.Exists(destination))
            throw new IOException("The file already exists: " + destination);
        // The content goes to a uniquely named sibling file first and is moved into place only
        // after the copy finishes, so the destination never shows a half-written file.
        string temp = destination + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            await using (var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, true))
            await using (var output = new FileStream(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None, 81920, true))
                await input.CopyToAsync(output);
            System.IO.File.Move(temp, destination, overwrite);
        }
        finally
        {
            // Removes the temp file when the copy or move failed; after a successful move it no
            // longer exists.
            if (System.IO.File.Exists(temp))
                System.IO.File.Delete(temp);
        }
    }

    // The shell hands the file to its default program on every system (xdg-open, open, the Windows association).
    public void OpenFile(string path, sbyte os) =>
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true })?.Dispose();

    /// <summary>
    /// Creates folderTemp and the destination folder when missing, copies into a uniquely named
    /// temp file there, then moves it over any existing destination.
    /// </summary>
    public void CopyFileCarefulEncription(string source, string destination, string folderTemp)
    {
        System.IO.Directory.CreateDirectory(folderTemp);
        string temp = Path.Combine(folderTemp, Guid.NewGuid().ToString("N") + ".tmp");
        try
        {
            // A byte copy: the content reaches the destination exactly as the source holds it.
            using (var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var output = new FileStream(temp, FileMode.CreateNew, FileAccess.Write))
                input.CopyTo(output);
            // GetFullPath lets a bare file name resolve against the current directory, so a folder
            // is found even when destination has no directory part.
            string? folder = Path.GetDirectoryName(Path.GetFullPath(destination));
            if (folder is not null)
                System.IO.Directory.CreateDirectory(folder);
            // When folderTemp is on another volume, File.Move copies and deletes instead of
            // renaming.
            System.IO.File.Move(temp, destination, true);
        }
        finally
        {
            if (System.IO.File.Exists(temp))
                System.IO.File.Delete(temp);
        }
    }
}

public class FileServicesDirectory : IFileServicesDirectory
{
    public void CreatAllPath(string path) => System.IO.Directory.CreateDirectory(path);

    /// <summary>
    /// Resets the flags of every file and subfolder beneath path and of the folder itself; folders
    /// keep only the Directory flag, and a missing folder is ignored.
    /// </summary>
    public void SetAttributesNormal(string path)
    {
        var folder = new DirectoryInfo(path);
        if (!folder.Exists)
            return;
        foreach (var file in folder.EnumerateFiles("*", SearchOption.AllDirectories))
            file.Attributes = FileAttributes.Normal;
        foreach (var sub in folder.EnumerateDirectories("*", SearchOption.AllDirectories))
            sub.Attributes = FileAttributes.Directory;
        folder.Attributes = FileAttributes.Directory;
    }

    /// <summary>
    /// Copies the files at each level and, when copySubDirectories is set, recurses into each
    /// subfolder with the same overwrite rule; a file already at the destination throws unless
    /// overwrite is true.
    /// </summary>
    public void DirectoryCopy(string source, string destination, bool copySubDirectories, bool overwrite = false)
    {
        var folder = new DirectoryInfo(source);
        if (!folder.Exists)
            throw new DirectoryNotFoundException("Source folder does not exist: " + source);
        System.IO.Directory.CreateDirectory(destination);
        foreach (var file in folder.GetFiles())
            file.CopyTo(Path.Combine(destination, file.Name), overwrite);
        if (copySubDirectories)
            foreach (var sub in folder.GetDirectories())
                DirectoryCopy(sub.FullName, Path.Combine(destination, sub.Name), true, overwrite);
    }

    public long GetDirectorySize(string path, bool topDirectoryOnly)
    {
        var folder = new DirectoryInfo(path);
        if (!folder.Exists)
            return 0;
        // Only file lengths are summed, so empty subfolders add nothing and a missing folder
        // yields 0.
        return folder.EnumerateFiles("*", topDirectoryOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories).Sum(f => f.Length);
    }

    /// <summary>Empties the folder: its files and subfolders go, the folder itself stays.</summary>
    public void DirectoryClear(string path)
    {
        if (!System.IO.Directory.Exists(path))
            return;
        foreach (string file in System.IO.Directory.EnumerateFiles(path))
            System.IO.File.Delete(file);
        foreach (string folder in System.IO.Directory.EnumerateDirectories(path))
            System.IO.Directory.Delete(folder, true);
    }
}

public class FileServicesName : IFileServicesName
{
    public string FileNameAvailable(string filePath, char? separator = null) => FileMethods.FileNameAvailable(filePath, separator);

    /// <summary>
    /// Only name, folder and extension are assigned, and filePath is left unchanged; for
    /// report.tar.gz the name is report.tar and the extension gz, without its dot.
    /// </summary>
    public void InfoFromFilePath(ref string filePath, ref string name, ref string folder, ref string extension)
    {
        name = Path.GetFileNameWithoutExtension(filePath);
        folder = Path.GetDirectoryName(filePath) ?? string.Empty;
        extension = Path.GetExtension(filePath).TrimStart('.');
    }

    public string CutCharacterFileForbiden(string name, bool strict) => FileMethods.CutCharacterFileForbiden(name, strict);
}

public class FileServicesCheck : IFileServicesCheck
{
    public bool CheckTextFile(string path)
    {
        // A file counts as text when no zero byte appears in its first 8192 bytes; an empty file
        // passes, a missing one fails.
        return System.IO.File.Exists(path) && Array.IndexOf(Head(path, 8192), (byte)0) < 0;
    }

    public bool CheckImageFile(string path)
    {
        // Compares the leading bytes with fixed signatures; a file shorter than a signature cannot
        // match it, and a missing file matches none.
        byte[] h = Head(path, 8);
        return StartsWith(h, 0x89, 0x50, 0x4E, 0x47) || StartsWith(h, 0xFF, 0xD8, 0xFF) || StartsWith(h, 0x47, 0x49, 0x46, 0x38)
            || StartsWith(h, 0x42, 0x4D) || StartsWith(h, 0x49, 0x49, 0x2A, 0x00) || StartsWith(h, 0x4D, 0x4D, 0x00, 0x2A);
    }

    public bool CheckZipFile(string path)
    {
        byte[] h = Head(path, 4);
        return StartsWith(h, 0x50, 0x4B, 0x03, 0x04) || StartsWith(h, 0x50, 0x4B, 0x05, 0x06);
    }

    /// <summary>
    /// A head shorter than the signature fails here instead of making AsSpan throw.
    /// </summary>
    private static bool StartsWith(byte[] head, params byte[] magic) => head.Length >= magic.Length && head.AsSpan(0, magic.Length).SequenceEqual(magic);

    private static byte[] Head(string path, int count)
    {
        if (!System.IO.File.Exists(path))
            return [];
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        byte[] buffer = new byte[count];
        // With throwOnEndOfStream false a short file yields fewer bytes; slicing to read keeps the
        // buffer's zero padding from looking like content, which the NUL test in CheckTextFile
        // relies on.
        int read = stream.ReadAtLeast(buffer, count, false);
        return buffer[..read];
    }
}
