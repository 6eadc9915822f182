namespace Pelrenia.SearchMatch.Contracts;

/// <summary>
/// How one predicted reflection compared with the experimental peaks in a search / match
/// ranking — whether an experimental line was found at that position, and the match quality.
/// </summary>
public readonly record struct SearchMatchLineMatch(
    double D,
    double Intensity,
    int ExperimentalIndex,
    double DeltaD)
{
    /// <summary>True when an experimental line was found for this predicted reflection.</summary>
    public bool Matched => ExperimentalIndex >= 0;
}
