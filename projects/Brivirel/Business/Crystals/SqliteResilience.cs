using Microsoft.Data.Sqlite;
using System.Threading;
namespace Brivirel.Business.Crystals;
/// <summary>
/// Centralised handling of transient and telemetry-relevant SQLite failures.
/// </summary>
public static class SqliteResilience
{
  public const Int32 SQLITE_IOERR = 10;
  public const Int32 SQLITE_BUSY = 5;
  public const Int32 SQLITE_LOCKED = 6;
  public const Int32 SQLITE_FULL = 13;

  public const Int32 DefaultMaxAttempts = 5;
  public const Int32 DefaultInitialDelayMs = 50;

  /// <summary>
  /// Runs the supplied SQLite work and retries on transient errors
  /// (SQLITE_IOERR, SQLITE_BUSY, SQLITE_LOCKED) up to <paramref name="maxAttempts"/> with
  /// exponential back-off and a small random jitter.
  ///
  /// Any exception that escapes the loop is decorated
  /// with telemetry (<see cref="Exception.Data"/>) containing the DB path, the
  /// disk-free hint and a <c>GOS.DB.Attempt</c> counter so the CrashReporter
  /// sees the full picture.
  /// </summary>
  public static void Execute(Action work, String? dbFilePath = null, Int32 maxAttempts = DefaultMaxAttempts, Int32 initialDelayMs = DefaultInitialDelayMs)
  {
    // The null result is discarded; this only adapts an Action to the generic retry loop.
    Execute<Object?>(() => { work(); return null; }, dbFilePath, maxAttempts, initialDelayMs);
  }


  public static T Execute<T>(Func<T> work, String? dbFilePath = null, Int32 maxAttempts = DefaultMaxAttempts, Int32 initialDelayMs = DefaultInitialDelayMs)
  {
    ArgumentNullException.ThrowIfNull(work);

    // Zero or negative counts still run the work once and never retry.
    if (maxAttempts < 1)
    {
      maxAttempts = 1;
    }

    var attempt = 0;
    var delayMs = initialDelayMs;
    Random? rng = null;

    while (true)
    {
      attempt++;
      try
      {
        return work();
      }
      catch (SqliteException ex) when (IsTransient(ex) && attempt < maxAttempts)
      {
        // Cool-off + small jitter so concurrent retryers do not stack up like dominoes.
        Int32 nextDelay = delayMs;
        rng ??= new Random();
        // Jitter is drawn from [0, delayMs), so with the defaults the first pause is 50 to 99 ms
        // and the second 100 to 199 ms.
        Thread.Sleep(nextDelay + rng.Next(0, delayMs));
        // Exponential back-off but capped so the UI never freezes for more than ~2 s.
        delayMs = Math.Min(delayMs * 2, 2_000);
        continue;
      }
      catch (SqliteException ex)
      {
        EnrichTelemetry(ex, dbFilePath, attempt);
        throw;
      }
      catch (Exception ex) when (dbFilePath != null)
      {
        EnrichTelemetry(ex, dbFilePath, attempt);
        throw;
      }
    }
  }

  /// <summary>
  /// Returns true for SQLITE_IOERR and SQLITE_FULL family errors that indicate the underlying
  /// storage rejected a write (typically antivirus, sync tools, or a dropped
  /// USB drive).
  /// </summary>
  public static Boolean IsEnvironmentFailure(SqliteException ex)
  {
    // The low byte of an extended result code is its primary code, so variants of IOERR or FULL
    // fall into the same family.
    var basic = ex.SqliteErrorCode & 0xFF;
    return basic == SQLITE_IOERR || basic == SQLITE_FULL;
  }


  /// <summary>
  /// Wraps a raw SQLite IO/FULL error into a typed <see cref="DbEnvironmentException"/>.
  /// SQLITE_FULL maps to <see cref="DbEnvironmentReason.DiskFull"/>;
  /// everything else (IOERR family, I/O glitch) becomes IoFailure.
  /// </summary>
  public static DbEnvironmentException ToEnvironmentFailure(SqliteException ex, String? dbFilePath)
  {
    var reason = (ex.SqliteErrorCode & 0xFF) == SQLITE_FULL
      ? DbEnvironmentReason.DiskFull
      : DbEnvironmentReason.ReadWriteFailure;

    var wrapped = new DbEnvironmentException(
      reason,
      $"SQLite error {ex.SqliteErrorCode} on the database '{dbFilePath ?? "<unknown>"}': {ex.Message}",
      ex);
    // This conversion happens outside the retry loop, so the attempt counter is fixed at one.
    EnrichTelemetry(wrapped, dbFilePath, attempt: 1);
    return wrapped;
  }


  public static Boolean IsTransient(SqliteException ex)
  {
    return ex.SqliteErrorCode == SQLITE_IOERR
           || ex.SqliteErrorCode == SQLITE_BUSY
           || ex.SqliteErrorCode == SQLITE_LOCKED
           || (ex.SqliteExtendedErrorCode & 0xFF) == SQLITE_IOERR;
  }




  /// <summary>
  /// Attaches DB-specific key/value pairs to the exception. The CrashReporter
  /// logs <see cref="Exception.Data"/> verbatim, so the resulting crash report
  /// already names the database, free space and the retry counter.
  /// </summary>
  public static Exception EnrichTelemetry(Exception? ex, String? dbFilePath, Int32 attempt = 1)
  {
    if (ex == null)
    {
      // Null is passed back so callers that throw the result surface a null reference rather than
      // a telemetry error.
      return ex!;
    }

    try
    {
      ex.Data["GOS.DB.Path"] = dbFilePath ?? "<unknown>";
      ex.Data["GOS.DB.Attempt"] = attempt;
      if (!String.IsNullOrWhiteSpace(dbFilePath))
      {
        var folder = SafeGetDirectory(dbFilePath);
        ex.Data["GOS.DB.Folder"] = folder ?? "<unknown>";
        // The cloud and recall flags are recorded so storage rejected by sync tools can be told
        // apart from genuine disk faults.
        ex.Data["GOS.DB.IsCloudFolder"] = CloudStorageHelper.IsLikelyCloudPath(folder);
        ex.Data["GOS.DB.HasRecallAttribute"] = CloudStorageHelper.HasRecallAttribute(dbFilePath);
        ex.Data["GOS.DB.FreeBytes"] = SafeFreeSpace(folder);
      }

      if (ex is SqliteException sqlite)
      {
        ex.Data["GOS.Sqlite.ErrorCode"] = sqlite.SqliteErrorCode;
        ex.Data["GOS.Sqlite.ExtendedErrorCode"] = sqlite.SqliteExtendedErrorCode;
      }
    }
    catch
    {
      // Telemetry must never fail.
    }

    return ex;
  }


  private static String? SafeGetDirectory(String path)
  {
    try
    {
      return Path.GetDirectoryName(path);
    }
    catch
    {
      return null;
    }
  }


  private static Int64 SafeFreeSpace(String? folder)
  {
    if (String.IsNullOrWhiteSpace(folder))
    {
      // Minus one marks free space as unknown, not as a full disk.
      return -1;
    }

    try
    {
      var root = Path.GetPathRoot(folder);
      if (String.IsNullOrWhiteSpace(root))
      {
        return -1;
      }

      var drive = new DriveInfo(root);
      return drive.AvailableFreeSpace;
    }
    catch
    {
      return -1;
    }
  }
}
