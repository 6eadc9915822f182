/*
 * Holds the display data for one run-history entry and renders its refined parameters as a
 * tab-separated table. RefinedTable builds its rows from each row's Source change, not from the
 * formatted strings, so copied numbers keep full double precision.
 */
namespace Brivirel.ViewModels.Results;

using System.Collections.Generic;
using global::Pelrenia.Runs;

public sealed record RunHistoryRefinedRow(
    string Parameter,
    string Before,
    string After,
    string Change,
    string ChangeOverEsd)
{
    /// <summary>
    /// The raw change behind the formatted strings. It is set only by an initializer, and
    /// RefinedTable reads it for every row.
    /// </summary>
    internal InscriptionValueChange Source { get; init; }
}

public sealed record class RunHistoryDetail(
    int Number,
    string Title,
    string Mode,
    string Started,
    string Origin,
    string Outcome,
    string Branch,
    string Pinned,
    string Chi2,
    string Chi2ToolTip,
    string Chi2Reason,
    string Rwp,
    string RwpReason,
    string RwpChange,
    IReadOnlyList<string> ChangedBefore,
    IReadOnlyList<RunHistoryRefinedRow> Refined,
    IReadOnlyList<string> Warnings,
    bool IsSegment)
{
    public int Number { get; } = Number;

    public bool IsSegment { get; } = IsSegment;

    public bool HasChangedBefore => this.ChangedBefore.Count > 0;

    public bool HasRefined => this.Refined.Count > 0;

    public bool HasWarnings => this.Warnings.Count > 0;

    public string RefinedTable()
    {
        var builder = new System.Text.StringBuilder("Parameter\tBefore\tAfter\tChange\tChange/esd");
        foreach (var row in this.Refined)
        {
            var change = row.Source;
            builder.Append('\n')
                .Append(change.Path).Append('\t')
                .Append(Cell(change.Before)).Append('\t')
                .Append(Cell(change.After)).Append('\t')
                .Append(Cell(change.Delta)).Append('\t')
                .Append(change.DeltaOverEsd is { } overEsd ? Cell(overEsd) : string.Empty);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Invariant culture keeps a period decimal separator whatever the user's locale, so 0.5 is
    /// written as "0.5" and never as "0,5".
    /// </summary>
    internal static string Cell(double value) =>
        value.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
