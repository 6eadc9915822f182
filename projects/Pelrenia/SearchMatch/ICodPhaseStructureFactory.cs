using Pelrenia.SearchMatch.Contracts;

namespace Pelrenia.SearchMatch;

/// <summary>
/// Builds a <see cref="CodPhaseStructure"/> from a COD search-result entry.
/// </summary>
public interface ICodPhaseStructureFactory
{
    /// <summary>
    /// Builds the phase structure for the given phase entry asynchronously.
    /// </summary>
    Task<CodPhaseStructure> BuildAsync(CodStructureEntry entry, CancellationToken cancellationToken = default);

    /// <summary>
    /// Builds the phase structure for a phase loaded from a local COD database.
    /// </summary>
    CodPhaseStructure BuildFromDatabase(CodStructureEntry entry);
}
