namespace Pelrenia.SearchMatch.Contracts;

/// <summary>
/// Result of pairing a candidate's predicted lines with experimental lines.
/// Paired row data plus the candidate's predicted-line count inside the scan window.
/// </summary>
public sealed record SearchMatchLineMatches(
    IReadOnlyList<SearchMatchLineMatch> Lines,
    IReadOnlyList<bool> ExperimentalMatched,
    int CandidateLinesInWindow)
{
    /// <summary>
    /// Shared instance with no lines, no experimental flags and zero in-window count; a record, so
    /// callers cannot alter it.
    /// </summary>
    public static SearchMatchLineMatches Empty { get; } = new([], [], 0);
}
