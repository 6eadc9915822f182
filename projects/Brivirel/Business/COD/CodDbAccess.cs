using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Pelrenia.Objects.Atoms;
using Brivirel.Models.COD;

namespace Brivirel.Business.COD
{
    /// <summary>
    /// Reads the precompiled single-file COD database. There is no data
    /// import at runtime — queries run straight against this SQLite file.
    /// </summary>
    public partial class CodDbAccess : ICodDbAccess, ICodCandidateStream
    {
        private string _dbPath;

        // Number of search queries currently executing. While >0 the database
        // file is in use and must not be replaced by a fresh download — the
        // backup thread checks IsBusy. Incremented before touching the DB
        // (after the file exists) and decremented in a finally, so a live
        // query always shields the file from delete/move even if the page
        // driving it is destroyed mid-flight.
        private int _activeReaders;

        /// <summary>
        /// True while any search query is executing against the database.
        /// The backup thread polls this and defers file replacement until it
        /// goes false, so an in-flight query never loses its open connection.
        /// </summary>
        public bool IsBusy => Volatile.Read(ref _activeReaders) > 0;

        /// <summary>
        /// Peak-table format version the DB's peaks were generated with — the
        /// `format_version` meta row. Null when the DB is unavailable.
        /// Opens a short-lived context.
        /// </summary>
        public int? ReadPeakFormatVersion()
        {
            // The availability check comes first, so a missing file gives null instead of SQLite
            // creating an empty database at that path.
            if (!IsDatabaseAvailable()) return null;
            using var db = OpenContext();
            return db.ReadPeakFormatVersion();
        }

        public void SetDbFilePath(string dbFilePath)
        {
            // Whitespace-only paths are rejected too, so _dbPath is either null or a non-blank
            // string.
            if (string.IsNullOrWhiteSpace(dbFilePath)) throw new ArgumentException("dbFilePath is null or empty", nameof(dbFilePath));
            _dbPath = dbFilePath;
        }

        public bool IsDatabaseAvailable()
        {
            return _dbPath != null && File.Exists(_dbPath);
        }

        /// <summary>
        /// Close and clear all pooled connections so the DB file is no longer locked by
        /// this process, and reset the cached EF model/schema state. Call this before
        /// replacing or deleting the database file on disk; the next query reopens a
        /// fresh pooled connection.
        /// </summary>
        public void ReleaseDatabase()
        {
            // Pools are cleared first, because pooled connections keep the file and its companions
            // locked. Deleting the -wal and -shm files while they are held would fail.
            SqliteConnection.ClearAllPools();
            // With no path set there is no schema cache entry or companion file to clear, but the
            // pools are still released.
            if (_dbPath == null) return;
            CodDbContext.ResetSchemaCache(_dbPath);

            // Remove the SQLite -wal and -shm companions on a best-effort basis
            // so they cannot go stale against a replaced database file.
            foreach (string stale in new[] { _dbPath + "-wal", _dbPath + "-shm" })
            {
                // Failures are swallowed so one locked or missing companion does not stop the
                // other from being removed or abort the release.
                try { if (File.Exists(stale)) File.Delete(stale); }
                catch { }
            }
        }

        private CodDbContext OpenContext()
        {
            // Every query path goes through here, so any query made before a path is set fails
            // loudly instead of opening an unnamed database.
            if (_dbPath == null) throw new InvalidOperationException("SetDbFilePath must be called before any query.");
            return new CodDbContext(_dbPath);
        }

        // -------------------------------------------------------------
        // Search
        // -------------------------------------------------------------
        public async Task<CodEntry[]> SearchAsync(CodQuery query, CancellationToken ct = default)
        {
            if (query == null) throw new ArgumentNullException(nameof(query));
            if (!IsDatabaseAvailable()) return Array.Empty<CodEntry>();

            await using var db = OpenContext();
            var q = BuildQueryable(db.Data.AsNoTracking(), query);
            // Ordering by File before Take makes the capped result deterministic. Without it,
            // SQLite may return any subset of the matches.
            CodEntry[] entries = await q.OrderBy(e => e.File).Take(query.MaxResults).ToArrayAsync(ct);
            return WithPeakFormat(db, entries);
        }

        /// <summary>
        /// Stamps every entry with the database's peak-table format version,
        /// read from the `format_version` meta row. Only the entries a search
        /// actually returns are stamped — never the whole database. An empty
        /// result skips the read entirely.
        /// </summary>
        private static CodEntry[] WithPeakFormat(CodDbContext db, CodEntry[] entries)
        {
            // An empty result returns the same array without reading the meta row.
            if (entries.Length == 0) return entries;
            int version = db.ReadPeakFormatVersion();
            foreach (CodEntry e in entries) e.PeakFormatVersion = version;
            return entries;
        }

        /// <summary>
        /// Number of entries matching <paramref name="query"/>. Uses a DB-side
        /// LongCount — no rows are materialised, so this is cheap even over the
        /// whole database. Returns 0 when no database is available.
        /// </summary>
        public async Task<long> SearchCountAsync(CodQuery query, CancellationToken ct = default)
        {
            if (query == null) throw new ArgumentNullException(nameof(query));
            if (!IsDatabaseAvailable()) return 0L;

            await using var db = OpenContext();
            var q = BuildQueryable(db.Data.AsNoTracking(), query);
            return await q.LongCountAsync(ct);
        }

        /// <summary>
        /// One page of the full, ordered result set: <paramref name="offset"/>
        /// rows skipped, up to <paramref name="pageSize"/> returned. Ordered by
        /// File so paging is stable while the user scrolls. Unlike Search, this
        /// ignores query.MaxResults — the caller supplies the page bounds.
        /// </summary>
        public async Task<CodEntry[]> SearchPageAsync(
            CodQuery query, int offset, int pageSize, CancellationToken ct = default)
        {
            if (query == null) throw new ArgumentNullException(nameof(query));
            if (!IsDatabaseAvailable()) return Array.Empty<CodEntry>();

            await using var db = OpenContext();
            var q = BuildQueryable(db.Data.AsNoTracking(), query);
            // Skip and Take apply after the File ordering, so consecutive offsets never overlap or
            // skip rows. A negative offset or page size is passed through to the query unchanged.
            CodEntry[] entries = await q.OrderBy(e => e.File).Skip(offset).Take(pageSize).ToArrayAsync(ct);
            return WithPeakFormat(db, entries);
        }

        public async IAsyncEnumerable<CodSearchMatchCandidate> StreamSearchMatchCandidatesAsync(
            CodQuery baseFilter,
            [EnumeratorCancellation] CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(baseFilter);
            if (!IsDatabaseAvailable()) yield break;

            // This iterator body runs only when enumeration starts, so the counter rises on the
            // first MoveNextAsync rather than at the call. The finally runs when the enumerator is
            // disposed or finishes, which keeps the file shielded for as long as the consumer is
            // still pulling rows.
            Interlocked.Increment(ref _activeReaders);
            try
            {
                await foreach (CodSearchMatchCandidate c in StreamCoreAsync(baseFilter, ct).WithCancellation(ct).ConfigureAwait(false))
                    yield return c;
            }
            finally
            {
                Interlocked.Decrement(ref _activeReaders);
            }
        }

        private async IAsyncEnumerable<CodSearchMatchCandidate> StreamCoreAsync(
            CodQuery baseFilter,
            [EnumeratorCancellation] CancellationToken ct)
        {
            // The context stays open for the whole enumeration, because rows are read lazily from
            // its connection. Disposing it early would break the stream mid-read.
            await using var db = OpenContext();
            // The version is read once, before streaming, and captured in the projection, so every
            // candidate carries the same value without a per-row meta lookup.
            int version = db.ReadPeakFormatVersion();
            var q = BuildQueryable(db.Data.AsNoTracking(), baseFilter)
                .Select(e => new CodSearchMatchCandidate(
                    e.File, e.Mineral, e.ChemName, e.CommonName, e.Formula, e.Sg, e.Peaks, version));

            await foreach (CodSearchMatchCandidate c in q.AsAsyncEnumerable().WithCancellation(ct).ConfigureAwait(false))
                yield return c;
        }

        /// <summary>
        /// The candidate count uses the same filter as the stream, so the count matches the number
        /// of items the stream will yield, provided the file does not change in between.
        /// </summary>
        public Task<long> CountSearchMatchCandidatesAsync(CodQuery baseFilter, CancellationToken ct = default)
            => SearchCountAsync(baseFilter, ct);

        public async Task<CodEntry[]> SearchMatchCandidatesAsync(
            CodQuery baseFilter,
            IReadOnlyList<int> strongDKeys,
            int dKeyTolerance,
            int minMatches,
            int maxCandidates,
            CancellationToken ct = default)
        {
            if (baseFilter == null) throw new ArgumentNullException(nameof(baseFilter));
            if (strongDKeys == null) throw new ArgumentNullException(nameof(strongDKeys));
            // maxCandidates of zero or below returns empty before any connection is opened.
            if (!IsDatabaseAvailable() || maxCandidates <= 0) return Array.Empty<CodEntry>();

            // The reader count only covers the core search; the early return above never counts as
            // busy because it never touches the file.
            Interlocked.Increment(ref _activeReaders);
            try
            {
                return await SearchMatchCandidatesCoreAsync(
                    baseFilter, strongDKeys, dKeyTolerance, minMatches, maxCandidates, ct).ConfigureAwait(false);
            }
            finally
            {
                Interlocked.Decrement(ref _activeReaders);
            }
        }

        /// <summary>
        /// Single entry by its CIF-stem id.
        /// </summary>
        public async Task<CodEntry> GetByIdAsync(int codId, CancellationToken ct = default)
        {
            // Null without a database, as the interface promises; opening a context would create an empty file.
            if (!IsDatabaseAvailable()) return null;
            await using var db = OpenContext();
            // SingleOrDefault throws if more than one row shares this File value, so File is
            // relied on to be unique. A missing id yields null.
            CodEntry entry = await db.Data.AsNoTracking().SingleOrDefaultAsync(e => e.File == codId, ct);
            // a single entry, not a result page — stamp its format directly
            if (entry != null) entry.PeakFormatVersion = db.ReadPeakFormatVersion();
            return entry;
        }

        // -------------------------------------------------------------
        // Maintenance
        // -------------------------------------------------------------
        public async Task<long> CountAsync(CancellationToken ct = default)
        {
            await using var db = OpenContext();
            // This counts every row with no filter applied; nothing is materialised, so tracking
            // does not matter here.
            return await db.Data.LongCountAsync(ct);
        }

        public async Task<string[]> GetDistinctJournalsAsync(CancellationToken ct = default)
        {
            await using var db = OpenContext();
            return await db.Data.AsNoTracking()
                .Where(e => e.Journal != null)
                .Select(e => e.Journal)
                .Distinct()
                .OrderBy(j => j)
                .ToArrayAsync(ct);
        }

        public async Task<string[]> GetDistinctSpaceGroupsAsync(CancellationToken ct = default)
        {
            await using var db = OpenContext();
            return await db.Data.AsNoTracking()
                .Where(e => e.Sg != null)
                .Select(e => e.Sg)
                .Distinct()
                .OrderBy(s => s)
                .ToArrayAsync(ct);
        }

        /// <summary>
        /// Compute Elements1/Elements2 bitmask values for the supplied element
        /// symbols. Bit (atomicNumber-1) in the first mask for Z in 1..64,
        /// bit (atomicNumber-65) in the second mask for Z in 65..118.
        /// </summary>
        private static (long mask1, long mask2) ComputeElementsMask(IEnumerable<string> symbols)
        {
            long m1 = 0, m2 = 0;
            foreach (var sym in symbols)
            {
                // Blank entries are ignored rather than rejected, so an empty or all-blank list
                // yields (0, 0).
                if (string.IsNullOrWhiteSpace(sym)) continue;
                // SingleOrDefault throws if two atomic-info rows share a symbol under
                // case-insensitive comparison, so symbols in that table must be unique ignoring
                // case.
                AtomicWeightInfo info = AtomicWeight.AtomicInfos
                    .SingleOrDefault(x => x.Symbol != null &&
                                          x.Symbol.Equals(sym.Trim(), StringComparison.OrdinalIgnoreCase));
                // Unknown symbols and Z=0 are skipped silently, so an unrecognised element never
                // narrows the filter.
                if (info == null || info.AtomicNumber == 0) continue;
                int z = info.AtomicNumber;
                // Bit positions: Fe (Z=26) sets bit 25 of mask1, U (Z=92) sets bit 27 of mask2.
                // Z=64 sets bit 63, so mask1 comes out negative; the stored masks must use the
                // same layout for bitwise matching to line up.
                if (z >= 1 && z <= 64) m1 |= 1L << (z - 1);
                else if (z >= 65 && z <= 118) m2 |= 1L << (z - 65);
            }
            return (m1, m2);
        }
    }
}
