/*
 * Presents a composition distribution result to the view, with each scalar property reading
 * straight from Results and falling back to an empty NumberESD, an empty string or false when no
 * result is set. When the base class reports a change, ChangedResults rebuilds the numbered slice
 * rows and hands the same result to the histogram, while ClearResults empties both. The copy
 * command turns the current rows into tab-separated text, so it copies whatever ChangedResults
 * last built. Each row holds preformatted text made by the record at the end.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using BaseLibrary.Numbers;
using ElmeVex;
using EvroMex;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using Pelrenia.Results;
using Unit = ReactiveUI.Primitives.RxVoid;

namespace Brivirel.ViewModels.Results;

/// <summary>View of a composition probability distribution result.</summary>
public class ResultsCompositionDistributionViewModel : ResultsViewModelBase<ResultsCompositionDistribution>
{
    /// <summary>
    /// Passes null dialog and clipboard services to the base.
    /// </summary>
    public ResultsCompositionDistributionViewModel()
        : this(null, null) { }
    internal ResultsCompositionDistributionViewModel(IDialogService dialog, ICopyTextClipboard textClipboard)
        : base(dialog, textClipboard)
    {
        // TableText runs each time the command executes, not when it is created, so the copy
        // reflects the current rows.
        CopyTableCommand = TrackCommand(ReactiveCommand.CreateFromTask(() => CopyToClipBoard(TableText())));
        // The histogram gets a delegate rather than a folder, so it reads the active work folder
        // when it needs it, and a null AppState yields null.
        Histogram.SetWorkFolder(() => AppState?.FolderWorkActive);
    }

    /// <summary>Headline summary of the distribution.</summary>
    public string Title => Results?.Summary() ?? string.Empty;
    public NumberESD Center => Results?.Center ?? new NumberESD();
    public NumberESD Width => Results?.Width ?? new NumberESD();
    /// <summary>Skewness parameter.</summary>
    public NumberESD Skew => Results?.Skew ?? new NumberESD();
    public bool HasSkew => Results?.HasSkew ?? false;
    public NumberESD MeanComposition => Results?.MeanComposition ?? new NumberESD();
    /// <summary>The mean cell as a/b/c/alpha/beta/gamma.</summary>
    public string MeanCell
    {
        get
        {
            var cell = Results?.MeanCell;
            if (cell is null) return string.Empty;
            // The order is fixed as a, b, c, alpha, beta, gamma; a value without HasValue shows
            // "-", and a present value with null NumberText shows as empty.
            NumberESD[] values = { cell.A, cell.B, cell.C, cell.Alpha, cell.Beta, cell.Gamma };
            return string.Join("  ", values.Select(p => p.HasValue ? p.NumberText ?? string.Empty : "-"));
        }
    }
    public NumberESD MeanVolume
    {
        get
        {
            var cell = Results?.MeanCell;
            if (cell is null) return new NumberESD();
            return cell.Volume;
        }
    }

    /// <summary>Copies the slice rows to the clipboard as tab-separated text.</summary>
    public ReactiveCommand<Unit, Unit> CopyTableCommand { get; }
    public ObservableCollection<ResultsCompositionSliceRow> Slices { get; } = new();

    /// <summary>The composition probability distribution chart.</summary>
    public ResultsCompositionHistogramViewModel Histogram { get; } = new();

    /// <summary>Passes the phase label on to the histogram.</summary>
    internal void SetPhaseLabel(string label)
    {
        Histogram.PhaseLabel = label ?? "";
    }

    internal string TableText()
    {
        var b = new System.Text.StringBuilder();
        // The header has four tab-separated columns to match the four fields appended per row;
        // rows are joined by '\n' with no trailing newline, so two slices give three lines.
        b.Append("Slice\tx\tVolume fraction\tMass fraction");
        foreach (var row in Slices)
        {
            b.Append('\n').Append(row.IndexText).Append('\t').Append(row.XText)
                .Append('\t').Append(row.VolumeFractionText).Append('\t').Append(row.MassFractionText);
        }
        return b.ToString();
    }

    protected override void ChangedResults()
    {
        // Clearing first keeps rows from an earlier result from mixing with new ones; a null
        // result stops here with an empty table.
        Slices.Clear();
        if (Results is null) return;
        for (var i = 0; i < Results.Slices.Count; i++)
        {
            // Row numbers are 1-based for display, so slice 0 becomes row 1.
            Slices.Add(ResultsCompositionSliceRow.From(i + 1, Results.Slices[i]));
        }
        Histogram.SetResults(Results);
    }

    protected override void ClearResults()
    {
        Slices.Clear();
        Histogram.Clear();
    }

    /// <summary>
    /// The isDark flag is not forwarded; the histogram works out its own theme.
    /// </summary>
    internal override void ChangeTheme(bool isDark)
    {
        Histogram.ChangeTheme();
    }
}

/// <summary>One composition slice position row: index and the three unitless numbers.</summary>
public sealed record ResultsCompositionSliceRow(
    int Index,
    string XText,
    string VolumeFractionText,
    string MassFractionText)
{
    /// <summary>
    /// Redeclaring Index as get-only means a with-expression can't change it, unlike the other
    /// positional members.
    /// </summary>
    public int Index { get; } = Index;

    internal static ResultsCompositionSliceRow From(int index, ResultsCompositionSlice slice)
    {
        // X is formatted with "G6" and both fractions with "F4".
        return new ResultsCompositionSliceRow(
            index,
            Brivirel.Models.Results.ResultsNumberText.Finite(slice.X, "G6"),
            Brivirel.Models.Results.ResultsNumberText.Finite(slice.VolumeFraction, "F4"),
            Brivirel.Models.Results.ResultsNumberText.Finite(slice.MassFraction, "F4"));
    }

    /// <summary>
    /// Invariant culture keeps the index digits the same in any locale for the copied table.
    /// </summary>
    public string IndexText => Index.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
