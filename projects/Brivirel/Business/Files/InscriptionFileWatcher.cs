using System;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

namespace Brivirel.Business.Files;

/// <summary>
/// Core-Implementierung von <see cref="IInscriptionFileWatcher"/>: überwacht genau
/// die aktuell geladene Inschriftendatei (FileSystemWatcher auf dem Ordner, Abgleich
/// über den vollen Dateipfad), entprellt und signalisiert Abweichungen nur, wenn der
/// Inhalt von dem abweicht, was das Kernband zuletzt als »bekannt« gemeldet hat
/// (<see cref="MarkOwnWrite"/>) — eigene Speichervorgänge und der beim Laden
/// aufgenommene Stand erzeugen damit kein Ereignis (SUP-224).
/// <para/>
/// Der FileSystemWatcher meldet nur und liest selbst nichts; gelesen wird im
/// .NET-Threadpool-Timer nach, ein fehlgeschlagenes Lesen (Datei mitten im Schreiben)
/// wird kurz wiederholt und spätestens mit dem nächsten Ereignis erneut versucht.
/// </summary>
public sealed class InscriptionFileWatcher : IInscriptionFileWatcher
{
    /// <summary>Standard-Entprellung.</summary>
    public static readonly TimeSpan DefaultDebounce = TimeSpan.FromMilliseconds(200);

    /// <summary>
    /// Five attempts with 50 ms pauses give at most 200 ms of waiting before a read is abandoned
    /// until the next event.
    /// </summary>
    private const int ReadAttempts = 5;
    private static readonly TimeSpan ReadRetryDelay = TimeSpan.FromMilliseconds(50);

    private readonly Subject<ExternalInscriptionChange> changes = new();
    private readonly TimeSpan debounce;
    /// <summary>
    /// Single one-shot timer: each Schedule call pushes the due time back, so a burst of events
    /// yields one disk check.
    /// </summary>
    private readonly Timer timer;
    private readonly Lock gate = new();

    // Geschützter Zustand, gemeinsam unter `gate`: `path` (voller Pfad oder
    // nicht überwacht), `lastKnown` (vom Kernband zuletzt erklärter Stand)
    // und `lastExternal` (zuletzt signalisiertes externes Ergebnis; Wiederholungen
    // werden unterdrückt).
    private FileSystemWatcher? watcher;
    /// <summary>
    /// Path, lastKnown and lastExternal are only read or written under gate, because timer and
    /// watcher callbacks run on pool threads.
    /// </summary>
    private string? path;
    private string? lastKnown;
    /// <summary>
    /// Last reported external text; prevents the same disk content from being signalled twice in a
    /// row.
    /// </summary>
    private string? lastExternal;
    private bool disposed;

    public InscriptionFileWatcher()
        : this(DefaultDebounce)
    {
    }

    /// <param name="debounce">Entprellung (Standard <see cref="DefaultDebounce"/>).</param>
    public InscriptionFileWatcher(TimeSpan debounce)
    {
        this.debounce = debounce;
        // Created disarmed; it only fires after Schedule arms it.
        this.timer = new Timer(_ => CheckDisk(), null, Timeout.Infinite, Timeout.Infinite);
    }

    /// <inheritdoc />
    public IObservable<ExternalInscriptionChange> Changes => this.changes;

    /// <inheritdoc />
    public string? LastKnownText
    {
        get
        {
            lock (this.gate)
            {
                // Once nothing is watched the known text is reported as null, even if MarkOwnWrite
                // set it afterwards.
                return this.path is null ? null : this.lastKnown;
            }
        }
    }

    /// <inheritdoc />
    public void Watch(string inscriptionPath, string knownText)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(inscriptionPath);
        var fullPath = Path.GetFullPath(inscriptionPath);
        var directory = Path.GetDirectoryName(fullPath);
        // Without a known text the file as it reads now is the baseline.
        knownText ??= ReadWithRetry(fullPath)!;

        lock (this.gate)
        {
            ObjectDisposedException.ThrowIf(this.disposed, this);
            // Old watcher is stopped first so events for a previous file cannot trigger a check
            // against the new path.
            this.StopWatcher();
            this.path = fullPath;
            // Stored normalized so later comparisons ignore CRLF versus LF differences.
            this.lastKnown = InscriptionReloadPolicy.NormalizeLineEndings(knownText);
            // Reset so the first external change on the new file is signalled even if it equals an
            // earlier one.
            this.lastExternal = null;

            // Path and known text stay set, so LastKnownText still answers although no events will
            // arrive.
            if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
            {
                // Ordner fehlt: nichts zu überwachen.
                return;
            }

            var fsw = new FileSystemWatcher(directory)
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
                IncludeSubdirectories = false,
            };
            fsw.Changed += this.OnChanged;
            fsw.Created += this.OnChanged;
            // A rename onto the target path, as in save-via-temp-file, is reported as Renamed, not
            // Changed.
            fsw.Renamed += this.OnRenamed;
            // Buffer overflow may drop events, so a check is scheduled regardless of which file
            // was affected.
            fsw.Error += this.OnError;
            fsw.EnableRaisingEvents = true;
            this.watcher = fsw;
        }
    }

    /// <inheritdoc />
    public void Unwatch()
    {
        lock (this.gate)
        {
            this.StopWatcher();
            this.path = null;
            this.lastKnown = null;
            this.lastExternal = null;
        }
    }

    /// <inheritdoc />
    public void MarkOwnWrite(string text)
    {
        lock (this.gate)
        {
            this.lastKnown = InscriptionReloadPolicy.NormalizeLineEndings(text);
            // Cleared so that if the disk later returns to a previously signalled external text,
            // it is reported again.
            this.lastExternal = null;
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        lock (this.gate)
        {
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            this.StopWatcher();
            this.path = null;
        }

        // Timer and subject are disposed outside the lock; a callback already running is kept
        // harmless by the disposed check and the ObjectDisposedException catch.
        this.timer.Dispose();
        this.changes.OnCompleted();
        this.changes.Dispose();
    }

    /// <summary>Stoppt und entsorgt den aktuellen Watcher (unter <see cref="gate"/> aufrufen).</summary>
    private void StopWatcher()
    {
        if (this.watcher is null)
        {
            return;
        }

        // Raising is disabled before unhooking so no handler runs on a watcher being disposed.
        this.watcher.EnableRaisingEvents = false;
        this.watcher.Changed -= this.OnChanged;
        this.watcher.Created -= this.OnChanged;
        this.watcher.Renamed -= this.OnRenamed;
        this.watcher.Error -= this.OnError;
        this.watcher.Dispose();
        this.watcher = null;
    }

    /// <summary>Stellt fest, ob der gemeldete Voll-Pfad die überwachte Datei ist.</summary>
    private bool IsTarget(string? fullPath)
    {
        lock (this.gate)
        {
            // Case-insensitive comparison: two spellings differing only in case count as the same
            // file.
            return this.path is not null && fullPath is not null
                && string.Equals(Path.GetFullPath(fullPath), this.path, StringComparison.OrdinalIgnoreCase);
        }
    }

    private void OnChanged(object sender, FileSystemEventArgs e)
    {
        if (this.IsTarget(e.FullPath))
        {
            this.Schedule();
        }
    }

    private void OnRenamed(object sender, RenamedEventArgs e)
    {
        if (this.IsTarget(e.FullPath))
        {
            this.Schedule();
        }
    }

    private void OnError(object sender, ErrorEventArgs e) => this.Schedule();

    /// <summary>Verschiebt die Prüfung des Datenträgers um den Entprellwert.</summary>
    private void Schedule()
    {
        lock (this.gate)
        {
            if (!this.disposed && this.path is not null)
            {
                // Restarting the due time on every event is what debounces; with the 200 ms
                // default, events 100 ms apart keep delaying the check.
                this.timer.Change(this.debounce, Timeout.InfiniteTimeSpan);
            }
        }
    }

    /// <summary>
    /// Liest die Datei nach und signalisiert eine externe Abweichung — gegen den
    /// gerade bekannten Stand verglichen, der auch mitten im Prüfvorgang noch wechseln
    /// darf (eigenes Speichern, Laden). Temporär nicht lesbare Dateien bleiben ohne
    /// Signal und werden beim nächsten Ereignis erneut geprüft (SUP-224).
    /// </summary>
    private void CheckDisk()
    {
        string target;
        lock (this.gate)
        {
            if (this.disposed)
            {
                return;
            }

            var current = this.path;
            if (current is null)
            {
                return;
            }

            target = current;
        }

        // File is read outside the lock so slow or retried I/O never blocks Watch, MarkOwnWrite or
        // event handlers.
        var disk = ReadWithRetry(target);
        if (disk is null)
        {
            return;
        }

        var normalized = InscriptionReloadPolicy.NormalizeLineEndings(disk);
        lock (this.gate)
        {
            // Path may have changed or been cleared while reading; a result for an old file is
            // discarded.
            if (this.disposed || !string.Equals(this.path, target, StringComparison.Ordinal))
            {
                return;
            }

            // Compared against lastKnown as it is now, so a save that finished during the read
            // produces no event.
            if (string.Equals(normalized, this.lastKnown, StringComparison.Ordinal)
                || string.Equals(normalized, this.lastExternal, StringComparison.Ordinal))
            {
                return;
            }

            // Set inside the lock before OnNext so a concurrent check with the same text is
            // suppressed.
            this.lastExternal = normalized;
        }

        try
        {
            // Raw text is passed on; only comparisons use the normalized form.
            this.changes.OnNext(new ExternalInscriptionChange(target, disk, DateTime.UtcNow));
        }
        catch (ObjectDisposedException)
        {
            // Subjekt bereits entsorgt — ohne Bedeutung.
        }
    }

    private static string? ReadWithRetry(string target)
    {
        for (var attempt = 1; attempt <= ReadAttempts; attempt++)
        {
            try
            {
                // Sharing ReadWrite and Delete lets the file be read while another process holds
                // it open for writing.
                using var stream = new FileStream(target, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite | FileShare.Delete);
                using var reader = new StreamReader(stream, detectEncodingFromByteOrderMarks: true);
                return reader.ReadToEnd();
            }
            catch (FileNotFoundException)
            {
                // Datei gerade umbenannt/gelöscht — kurz warten und erneut lesen.
            }
            catch (DirectoryNotFoundException)
            {
                // Missing folder is not retried, since a short wait is unlikely to bring it back.
                return null;
            }
            catch (IOException)
            {
                // Datei noch vom Editor gesperrt; kurz warten und erneut lesen.
            }
            catch (UnauthorizedAccessException)
            {
                // Zugriff vorübergehend verweigert; kurz warten und erneut lesen.
            }

            if (attempt < ReadAttempts)
            {
                Thread.Sleep(ReadRetryDelay);
            }
        }

        // All attempts failed; null means no signal, and the next file event retries.
        return null;
    }
}
