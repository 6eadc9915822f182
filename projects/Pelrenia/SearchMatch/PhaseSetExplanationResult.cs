/*
 * Immutable positional record that only carries counts, intensity totals and per-index lists, with
 * no behaviour of its own.
 */
namespace Pelrenia.SearchMatch;
using Pelrenia.SearchMatch.Contracts;

/// <summary>
/// Generated equality calls each list's own Equals, so ordinary lists compare by reference, not by
/// content.
/// </summary>
public sealed record PhaseSetExplanationResult(int ObservedCount, int ExplainedCount, double IntensityFraction, double TotalIntensity, IReadOnlyList<int> UnexplainedStrongestFirst, IReadOnlyList<IReadOnlyList<int>> ExplainedBy, IReadOnlyList<SearchMatchLineMatches> MatchedLinesByPhase);
