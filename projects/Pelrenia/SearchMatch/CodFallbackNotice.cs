using System.Globalization;
using System.Text;
using Pelrenia.SearchMatch.Contracts;

namespace Pelrenia.SearchMatch;

/// <summary>
/// The words for the condition where a selected phase was built from the structure database
/// instead of the original CIF.
///
/// Shared so the inscription comment and the scan sentence name the cause identically.
/// </summary>
public static class CodFallbackNotice
{
    /// <summary>Cause: no CIF source is configured.</summary>
    public const string NoSourceConfigured = "no CIF source is configured";

    /// <summary>Cause: the text was there but the parser rejected it.</summary>
    public const string UnreadableCif = "the CIF could not be read";

    /// <summary>
    /// The comment lines that accompany an inscription whose structure came from the
    /// quantised database rather than the source CIF.
    /// </summary>
    public static IReadOnlyList<string> InscriptionComment(string phaseLabel, int codId, string reason) =>
        new[]
        {
            string.Format(CultureInfo.InvariantCulture, "// Phase \"{0}\" (COD {1}) was built from the quantised structure database,", phaseLabel, codId),
            string.Format(CultureInfo.InvariantCulture, "// not from the original CIF: {0}. Missing: the formal charge (oxidation", reason),
            "// state) and the declared Wyckoff symbol, whose site was found by coordinate",
            "// matching instead. Special positions are exact; every free coordinate is",
            "// only accurate to about 1E-5."
        };

    /// <summary>
    /// One progress sentence for a scan's worth of fallbacks, or an empty string when there
    /// were none. Names each phase and its cause.
    /// </summary>
    public static string UserMessage(IReadOnlyList<(string Element, int CodId, string Reason)> fallbacks)
    {
        // A null list and an empty list both mean "nothing to report". Callers can append the
        // result unconditionally.
        if (fallbacks == null || fallbacks.Count == 0)
        {
            return string.Empty;
        }

        // Each fallback is named as element, COD id and cause, and the entries are joined with
        // semicolons inside one parenthesis. Three fallbacks make one sentence, not three.
        string named = string.Join("; ", fallbacks.Select(f =>
            string.Format(CultureInfo.InvariantCulture, "{0}, COD {1}: {2}", f.Element, f.CodId, f.Reason)));

        StringBuilder sb = new();
        // Singular and plural wording are chosen on the count, so one fallback reads "1 phase
        // was", while three read "3 phases were".
        sb.Append(fallbacks.Count == 1 ? "1 phase was" : $"{fallbacks.Count} phases were");
        sb.Append(" built from the structure database instead of the original CIF (");
        sb.Append(named);
        sb.Append("). No oxidation state, no declared Wyckoff symbol, and every free coordinate ");
        sb.Append("(not the ones on special positions, which stay exact) only accurate to about 1E-5. ");
        sb.Append("The inscription carries a comment saying so.");
        return sb.ToString();
    }

    /// <summary>
    /// Why the text wasn't there, as the cause the inscription comment should give.
    /// </summary>
    public static string Reason(CodCifOutcome outcome) => outcome switch
    {
        CodCifOutcome.NotFound => "the COD has no CIF for this entry",
        CodCifOutcome.NetworkFailed => "the CIF could not be downloaded",
        CodCifOutcome.TimedOut => "the download timed out",
        CodCifOutcome.NotACif => "the server did not return a CIF",
        _ => "the CIF could not be used"
    };
}
