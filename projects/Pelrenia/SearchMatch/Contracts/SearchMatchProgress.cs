namespace Pelrenia.SearchMatch.Contracts;

/// <summary>
/// Progress for a long-running ranker invocation: how many candidates were scanned and scored.
/// </summary>
public readonly record struct SearchMatchProgress(
    long Scanned,
    long Scored,
    /// <summary>Total candidates if known up front; null when streaming.</summary>
    long? Total = null);
