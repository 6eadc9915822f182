using Pelrenia.SearchMatch.Contracts;

namespace Pelrenia.SearchMatch;

/// <summary>What a failed COD CIF fetch tells the user.</summary>
public static class CodCifDownloadMessage
{
    /// <summary>The fetch failed for a network reason (no connection, error or time-out), not for the entry itself.</summary>
    public static bool IsNetwork(CodCifOutcome outcome) => outcome is CodCifOutcome.NetworkFailed or CodCifOutcome.TimedOut;

    public static string Failure(int codId, CodCifOutcome outcome) => outcome switch
    {
        CodCifOutcome.NotFound => $"COD {codId}: the server has no CIF for this entry.",
        CodCifOutcome.NotACif => $"COD {codId}: the server answered with something that is not a CIF.",
        CodCifOutcome.TimedOut => $"COD {codId}: the download timed out. Check the connection and try again.",
        _ => $"COD {codId}: the CIF could not be downloaded. Check the connection and try again.",
    };
}
