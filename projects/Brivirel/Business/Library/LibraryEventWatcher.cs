using System.Reactive.Subjects;
using Pelrenia.Workspace;

namespace Brivirel.Business.Library;

// Drives a LibraryEventReader on a poll timer and publishes every non-empty batch,
// so the UI only subscribes and never polls or parses.
//
// File change notifications shorten the latency; the timer remains a rescan fallback for
// overflowed watchers, network shares, and path edge cases where the platform cannot
// observe the shared file.
public sealed class LibraryEventWatcher(
    TimeSpan? pollInterval = null,
    bool useFileSystemWatcher = true)
    : ILibraryEventWatcher, IDisposable
{
    public static readonly TimeSpan DefaultPollInterval = TimeSpan.FromSeconds(2);

    private readonly TimeSpan pollInterval = pollInterval ?? DefaultPollInterval;
    /// <summary>
    /// Serialises callers, timer callbacks and watcher callbacks; the reader keeps its offset and
    /// duplicate memory without locking.
    /// </summary>
    private readonly object gate = new();
    private readonly Subject<LibraryEventBatch> batches = new();

    private LibraryEventReader? reader;
    private Mutex? watchMutex;
    private Timer? timer;
    private FileSystemWatcher? fileWatcher;
    private bool paused;
    private bool disposed;

    public IObservable<LibraryEventBatch> Batches => batches;

    public string? LibraryFolder { get; private set; }

    public void Start(string libraryFolder, bool paused)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(libraryFolder);

        lock (gate)
        {
            ObjectDisposedException.ThrowIf(disposed, this);

            StopCore();

            // A fresh reader starts at offset zero, so the first drain replays the existing log
            // unless SeekToEnd is called.
            reader = new LibraryEventReader(libraryFolder);
            LibraryFolder = libraryFolder;
            this.paused = paused;
            watchMutex = new Mutex(false, WorkMutexNames.ForFolder("Pelrenia_LibraryWatch_", libraryFolder));
            EnsureFileWatcher();

            // An infinite interval means the timer never fires and every poll is driven
            // explicitly.
            if (pollInterval != Timeout.InfiniteTimeSpan)
            {
                // The first timer poll comes one interval after Start, not immediately.
                timer = new Timer(_ => PollInBackground(), null, pollInterval, pollInterval);
            }
        }
    }

    public void Stop()
    {
        lock (gate)
        {
            StopCore();
        }
    }

    // A paused watcher keeps its poll timer running but skips the drain, so events
    // accumulate and are published together on resume.
    public void Pause()
    {
        lock (gate)
        {
            paused = true;
        }
    }

    // Skips whatever the log already holds: for a reload that has already picked up
    // everything, so the next drain sees only later events.
    public void SeekToEnd()
    {
        lock (gate)
        {
            // A failed seek leaves the reader's position as it was, and the next poll reads from
            // there.
            try
            {
                reader?.SeekToEnd();
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    public void Resume()
    {
        lock (gate)
        {
            paused = false;
        }

        // Drain what accrued while paused now rather than waiting up to one interval.
        Poll();
    }

    // Runs one poll under the gate and publishes a non-empty batch.
    public void Poll()
    {
        lock (gate)
        {
            // A timer callback already running when Stop disposes the timer gets here with no
            // reader and returns.
            if (disposed || paused || reader == null)
            {
                return;
            }

            // The watched folder may have appeared after Start; activate change
            // notifications once it exists rather than relying on the poll alone.
            EnsureFileWatcher();

            LibraryEventBatch batch;
            try
            {
                batch = reader.ReadNew();
            }
            catch (IOException)
            {
                // busy or locked - the next poll sees it settled.
                return;
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }

            if (!batch.IsEmpty)
            {
                // Subscribers run on the polling thread with the gate held, so batches arrive one
                // at a time and in order; a slow subscriber delays the next poll.
                batches.OnNext(batch);
            }
        }
    }

    public void Dispose()
    {
        lock (gate)
        {
            if (disposed)
            {
                return;
            }

            // Once disposed is set under the gate no poll can publish, so completing outside the
            // gate cannot race OnNext.
            StopCore();
            disposed = true;
        }

        batches.OnCompleted();
        batches.Dispose();
    }

    private void StopCore()
    {
        timer?.Dispose();
        timer = null;

        fileWatcher?.Dispose();
        fileWatcher = null;

        watchMutex?.Dispose();
        watchMutex = null;

        reader = null;
        LibraryFolder = null;
        paused = false;
    }

    // Change notifications need the folder to exist; it may be created after Start, so
    // this is retried on every poll. The timer poll remains the floor for overflow and
    // unsupported mounts.
    private void EnsureFileWatcher()
    {
        if (!useFileSystemWatcher || fileWatcher != null || reader == null)
        {
            return;
        }

        string? folder = Path.GetDirectoryName(reader.FilePath);
        if (folder == null || !Directory.Exists(folder))
        {
            return;
        }

        try
        {
            // The trailing wildcard also matches suffixed names such as the rotated generation.
            FileSystemWatcher watcher = new FileSystemWatcher(folder, "library-events.jsonl*")
            {
                NotifyFilter = NotifyFilters.FileName
                    | NotifyFilters.LastWrite
                    | NotifyFilters.Size,
            };

            watcher.Changed += OnFileEvent;
            watcher.Created += OnFileEvent;
            watcher.Renamed += OnFileEvent;

            watcher.Error += OnFileWatcherError;

            // If enabling fails, the catch leaves fileWatcher null and the next poll retries.
            watcher.EnableRaisingEvents = true;
            fileWatcher = watcher;
        }
        catch (Exception ex) when (ex is IOException or ArgumentException or PlatformNotSupportedException)
        {
            // The timer poll covers any notification gap.
        }
    }

    private void OnFileEvent(object sender, FileSystemEventArgs e)
    {
        PollInBackground();
    }

    private void OnFileWatcherError(object sender, ErrorEventArgs e)
    {
        lock (gate)
        {
            // Only the current watcher is dropped, so an error from a replaced one cannot dispose
            // its successor; the next poll recreates it.
            if (fileWatcher != null && ReferenceEquals(fileWatcher, sender))
            {
                fileWatcher.Dispose();
                fileWatcher = null;
            }
        }

        // Notices may have been lost, so rescan now.
        PollInBackground();
    }

    private void PollInBackground()
    {
        try
        {
            Poll();
        }
        catch (Exception)
        {
            // The poll runs on a timer thread or watcher thread; a failure must not
            // crash the app. The next poll re-reads.
        }
    }
}
