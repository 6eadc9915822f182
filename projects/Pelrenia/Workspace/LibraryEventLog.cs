using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Pelrenia.Workspace;

/// <summary>
/// The library log: <c>.pelrenia-agent/library-events.jsonl</c>, one JSON object per line, with
/// past-tense event kinds.
/// </summary>
/// <remarks>
/// Shared by the app, the CLI and the MCP host: appends go through a named mutex that follows
/// the library (<see cref="WorkMutexNames.ForFolder(string, string)"/>) combined with
/// FILE_SHARE_DELETE, so two processes never speak at once. Failing to log is silence, never an
/// error for the caller.
/// </remarks>
public sealed class LibraryEventLog : ILibraryEventLog, IDisposable
{
    public const string FolderName = ".pelrenia-agent";
    public const string FileName = "library-events.jsonl";
    /// <summary>
    /// This is 1,048,576 bytes, measured against the file size plus the incoming batch.
    /// </summary>
    public const long DefaultRotateBytes = 1024 * 1024;

    static readonly TimeSpan DefaultMutexTimeout = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Field names are written in camelCase, nulls are omitted, and non-ASCII text stays unescaped.
    /// The same options parse lines back in TryParse, so the two must stay in step.
    /// </summary>
    static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        TypeInfoResolver = LibraryEventJsonContext.Default,
    };

    readonly IBrivirelLibrary library;
    readonly string source;
    readonly string session;
    readonly long rotateBytes;
    readonly TimeSpan mutexTimeout;
    readonly Func<DateTime> utcNow;
    readonly Action<string>? report;
    readonly object gate = new();

    // Serialized lines not yet written. Kept in memory so a contended moment does not lose
    // events: the next write takes them along.
    readonly Queue<string> pending = new();

    /// <summary>Prepares the log for a source (<c>app</c>, <c>cli</c>, <c>mcp</c> or
    /// <c>assistant</c>) and a session.</summary>
    /// <param name="rotateBytes">Above that size an append moves the file to <c>.jsonl.1</c>
    /// first. Small in tests; never smaller than one line in practice.</param>
    /// <param name="utcNow">The clock, for tests.</param>
    /// <param name="report">Receives a one-line diagnosis when a batch cannot be written or
    /// rotated, so a host can surface what would otherwise pass unnoticed. Never
    /// a reason to fail the caller: logging stays silence.</param>
    public LibraryEventLog(IBrivirelLibrary library, string source, string session, long rotateBytes = DefaultRotateBytes, TimeSpan? mutexTimeout = null, Func<DateTime>? utcNow = null, Action<string>? report = null)
    {
        ArgumentNullException.ThrowIfNull(library);
        ArgumentException.ThrowIfNullOrWhiteSpace(source);
        ArgumentException.ThrowIfNullOrWhiteSpace(session);
        // Zero or a negative size would make every non-empty file rotate on each append.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(rotateBytes);

        this.library = library;
        this.source = source;
        this.session = session;
        this.rotateBytes = rotateBytes;
        this.mutexTimeout = mutexTimeout ?? DefaultMutexTimeout;
        this.utcNow = utcNow ?? (() => DateTime.UtcNow);
        this.report = report;
    }

    /// <summary>
    /// The source for an MCP host: <c>assistant</c> when the client variable names the
    /// assistant, otherwise <c>mcp</c>.
    /// </summary>
    public static string SourceFor(string? clientVariable) =>
        BrivirelAgentClient.IsAssistant(clientVariable) ? "assistant" : "mcp";

    public static string PathFor(string libraryFolder) =>
        Path.Combine(libraryFolder, FolderName, FileName);

    /// <summary>
    /// A short stable session id: the process id plus its start time, so a pid recycled during
    /// the day is still a different session.
    /// </summary>
    public static string SessionFor(int pid, DateTime startUtc) =>
        pid.ToString(System.Globalization.CultureInfo.InvariantCulture) +
        "@" + startUtc.ToUniversalTime().ToString("yyyyMMddTHHmmss.fffZ", System.Globalization.CultureInfo.InvariantCulture);

    public static string Serialize(LibraryEvent libraryEvent) =>
        JsonSerializer.Serialize(libraryEvent, Json);

    /// <summary>False, with a null event, when the line is not a valid event.</summary>
    public static bool TryParse(string? line, out LibraryEvent? libraryEvent)
    {
        libraryEvent = null;
        if (string.IsNullOrWhiteSpace(line)) return false;

        try { libraryEvent = JsonSerializer.Deserialize<LibraryEvent>(line, Json); }
        catch (JsonException) { return false; }

        // A line that is valid JSON but has no kind is treated as unparsable.
        if (libraryEvent is null || string.IsNullOrWhiteSpace(libraryEvent.Kind)) { libraryEvent = null; return false; }
        return true;
    }

    public void Append(LibraryEvent libraryEvent)
    {
        ArgumentNullException.ThrowIfNull(libraryEvent);
        // Events for a missing library, or on a path of the wrong level, are dropped quietly and
        // never queued.
        if (!Accepts(libraryEvent)) return;

        // The log stamps its own facts: callers cannot supply different source and session
        // values by building the entry themselves.
        LibraryEvent complete = libraryEvent with { V = 1, Utc = utcNow(), Source = source, Session = session };

        string? diagnosis;
        lock (gate)
        {
            // The new line joins older lines that are still waiting, so queue order is file order.
            pending.Enqueue(Serialize(complete));
            // Flushing under the lock keeps two threads of one process from writing the same batch
            // twice.
            diagnosis = Flush();
        }
        if (diagnosis is not null) report?.Invoke(diagnosis);
    }

    /// <summary>
    /// Last word on the waiting batches: a host that exits under contention must not take the
    /// waiting events with it without a single diagnosis on its way out.
    /// </summary>
    public void Dispose()
    {
        string? diagnosis;
        lock (gate)
        {
            diagnosis = Flush();
            if (pending.Count > 0)
            {
                diagnosis = $"library events: {pending.Count} event(s) lost at shutdown, the log stayed busy.";
                pending.Clear();
            }
        }
        if (diagnosis is not null) report?.Invoke(diagnosis);
    }

    bool Accepts(LibraryEvent libraryEvent)
    {
        if (!library.Exists) return false;
        LibraryPathKind[] accepted = LibraryEventKinds.AcceptedLevels(libraryEvent.Kind);
        // A move may name only its old location at the right level, so FromPath counts as well.
        return Is(libraryEvent.Path, accepted) || Is(libraryEvent.FromPath, accepted);
    }

    bool Is(string? path, LibraryPathKind[] levels) =>
        !string.IsNullOrWhiteSpace(path) && ((ReadOnlySpan<LibraryPathKind>)levels).Contains(library.Classify(path));

    /// <returns>A diagnosis when the batch had to wait, or null.</returns>
    string? Flush()
    {
        // With nothing queued, no mutex or file is touched.
        if (pending.Count == 0) return null;

        string file = PathFor(library.LibraryFolder);
        using Mutex mutex = new(initiallyOwned: false, WorkMutexNames.ForFolder("Pelrenia_LibraryEventsWrite_", library.LibraryFolder));
        bool acquired;
        // An abandoned mutex still passes ownership to this thread. The previous holder died, and
        // that must not block logging for good.
        try { acquired = mutex.WaitOne(mutexTimeout); }
        catch (AbandonedMutexException) { acquired = true; }

        // The mutex is not held here, so this path returns before the finally that releases it.
        if (!acquired)
            return $"library events: the log is busy; {pending.Count} event(s) wait for the next write.";

        try
        {
            // The hidden folder may not exist yet in a fresh library.
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);

            // All waiting lines are written as one block so that another process cannot interleave
            // a line in the middle.
            string text = string.Concat(pending.Select(l => l + "\n"));
            // Rotation is checked against the whole batch before the file is opened for append,
            // because moving the file while it is open could fail.
            string? rotated = RotateIfNeeded(file, Encoding.UTF8.GetByteCount(text));

            using FileStream stream = new(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
            // If the last writer left a partial line, a line break is added first. The partial
            // line then stays on its own and fails TryParse alone, instead of corrupting the first
            // new event.
            byte[] bytes = Encoding.UTF8.GetBytes(EndsWithoutNewline(file) ? "\n" + text : text);
            stream.Write(bytes);
            stream.Flush();

            // The queue is cleared only after the write and flush succeed. On failure the batch
            // stays queued and is retried.
            pending.Clear();
            return rotated;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // The batch stays queued for the next write.
            return $"library events: the log could not be written ({error.GetType().Name}: {error.Message}); {pending.Count} event(s) wait for the next write.";
        }
        finally { mutex.ReleaseMutex(); }
    }

    /// <returns>True when the file does not end with a line break (a writer crashed mid-write).</returns>
    static bool EndsWithoutNewline(string file)
    {
        using FileStream stream = new(file, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        // A new or empty file needs no leading break.
        if (stream.Length == 0) return false;
        stream.Seek(-1, SeekOrigin.End);
        return stream.ReadByte() != '\n';
    }

    /// <returns>A diagnosis when the rotation was postponed, or null.</returns>
    string? RotateIfNeeded(string file, int incoming)
    {
        FileInfo info = new(file);
        // An empty file is never rotated, so a batch larger than the limit is still written. For
        // example, with a 1,048,576-byte limit, a 1,048,000-byte file plus a 600-byte batch gives
        // 1,048,600 bytes and triggers rotation.
        if (!info.Exists || info.Length == 0 || info.Length + incoming <= rotateBytes) return null;

        try
        {
            // Only one old generation is kept, because each rotation overwrites the previous .1
            // file.
            File.Move(file, file + ".1", overwrite: true);
            return null;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // Still in use: the append continues, the rotation waits for quieter hours.
            return $"library events: rotation postponed ({error.GetType().Name}); appending to the current file.";
        }
    }
}
