using System.Text;
using Pelrenia.Workspace;

namespace Brivirel.Business.Library;

// Wake-up batch from a watcher poll. Empty when nothing changed.
public sealed record LibraryEventBatch(IReadOnlyList<LibraryEvent> Events, bool ReloadRequired)
{
    public static LibraryEventBatch Empty { get; } = new([], false);

    /// <summary>
    /// A reload request with no events still counts as non-empty, so it gets published.
    /// </summary>
    public bool IsEmpty => Events.Count == 0 && !ReloadRequired;
}

// Reads the shared library event log incrementally. Between polls the log may grow,
// be rotated to "<name>.1", or be truncated:
//
//   * growth   - the first line is unchanged and the length has not shrunk; the bytes
//                after the last offset are parsed;
//   * rotation - the first line changed (or the file shrank); if the rotated file still
//                starts with the remembered first line, its remainder is drained first,
//                then the current file is read from the start;
//   * otherwise the rotated file cannot account for the gap, so the returned batch
//                asks the caller to reload.
//
// Recently seen lines are remembered, so a line read twice is published only once.
public sealed class LibraryEventReader
{
    private readonly Queue<string> recentOrder = new();
    private readonly HashSet<string> recent = new(StringComparer.Ordinal);
    /// <summary>
    /// Byte position just past the last complete line taken from the current file; zero means none
    /// yet, which also turns off the rotation check.
    /// </summary>
    private long offset;
    private string? identity;

    public LibraryEventReader(string libraryFolder)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(libraryFolder);

        FilePath = LibraryEventLog.PathFor(libraryFolder);
    }

    public string FilePath { get; }

    // The name the previous log generation carries after rotation.
    public string RotatedPath => FilePath + ".1";

    // Positions the reader after the last complete line already there, so a watcher
    // started against an existing library does not replay the whole history. The first
    // line is remembered as the file's identity, so a later rotation is recognised.
    public void SeekToEnd()
    {
        Snapshot? snapshot = Read(FilePath, 0);
        if (snapshot == null)
        {
            offset = 0;
            identity = null;
            return;
        }

        // Example: a 100-byte file whose last newline is at index 79 gives offset 80, and the 20
        // bytes after it are read once completed. No newline gives offset 0 and no identity.
        int lastNewline = Array.LastIndexOf(snapshot.Value.Tail, (byte)'\n');
        offset = lastNewline + 1;
        identity = offset > 0 ? snapshot.Value.FirstLine : null;
    }

    public LibraryEventBatch ReadNew()
    {
        List<LibraryEvent> events = [];
        bool reloadRequired = false;
        Snapshot? snapshot = Read(FilePath, offset);

        // A shrunken length alone counts as rotation, even if the first line still matches.
        if (offset > 0 && (snapshot == null || snapshot.Value.Length < offset || snapshot.Value.FirstLine != identity))
        {
            // The rotated file is the generation read so far, so the same offset resumes it.
            Snapshot? rotated = Read(RotatedPath, offset);
            if (rotated != null && rotated.Value.FirstLine == identity)
            {
                // The rotated generation is treated as closed, so its unterminated last line is
                // taken too.
                Consume(rotated.Value.Tail, events, includePartialTail: true);
            }
            else
            {
                reloadRequired = true;
            }

            offset = 0;
            identity = null;
            // The first snapshot began at the old offset, so the current file is re-read from
            // zero; a missing file stays null.
            snapshot = snapshot == null ? null : Read(FilePath, 0);
        }

        if (snapshot != null)
        {
            long consumed = Consume(snapshot.Value.Tail, events, includePartialTail: false);
            // Offset and identity move only when a whole line was taken. Example: TailStart 80
            // with 45 bytes consumed gives offset 125.
            if (consumed > 0)
            {
                offset = snapshot.Value.TailStart + consumed;
                identity = snapshot.Value.FirstLine;
            }
        }

        return events.Count == 0 && !reloadRequired
            ? LibraryEventBatch.Empty
            : new LibraryEventBatch(events, reloadRequired);
    }

    // Opens the file for reading while others may still read, write, rename or delete
    // it. A missing file or folder yields null.
    public static FileStream? OpenShared(string path)
    {
        try
        {
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        }
        catch (FileNotFoundException)
        {
            return null;
        }
        catch (DirectoryNotFoundException)
        {
            return null;
        }
    }

    // Turns the lines in the buffer into events and returns how many bytes were used.
    // Unless the partial tail is wanted, bytes after the last newline are left in place
    // for the next poll, since a writer may still be extending that line.
    private long Consume(byte[] bytes, List<LibraryEvent> events, bool includePartialTail)
    {
        int start = 0;
        long consumed = 0;

        while (start < bytes.Length)
        {
            int newline = Array.IndexOf(bytes, (byte)'\n', start);
            if (newline < 0)
            {
                if (!includePartialTail)
                {
                    break;
                }

                newline = bytes.Length;
            }

            string line = Encoding.UTF8.GetString(bytes, start, newline - start);
            Accept(line, events);

            // When the partial tail is taken, newline equals the length; the clamp ends the loop
            // with consumed equal to the buffer size.
            start = Math.Min(newline + 1, bytes.Length);
            consumed = start;
        }

        return consumed;
    }

    private void Accept(string line, List<LibraryEvent> events)
    {
        // Duplicates are dropped before parsing, so lines that fail to parse are remembered too;
        // blank lines are neither remembered nor published.
        line = line.TrimEnd('\r');
        if (string.IsNullOrWhiteSpace(line) || !Remember(line))
        {
            return;
        }

        if (LibraryEventLog.TryParse(line, out LibraryEvent? libraryEvent) && libraryEvent != null)
        {
            events.Add(libraryEvent);
        }
    }

    // The bound keeps a long-running watcher from remembering the whole history.
    private bool Remember(string line)
    {
        if (!recent.Add(line))
        {
            return false;
        }

        recentOrder.Enqueue(line);
        // With 256 kept, the 257th distinct line evicts the oldest, after which a repeat of that
        // line is published again.
        if (recentOrder.Count > RecentLimit)
        {
            recent.Remove(recentOrder.Dequeue());
        }

        return true;
    }

    // A snapshot of one generation: its identity (the first complete line), its
    // length when sampled, and the bytes from `from` that were on disk when sampled.
    private static Snapshot? Read(string path, long from)
    {
        using FileStream? stream = OpenShared(path);
        if (stream == null)
        {
            return null;
        }

        long length = stream.Length;
        string? first = ReadFirstLine(stream, length);

        // A file shorter than from yields an empty tail rather than an error.
        long position = Math.Clamp(from, 0, length);
        byte[] tail = ReadFrom(stream, position, length - position);
        return new Snapshot(first, length, tail, position);
    }

    private static string? ReadFirstLine(FileStream stream, long length)
    {
        byte[] buffer = ReadFrom(stream, 0, Math.Min(length, FirstLineWindow));
        int newline = Array.IndexOf(buffer, (byte)'\n');
        // An empty file, or no newline inside the window, gives null.
        return newline < 0 ? null : Encoding.UTF8.GetString(buffer, 0, newline).TrimEnd('\r');
    }

    // Reads at most the bytes that were on disk when the length was sampled, so bytes
    // written after the sample are left for the next poll.
    private static byte[] ReadFrom(FileStream stream, long start, long count)
    {
        if (count <= 0)
        {
            return [];
        }

        byte[] buffer = new byte[checked((int)count)];
        stream.Position = start;

        int read = 0;
        while (read < buffer.Length)
        {
            int got = stream.Read(buffer, read, buffer.Length - read);
            // The file can end before the sampled length if it is truncated meanwhile; the shorter
            // buffer is returned.
            if (got == 0)
            {
                break;
            }

            read += got;
        }

        return read == buffer.Length ? buffer : buffer[..read];
    }

    // How many recent lines are remembered for duplicate suppression.
    private const int RecentLimit = 256;

    // How many leading bytes are searched for the first line.
    private const int FirstLineWindow = 65536;

    private readonly record struct Snapshot(string? FirstLine, long Length, byte[] Tail, long TailStart);
}
