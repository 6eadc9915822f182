using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.EntityFrameworkCore;
using Brivirel.Models.COD;

namespace Brivirel.Business.COD;

/// <summary>
/// SQLite-backed DbContext for the COD diffraction database.
/// No server needed — a single SQLite file on-device.
/// </summary>
public class CodDbContext : DbContext
{
    /// <summary>
    /// Each context holds its own path, while the two path sets below are static and shared by
    /// every instance, so schema work is done once per file per process. Paths compare
    /// case-insensitively.
    /// </summary>
    private readonly string _dbPath;
    private static readonly object _ensureCreatedLock = new();
    private static readonly HashSet<string> _ensuredPaths = new(StringComparer.OrdinalIgnoreCase);
    private static readonly HashSet<string> _columnsEnsuredPaths = new(StringComparer.OrdinalIgnoreCase);

    public DbSet<CodEntry> Data { get; set; } = null!;

    public DbSet<CodPeakIndex> PeakIndex { get; set; } = null!;

    /// <summary>
    /// Opening a context can touch the file three times: it creates the schema, adds missing
    /// columns, then switches the journal mode. A failure in schema creation reaches the caller.
    /// </summary>
    public CodDbContext(string dbFilePath)
    {
        _dbPath = dbFilePath ?? throw new ArgumentNullException(nameof(dbFilePath));
        EnsureSchemaCreated();
        // Run before EnableWalMode.
        EnsureBackwardCompatibleColumns();
        EnableWalMode();
    }

    /// <summary>
    /// Drops the per-path "schema already created" and "EnsureBackwardCompatibleColumns already ran" caches
    /// so the next <c>new CodDbContext(path)</c> re-evaluates schema state.
    /// </summary>
    public static void ResetSchemaCache(string dbPath)
    {
        // A null or empty path was never cached, so there is nothing to drop.
        if (string.IsNullOrEmpty(dbPath)) return;
        lock (_ensureCreatedLock)
        {
            _ensuredPaths.Remove(dbPath);
            _columnsEnsuredPaths.Remove(dbPath);
        }
    }

    // Call EnsureCreated exactly once per on-disk DB per process (static HashSet + lock).
    // A fresh DB is stamped with the current user_version (peak format version) so it is
    // never flagged as needing a correction. Existing DBs keep their version, which is what
    // lets the Decide() gate detect outdated peak data.
    private void EnsureSchemaCreated()
    {
        lock (_ensureCreatedLock)
        {
            // Add returns false when the path is already present, so only the first context for a
            // file runs EnsureCreated.
            if (!_ensuredPaths.Add(_dbPath))
                return;

            try
            {
                // EnsureCreated returns true only when it built the schema just now. An existing
                // file keeps its stored user_version, and that stored value is what marks it as
                // outdated.
                if (Database.EnsureCreated())
                    StampCurrentPeakFormat();
            }
            catch
            {
                // Do not poison this path: a transient failure (locked file, IO) should be retryable.
                _ensuredPaths.Remove(_dbPath);
                throw;
            }
        }
    }

    // --- peak_format_version gating (SQLite user_version pragma) ---

    /// <summary>
    /// Reads the DB's SQLite <c>PRAGMA user_version</c> (0 for all pre-existing / unstamped DBs).
    /// </summary>
    public int ReadPeakFormatVersion()
    {
        var conn = Database.GetDbConnection();
        if (conn.State != System.Data.ConnectionState.Open) conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "PRAGMA user_version;";
        // An unstamped file reads as 0. That is below any positive current version, so such a file
        // counts as outdated.
        return Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Stamps <c>PRAGMA user_version</c> to the current <see cref="CodPeakPacking.CurrentFormatVersion"/>.
    /// Called after a fresh create.
    /// NOTE: uses concatenation (not a parameter) — SQLite does not bind parameters to PRAGMA
    /// assignments, so a parameterized version would silently no-op.
    /// </summary>
    public void StampCurrentPeakFormat()
    {
        var conn = Database.GetDbConnection();
        if (conn.State != System.Data.ConnectionState.Open) conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "PRAGMA user_version = " + CodPeakPacking.CurrentFormatVersion.ToString(CultureInfo.InvariantCulture) + ";";
        cmd.ExecuteNonQuery();
    }

    private void EnsureBackwardCompatibleColumns()
    {
        lock (_ensureCreatedLock)
        {
            // This has its own path set, separate from schema creation, so a failure here does not
            // force EnsureCreated to run again.
            if (!_columnsEnsuredPaths.Add(_dbPath))
                return;

            try
            {
                var conn = Database.GetDbConnection();
                if (conn.State != System.Data.ConnectionState.Open) conn.Open();
                // No data table means there is nothing to alter. The path still stays marked as
                // done.
                if (!TableExists(conn, "data")) return;

                // Older files may lack SgNumber. Adding it as a nullable column leaves existing
                // rows valid without a rewrite.
                if (!ColumnExists(conn, "data", "SgNumber"))
                {
                    using var cmd = conn.CreateCommand();
                    cmd.CommandText = "ALTER TABLE data ADD COLUMN SgNumber INTEGER NULL;";
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                // Do not poison this path: a transient failure should be retryable.
                _columnsEnsuredPaths.Remove(_dbPath);
            }
        }
    }

    private static bool TableExists(System.Data.Common.DbConnection conn, string table)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT 1 FROM sqlite_master WHERE type='table' AND name=$n LIMIT 1;";
        var p = cmd.CreateParameter();
        p.ParameterName = "$n";
        p.Value = table;
        cmd.Parameters.Add(p);
        return cmd.ExecuteScalar() != null;
    }

    private static bool ColumnExists(System.Data.Common.DbConnection conn, string table, string column)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = $"PRAGMA table_info('{table}');";
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            if (string.Equals(reader.GetString(1), column, StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Any failure to switch to WAL is ignored, and the file keeps its current journal mode.
    /// </summary>
    private void EnableWalMode()
    {
        try
        {
            var conn = Database.GetDbConnection();
            if (conn.State != System.Data.ConnectionState.Open) conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "PRAGMA journal_mode=WAL;";
            cmd.ExecuteNonQuery();
        }
        catch (Exception)
        {
            // WAL mode is best-effort. Ignore.
        }
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        optionsBuilder.UseSqlite($"Data Source={_dbPath};");
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<CodEntry>(e =>
        {
            e.ToTable("data");
            // The File column is the primary key. Peak rows reference it and are deleted along
            // with their entry.
            e.HasKey(x => x.File);
            e.Ignore(x => x.AtomsDisplay);
            e.Ignore(x => x.PeakFormatVersion);
            // Database defaults cover rows added by raw SQL. ValueGeneratedNever makes EF always
            // send the model's value, even when it equals the CLR default.
            e.Property(x => x.LatticeIndex).HasDefaultValue(-1).ValueGeneratedNever();
            e.Property(x => x.ElementsMask).HasDefaultValue(0L).ValueGeneratedNever();
            e.Property(x => x.ElementsMask2).HasDefaultValue(0L).ValueGeneratedNever();
            e.HasMany(x => x.PeakLines)
                .WithOne()
                .HasForeignKey(r => r.CodEntryFile)
                .OnDelete(DeleteBehavior.Cascade);
            e.HasIndex(x => x.CellLengthA);
            e.HasIndex(x => x.CellLengthB);
            e.HasIndex(x => x.CellLengthC);
            e.HasIndex(x => x.Vol);
            e.HasIndex(x => x.Year);
            e.HasIndex(x => x.NelCount);
            e.HasIndex(x => x.LatticeIndex);
            e.HasIndex(x => x.Sg);
            e.HasIndex(x => x.Journal);
            e.HasIndex(x => x.FormulaCanonical);
        });
        modelBuilder.Entity<CodPeakIndex>(e =>
        {
            e.ToTable("peak_index");
            // The composite key allows one row per DKey per entry. The separate index on
            // CodEntryFile supports lookups and cascade deletes by entry.
            e.HasKey(r => new { r.DKey, r.CodEntryFile });
            e.HasIndex(r => r.CodEntryFile);
        });
    }
}
