using Brivirel.Models.COD;

namespace Brivirel.Business.COD;

/// <summary>
/// Read-only access to the synced COD database (<c>cod.db</c>), which any user may
/// download from the COD tab. A missing database is not fatal: every query returns
/// empty and <see cref="IsBusy"/> stays <see langword="false"/> until a sync
/// provides one. The database is never modified from the app.
///
/// The interface deliberately exposes the file path rather than a connection:
/// EF Core's SQLite provider manages connections per command, and several queries
/// run concurrently, so a shared connection would need a lock and serialize them.
/// Each call opens its own connection instead.
/// </summary>
public interface ICodDbAccess
{
    /// <summary>Updates the database path after host path migration. No-op when unchanged.</summary>
    void SetDbFilePath(string dbFilePath);

    /// <summary>
    /// True while <c>cod.db</c> exists on disk (<c>FileInfo.Exists</c>, cached ~1 s).
    /// Query methods open their own connection; this flag is independent of access being open.
    /// </summary>
    bool IsDatabaseAvailable();

    /// <summary>Drops the cached reader so the next query re-checks disk/attach state.</summary>
    void ReleaseDatabase();

    /// <summary>
    /// Lightweight check of <c>cod.meta.peak_format_version</c> on an attached reader.
    /// Does not throw on read errors; returns <see langword="null"/> if unreadable.
    /// </summary>
    int? ReadPeakFormatVersion();

    /// <summary>
    /// Stays false whenever the database is missing, as the type summary states.
    /// </summary>
    bool IsBusy { get; }

    /// <summary>
    /// Returns an empty array without a database instead of throwing.
    /// </summary>
    Task<CodEntry[]> SearchAsync(
        CodQuery query,
        CancellationToken ct = default);

    /// <summary>Drives the CodView results header so the shown page count can be its real page count instead of "Page * of …".</summary>
    Task<long> SearchCountAsync(
        CodQuery query,
        CancellationToken ct = default);

    /// <summary>One page of the same row set as <see cref="SearchAsync"/>, slicing it inside the second query (<c>GROUP BY … LIMIT @PageSize OFFSET @Offset</c>) instead of loading every matching row and discarding all but <paramref name="pageSize"/> entries in .NET.</summary>
    Task<CodEntry[]> SearchPageAsync(
        CodQuery query,
        int offset,
        int pageSize,
        CancellationToken ct = default);

    /// <summary>
    /// COD ids with at least <paramref name="minMatches"/> match keys in <paramref name="strongDKeys"/>
    /// (within <paramref name="dKeyTolerance"/>), intersected with the usual <paramref name="baseFilter"/>.
    /// </summary>
    Task<CodEntry[]> SearchMatchCandidatesAsync(
        CodQuery baseFilter,
        IReadOnlyList<int> strongDKeys,
        int dKeyTolerance,
        int minMatches,
        int maxCandidates,
        CancellationToken ct = default);

    /// <summary>
    /// Null when the id is absent or no database is present.
    /// </summary>
    Task<CodEntry?> GetByIdAsync(
        int codId,
        CancellationToken ct = default);

    /// <summary>Total number of entries in the database, unfiltered.</summary>
    Task<long> CountAsync(CancellationToken ct = default);

    /// <summary>Distinct non-empty journal names across the whole database, for the browse filter pickers.</summary>
    Task<string[]> GetDistinctJournalsAsync(CancellationToken ct = default);

    /// <summary>Distinct non-empty space groups across the whole database, for the browse filter pickers.</summary>
    Task<string[]> GetDistinctSpaceGroupsAsync(CancellationToken ct = default);
}
