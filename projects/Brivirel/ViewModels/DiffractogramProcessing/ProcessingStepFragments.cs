/*
 * Cuts, filters and merges the lines of a script format in which an unindented line starts a block
 * keyed by its first word and tab-indented lines below it are that block's children. Every helper
 * reads text through Lines, which drops blank lines, so the first-character checks on each line
 * never see an empty string. Instrument and BackgroundReplaceClasses work from fixed keyword
 * lists, while SplitPeakInscription, ExperimentalChildren and PhaseName pull child blocks and
 * names out of existing scripts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brivirel.ViewModels.DiffractogramProcessing;

internal static class ProcessingStepFragments
{
    /// <summary>
    /// Keywords that mark a generated line as instrument setting; Instrument keeps a line only when
    /// its first word matches one of these exactly, with case counted.
    /// </summary>
    public static readonly IReadOnlyList<string> InstrumentClasses =
    [
        "Radiation",
        "MonochromatorTwoTheta",
        "Polarization",
        "VariableSlit",
        "IncidentAngle",
        "Capillary",
        "SpecimenThickness",
    ];

    public static readonly IReadOnlyList<string> BackgroundClasses =
    [
        "BackgroundFile",
        "Polynomial",
        "Chebyshev",
        "Inverse",
        "CosineFourier",
        "DebyeLike",
        "Interpolation",
        "Function",
        "FunctionPsVoigt",
        "FunctionArctangent",
        "LogDistribution",
        "Logistic",
        "ThreePolynomials",
        "PolynomialFraction",
        "PolynomialInverse",
    ];

    public static string Instrument(InstrumentSnapshot s)
    {
        // Each built line is kept or dropped by its first word alone, so a line reading "Radiation
        // ..." survives whatever follows the keyword.
        IEnumerable<string> lines = InstrumentExperimentalLines.Build(s, null, null, 0)
            .Where(l => InstrumentClasses.Contains(FirstWord(l)));
        return string.Join('\n', lines);
    }

    public static IReadOnlyList<string> BackgroundReplaceClasses(string fragment)
    {
        // Fixed names come first and the fragment's top-level keywords follow in fragment order,
        // with indented child lines ignored and duplicates removed regardless of case; for a
        // fragment "chebyshev 3", "\tx", "MyBg 1" the result is the fixed list plus "MyBg" only.
        return [.. BackgroundClasses
            .Concat(Lines(fragment)
                .Where(l => !char.IsWhiteSpace(l[0]))
                .Select(FirstWord))
            .Distinct(StringComparer.OrdinalIgnoreCase)];
    }

    public static (string Phase, string? Child) SplitPeakInscription(string script)
    {
        // The first non-blank line is taken as the header and dropped, and one leading tab is
        // taken off each remaining line.
        List<string> body = [.. Lines(script).Skip(1).Select(Unindent)];
        // The split is at the first line whose first word is exactly "Phase"; for body lines "a",
        // "Phase X", "b" the result is ("a", "Phase X\nb"), and with no such line the child part
        // is null.
        int child = body.FindIndex(l => FirstWord(l) == "Phase");
        return child < 0 ? (string.Join('\n', body), null) : (
            string.Join('\n', body.Take(child)),
            string.Join('\n', body.Skip(child)));
    }

    public static string ExperimentalChildren(string script)
    {
        // A null script is read as empty, which yields an empty result rather than an exception.
        List<string> lines = [.. Lines(script ?? string.Empty)];
        // Only an unindented "Experimental" line counts as the header; its children are the
        // indented lines right after it, up to the next unindented line, each with one tab
        // removed.
        int header = lines.FindIndex(l => !char.IsWhiteSpace(l[0]) && FirstWord(l) == "Experimental");
        return header < 0
            ? string.Empty
            : string.Join('\n', lines.Skip(header + 1).TakeWhile(l => char.IsWhiteSpace(l[0])).Select(Unindent));
    }

    /// <summary>The first printed phase name in <paramref name="phaseBlock"/>.</summary>
    public static string PhaseName(string phaseBlock)
    {
        string header = Lines(phaseBlock).First().Trim();
        int space = header.IndexOf(' ');
        // For a header such as Phase "Quartz" the text after the first space is trimmed and
        // stripped of quotes, giving Quartz; a header with no space is returned whole. A block
        // with no non-blank line makes First throw.
        return space < 0 ? header : header[(space + 1)..].Trim().Trim('"');
    }

    /// <summary>
    /// Carriage-return line feeds are folded to line feeds before splitting, and whitespace-only
    /// lines are removed along with empty ones.
    /// </summary>
    private static IEnumerable<string> Lines(string text) =>
        text.Replace("\r\n", "\n").Split('\n').Where(l => l.Trim().Length > 0);

    /// <summary>
    /// Only a single leading tab is removed, so deeper nesting keeps its remaining tabs.
    /// </summary>
    private static string Unindent(string line) => line.StartsWith('\t') ? line[1..] : line;

    private static string FirstWord(string line)
    {
        string trimmed = line.Trim();
        // The word ends at the first space or tab after trimming, so "Phase\tX" and "Phase X" both
        // give "Phase".
        int space = trimmed.IndexOfAny([' ', '\t']);
        return space < 0 ? trimmed : trimmed[..space];
    }
}
