using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Pelrenia.Workspace;

/// <summary>Cross-process writer gate for the per-work <c>events.journal</c>.</summary>
public interface IWorkfileWriteGate
{
    /// <summary>
    /// Waits at most <paramref name="timeout"/> for exclusive write access to one work folder.
    /// Disposing the returned lock releases it. On timeout the caller must surface the failure.
    /// </summary>
    IDisposable? TryEnter(string work, TimeSpan timeout);
}

public static class WorkMutexNames
{
    /// <summary>
    /// Each prefix gives its own mutex per folder, so different gates on one folder never block
    /// each other.
    /// </summary>
    public const string EditorWatchPrefix = "Pelrenia_EditorWatch_";

    /// <summary>Serialises BriviRel.Gui writes to <c>events.journal</c>; the cursor file is not covered.</summary>
    public const string WriteGatePrefix = "Pelrenia_WorkfileWrite_";

    public const string LibraryEventsWritePrefix = "Pelrenia_LibraryEventsWrite_";

    public const string LibraryWatchPrefix = "Pelrenia_LibraryWatch_";

    public static string ForFolder(string prefix, string folder)
    {
        // Both parts are required; a blank prefix or folder throws rather than naming a mutex.
        ArgumentException.ThrowIfNullOrWhiteSpace(prefix);
        ArgumentException.ThrowIfNullOrWhiteSpace(folder);

        // Hashing makes the name a fixed length and free of path separators, whatever the folder
        // path looks like.
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(Normalize(folder)));
        // The name takes only the first 32 hex digits, that is 128 of the 256 hash bits, so every
        // prefix yields a name of prefix length plus 32.
        return prefix + Convert.ToHexString(hash)[..32];
    }

    /// <summary>
    /// Full path, stripped trailing separators and upper case make "c:\lab\w1\" and "C:\LAB\W1"
    /// give one mutex name.
    /// </summary>
    internal static string Normalize(string folder) =>
        Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).ToUpperInvariant();
}

public interface IEditorPresence
{
    bool IsLive(string work);
    void Announce(string work);
    void Withdraw(string work);
}

public interface ILibraryEventLog
{
    void Append(LibraryEvent libraryEvent);
}
