/*
 * Builds the list of report charts for a results set, in a fixed order: fit-pattern charts from
 * the shared chart data, then the pie charts of each experimental, then the chart and 3D-image
 * pages of each phase that has data. Each source is turned into a ReportChart whose table stores
 * every series as a pair of adjacent number columns, and whose series refer to those columns by
 * position. Phase pages come from a phase view model: the live one when the request supplies it,
 * otherwise a detached one that is closed once its charts are exported. Snapshots with more than
 * 255 curves plus marks have their same-named curves joined, with NaN gaps that the table writes
 * as empty cells.
 */
using System.Collections.ObjectModel;
using LiveChartsCore.Defaults;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Chart;
using Brivirel.ViewModels.Works;
using Pelrenia.Reporting;
using Pelrenia.Results;
using SkiaSharp;

namespace Brivirel.ViewModels.Results;

/// <summary>
///     Gathers the charts of a results set for a report: the fit pattern of each experimental,
///     its pie charts, and the chart and image pages of each phase. Pages with too many traces
///     merge their curves name by name.
/// </summary>
public sealed class ResultsChartCollector : IResultsChartCollector
{
    /// <summary>
    /// Cancellation is checked only while phases are exported; fit and pie charts are built
    /// synchronously before the first check.
    /// </summary>
    public async Task<IReadOnlyList<ReportChart>> CollectAsync(ResultsChartCollectRequest request, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(request);

        List<ReportChart> charts = [];
        charts.AddRange(FitCharts(request.Chart, request.Results));
        foreach (ResultsExperimental experimental in request.Results.Experimentals ?? [])
        {
            charts.AddRange(PieCharts(experimental));
        }

        foreach (ResultsExperimental experimental in request.Results.Experimentals ?? [])
        foreach (ResultsPhase phase in experimental.Phases ?? [])
        {
            ct.ThrowIfCancellationRequested();
            // A phase is skipped only when DataChart is null or empty and Data3D is also null or
            // empty; either one having entries is enough to export the phase.
            if (phase.DataChart?.Count is not > 0 && phase.Data3D is not { Count: > 0 })
            {
                continue;
            }

            ResultsPhaseViewModel? live = request.LivePhase(phase);
            ResultsPhaseViewModel viewModel = live ?? request.DetachedPhase(phase);
            try
            {
                charts.AddRange(await PhaseChartsAsync(experimental, phase, viewModel, ct));
            }
            finally
            {
                // Only a detached view model, made here, is closed, even when export throws or is
                // cancelled; a live one stays with its owner and is left open.
                if (live is null)
                {
                    viewModel.IsClosing();
                }
            }
        }

        return charts;
    }

    internal static string PatternLabel(
        global::Pelrenia.PelreniaChartData chart, IReadOnlyList<ResultsExperimental> experimentals, int e) =>
        ResultsReportDataBuilder.PatternLabel(chart, experimentals, e);

    /// <summary>
    /// Yields nothing when the chart or its X values are null, otherwise one chart per fitted
    /// experimental. The three pattern series read Y columns 1 to 3 against X column 0 of the
    /// pattern data, while tick series index the table built below.
    /// </summary>
    internal static IEnumerable<ReportChart> FitCharts(
        global::Pelrenia.PelreniaChartData? chart, global::Pelrenia.Results.ResultsMain results)
    {
        if (chart?.X is null)
        {
            yield break;
        }

        FitChartExperimental[] fit = FitChartSeriesBuilder.Build(chart, results);
        IReadOnlyList<ResultsExperimental> experimentals = results.Experimentals
            ?? new ObservableCollection<ResultsExperimental>();
        byte[][] palette = Brivirel.Models.Basic.BrivirelStatic.ChartColorsLight;

        for (int e = 0; e < fit.Length; e++)
        {
            FitChartExperimental experimental = fit[e];
            string pattern = PatternLabel(chart, experimentals, e);
            // The label falls back from the fitted label, when not empty, to the source's label,
            // then to the pattern label.
            string label = experimental.Label.Length > 0 ? experimental.Label : experimental.Source?.Label ?? pattern;
            // The span sets the height of the reflection ticks to 8% of the Y range: Y values from
            // -50 to 950 give a span of 1000 and ticks 80 high.
            double span = YRange(experimental);

            List<ReportChartSeries> series =
            [
                new(
                    "Observed", 0, 1, ReportSeriesStyle.Markers, null, ReportSeriesSource.Pattern,
                    Argb(Brivirel.Models.Basic.BrivirelStatic.DiffractogramExperimentalColorLight)),
                new(
                    "Calculated", 0, 2, ReportSeriesStyle.Line, null, ReportSeriesSource.Pattern,
                    Argb(palette[1])),
                new(
                    "Difference", 0, 3, ReportSeriesStyle.Line, null, ReportSeriesSource.Pattern,
                    Argb(palette[0], 190))
            ];

            List<ReportColumn> columns = new();
            List<IReadOnlyList<double>> columnValues = new();
            for (int p = 0; p < experimental.Phases.Count; p++)
            {
                FitChartPhase phase = experimental.Phases[p];
                List<double> tickX = new();
                List<double> tickY = new();
                // Ticks missing X or Y are dropped from both lists together, so the two columns
                // stay aligned and tickX.Count is the series length.
                foreach (ObservablePoint? point in phase.Ticks)
                {
                    if (point?.X is null || point.Y is null)
                    {
                        continue;
                    }

                    tickX.Add(point.X.Value);
                    tickY.Add(point.Y.Value);
                }

                columns.Add(new ReportColumn($"{phase.Label}: 2θ", "°", ReportColumnKind.Number));
                columns.Add(new ReportColumn($"{phase.Label}: reflection marks", null, ReportColumnKind.Number));
                columnValues.Add(tickX);
                columnValues.Add(tickY);

                // Phase p uses columns 2p and 2p+1, matching the order in which its two columns
                // were added just above.
                series.Add(new ReportChartSeries(
                    phase.Label, 2 * p, 2 * p + 1, ReportSeriesStyle.Ticks, tickX.Count, ReportSeriesSource.ChartData,
                    Argb(ResultsPhaseColors.RgbFor(p, false)), null, 0.08 * span));
            }

            ReportTable table = Table($"{label}: reflection marks", columns, columnValues);
            yield return new ReportChart(
                $"fit:{pattern}", ReportChartKind.Scatter, ReportChartPlacement.Fit, pattern, null,
                label,
                $"Observed, calculated and difference patterns of {label}, with the reflection positions of "
                + "each phase.",
                table, series,
                new ReportChartAxis("2θ (°)"), new ReportChartAxis("Intensity"), false);
        }
    }

    /// <summary>
    /// Each pie is yielded only when it has at least one slice, so an experimental can give zero,
    /// one or two pies.
    /// </summary>
    internal static IEnumerable<ReportChart> PieCharts(ResultsExperimental experimental)
    {
        string label = experimental.Label ?? string.Empty;
        PieSlices phases = ResultsPieChartBuilder.Phases(experimental);
        if (phases.Values.Count > 0)
        {
            yield return Pie(
                $"pie:{label}:phases", label, "Mass percentage of phases",
                $"Mass percentage of the phases of {label}.", "Phase", "Mass percentage", "%", phases);
        }

        PieSlices areas = ResultsPieChartBuilder.Areas(experimental);
        if (areas.Values.Count > 0)
        {
            yield return Pie(
                $"pie:{label}:areas", label, "Percentage of areas",
                $"Areas of the peaks and of the background of {label}.", "Component", "Area", null, areas);
        }
    }

    /// <summary>
    /// Column 0 holds the slice labels and column 1 the values, which the single series points at;
    /// non-finite values become empty cells.
    /// </summary>
    private static ReportChart Pie(
        string key, string experimental, string title, string caption,
        string labelHeader, string valueHeader, string? unit, PieSlices slices)
    {
        List<IReadOnlyList<ReportCell>> rows = new();
        for (int i = 0; i < slices.Values.Count; i++)
        {
            rows.Add([ReportCell.FromText(slices.Labels[i]), Number(slices.Values[i])]);
        }

        ReportTable table = new(
            title,
            [
                new ReportColumn(labelHeader, null, ReportColumnKind.Text),
                new ReportColumn(valueHeader, unit, ReportColumnKind.Number)
            ],
            rows);
        return new ReportChart(
            key, ReportChartKind.Pie, ReportChartPlacement.Experimental, experimental, null, title, caption,
            table,
            [new ReportChartSeries(title, 0, 1, ReportSeriesStyle.Line, null, ReportSeriesSource.ChartData)]);
    }

    /// <summary>
    /// Each chart and image is computed or projected before its snapshot is taken. Images are
    /// exported with equal axes, and the index i in each key tells pages of the same phase apart.
    /// </summary>
    private static async Task<List<ReportChart>> PhaseChartsAsync(
        ResultsExperimental experimental, ResultsPhase phase, ResultsPhaseViewModel viewModel,
        CancellationToken ct)
    {
        string owner = experimental.Label ?? string.Empty;
        string phaseLabel = phase.Label ?? string.Empty;
        List<ReportChart> charts = new();
        for (int i = 0; i < viewModel.ResultsChartVM.Count; i++)
        {
            ct.ThrowIfCancellationRequested();
            ResultsChartViewModel chart = viewModel.ResultsChartVM[i];
            await chart.EnsureComputedAsync();
            charts.Add(FromSnapshot(
                $"phase:{owner}:{phaseLabel}:chart:{i}", owner, phaseLabel, chart.ExportSnapshot(), false));
        }

        for (int i = 0; i < viewModel.Results3DImageVM.Count; i++)
        {
            ct.ThrowIfCancellationRequested();
            Results3DImageViewModel image = viewModel.Results3DImageVM[i];
            await image.EnsureProjectionAsync();
            charts.Add(FromSnapshot(
                $"phase:{owner}:{phaseLabel}:image:{i}", owner, phaseLabel, image.ExportSnapshot(), true));
        }

        return charts;
    }

    internal static ReportChart FromSnapshot(
        string key, string experimental, string phase, ResultsChartSnapshot snapshot, bool equalAxes)
    {
        // Past 255 traces, curves of the same name are joined into one, separated by a gap.
        IReadOnlyList<ResultsChartSnapshotCurve> curves = snapshot.Curves.Count + snapshot.Marks.Count > 255
            ? MergeByName(snapshot.Curves)
            : snapshot.Curves;

        List<ReportColumn> columns = new();
        List<IReadOnlyList<double>> values = new();
        List<ReportChartSeries> series = new();
        // Each series is given the current column count before its two columns are added, so after
        // any merge the k-th curve reads columns 2k and 2k+1, and the marks follow it.
        foreach (ResultsChartSnapshotCurve curve in curves)
        {
            // An unnamed curve takes the Y axis title as its series and column name.
            string name = curve.Name.Length > 0 ? curve.Name : snapshot.YAxisTitle;
            series.Add(new ReportChartSeries(
                name, columns.Count, columns.Count + 1, ReportSeriesStyle.Line, curve.X.Count,
                ReportSeriesSource.ChartData, curve.Argb));
            columns.Add(new ReportColumn($"{name}: {snapshot.XAxisTitle}", null, ReportColumnKind.Number));
            columns.Add(new ReportColumn($"{name}: {snapshot.YAxisTitle}", null, ReportColumnKind.Number));
            values.Add(curve.X);
            values.Add(curve.Y);
        }

        foreach (ResultsChartSnapshotMark mark in snapshot.Marks)
        {
            series.Add(new ReportChartSeries(
                mark.Label, columns.Count, columns.Count + 1, ReportSeriesStyle.VerticalMark, 2,
                ReportSeriesSource.ChartData, null, mark.Label));
            columns.Add(new ReportColumn($"{mark.Label}: {snapshot.XAxisTitle}", null, ReportColumnKind.Number));
            columns.Add(new ReportColumn($"{mark.Label}: {snapshot.YAxisTitle}", null, ReportColumnKind.Number));
            // A mark is drawn as a two-point vertical segment from (X, 0) to (X, Top).
            values.Add(new[] { mark.X, mark.X });
            values.Add(new[] { 0.0, mark.Top });
        }

        string caption = snapshot.Details.Length > 0
            ? $"{snapshot.Title} of {phase} ({snapshot.Details})."
            : $"{snapshot.Title} of {phase}.";
        return new ReportChart(
            key, ReportChartKind.Scatter, ReportChartPlacement.Phase, experimental, phase, snapshot.Title,
            caption,
            Table(snapshot.Title, columns, values), series,
            new ReportChartAxis(snapshot.XAxisTitle, snapshot.XMin, snapshot.XMax),
            new ReportChartAxis(snapshot.YAxisTitle, snapshot.YMin, snapshot.YMax),
            equalAxes);
    }

    /// <summary>
    /// The first curve with a name sets its place and colour; each later curve with that name is
    /// appended to it after a NaN point that breaks the line. Curves A[1,2], B[5], A[3] give A with
    /// X [1,2,NaN,3], then B. Names are compared ordinally, so names differing only in case stay
    /// apart.
    /// </summary>
    internal static IReadOnlyList<ResultsChartSnapshotCurve> MergeByName(
        IReadOnlyList<ResultsChartSnapshotCurve> curves)
    {
        List<ResultsChartSnapshotCurve> merged = new();
        Dictionary<string, int> index = new(StringComparer.Ordinal);
        foreach (ResultsChartSnapshotCurve curve in curves)
        {
            if (!index.TryGetValue(curve.Name, out int at))
            {
                index[curve.Name] = merged.Count;
                // New lists are made so that appending later never changes the snapshot's own
                // lists; the casts below depend on these being List instances.
                merged.Add(new ResultsChartSnapshotCurve(
                    curve.Name, new List<double>(curve.X), new List<double>(curve.Y), curve.Argb));
            }
            else
            {
                List<double> x = (List<double>)merged[at].X;
                List<double> y = (List<double>)merged[at].Y;
                x.Add(double.NaN);
                y.Add(double.NaN);
                x.AddRange(curve.X);
                y.AddRange(curve.Y);
            }
        }

        return merged;
    }

    /// <summary>
    /// Takes the spread of every finite Y value across the observed, calculated and difference
    /// points, and returns 1 when there are none.
    /// </summary>
    private static double YRange(FitChartExperimental experimental)
    {
        double low = double.PositiveInfinity;
        double high = double.NegativeInfinity;
        foreach (ObservablePoint? point in experimental.Observed.Concat(experimental.Calculated)
                                                     .Concat(experimental.Difference))
        {
            if (point?.Y is not { } y || !double.IsFinite(y))
            {
                continue;
            }

            low = Math.Min(low, y);
            high = Math.Max(high, y);
        }

        return double.IsFinite(low) && double.IsFinite(high) ? high - low : 1;
    }

    /// <summary>
    /// Column c is read from values[c], so both lists must be the same length and in the same
    /// order. The row count is the longest column's length, and shorter columns are padded with
    /// empty cells: columns of 3 and 5 values give 5 rows, the first being empty in the last two.
    /// </summary>
    private static ReportTable Table(string title, List<ReportColumn> columns, List<IReadOnlyList<double>> values)
    {
        int rows = values.Count == 0 ? 0 : values.Max(v => v.Count);
        List<IReadOnlyList<ReportCell>> cells = new(rows);
        for (int i = 0; i < rows; i++)
        {
            ReportCell[] row = new ReportCell[columns.Count];
            for (int c = 0; c < columns.Count; c++)
            {
                row[c] = i < values[c].Count ? Number(values[c][i]) : ReportCell.Empty;
            }

            cells.Add(row);
        }

        return new ReportTable(title, columns, cells);
    }

    /// <summary>
    /// NaN gaps from merged curves and any infinities become empty cells rather than numbers.
    /// </summary>
    private static ReportCell Number(double value) =>
        !double.IsFinite(value) ? ReportCell.Empty : ReportCell.FromNumber(value);

    /// <summary>
    /// Packs alpha into the top byte, followed by red, green and blue; rgb must have at least three
    /// bytes. Bytes 0x12, 0x34, 0x56 with alpha 190 (0xBE) give 0xBE123456.
    /// </summary>
    internal static uint Argb(byte[] rgb, byte alpha = 255) =>
        (uint)alpha << 24 | (uint)rgb[0] << 16 | (uint)rgb[1] << 8 | rgb[2];
}
