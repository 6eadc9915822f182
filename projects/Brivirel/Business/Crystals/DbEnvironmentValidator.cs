/*
 * Checks, before a database file is opened, that its folder can be derived, exists or can be
 * created, accepts a new file, and has at least MinimumFreeBytes free, in that order. Each failure
 * is thrown as a DbEnvironmentException carrying a reason, or as an ArgumentException for an
 * unusable path, after passing through SqliteResilience.EnrichTelemetry with the database path.
 */
using System;
using System.IO;

namespace Brivirel.Business.Crystals
{
    public static class DbEnvironmentValidator
    {
        /// <summary>
        /// 10 × 1024 × 1024 = 10,485,760 bytes.
        /// </summary>
        public const long MinimumFreeBytes = 10L * 1024 * 1024; // 10 MB

        public static void Validate(string dbFilePath)
        {
            if (string.IsNullOrWhiteSpace(dbFilePath))
            {
                throw new ArgumentException("dbFilePath is null or empty", nameof(dbFilePath));
            }

            // GetDirectoryName returns null for a root path such as C:\, and that case is reported
            // as an invalid path.
            var folder = Path.GetDirectoryName(dbFilePath)
                         ?? throw EnrichedInvalidPath(dbFilePath);

            if (!Directory.Exists(folder))
            {
                try
                {
                    // Any failure to create the folder is reported as FolderUnavailable.
                    Directory.CreateDirectory(folder);
                }
                catch (Exception ex)
                {
                    throw SqliteResilience.EnrichTelemetry(new DbEnvironmentException(
                        DbEnvironmentReason.FolderUnavailable,
                        $"DB folder is missing and could not be created: {folder}",
                        ex), dbFilePath);
                }
            }

            EnsureWritable(folder, dbFilePath);
            EnsureFreeSpace(folder, dbFilePath);
        }

        private static void EnsureWritable(string folder, string dbFilePath)
        {
            // Probe with a sentinel filename unlikely to collide with anything.
            var probe = Path.Combine(folder, $".brivirel-write-probe-{Guid.NewGuid():N}.tmp");
            // Access denial maps to NoWritePermission and other I/O errors map to
            // FolderUnavailable. Any other exception type propagates unwrapped.
            try
            {
                // CreateNew fails if the file already exists and FileShare.None keeps others out,
                // so the probe proves that a fresh file can be created and written, not just that
                // the folder is visible.
                using (var stream = new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    stream.WriteByte(0);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                throw SqliteResilience.EnrichTelemetry(new DbEnvironmentException(
                    DbEnvironmentReason.NoWritePermission,
                    $"No write permission to DB folder '{folder}'. Run Brivirel as a user with write access or move the database to a writable location.",
                    ex), dbFilePath);
            }
            catch (IOException ex)
            {
                throw SqliteResilience.EnrichTelemetry(new DbEnvironmentException(
                    DbEnvironmentReason.FolderUnavailable,
                    $"Unable to write to DB folder '{folder}'.",
                    ex), dbFilePath);
            }
            finally
            {
                try
                {
                    // Runs whether the write succeeded or failed.
                    if (File.Exists(probe)) File.Delete(probe);
                }
                catch
                {
                    // Leaving the probe behind is harmless; the name is unique.
                }
            }
        }

        private static void EnsureFreeSpace(string folder, string dbFilePath)
        {
            // Skip silently if the OS refuses the queries &#8212; better to open and let any failure
            // surface normally than to spuriously refuse.
            try
            {
                var root = Path.GetPathRoot(folder);
                if (string.IsNullOrWhiteSpace(root))
                {
                    return;
                }

                var info = new DriveInfo(root);
                if (!info.IsReady)
                {
                    return;
                }

                // Example: 5,000,000 bytes available is below 10,485,760, so DiskFull is thrown.
                if (info.AvailableFreeSpace < MinimumFreeBytes)
                {
                    throw SqliteResilience.EnrichTelemetry(new DbEnvironmentException(
                        DbEnvironmentReason.DiskFull,
                        $"Not enough free disk space on '{root}' to open the database (available: {info.AvailableFreeSpace} bytes, required: {MinimumFreeBytes} bytes)."), dbFilePath);
                }
            }
            catch (DbEnvironmentException)
            {
                // Rethrows the DiskFull exception so the catch-all below does not swallow it.
                throw;
            }
            catch
            {
                // non-fatal; continue
            }
        }

        /// <summary>
        /// Builds the enriched exception without throwing it, so the caller can use it in a throw
        /// expression.
        /// </summary>
        private static Exception EnrichedInvalidPath(string dbFilePath)
            => SqliteResilience.EnrichTelemetry(
                new ArgumentException($"Cannot derive a folder from db path '{dbFilePath}'", nameof(dbFilePath)),
                dbFilePath);
    }
}
