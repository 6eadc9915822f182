using Brivirel.Models.COD;

namespace Brivirel.Business.COD;

/// <summary>
/// Streams match candidates from the synced COD database for a base filter.
/// </summary>
public interface ICodCandidateStream
{
    /// <summary>
    /// Candidates are yielded lazily; cancelling ct stops enumeration part way.
    /// </summary>
    IAsyncEnumerable<CodSearchMatchCandidate> StreamSearchMatchCandidatesAsync(
        CodQuery baseFilter,
        CancellationToken ct = default);

    /// <summary>
    /// Counts the same set the stream would yield for the same base filter.
    /// </summary>
    Task<long> CountSearchMatchCandidatesAsync(
        CodQuery baseFilter,
        CancellationToken ct = default);
}
