/*
 * Keeps a local COD database file current: RefreshAsync fetches the remote manifest, reads the
 * local version file and the database's peak format stamp, and passes them to CodUpdateDecision to
 * set State. StartDownload runs RunDownloadAsync on the thread pool. That method streams the
 * compressed file to disk, gunzips it, waits for Search Match readers, swaps the result in and
 * records the manifest as the local version. SetPaths must be called first: until both paths are
 * set, IsConfigured is false and StartDownload refuses. The _gate lock guards the downloading flag
 * and the cancellation source shared by StartDownload, CancelDownload and the download's cleanup.
 */
using Brivirel.Models.COD;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Sockets;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

namespace Brivirel.Business.COD;

/// <summary>
/// Orchestrates the COD database on this machine: a version check against the remote manifest,
/// then a download, gunzip and swap. A change fires <see cref="StateChanged"/>; download progress
/// fires <see cref="DownloadChanged"/>.
///
/// <para>The download is written to <c>&lt;db&gt;.download.gz</c>, decompressed to
/// <c>&lt;db&gt;.download</c>, and only then swapped in (the current file is moved to
/// <c>&lt;db&gt;.bak</c> first). If a Search Match keeps reading the database, the downloaded files
/// are removed and the database is not replaced.</para>
/// </summary>
public sealed partial class CodDatabaseService : ICodDatabaseService
{
    /// <summary>
    /// Reads UpToDate until the first RefreshAsync sets it from CodUpdateDecision.
    /// </summary>
    public CodDatabaseState State { get; private set; } = CodDatabaseState.UpToDate;
    /// <summary>
    /// Holds the message of the latest failed manifest fetch and is cleared to empty by a
    /// successful one.
    /// </summary>
    public string LastManifestError { get; private set; } = string.Empty;
    public string Status { get; private set; } = string.Empty;

    // The wording for the correction's publishing notes, used when the version JSON carries no notes
    // of its own.
    public const string DefaultCorrectionNotes = "This correction fixes the stored peak intensities used by Search Match.";

    public const string DatabaseInUseMessage = "The COD database is in use by another program (another Brivirel window or the AI agent). Close it and try the download again.";

    private readonly ICodDbAccess _codDb;
    private readonly ICodVersionChecker _versionChecker;
    private readonly ICodDatabaseSource _source;
    /// <summary>
    /// Used as the pause between swap attempts in InstallWithRetryAsync.
    /// </summary>
    private readonly TimeSpan _busyWait;
    /// <summary>
    /// Bounds how long InstallWithRetryAsync keeps retrying before it rethrows the in-use error.
    /// </summary>
    private readonly TimeSpan _replaceRetryWait;
    private string _dbPath;
    private string _localVersionPath;
    private CancellationTokenSource _cts;
    /// <summary>
    /// Guards IsDownloading and _cts so that two StartDownload calls cannot both start a download
    /// and CancelDownload never races the cleanup that nulls _cts.
    /// </summary>
    private readonly object _gate = new object();
    /// <summary>
    /// Starts at -1 so the first Report of a download, even at 0 percent, always fires
    /// DownloadChanged.
    /// </summary>
    private int _lastReportedPercent = -1;

    public CodDatabaseService(ICodDbAccess codDb, ICodVersionChecker versionChecker, ICodDatabaseSource source, TimeSpan? busyWait = null, TimeSpan? replaceRetryWait = null)
    {
        _codDb = codDb ?? throw new ArgumentNullException(nameof(codDb));
        _versionChecker = versionChecker ?? throw new ArgumentNullException(nameof(versionChecker));
        _source = source ?? throw new ArgumentNullException(nameof(source));
        _busyWait = busyWait ?? TimeSpan.FromSeconds(60);
        _replaceRetryWait = replaceRetryWait ?? TimeSpan.FromSeconds(2);
    }

    /// <summary>
    /// Both paths are set together by SetPaths, so this is false only before the first call.
    /// </summary>
    public bool IsConfigured => _dbPath != null && _localVersionPath != null;
    public bool HasDatabase => IsConfigured && _codDb.IsDatabaseAvailable();
    public CodVersion Remote { get; private set; }
    public CodVersion Local { get; private set; }
    /// <summary>
    /// Falls back to the default wording when no manifest has been fetched yet, or when its notes
    /// are null or whitespace.
    /// </summary>
    public string UpdateNotes => string.IsNullOrWhiteSpace(Remote?.Notes) ? DefaultCorrectionNotes : Remote.Notes;
    public bool IsDownloading { get; private set; }
    public double Progress { get; private set; }
    public Exception LastError { get; private set; }

    /// <summary>
    /// The running download, for verification and tests. Null until a download is started.
    /// </summary>
    public Task DownloadTask { get; private set; }

    public event EventHandler StateChanged;
    public event EventHandler DownloadChanged;

    public void SetPaths(string dbFilePath, string localVersionPath)
    {
        if (string.IsNullOrWhiteSpace(dbFilePath)) throw new ArgumentException("dbFilePath is null or empty", nameof(dbFilePath));
        if (string.IsNullOrWhiteSpace(localVersionPath)) throw new ArgumentException("localVersionPath is null or empty", nameof(localVersionPath));
        _dbPath = dbFilePath;
        _localVersionPath = localVersionPath;
        // Points the database access at the same file, so HasDatabase and the format read check
        // the file that downloads replace.
        _codDb.SetDbFilePath(dbFilePath);
    }

    /// <summary>
    /// Fetches the remote manifest and re-evaluates the state of the local database.
    /// </summary>
    public async Task<CodDatabaseState> RefreshAsync(CancellationToken ct = default)
    {
        CodVersion fetched;
        try
        {
            fetched = await _source.FetchManifestAsync(ct).ConfigureAwait(false);
            LastManifestError = string.Empty;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Remote is not overwritten below when this is null, so a failed fetch keeps the last
            // good manifest for UpdateNotes and for saving after a download.
            fetched = null;
            LastManifestError = ex.Message;
            Trace.WriteLine("[GOS] COD manifest unreachable: " + ex.Message);
            // Keep the previous remote version.
        }

        var hasDb = HasDatabase;
        // Null when paths are not set yet; otherwise whatever the version checker reads from the
        // local version file.
        var local = _localVersionPath == null ? null : _versionChecker.GetLocalVersion(_localVersionPath);

        // Read the format stamp only when a local database is present.
        int? localFormat = null;
        if (hasDb)
        {
            localFormat = SafeReadFormat(out var corrupt);

            // A corrupt stamp discards the file only when TryDiscardDatabaseFile succeeds, and a
            // busy or downloading database is left in place.
            if (corrupt && TryDiscardDatabaseFile())
            {
                // Re-read what actually stands there.
                hasDb = HasDatabase;
            }
        }

        if (fetched != null)
        {
            Remote = fetched;
        }

        Local = local;

        // Decide receives this call's fetch result rather than Remote, so after a failed fetch it
        // sees no remote version even though Remote still holds the earlier one.
        State = CodUpdateDecision.Decide(hasDb, local, fetched, localFormat, 1);

        StateChanged?.Invoke(this, EventArgs.Empty);
        return State;
    }

    /// <summary>
    /// Discards the local database on the user's explicit OK and re-evaluates the state from the
    /// manifest.
    /// </summary>
    public Task<CodDatabaseState> DiscardCorruptDatabaseAsync(CancellationToken ct = default)
    {
        // The result is ignored: RefreshAsync re-reads HasDatabase, so the new state shows whether
        // the file is really gone.
        TryDiscardDatabaseFile();
        return RefreshAsync(ct);
    }

    // The stored format stamp, or null when the database cannot vouch for one. Corrupt answers
    // through the flag; a busy database is neither.
    private int? SafeReadFormat(out bool corrupt)
    {
        corrupt = false;
        try
        {
            return _codDb.ReadPeakFormatVersion();
        }
        catch (Exception e)
        {
            // Only failures that CodDbCorruption classes as corruption set the flag; any other
            // error, such as a busy database, just yields a null stamp.
            corrupt = CodDbCorruption.IsCorrupt(e);
            Trace.WriteLine("[GOS] COD peak format unreadable: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Releases the connection and removes the database file, unless a download is running or the
    /// database is busy.
    /// </summary>
    private bool TryDiscardDatabaseFile()
    {
        // Refuses while a download runs or the database is busy, and returns false when there is
        // no file to remove.
        if (_dbPath == null || IsDownloading || _codDb.IsBusy || !File.Exists(_dbPath))
        {
            return false;
        }

        try
        {
            // Dropping the connection first keeps an open handle from making File.Delete fail as
            // in use.
            _codDb.ReleaseDatabase();
            File.Delete(_dbPath);
            Trace.WriteLine("[GOS] COD corrupt database discarded: " + _dbPath);
            return true;
        }
        catch (IOException e)
        {
            Trace.WriteLine("[GOS] COD corrupt database not discarded: " + e.Message);
        }
        catch (UnauthorizedAccessException e)
        {
            Trace.WriteLine("[GOS] COD corrupt database not discarded: " + e.Message);
        }

        return false;
    }

    public bool StartDownload()
    {
        CancellationTokenSource cts;
        lock (_gate)
        {
            if (IsDownloading || !IsConfigured) return false;
            // A fresh source per download, captured locally so the finally block of this run
            // disposes its own source and clears _cts only if it still points to it.
            cts = new CancellationTokenSource();
            _cts = cts;
            IsDownloading = true;
            Progress = 0;
            Status = "Connecting...";
            LastError = null;
            _lastReportedPercent = -1;
        }

        // Raised outside the lock so handlers cannot run while _gate is held.
        DownloadChanged?.Invoke(this, EventArgs.Empty);
        // The task is kept in DownloadTask; errors never escape it because RunDownloadAsync
        // catches every exception and reports it through Status.
        DownloadTask = Task.Run(() => RunDownloadAsync(cts));
        return true;
    }

    public void CancelDownload()
    {
        lock (_gate)
        {
            _cts?.Cancel();
        }
    }

    private async Task RunDownloadAsync(CancellationTokenSource cts)
    {
        var ct = cts.Token;
        // The path is captured once, so a later SetPaths call does not redirect a running
        // download.
        var db = _dbPath;
        var tempGz = db + ".download.gz";
        var tempDb = db + ".download";

        try
        {
            var dir = Path.GetDirectoryName(db);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);

            await using (var stream = await _source.OpenDatabaseAsync(ct).ConfigureAwait(false))
            {
                var total = stream.Length;
                // Size in MB divides bytes by 1048576; for example 52428800 bytes shows as 50.0
                // MB.
                Report(0, total.HasValue ? $"Downloading {total.Value / 1048576.0:F1} MB (compressed)..." : "Downloading...");

                await using (var fileOut = File.Create(tempGz))
                {
                    var buffer = new byte[81920];
                    long totalRead = 0;
                    int read;
                    while ((read = await stream.Content.ReadAsync((Memory<byte>)buffer, ct).ConfigureAwait(false)) > 0)
                    {
                        await fileOut.WriteAsync(buffer.AsMemory(0, read), ct).ConfigureAwait(false);
                        totalRead += read;
                        // The download fills 0 to 90 percent. For example, 100 of 200 compressed
                        // bytes read gives 45. With an unknown or zero length, progress stays at 0
                        // until decompression starts.
                        if (total.HasValue && total.Value > 0) Report((double)totalRead / total.Value * 90, Status);
                    }
                }
            }

            Report(90, "Decompressing...");
            await using (var src = File.OpenRead(tempGz))
            await using (var gz = new GZipStream(src, CompressionMode.Decompress))
            await using (var dst = File.Create(tempDb))
            {
                await gz.CopyToAsync(dst, ct).ConfigureAwait(false);
            }

            Report(95, "Installing...");

            // On a false result the staged files are deleted and the current database stays
            // untouched.
            if (!await WaitWhileSearchMatchReadsAsync(ct).ConfigureAwait(false))
            {
                DeleteTemporaries(tempGz, tempDb);
                Report(Progress, "A Search Match is running. The database was not replaced; try again when it finishes.");
                return;
            }

            _codDb.ReleaseDatabase();
            // The connection is released just before the swap so this process's own handle does
            // not hold the file.
            await InstallWithRetryAsync(tempDb, db, ct).ConfigureAwait(false);
            TryDelete(tempGz);

            var manifest = Remote;
            if (manifest == null)
            {
                try
                {
                    // Uses no cancellation token because the new file is already installed, and
                    // the version record should still be written.
                    manifest = await _source.FetchManifestAsync(CancellationToken.None).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("[GOS] COD manifest unreachable after download: " + e.Message);
                }
            }

            if (manifest != null)
            {
                // When no manifest could be had, the local version file is not updated.
                _versionChecker.SaveLocalVersion(_localVersionPath, manifest);
            }

            Report(100, "Download complete.");
            // Re-evaluates State against the freshly installed file and raises StateChanged.
            await RefreshAsync(CancellationToken.None).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Each failure path first puts the backup back if the swap had moved the old database
            // aside, then removes the staged files.
            RestoreBackupIfReplaceFailed(db);
            DeleteTemporaries(tempGz, tempDb);
            Report(Progress, "Download cancelled.");
        }
        catch (IOException ex) when (IsFileInUse(ex))
        {
            RestoreBackupIfReplaceFailed(db);
            DeleteTemporaries(tempGz, tempDb);
            Trace.WriteLine("[GOS] COD database in use by another program: " + ex.Message);
            Report(Progress, DatabaseInUseMessage);
        }
        catch (Exception ex) when (IsTransientNetworkError(ex))
        {
            RestoreBackupIfReplaceFailed(db);
            DeleteTemporaries(tempGz, tempDb);
            Trace.WriteLine("[GOS] COD download network error: " + ex.Message);
            Report(Progress, "Download failed: network error. Check your connection and try again.");
        }
        catch (Exception ex)
        {
            RestoreBackupIfReplaceFailed(db);
            DeleteTemporaries(tempGz, tempDb);
            // Only unclassified failures are recorded in LastError; cancellation, in-use and
            // network errors leave it null.
            LastError = ex;
            Report(Progress, "Error: " + ex.Message);
        }
        finally
        {
            lock (_gate)
            {
                IsDownloading = false;
                if (_cts == cts) _cts = null;
            }
            // Disposed after _cts is cleared under the lock, so CancelDownload cannot cancel a
            // disposed source from this run.
            cts.Dispose();
            DownloadChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Swaps the staged database in, retrying for a bounded time while the database file is held
    /// by another reader.
    /// </summary>
    private async Task InstallWithRetryAsync(string tempDb, string db, CancellationToken ct)
    {
        var waited = Stopwatch.StartNew();
        while (true)
        {
            try
            {
                // On success the loop returns at once; only in-use IOExceptions are retried, and
                // any other exception propagates to RunDownloadAsync.
                ReplaceWithBackup(tempDb, db);
                return;
            }
            catch (IOException ex) when (IsFileInUse(ex))
            {
                // Once the elapsed time reaches the bound, the in-use error is rethrown, and
                // RunDownloadAsync reports DatabaseInUseMessage.
                if (waited.Elapsed >= _replaceRetryWait)
                {
                    Trace.WriteLine("[GOS] COD database swap deferred: " + ex.Message);
                    throw;
                }

                Trace.WriteLine("[GOS] COD database in use, retrying shortly: " + ex.Message);
                // The delay honours cancellation, so CancelDownload ends the wait with an
                // OperationCanceledException.
                await Task.Delay(_busyWait, ct).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// The low 16 bits of HResult carry the Win32 error code; 32 and 33 are the sharing and lock
    /// violations raised when another process holds the file.
    /// </summary>
    internal static bool IsFileInUse(Exception ex) => ex is IOException && ((ex.HResult & 0xFFFF) == 32 || (ex.HResult & 0xFFFF) == 33);

    // Restores the previous database from its backup when a replace that already moved it aside
    // failed. A no-op once the replace has gone through (the backup is gone).
    public static void RestoreBackupIfReplaceFailed(string dbPath)
    {
        var backup = dbPath + ".bak";
        try
        {
            // When the database file exists, the backup is left as it is even if one is present.
            if (!File.Exists(dbPath) && File.Exists(backup))
            {
                File.Move(backup, dbPath);
            }
        }
        catch (IOException e)
        {
            Trace.WriteLine("[GOS] COD backup not restored: " + backup + ": " + e.Message);
        }
        catch (UnauthorizedAccessException e)
        {
            Trace.WriteLine("[GOS] COD backup not restored: " + backup + ": " + e.Message);
        }
    }

    /// <summary>
    /// Removes the download's temporaries.
    /// </summary>
    private static void DeleteTemporaries(string tempGz, string tempDb)
    {
        TryDelete(tempGz);
        TryDelete(tempDb);
    }

    // A failed cleanup is logged, never thrown: it would mask the exception the caller reports.
    private static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path)) File.Delete(path);
        }
        catch (IOException e)
        {
            Trace.WriteLine("[GOS] COD temporary not deleted: " + path + ": " + e.Message);
        }
        catch (UnauthorizedAccessException e)
        {
            Trace.WriteLine("[GOS] COD temporary not deleted: " + path + ": " + e.Message);
        }
    }

    public static bool IsTransientNetworkError(Exception ex)
    {
        // Walks the whole inner-exception chain, so an HttpRequestException wrapped in another
        // exception still counts, while an IOException with no socket cause does not.
        for (Exception e = ex; e != null; e = e.InnerException)
        {
            if (e is HttpRequestException || e is SocketException) return true;
            if (e is IOException && e.InnerException is SocketException) return true;
        }

        return false;
    }

    private void Report(double progress, string status)
    {
        var percent = (int)progress;
        // An event fires only when the whole percent or the status text changes; for example 45.2
        // then 45.7 with the same status updates Progress silently.
        var significant = percent != _lastReportedPercent || !string.Equals(status, Status, StringComparison.Ordinal);
        Progress = progress;
        Status = status;
        if (!significant) return;
        _lastReportedPercent = percent;
        DownloadChanged?.Invoke(this, EventArgs.Empty);
    }
}
