/*
 * Builds the detail record for one run history entry, or for a run segment ending at that entry,
 * from stored texts fetched by hash through the readText callback. The diff service compares the
 * parent's text with the segment's starting text to list structural changes, and the starting text
 * with the entry's output to list changed values. The entry's end state, scores, branch, pin and
 * warnings become display strings. The numbers this class formats itself use the invariant
 * culture.
 */
using Pelrenia.Runs;
using Brivirel.Business.Results;

namespace Brivirel.ViewModels.Results;

internal static class RunHistoryDetailBuilder
{
    public static RunHistoryDetail Build(RunHistoryEntry entry, RunHistoryEntry? parent, Func<string, string?> readText, IInscriptionDiff diff, IResultFormatting formatting,
        string? branch = null, RunHistoryEntry? segmentStart = null)
    {
        ArgumentNullException.ThrowIfNull(entry);
        ArgumentNullException.ThrowIfNull(readText);
        ArgumentNullException.ThrowIfNull(diff);
        ArgumentNullException.ThrowIfNull(formatting);

        // For a segment this reads the first run's input; otherwise it reads the entry's own
        // input. Missing text becomes an empty string.
        string after = readText((segmentStart is not null && segmentStart.Number != entry.Number) ? segmentStart.InputHash : entry.InputHash) ?? string.Empty;
        // Null when the entry has no output hash or its text is missing, which leaves the row list
        // empty.
        string? before = entry.OutputHash is null ? null : readText(entry.OutputHash);

        IReadOnlyList<string> structure = Array.Empty<string>();
        if (parent is not null)
        {
            // The parent's output is preferred, with its input as a fallback.
            string? parentStructure = readText(parent.OutputHash ?? parent.InputHash);
            if (parentStructure is not null)
            {
                // Only the labels are kept. They stay empty when there is no parent or its text is
                // missing.
                structure = diff.Compare(parentStructure, after, null).Structure.Select(s => s.Label).ToList();
            }
        }

        // Rows with the largest absolute delta over esd come first, so -3.2 sorts above 1.5.
        // Values with no esd get negative infinity and follow all others, ordered by absolute
        // delta.
        var rows = before is null
            ? new List<RunHistoryRefinedRow>()
            : diff.Compare(after, before, null).Values
                  .OrderByDescending(v => v.DeltaOverEsd is { } e ? Math.Abs(e) : double.NegativeInfinity)
                  .ThenByDescending(v => Math.Abs(v.Delta))
                  .Select(v => Row(v, formatting))
                  .ToList();

        string missing = MissingReason(entry.EndState);
        int number = entry.Number;
        // A segment from run 3 to run 7 gives "Runs 3 to 7". A segment whose start is the entry
        // itself gives "Run 7".
        string title = segmentStart is not null && segmentStart.Number != entry.Number
            ? string.Create(System.Globalization.CultureInfo.InvariantCulture, $"Runs {segmentStart.Number} to {entry.Number}")
            : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"Run {entry.Number}");
        string method = RunHistoryPointViewModel.ModeName(entry.Mode);
        string started = entry.StartedUtc.ToLocalTime().ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
        string owner = entry.Origin == "agent" ? "Run by the agent" : "Run by you";
        string outcome = OutcomeText(entry.EndState);
        string? branchDetail = branch is null ? null : "Branch: " + branch;
        string? pinDetail = entry.Pin is null ? null : "Pinned: " + entry.Pin;
        string chi2Display = RunHistoryPointViewModel.Chi2Text(entry.Chi2, formatting, false);
        // NaN or infinite values get no full chi-squared text.
        string? chi2Detail = entry.Chi2 is { } c && double.IsFinite(c) ? formatting.Chi2Full(c) : null;
        string? rwpDetail = RwpText(entry.Rwp, formatting);
        string? changeDetail = RwpChange(entry, parent, formatting);

        // The missing reason is passed only for a score that is null, not for one that is
        // non-finite.
        return new RunHistoryDetail(number, title, method, started, owner, outcome, branchDetail, pinDetail, chi2Display, chi2Detail, entry.Chi2 is null ? missing : null,
            rwpDetail, entry.Rwp is null ? missing : null, changeDetail, structure, rows, entry.Warnings, segmentStart is not null && segmentStart.Number != entry.Number);
    }

    /// <summary>
    /// Unknown end states are shown unchanged.
    /// </summary>
    internal static string OutcomeText(string endState) => endState switch
    {
        "converged" => "Converged",
        "lambda_out" => "Diverged",
        "stopped" => "Stopped",
        "error" => "Ended with an error",
        _ => endState
    };

    private static string MissingReason(string endState) => endState switch
    {
        "error" => "The run ended before a result.",
        "stopped" => "The run was stopped before a result.",
        _ => "The engine did not report it."
    };

    /// <summary>
    /// Null gives "n/a", and NaN or infinity give "not finite".
    /// </summary>
    internal static string? RwpText(double? rwp, IResultFormatting formatting) =>
        rwp is not { } r ? "n/a" : !double.IsFinite(r) ? "not finite" : formatting.RFactor(r);

    internal static string? RwpChange(RunHistoryEntry entry, RunHistoryEntry? parent, IResultFormatting formatting)
    {
        if (parent is null) return "Starting model";
        // Null when either run lacks a finite Rwp. With 0.082 now and 0.095 before, the change is
        // -0.013, shown as "-" plus the formatted 0.013. A zero change gets "+".
        if (entry.Rwp is not { } rwp || parent.Rwp is not { } prior || !double.IsFinite(rwp) || !double.IsFinite(prior)) return null;
        double change = rwp - prior;
        string sign = change < 0 ? "-" : "+";
        return string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{sign}{formatting.RFactor(Math.Abs(change))} vs run {parent.Number}");
    }

    private static RunHistoryRefinedRow Row(InscriptionValueChange change, IResultFormatting formatting)
    {
        string path = change.Path;
        string before = Format(change.Before);
        string after = Format(change.After);
        // Negative deltas already carry a minus from Format, so only zero and positive deltas get
        // "+".
        string delta = (change.Delta < 0 ? "" : "+") + Format(change.Delta);
        // 2.34 becomes "+2.3".
        string significance = change.DeltaOverEsd is { } sigma ? sigma.ToString("+0.0;-0.0;0.0", System.Globalization.CultureInfo.InvariantCulture) : "n/a";
        // Source keeps the underlying change with the row.
        return new RunHistoryRefinedRow(path, before, after, delta, significance) { Source = change };
    }

    /// <summary>
    /// Six significant digits, so 0.123456789 becomes "0.123457".
    /// </summary>
    private static string Format(double value) => value.ToString("G6", System.Globalization.CultureInfo.InvariantCulture);
}
