namespace Pelrenia.SearchMatch.Contracts;

/// <summary>
/// One ranked candidate, generic over the candidate type <typeparamref name="T"/>.
/// </summary>
public sealed record SearchMatchRanked<T>(
    T Item,
    SearchMatchScore Score,
    /// <summary>The candidate's paired lines, for the drill-down.</summary>
    IReadOnlyList<SearchMatchLine> Lines);

/// <summary>
/// The ranking contract's result. <c>Scanned</c>, <c>Scored</c> and <c>LeftOutWithoutPeaks</c>
/// are returned as data rather than parsed from a log.
/// </summary>
public sealed record SearchMatchRankResult<T>(
    IReadOnlyList<SearchMatchRanked<T>> Top,
    long Scanned,
    long Scored,
    /// <summary>
    /// Candidates left out because they contain no peaks. 0 by default.
    /// </summary>
    long LeftOutWithoutPeaks = 0);
