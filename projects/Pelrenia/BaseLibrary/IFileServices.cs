namespace BaseLibrary;

/// <summary>
/// File-system services grouped by subject: text files, single files, folders, names and content
/// checks.
/// </summary>
public interface IFileServices
{
    IFileServicesText Text { get; }
    IFileServicesFile File { get; }
    IFileServicesDirectory Directory { get; }
    IFileServicesName Name { get; }
    IFileServicesCheck Check { get; }
}

public interface IFileServicesText
{
    /// <summary>The whole text of the file, or null when the file does not exist.</summary>
    string? ReadTXT(string path);
    Task<string?> ReadTXTAsync(string path);
    /// <summary>Writes the text (UTF-8), replacing the file; true when written.</summary>
    bool WriteTXT(string path, string text);
    Task<bool> WriteTXTAsync(string path, string text);
}

public interface IFileServicesFile
{
    /// <summary>Deletes the file if it can; false when it stays.</summary>
    bool TryDeleteFile(string path);
    /// <summary>Size in bytes, 0 when the file does not exist.</summary>
    long FileSize(string path);
    /// <summary>Last write time, DateTime.MinValue when the file does not exist.</summary>
    DateTime FileLastModification(string path);
    /// <summary>Whether the file system marks the file as encrypted.</summary>
    bool VerifyIfEncrypted(string path);
    /// <summary>
    /// Copies source to destination through a temporary file in <paramref name="folderTemp"/>, so
    /// a failed copy never leaves a partial destination.
    /// </summary>
    void CopyFileCarefulEncription(string source, string destination, string folderTemp);
    /// <summary>
    /// Copies the file keeping its creation and last write times; with onlyIfDifferentDate an
    /// existing destination of the same last write time is left as it is.
    /// </summary>
    void CopyConserveTime(string source, string destination, bool overwrite, bool onlyIfDifferentDate = false);
    /// <summary>Copies by streams through a temporary file beside the destination, then moves it in place.</summary>
    Task CopyFileSafeLinuxAsync(string source, string destination, bool overwrite);
    /// <summary>Opens the file with the program the system (signed OS code) associates with it.</summary>
    void OpenFile(string path, sbyte os);
}

public interface IFileServicesDirectory
{
    /// <summary>Creates the folder and every missing parent.</summary>
    void CreatAllPath(string path);
    /// <summary>Clears read-only and other attributes of the folder and everything in it.</summary>
    void SetAttributesNormal(string path);
    void DirectoryCopy(string source, string destination, bool copySubDirectories, bool overwrite = false);
    /// <summary>Bytes of all files in the folder (only its own files when topDirectoryOnly).</summary>
    long GetDirectorySize(string path, bool topDirectoryOnly);
    /// <summary>Deletes everything inside the folder and the folder itself.</summary>
    void DirectoryClear(string path);
}

public interface IFileServicesName
{
    /// <summary>
    /// The path itself when no file has it, else the first free "name (n).ext" (or, with a separator,
    /// "name{separator}n.ext").
    /// </summary>
    string FileNameAvailable(string filePath, char? separator = null);
    /// <summary>Splits a path into name (without extension), folder and extension (without the dot).</summary>
    void InfoFromFilePath(ref string filePath, ref string name, ref string folder, ref string extension);
    /// <summary>
    /// Removes the characters a file name cannot carry; strict also removes every character that is
    /// not an ASCII letter, digit, space, '-', '_' or '.'.
    /// </summary>
    string CutCharacterFileForbiden(string name, bool strict);
}

public interface IFileServicesCheck
{
    /// <summary>True when the file exists and its first 8 KB hold no NUL byte.</summary>
    bool CheckTextFile(string path);
    /// <summary>True for PNG, JPEG, GIF, BMP and TIFF headers.</summary>
    bool CheckImageFile(string path);
    bool CheckZipFile(string path);
}
