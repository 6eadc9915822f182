/*
 * Keeps a per-work history under the `.history` folder: an append-only JSON-lines log, text blobs
 * named by their SHA-256, a head file and per-run attachment folders. The log holds runs, pins,
 * branch names, summaries, attempts and comparisons. Writers hold an exclusive lock on a lock file
 * while they read the highest run number and append, so numbering and appends are serialized
 * across processes sharing the folder. Readers take no lock; they open files with shared access
 * and fold the log in order, so later pin, branch and summary lines override earlier ones for the
 * same run. A run is recorded in two steps: Begin captures the input and parent without writing
 * anything, and Complete writes the blobs, assigns the number and appends. IO and access failures
 * mostly become failure results or empty reads rather than exceptions.
 */
using System.Diagnostics;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Pelrenia.Runs;

/// <summary>
/// Filesystem implementation of the Archive: <c>work/.history/</c> with the attempt index,
/// content-addressed native inscription blobs, the work head, and an advisory lock shared with the
/// companion process.
/// </summary>
public sealed class RunHistoryStore : IRunHistoryStore
{
    /// <summary>
    /// File and folder names of the on-disk layout inside the history folder; readers locate
    /// existing data only through these names.
    /// </summary>
    public const string IndexFileName = "runs.jsonl";
    public const string HeadFileName = "head.json";
    public const string LockFileName = "runs.lock";
    public const string BlobsFolderName = "blobs";
    public const string AttachmentsFolderName = "attachments";
    public const string BlobExtension = ".sin";

    /// <summary>
    /// Used for hashing and for every read and write, so the hash of a text matches the bytes of
    /// its blob and no file starts with a byte-order mark.
    /// </summary>
    private static readonly UTF8Encoding Utf8NoBom = new(encoderShouldEmitUTF8Identifier: false);
    /// <summary>
    /// Clock for start times, fallback durations and the timestamp on every log line and head
    /// write.
    /// </summary>
    private readonly Func<DateTime> utcNow;
    /// <summary>
    /// Upper bound on waiting for the lock file; once it passes, the IOException from the last
    /// attempt propagates and callers report it as a failure.
    /// </summary>
    private readonly TimeSpan lockTimeout;

    /// <param name="utcNow">Clock injection for tests; defaults to the system clock.</param>
    /// <param name="lockTimeout">How long to wait for the advisory lock before failing.</param>
    public RunHistoryStore(Func<DateTime>? utcNow = null, TimeSpan? lockTimeout = null)
    {
        this.utcNow = utcNow ?? (() => DateTime.UtcNow);
        this.lockTimeout = lockTimeout ?? TimeSpan.FromSeconds(10);
    }

    /// <summary>The Archive folder beneath a work folder.</summary>
    public static string HistoryFolder(string work) => Path.Combine(work, ".history");

    /// <summary>SHA-256 of the UTF-8 bytes of <paramref name="text"/> (null treated as empty).</summary>
    public static string HashText(string text) => Convert.ToHexStringLower(
        SHA256.HashData(Utf8NoBom.GetBytes(text ?? string.Empty)));

    /// <summary>
    /// Validates and captures what Complete needs: the start time (given or from the clock), the
    /// input text with null turned into empty, its hash, and the current head number as the parent.
    /// It reads the head file but writes nothing.
    /// </summary>
    public RunHistoryPending Begin(string work, string origin, char mode, string inputText,
        DateTime? startedUtc = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(work);
        ArgumentException.ThrowIfNullOrWhiteSpace(origin);
        // ParentNumber is null when no head file exists or it cannot be read.
        return new(work, origin, mode, startedUtc ?? this.utcNow(), inputText ?? string.Empty,
            HashText(inputText ?? string.Empty), this.Head(work)?.Number);
    }

    /// <summary>
    /// Writes the blobs first, outside the lock, because blob writes tolerate concurrent
    /// duplicates. It then takes the lock to assign the number, append the run line and, for a
    /// saved inscription, move the head.
    /// </summary>
    public RunHistoryWriteResult Complete(RunHistoryPending pending, RunHistoryCompletion completion)
    {
        ArgumentNullException.ThrowIfNull(pending);
        ArgumentNullException.ThrowIfNull(completion);
        try
        {
            var folder = HistoryFolder(pending.Work);
            // Creating the blobs folder also creates the history folder, which must exist before
            // AcquireLock can create the lock file in it.
            Directory.CreateDirectory(Path.Combine(folder, BlobsFolderName));
            // The input blob is written even when the run saved nothing; WriteBlob returns early
            // if identical content is already stored.
            WriteBlob(folder, pending.InputHash, pending.InputText);
            string? outputHash = null;
            if (completion.OutputText != null)
            {
                outputHash = HashText(completion.OutputText);
                WriteBlob(folder, outputHash, completion.OutputText);
            }

            var now = this.utcNow();
            // An explicit duration wins. Otherwise the elapsed time since the start is used,
            // clamped at zero for a clock that moved backwards. For example, started at
            // 12:00:00.000 and completed at 12:00:01.250 gives 1250.
            var duration = completion.DurationMs
                ?? (long)System.Math.Max(0, (now - pending.StartedUtc).TotalMilliseconds);
            // The lock stays held until the method returns, covering numbering, the append and the
            // head write.
            using var @lock = this.AcquireLock(folder);
            // Numbering starts at 1 on an empty or missing log (highest 0 + 1). Holding the lock
            // keeps two completing processes from taking the same number.
            var number = MaxRunNumber(folder) + 1;
            // Non-finite fit values and summary fields are stored as null; the entry's own
            // timestamps and pin are left empty here.
            var entry = new RunHistoryEntry(number, pending.ParentNumber, pending.Origin, pending.Mode,
                pending.StartedUtc, duration, pending.InputHash, outputHash, completion.EndState,
                Finite(completion.Chi2), Finite(completion.Rwp), Normalize(completion.Summary),
                completion.EngineVersion, completion.Warnings ?? [], completion.EditSummary, null,
                completion.SourceRunId, completion.LegacyName, null);
            // The line carries the completion time, while the entry keeps the start time from
            // Begin.
            AppendLine(folder, new RunHistoryLine("run", now, entry, null, null, null, null, null, null));
            // The existing head's LegacySources are carried over, so moving the head keeps the
            // record of imported legacy sources.
            if (outputHash != null)
            {
                // A save makes its inscription live as written.
                WriteHead(folder, new RunHistoryHead(number, now, ReadHead(folder)?.LegacySources));
            }

            return RunHistoryWriteResult.Success(number);
        }
        catch (Exception exception) when (IsDiskFailure(exception))
        {
            // If the failure comes after the append but before the head write, the run stays in
            // the log while the head is unchanged.
            return RunHistoryWriteResult.Failure(exception.Message);
        }
    }

    /// <summary>
    /// Newest first by number, over the freshly refolded log; negative skip or take is clamped to
    /// zero, so a take of zero or less yields an empty list.
    /// </summary>
    public IReadOnlyList<RunHistoryEntry> List(string work, int skip = 0, int take = int.MaxValue) =>
        this.BuildEntries(work).Values
            .OrderByDescending(e => e.Number)
            .Skip(System.Math.Max(0, skip))
            .Take(System.Math.Max(0, take))
            .ToList();

    /// <summary>
    /// Returns the folded entry with its latest pin, branch name and summary, or null when no run
    /// line has that number.
    /// </summary>
    public RunHistoryEntry? Get(string work, int number) =>
        this.BuildEntries(work).TryGetValue(number, out var entry) ? entry : null;

    /// <summary>
    /// Counts distinct run numbers, since a duplicate run line for a number is dropped during the
    /// fold.
    /// </summary>
    public int Count(string work) => this.BuildEntries(work).Count;

    /// <summary>
    /// Only 64 lowercase hex characters are accepted, so the value can name only a file directly
    /// inside the blobs folder. A missing, malformed or unreadable blob reads as null.
    /// </summary>
    public string? ReadText(string work, string hash)
    {
        if (string.IsNullOrWhiteSpace(hash) || !IsHash(hash))
        {
            return null;
        }

        var path = BlobPath(HistoryFolder(work), hash);
        try
        {
            if (!File.Exists(path))
            {
                return null;
            }

            // Sharing write and delete lets writers and movers proceed while the blob is being
            // read.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read,
                FileShare.Read | FileShare.Write | FileShare.Delete);
            using var reader = new StreamReader(stream, Utf8NoBom);
            return reader.ReadToEnd();
        }
        catch (Exception exception) when (IsDiskFailure(exception))
        {
            return null;
        }
    }

    /// <summary>
    /// Null when there is no head file, or it cannot be read or parsed.
    /// </summary>
    public RunHistoryHead? Head(string work)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(work);
        return ReadHead(HistoryFolder(work));
    }

    /// <summary>
    /// Checks the run without the lock, then rewrites the head under the lock. Only runs that saved
    /// an output can become the head, and the legacy sources recorded in the head are kept.
    /// </summary>
    public RunHistoryWriteResult SetHead(string work, int number)
    {
        var entry = this.Get(work, number);
        if (entry == null)
        {
            return RunHistoryWriteResult.Failure(
                $"Run {number.ToString(CultureInfo.InvariantCulture)} is not in the history of this work.");
        }

        if (entry.OutputHash == null)
        {
            return RunHistoryWriteResult.Failure(
                $"Run {number.ToString(CultureInfo.InvariantCulture)} did not save an inscription.");
        }

        return this.UnderLock(work, folder =>
        {
            WriteHead(folder, new RunHistoryHead(number, this.utcNow(), ReadHead(folder)?.LegacySources));
            return RunHistoryWriteResult.Success(number);
        });
    }

    /// <summary>
    /// Appends a pin line with the trimmed name. The fold takes the last pin line for a run, so
    /// pinning again renames the pin.
    /// </summary>
    public RunHistoryWriteResult Pin(string work, int number, string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return RunHistoryWriteResult.Failure("The pin needs a name.");
        }

        return this.AppendForRun(work, number,
            now => new RunHistoryLine("pin", now, null, number, null, name.Trim(), null, null, null));
    }

    /// <summary>
    /// Nothing is removed from the log; a pin line with a null name makes the fold clear the pin.
    /// </summary>
    public RunHistoryWriteResult Unpin(string work, int number) =>
        this.AppendForRun(work, number,
            now => new RunHistoryLine("pin", now, null, number, null, null, null, null, null));

    /// <summary>
    /// The pinned check is an unlocked read; after it, renaming is just another pin line.
    /// </summary>
    public RunHistoryWriteResult RenamePin(string work, int number, string name)
    {
        if (this.Get(work, number)?.Pin == null)
        {
            return RunHistoryWriteResult.Failure(
                $"Run {number.ToString(CultureInfo.InvariantCulture)} is not pinned.");
        }

        return this.Pin(work, number, name);
    }

    /// <summary>
    /// The last branch line for a run wins in the fold.
    /// </summary>
    public RunHistoryWriteResult RenameBranch(string work, int number, string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return RunHistoryWriteResult.Failure("The branch needs a name.");
        }

        return this.AppendForRun(work, number,
            now => new RunHistoryLine("branch", now, null, number, null, null, null, null, name.Trim()));
    }

    /// <summary>
    /// Non-finite summary fields become null; the last summary line for a run replaces any earlier
    /// summary, including the one from Complete.
    /// </summary>
    public RunHistoryWriteResult AttachSummary(string work, int number, RunHistorySummary summary)
    {
        ArgumentNullException.ThrowIfNull(summary);
        return this.AppendForRun(work, number,
            now => new RunHistoryLine("summary", now, null, number, Normalize(summary), null, null, null, null));
    }

    /// <summary>
    /// Attempts are not checked against existing runs. RecordedUtc is cleared before storing
    /// because Attempts derives it from the line timestamp; the result echoes the attempt's own
    /// number.
    /// </summary>
    public RunHistoryWriteResult AppendAttempt(string work, RunHistoryAttempt attempt)
    {
        ArgumentNullException.ThrowIfNull(attempt);
        return this.UnderLock(work, folder =>
        {
            var line = new RunHistoryLine("attempt", this.utcNow(), null, null, null, null,
                attempt with { Chi2 = Finite(attempt.Chi2), Rwp = Finite(attempt.Rwp), RecordedUtc = null }, null, null);
            AppendLine(folder, line);
            return RunHistoryWriteResult.Success(attempt.Number);
        });
    }

    /// <summary>
    /// Attempts come back in log order, each stamped with the time its line was appended.
    /// </summary>
    public IReadOnlyList<RunHistoryAttempt> Attempts(string work) =>
        ReadLines(HistoryFolder(work))
            .Where(l => l.Kind == "attempt" && l.Attempt != null)
            .Select(l => l.Attempt! with { RecordedUtc = l.Utc })
            .ToList();

    /// <summary>
    /// Comparisons name no single run, so success carries no number.
    /// </summary>
    public RunHistoryWriteResult AppendComparison(string work, RunHistoryComparison comparison)
    {
        ArgumentNullException.ThrowIfNull(comparison);
        return this.UnderLock(work, folder =>
        {
            AppendLine(folder, new RunHistoryLine("comparison", this.utcNow(), null, null, null, null, null,
                comparison with { Significance = Finite(comparison.Significance) }, null));
            return RunHistoryWriteResult.Success(null);
        });
    }

    public IReadOnlyList<RunHistoryComparison> Comparisons(string work) =>
        ReadLines(HistoryFolder(work))
            .Where(l => l.Kind == "comparison" && l.Comparison != null)
            .Select(l => l.Comparison!)
            .ToList();

    /// <summary>
    /// The name must already be a bare file name: Path.GetFileName must return it unchanged. For
    /// example, "../x.csv" becomes "x.csv", which differs from the input and is rejected. Writes
    /// take no lock, and a second attachment with the same name replaces the first.
    /// </summary>
    public RunHistoryWriteResult Attach(string work, int number, string fileName, byte[] content)
    {
        ArgumentNullException.ThrowIfNull(content);
        var name = Path.GetFileName(fileName ?? string.Empty);
        if (string.IsNullOrWhiteSpace(name) || name != fileName || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            return RunHistoryWriteResult.Failure("The attachment needs a plain file name.");
        }

        if (this.Get(work, number) == null)
        {
            return RunHistoryWriteResult.Failure(
                $"Run {number.ToString(CultureInfo.InvariantCulture)} is not in the history of this work.");
        }

        try
        {
            var folder = AttachmentFolder(work, number);
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            // Written to a unique temp name and then moved, so readers never see a partial
            // attachment; the ".tmp" suffix is what Attachments filters out.
            var temp = path + "." + Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture) + ".tmp";
            File.WriteAllBytes(temp, content);
            MoveWithRetry(temp, path, overwrite: true);
            return RunHistoryWriteResult.Success(number);
        }
        catch (Exception exception) when (IsDiskFailure(exception))
        {
            return RunHistoryWriteResult.Failure(exception.Message);
        }
    }

    /// <summary>
    /// File names in ordinal order, leaving out in-flight temp files; a missing or unreadable
    /// folder yields an empty list.
    /// </summary>
    public IReadOnlyList<string> Attachments(string work, int number)
    {
        var folder = AttachmentFolder(work, number);
        try
        {
            if (!Directory.Exists(folder))
            {
                return [];
            }

            return Directory.EnumerateFiles(folder)
                .Select(Path.GetFileName)
                .Where(n => n != null && !n.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase))
                .Select(n => n!)
                .OrderBy(n => n, StringComparer.Ordinal)
                .ToList();
        }
        catch (Exception exception) when (IsDiskFailure(exception))
        {
            return [];
        }
    }

    /// <summary>
    /// One folder per run, named by the invariant-culture run number, for example attachments/7.
    /// </summary>
    private static string AttachmentFolder(string work, int number) =>
        Path.Combine(HistoryFolder(work), AttachmentsFolderName, number.ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// Appends legacy items as runs after the current highest number, once per source name, which
    /// is recorded in the head. Items that native runs of the same origin already cover by time are
    /// skipped.
    /// </summary>
    public RunHistoryLegacyImportResult ImportLegacy(
        string work, string source, IReadOnlyList<RunHistoryLegacyItem> items)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(work);
        ArgumentException.ThrowIfNullOrWhiteSpace(source);
        ArgumentNullException.ThrowIfNull(items);
        try
        {
            var folder = HistoryFolder(work);
            // This early exit is taken only when there is no history folder and no item carries
            // any text; every item is then reported as skipped.
            if (!Directory.Exists(folder) && !items.Any(i => i != null && (i.InputText != null || i.OutputText != null)))
            {
                // Nothing to import and no history yet — do not manufacture an empty Archive folder.
                return new RunHistoryLegacyImportResult(true, false, 0, items.Count, null);
            }

            Directory.CreateDirectory(Path.Combine(folder, BlobsFolderName));
            // The lock covers the already-imported check, numbering, all appends and the head
            // write, so two imports of the same source cannot both append.
            using var @lock = this.AcquireLock(folder);
            var head = ReadHead(folder);
            if (head?.LegacySources?.Contains(source, StringComparer.Ordinal) == true)
            {
                return RunHistoryLegacyImportResult.Already();
            }

            // Numbering continues from the current highest and is incremented once for each
            // imported item.
            var number = MaxRunNumber(folder);
            var imported = 0;
            var skipped = 0;
            // Per origin, the earliest native run less the overlap: legacy items from then on are
            // already covered by native runs and are skipped.
            var alreadyByOrigin = BuildEntries(work).Values
                .Where(e => e.LegacyName == null)
                .GroupBy(e => e.Origin, StringComparer.Ordinal)
                .ToDictionary(g => g.Key, g => g.Min(e => e.StartedUtc) - NativeOverlap, StringComparer.Ordinal);
            // Sorting by start time makes imported numbers rise with start time; null items sort
            // first and are skipped. Example: the earliest native run of an origin at 10:00 gives
            // a boundary of 09:59, so an item at 09:58 is imported and one at 09:59:30 is skipped.
            // Entries with a LegacyName are excluded from the boundaries, so earlier imports do
            // not set them.
            foreach (var item in items.OrderBy(i => i?.StartedUtc ?? DateTime.MinValue))
            {
                if (item == null || (item.InputText == null && item.OutputText == null)
                    || (alreadyByOrigin.TryGetValue(item.Origin, out var boundary) && item.StartedUtc >= boundary))
                {
                    skipped++;
                    continue;
                }

                // With no input text, the output text is used as input, so both hashes are then
                // equal.
                var input = item.InputText ?? item.OutputText!;
                var inputHash = HashText(input);
                WriteBlob(folder, inputHash, input);
                string? outputHash = null;
                if (item.OutputText != null)
                {
                    outputHash = HashText(item.OutputText);
                    WriteBlob(folder, outputHash, item.OutputText);
                }

                number++;
                var now = this.utcNow();
                // Legacy runs get no parent, a duration of zero and no summary or warnings.
                var entry = new RunHistoryEntry(number, null, item.Origin, item.Mode, item.StartedUtc, 0,
                    inputHash, outputHash, item.EndState, Finite(item.Chi2), Finite(item.Rwp), null, null, [], null,
                    null, item.SourceRunId, item.LegacyName, null);
                AppendLine(folder, new RunHistoryLine("run", now, entry, null, null, null, null, null, null));
                // The pin line shares the run line's timestamp and follows it in the log, so the
                // fold can apply it.
                if (!string.IsNullOrWhiteSpace(item.Pin))
                {
                    AppendLine(folder, new RunHistoryLine("pin", now, null, number, null, item.Pin.Trim(), null, null, null));
                }

                imported++;
            }

            // The source is added and the head number is kept, so importing never moves the head.
            // The head is written even when nothing was imported, so rerunning the same source
            // returns Already.
            IReadOnlyList<string> previousSources = head?.LegacySources ?? [];
            var legacySources = previousSources.Concat([source]).ToList();
            WriteHead(folder, new RunHistoryHead(head?.Number, this.utcNow(), legacySources));
            return new RunHistoryLegacyImportResult(true, false, imported, skipped, null);
        }
        catch (Exception exception) when (IsDiskFailure(exception))
        {
            return RunHistoryLegacyImportResult.Failure(exception.Message);
        }
    }

    /// <summary>
    /// Checks that the run exists under the same lock as the append, scanning raw run lines, and
    /// builds the line with a timestamp taken inside the lock.
    /// </summary>
    private RunHistoryWriteResult AppendForRun(string work, int number,
        Func<DateTime, RunHistoryLine> line)
    {
        return this.UnderLock(work, folder =>
        {
            if (!RunExists(folder, number))
            {
                return RunHistoryWriteResult.Failure(
                    $"Run {number.ToString(CultureInfo.InvariantCulture)} is not in the history of this work.");
            }

            AppendLine(folder, line(this.utcNow()));
            return RunHistoryWriteResult.Success(number);
        });
    }

    /// <summary>
    /// Creates the history folder so the lock file can be created, runs the action while the lock
    /// is held and releases it on return. IO and access failures, including a lock timeout, become
    /// a failure result.
    /// </summary>
    private RunHistoryWriteResult UnderLock(string work, Func<string, RunHistoryWriteResult> action)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(work);
        try
        {
            var folder = HistoryFolder(work);
            Directory.CreateDirectory(folder);
            using var @lock = this.AcquireLock(folder);
            return action(folder);
        }
        catch (Exception exception) when (IsDiskFailure(exception))
        {
            return RunHistoryWriteResult.Failure(exception.Message);
        }
    }

    /// <summary>Folds the ordered log into per-run entries.</summary>
    private Dictionary<int, RunHistoryEntry> BuildEntries(string work)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(work);
        // The first run line for a number wins. Pin, branch and summary lines apply to runs
        // already seen, and later ones overwrite earlier ones. Attempt and comparison lines are
        // not folded here.
        var entries = new Dictionary<int, RunHistoryEntry>();
        foreach (var line in ReadLines(HistoryFolder(work)))
        {
            switch (line.Kind)
            {
                case "run":
                    if (line.Run != null)
                    {
                        // A run line stored without warnings gets an empty list, so consumers need
                        // not check for null.
                        entries.TryAdd(line.Run.Number, line.Run with { Warnings = line.Run.Warnings ?? [] });
                    }

                    break;
                case "summary":
                    if (line.Number is int sn && line.Summary != null && entries.TryGetValue(sn, out var withSummary))
                    {
                        entries[sn] = withSummary with { Summary = line.Summary };
                    }

                    break;
                case "pin":
                    if (line.Number is int pn && entries.TryGetValue(pn, out var pinned))
                    {
                        // A null PinName clears the pin, which is how Unpin takes effect.
                        entries[pn] = pinned with { Pin = line.PinName };
                    }

                    break;
                case "branch":
                    if (line.Number is int bn && entries.TryGetValue(bn, out var branched))
                    {
                        entries[bn] = branched with { BranchName = line.BranchName };
                    }

                    break;
            }
        }

        return entries;
    }

    /// <summary>
    /// Reads the whole log on each call.
    /// </summary>
    private static bool RunExists(string folder, int number) =>
        ReadLines(folder).Any(l => l.Kind == "run" && l.Run?.Number == number);

    /// <summary>
    /// Returns 0 for a missing, empty or unreadable log, so the next run is numbered 1.
    /// </summary>
    private static int MaxRunNumber(string folder)
    {
        var max = 0;
        foreach (var line in ReadLines(folder))
        {
            if (line.Kind == "run" && line.Run is { } run && run.Number > max)
            {
                max = run.Number;
            }
        }

        return max;
    }

    /// <summary>
    /// Reads the log, skipping blank and unparseable lines. A log that cannot be read reads empty.
    /// </summary>
    private static IEnumerable<RunHistoryLine> ReadLines(string folder)
    {
        var path = Path.Combine(folder, IndexFileName);
        List<string> raw;
        try
        {
            if (!File.Exists(path))
            {
                return [];
            }

            // The whole file is read and the stream closed before parsing begins.
            raw = [];
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read,
                FileShare.Read | FileShare.Write | FileShare.Delete);
            using var reader = new StreamReader(stream, Utf8NoBom);
            while (reader.ReadLine() is { } text)
            {
                raw.Add(text);
            }
        }
        catch (Exception exception) when (IsDiskFailure(exception))
        {
            return [];
        }

        var lines = new List<RunHistoryLine>(raw.Count);
        foreach (var text in raw)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                continue;
            }

            try
            {
                // A line that is valid JSON but has no Kind, or is the JSON literal null, is
                // dropped like an unparseable one.
                if (JsonSerializer.Deserialize(text, RunHistoryJsonContext.Default.RunHistoryLine) is { Kind: not null } line)
                {
                    lines.Add(line);
                }
            }
            catch (JsonException)
            {
                // An unparseable line, such as a torn tail from an interrupted append, is skipped.
            }
        }

        return lines;
    }

    /// <summary>
    /// Appends one line with a single write, repairing a torn tail first: when the file does not end
    /// with a newline, one is inserted before the record so the torn fragment and the record can
    /// never merge into a single, dropped line.
    /// </summary>
    private static void AppendLine(string folder, RunHistoryLine line)
    {
        var text = JsonSerializer.Serialize(line, RunHistoryJsonContext.Default.RunHistoryLine);
        var indexPath = Path.Combine(folder, IndexFileName);
        // Other readers may keep reading while this writes, but a second writer is refused; the
        // lock file already serializes writers.
        using (var stream = new FileStream(indexPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
        {
            var needsNewline = false;
            if (stream.Length > 0)
            {
                // Checks the last byte. If a torn fragment left the file without a trailing
                // newline, the record starts on a new line, and the fragment stays alone and is
                // skipped by ReadLines.
                stream.Seek(-1, SeekOrigin.End);
                needsNewline = stream.ReadByte() != '\n';
            }

            stream.Seek(0, SeekOrigin.End);
            var bytes = Utf8NoBom.GetBytes((needsNewline ? "\n" : string.Empty) + text + "\n");
            stream.Write(bytes, 0, bytes.Length);
            // Flushing to disk makes the record durable before the method returns, and so before
            // Complete moves the head.
            stream.Flush(flushToDisk: true);
        }
    }

    /// <summary>
    /// A missing, unreadable or unparseable head reads as null, and callers treat that the same as
    /// having no head.
    /// </summary>
    private static RunHistoryHead? ReadHead(string folder)
    {
        var path = Path.Combine(folder, HeadFileName);
        try
        {
            if (!File.Exists(path))
            {
                return null;
            }

            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read,
                FileShare.Read | FileShare.Write | FileShare.Delete);
            using var reader = new StreamReader(stream, Utf8NoBom);
            var text = reader.ReadToEnd();
            return JsonSerializer.Deserialize(text, RunHistoryJsonContext.Default.RunHistoryHead);
        }
        catch (Exception exception) when (IsDiskFailure(exception) || exception is JsonException)
        {
            return null;
        }
    }

    private static void WriteHead(string folder, RunHistoryHead head)
    {
        var path = Path.Combine(folder, HeadFileName);
        // Written to a unique temp file and moved over the target, so a reader sees either the old
        // head or the new one.
        var temp = path + "." + Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture) + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(head, RunHistoryJsonContext.Default.RunHistoryHead), Utf8NoBom);
        MoveWithRetry(temp, path, overwrite: true);
    }

    private static string BlobPath(string folder, string hash) =>
        Path.Combine(folder, BlobsFolderName, hash + BlobExtension);

    private static void WriteBlob(string folder, string hash, string text)
    {
        var path = BlobPath(folder, hash);
        if (File.Exists(path))
        {
            return; // Content-addressed: a present blob under this hash is already this content.
        }

        var temp = path + "." + Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture) + ".tmp";
        File.WriteAllText(temp, text, Utf8NoBom);
        try
        {
            // A move that will not replace: a concurrent duplicate under the same hash is acceptable,
            // a half-written object is not. If the target appeared meanwhile, that content is identical.
            File.Move(temp, path, overwrite: false);
        }
        catch (IOException) when (File.Exists(path))
        {
            // Another writer stored the same hash first; its content is identical, so this temp
            // file is discarded.
            TryDelete(temp);
        }
        catch
        {
            // Any other failure removes the temp file and propagates.
            TryDelete(temp);
            throw;
        }
    }

    /// <summary>
    /// Retries IO and access failures 20 times, sleeping 10, 20 and so on up to 200 ms, about 2.1 s
    /// in all. The 21st failure goes to the second catch, which deletes the temp file and rethrows.
    /// </summary>
    private static void MoveWithRetry(string temp, string target, bool overwrite)
    {
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                File.Move(temp, target, overwrite);
                return;
            }
            catch (Exception exception) when ((exception is IOException or UnauthorizedAccessException)
                && attempt < 20)
            {
                // Another process briefly holding the target: brief retry.
                Thread.Sleep(10 * (attempt + 1));
            }
            catch
            {
                TryDelete(temp);
                throw;
            }
        }
    }

    /// <summary>
    /// The lock is the open stream itself: an exclusive open of the lock file, released when the
    /// caller disposes it. The file is never deleted. Backoff cycles through 2, 5, 8 up to 23 ms;
    /// access-denied errors are not retried.
    /// </summary>
    private FileStream AcquireLock(string folder)
    {
        var path = Path.Combine(folder, LockFileName);
        var stopwatch = Stopwatch.StartNew();
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException) when (stopwatch.Elapsed < this.lockTimeout)
            {
                // Held by the other process or another store instance: short backoff until the timeout.
                Thread.Sleep(2 + ((attempt % 8) * 3));
            }
        }
    }

    private static void TryDelete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception exception) when (IsDiskFailure(exception))
        {
            // Best effort: a leftover temp file is ignored by readers.
        }
    }

    /// <summary>
    /// Matches exactly the lowercase hex form produced by HashText.
    /// </summary>
    private static bool IsHash(string hash) =>
        hash.Length == 64 && hash.All(char.IsAsciiHexDigitLower);

    /// <summary>
    /// Only these two exception types are turned into failures; any other exception propagates to
    /// the caller.
    /// </summary>
    private static bool IsDiskFailure(Exception ex) => ex is IOException or UnauthorizedAccessException;

    /// <summary>
    /// NaN and the infinities become null, and null stays null.
    /// </summary>
    private static double? Finite(double? value) => value is { } v && double.IsFinite(v) ? v : null;

    /// <summary>
    /// Only these four summary fields are filtered for finiteness; the rest of the summary is
    /// copied as given.
    /// </summary>
    private static RunHistorySummary? Normalize(RunHistorySummary? summary) => summary == null
        ? null
        : summary with
        {
            Rexp = Finite(summary.Rexp),
            SerialRho = Finite(summary.SerialRho),
            DurbinWatson = Finite(summary.DurbinWatson),
            EffectiveObservations = Finite(summary.EffectiveObservations),
        };

    /// <summary>
    /// Margin before the earliest native run of an origin from which legacy items count as already recorded.
    /// </summary>
    internal static readonly TimeSpan NativeOverlap = TimeSpan.FromMinutes(1);
}
