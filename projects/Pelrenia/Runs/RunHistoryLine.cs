namespace Pelrenia.Runs;

/// <summary>
/// One line of the run history.
/// </summary>
internal sealed record RunHistoryLine(
    string Kind,
    DateTime Utc,
    RunHistoryEntry? Run = null,
    int? Number = null,
    RunHistorySummary? Summary = null,
    string? PinName = null,
    RunHistoryAttempt? Attempt = null,
    RunHistoryComparison? Comparison = null,
    string? BranchName = null)
{
}
