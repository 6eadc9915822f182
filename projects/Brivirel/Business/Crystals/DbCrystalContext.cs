using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Pelrenia.CIF;
using Pelrenia.Objects.Atoms;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Brivirel.Business.Crystals
{
    /// <summary>
    /// Owns one SQLite file per instance; every constructor runs schema creation, column upgrade
    /// and WAL setup against that file before the context is used.
    /// </summary>
    public class DbCrystalContext : DbContext
    {
        private readonly string _dbPath;

        /// <summary>
        /// The element rows seeded into the context's Elements table by the model seed.
        /// Built once on first use and shared by every context; the table is never mutated,
        /// so sharing it is safe.
        /// </summary>
        private static readonly IReadOnlyList<DBElement> SeedElements = BuildSeedElements();

        /// <summary>
        /// One lock guards both per-path sets, so schema creation and column upgrade for a file
        /// never run concurrently with each other.
        /// </summary>
        private static readonly object _ensureCreatedLock = new object();
        /// <summary>
        /// Paths compare case-insensitively, so "C:\a.db" and "c:\A.db" count as one file and
        /// creation runs once for both.
        /// </summary>
        private static readonly HashSet<string> _ensuredPaths = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> _columnsEnsuredPaths = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Ids are 1-based in table order: the first entry of AtomicInfos gets DBElementId 1, the
        /// tenth gets 10. Reordering AtomicInfos changes the seeded ids and would break stored rows
        /// that reference them.
        /// </summary>
        private static List<DBElement> BuildSeedElements()
        {
            var seedElements = new List<DBElement>(AtomicWeight.AtomicInfos.Length);
            for (int i = 0; i < AtomicWeight.AtomicInfos.Length; i++)
            {
                seedElements.Add(new DBElement
                {
                    Element = AtomicWeight.AtomicInfos[i].Symbol.ToUpperInvariant(),
                    DBElementId = i + 1
                });
            }
            return seedElements;
        }

        public DbSet<DBCrystal> Crystals { get; set; }
        public DbSet<DBReflection> Reflections { get; set; }
        public DbSet<DBElement> Elements { get; set; }

        public DbCrystalContext(string dbFilePath)
        {
            // A null path fails here, before hydration or any schema work touches the file system.
            _dbPath = dbFilePath ?? throw new System.ArgumentNullException(nameof(dbFilePath));
            CloudStorageHelper.EnsureHydrated(_dbPath);
            // Order matters: the table must exist before missing columns can be added, and WAL is
            // set last on an already valid file.
            EnsureSchemaCreated();
            EnsureBackwardCompatibleColumns();
            EnableWalMode();
        }

        /// <summary>
        /// EnsureCreated is not safe to call concurrently: it checks whether the database already
        /// exists and only then issues CREATE TABLE. Several DbContexts can target the same file,
        /// and a second context can read a stale "not yet created" answer and still run its
        /// CREATE TABLE statements, which collide with the ones the first context is executing
        /// (SQLITE_ERROR at the CREATE). Serialise creation and remember verified files so later
        /// contexts skip the call. If the schema is already there, that outcome is benign.
        /// </summary>
        private void EnsureSchemaCreated()
        {
            lock (_ensureCreatedLock)
            {
                // The path is recorded before the call so a concurrent second context returns at
                // once; it is removed again below if creation fails, so the next context retries.
                if (!_ensuredPaths.Add(_dbPath))
                {
                    return;
                }

                try
                {
                    Database.EnsureCreated();
                }
                catch (SqliteException ex) when (IsObjectAlreadyExists(ex))
                {
                    // The schema exists already; another handle or DbContext created it in the
                    // narrow gap between our check and our CREATE TABLE. Not an error.
                    return;
                }
                catch (System.Exception ex)
                {
                    // Forget the path so a later context attempts creation again instead of
                    // assuming a schema that was never built.
                    _ensuredPaths.Remove(_dbPath);
                    SqliteResilience.EnrichTelemetry(ex, _dbPath);
                    throw;
                }
            }
        }

        /// <summary>
        /// Tolerates losing a concurrent-creation race while letting every other SQLite error
        /// &#8212; locked database, I/O failure, read-only media, corruption &#8212; propagate
        /// so the existing failure handling still reacts.
        /// </summary>
        private static bool IsObjectAlreadyExists(SqliteException ex)
        {
            // 1 = SQLITE_ERROR
            return ex.SqliteErrorCode == 1
                && ex.Message.Contains("already exists", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The EF model declares the per-atom ADP fields (U11..U23), but a database created
        /// before they existed does not have them. Add the missing columns in place (ADD COLUMN
        /// is allowed in SQLite; rows stay intact, new columns read as NULL).
        /// Idempotent: a no-op once the columns exist. Never throws.
        /// </summary>
        private void EnsureBackwardCompatibleColumns()
        {
            lock (_ensureCreatedLock)
            {
                // Same add-first pattern as schema creation: the path is removed on failure so the
                // upgrade is retried by the next context.
                if (!_columnsEnsuredPaths.Add(_dbPath))
                {
                    return;
                }

                try
                {
                    var entity = Model.FindEntityType(typeof(DBAtom));
                    var table = entity?.GetTableName();
                    // A model without an atom table name leaves nothing to upgrade.
                    if (string.IsNullOrEmpty(table))
                    {
                        return;
                    }

                    var conn = Database.GetDbConnection();
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    // A missing table is left alone here; the columns only need adding to an
                    // existing table built without them.
                    if (!TableExists(conn, table))
                    {
                        return;
                    }

                    foreach (var column in new[] { "U11", "U22", "U33", "U12", "U13", "U23" })
                    {
                        if (ColumnExists(conn, table, column))
                        {
                            continue;
                        }
                        using (var cmd = conn.CreateCommand())
                        {
                            // Table and column names come from the model and the fixed list above,
                            // not from user input; SQLite cannot bind identifiers as parameters.
                            cmd.CommandText = $"ALTER TABLE \"{table}\" ADD COLUMN \"{column}\" REAL NULL;";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    _columnsEnsuredPaths.Remove(_dbPath);
                    // Failure is logged but not thrown, so opening continues; the path was
                    // un-marked so a later context tries again.
                    SqliteResilience.EnrichTelemetry(ex, _dbPath);
                }
            }
        }

        private static bool TableExists(DbConnection conn, string table)
        {
            using var cmd = conn.CreateCommand();
            // $n is bound as a parameter, so the table name needs no quoting here.
            cmd.CommandText = "SELECT 1 FROM sqlite_master WHERE type='table' AND name=$n LIMIT 1;";
            var p = cmd.CreateParameter();
            p.ParameterName = "$n";
            p.Value = table;
            cmd.Parameters.Add(p);
            return cmd.ExecuteScalar() != null;
        }

        private static bool ColumnExists(DbConnection conn, string table, string column)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "PRAGMA table_info('" + table.Replace("'", "''") + "');";
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Column 1 of table_info is the column name; the match ignores case, as SQLite
                // column names do.
                if (string.Equals(reader.GetString(1), column, System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Switches the SQLite file to WAL journal mode. WAL is only a write-performance
        /// optimisation, so a failure here is recorded in telemetry and otherwise ignored.
        /// </summary>
        private void EnableWalMode()
        {
            try
            {
                var conn = Database.GetDbConnection();
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                using var cmd = conn.CreateCommand();
                cmd.CommandText = "PRAGMA journal_mode=WAL;";
                cmd.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                SqliteResilience.EnrichTelemetry(ex, _dbPath);
            }
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The connection string is built from the raw path, so a path containing ';' would
            // split into extra keywords.
            optionsBuilder.UseSqlite($"Data Source={_dbPath};");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Seeding from the shared list keeps element ids identical in every database created
            // from this model.
            modelBuilder.Entity<DBElement>().HasData(SeedElements);
        }
    }
}
