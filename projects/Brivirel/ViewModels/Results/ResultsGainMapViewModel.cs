/*
 * Compares two recorded History runs of one work folder and shows where the complex model fits
 * better than the simple one. SetRuns records the pair and resets every surface, Refresh decides
 * whether Calculate is enabled and why not, and CalculateAsync asks a gain-map service to rebuild
 * both runs under a cancellation source it owns. A finished result goes through Show, which fills
 * the pattern, difference and folded series, the region table, the phase list and the summary.
 * Changes to the selected phase or the 2θ window later redraw through DrawFolded and ApplyWindow.
 * The cts field is shared by Calculate, Stop and SetRuns, and only the request that still owns it
 * clears the busy state.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Linq;
using System.Text;
using BaseLibrary.DependencyInjection;
using ElmeVex;
using EvroMex;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Brivirel.Business.Results;
using Brivirel.Models.Results;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Chart;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Analysis;
using Pelrenia.Runs;
using SkiaSharp;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Where one model gains over another. Two recorded runs of the same work are
/// rebuilt from the History, one with the simple model and one with the
/// complex. Their difference is shown over the measured pattern and as folded
/// residuals at the peak cores.
/// </summary>
public sealed partial class ResultsGainMapViewModel : ViewModelBase
{
    /// <summary>
    /// Service given at construction; when null, Service() looks one up again at each calculation.
    /// </summary>
    private readonly IRunGainMapService? injected;
    private readonly ICopyTextClipboard? textClipboard;
    private readonly IChartPalette palette;
    private readonly ModelGainOptions options;
    private readonly IResultFormatting formatting;
    private readonly LineSeries<ObservablePoint> measured;
    private readonly LineSeries<ObservablePoint> simpleCalc;
    private readonly LineSeries<ObservablePoint> complexCalc;
    private readonly LineSeries<ObservablePoint> difference;
    private readonly LineSeries<ObservablePoint> foldedSimple;
    private readonly LineSeries<ObservablePoint> foldedComplex;
    private readonly LineSeries<ObservablePoint> foldedDifference;

    /// <summary>
    /// The pair the panel currently shows; PairChanged compares a finished request against these
    /// fields to detect that the pair moved on while it ran.
    /// </summary>
    private string? workFolder;
    private int? simpleRun;
    private int? complexRun;
    /// <summary>
    /// Outside reason to disable Calculate, kept only when non-blank; Refresh consults it last,
    /// after the busy and pair checks.
    /// </summary>
    private string? blockedReason;
    /// <summary>
    /// True only when a work folder and both run numbers are set; it does not check that the two
    /// runs differ, Refresh does that separately.
    /// </summary>
    private bool runsAreRecords;
    /// <summary>
    /// Cancellation source of the calculation in flight, null when idle; its identity tells the
    /// current request from a superseded one.
    /// </summary>
    private CancellationTokenSource? cts;
    /// <summary>
    /// Last shown result, kept so DrawFolded can switch phases without recomputing; ClearResult
    /// sets it back to null.
    /// </summary>
    private RunGainMapResult? result;

    /// <summary>
    /// Plain line with no point markers, fill or smoothing; Values start empty and are always
    /// replaced as a whole list, never edited in place.
    /// </summary>
    private static LineSeries<ObservablePoint> Line(string name) => new()
    {
        Name = name,
        Values = [],
        GeometrySize = 0,
        GeometryFill = null,
        GeometryStroke = null,
        Fill = null,
        LineSmoothness = 0,
    };

    internal ResultsGainMapViewModel(
        IRunGainMapService? service, IChartPalette? palette,
        ModelGainOptions? options = null, ICopyTextClipboard? textClipboard = null, IResultFormatting? resultFormatting = null)
    {
        PatternFocus = new ChartFocusViewModel();
        FoldedFocus = new ChartFocusViewModel();
        PatternXAxes = [new Axis { TextSize = 12, NameTextSize = 13, Name = "2θ (°)" }];
        PatternYAxes = [new Axis { TextSize = 12, NameTextSize = 13, Name = "Intensity (counts)" }];
        DifferenceXAxes = [new Axis { TextSize = 12, NameTextSize = 13, Name = "2θ (°)" }];
        DifferenceYAxes = [new Axis { TextSize = 12, NameTextSize = 13, Name = "Complex - simple (σ)" }];
        FoldedXAxes = [new Axis { TextSize = 12, NameTextSize = 13, Name = "Distance to peak (°), sign toward the partner" }];
        FoldedYAxes = [new Axis { TextSize = 12, NameTextSize = 13, Name = "Mean residual (σ)" }];
        RegionRows = [];
        Phases = [];
        Message = string.Empty;
        Summary = string.Empty;
        SummaryTip = $"{IndicatorHelp.Chi2.Short}\r\n{IndicatorHelp.Rwp.Short}";
        FoldedCaption = string.Empty;

        injected = service;
        // Injected formatter first, then the container, then a default instance, so formatting is
        // never null afterwards.
        formatting = resultFormatting
            ?? Locator.ConstantContainer.Resolve<IResultFormatting>()
            ?? new ResultFormatting();
        // May stay null; CopyTableAsync then does nothing.
        this.textClipboard = textClipboard ?? Locator.ConstantContainer.Resolve<ICopyTextClipboard>();
        this.palette = palette ?? Locator.ConstantContainer.Resolve<IChartPalette>();
        // Used only when no options are given; the same options object is passed unchanged to
        // every CompareAsync call.
        this.options = options ?? new ModelGainOptions(0.06, 0.25, 0.04, 0.08, 2);

        measured = Line("Measured");
        simpleCalc = Line("Simple");
        complexCalc = Line("Complex");
        difference = Line("Complex - simple");
        foldedSimple = Line("Simple residual");
        foldedComplex = Line("Complex residual");
        foldedDifference = Line("Complex - simple");

        // These arrays hold the same series objects as the fields, so Show and DrawFolded update
        // the charts by assigning Values, not by rebuilding the arrays.
        PatternSeries = [measured, simpleCalc, complexCalc];
        DifferenceSeries = [difference];
        FoldedSeries = [foldedSimple, foldedComplex, foldedDifference];

        // Runs after the series and axes exist because ApplyPalette strokes the series and paints
        // all six axis arrays.
        ApplyPalette();

        // Name, curves and folder are read through delegates at export time, so an export always
        // takes the current pair and data.
        PatternExport = new ChartExportViewModel(
            () => ExportBaseName("patterns"),
            () => ExportCurves(PatternSeries),
            () => workFolder);
        DifferenceExport = new ChartExportViewModel(
            () => ExportBaseName("difference"),
            () => ExportCurves(DifferenceSeries),
            () => workFolder);
        FoldedExport = new ChartExportViewModel(
            () => ExportBaseName("folded-residual"),
            () => ExportCurves(FoldedSeries),
            () => workFolder);
        // Refresh is the only writer of CanCalculate, so the command's enablement follows its
        // checks.
        var canCalculate = this.WhenAnyValue(x => x.CanCalculate);
        CalculateCommand = ReactiveCommand.CreateFromTask(CalculateAsync, canCalculate);
        StopCommand = ReactiveCommand.Create(Stop, this.WhenAnyValue(x => x.IsBusy));
        CopyTableCommand = ReactiveCommand.CreateFromTask(CopyTableAsync, this.WhenAnyValue(x => x.HasResult));
        // WhenAnyValue emits the current value on subscribe; Skip(1) drops that so only later
        // changes redraw.
        this.WhenAnyValue(x => x.SelectedPhase).Skip(1).Subscribe(_ => DrawFolded());
        this.WhenAnyValue(x => x.WindowMin, x => x.WindowMax).Skip(1).Subscribe(_ => ApplyWindow());

        // The prerequisite names its reason until runs are chosen.
        Message = "The gain map needs two runs from the History. Only a run keeps the model it ran with, so the current result and saved models cannot rebuild the pattern. Pick two runs in Simple and Complex (pin them in the History to list them here).";
    }

    public ChartFocusViewModel PatternFocus { get; }
    public ChartFocusViewModel FoldedFocus { get; }
    public ChartExportViewModel PatternExport { get; }
    public ChartExportViewModel DifferenceExport { get; }
    public ChartExportViewModel FoldedExport { get; }

    /// <summary>
    /// With runs 3 and 7 and chart "patterns" this gives "gain-map-patterns-run3-run7"; with either
    /// run missing it is just "gain-map-patterns". Invariant culture keeps the digits plain.
    /// </summary>
    internal string ExportBaseName(string chart) => simpleRun is int s && complexRun is int c
        ? string.Create(CultureInfo.InvariantCulture, $"gain-map-{chart}-run{s}-run{c}")
        : "gain-map-" + chart;

    /// <summary>
    /// Only line series with at least one point are exported, and within each, points with a
    /// missing X or Y are dropped; an unnamed series exports with an empty name.
    /// </summary>
    internal static IReadOnlyList<ChartCurveData> ExportCurves(ISeries[] series)
        => [.. series.OfType<LineSeries<ObservablePoint>>()
            .Where(s => s.Values is not null && s.Values.Any())
            .Select(s => new ChartCurveData(
                s.Name ?? string.Empty,
                [.. s.Values!.Where(p => p.X is not null && p.Y is not null)
                    .Select(p => (p.X!.Value, p.Y!.Value))]))];

    public ISeries[] PatternSeries { get; }
    public ISeries[] DifferenceSeries { get; }
    public ISeries[] FoldedSeries { get; }

    public Axis[] PatternXAxes { get; }
    public Axis[] PatternYAxes { get; }
    public Axis[] DifferenceXAxes { get; }
    public Axis[] DifferenceYAxes { get; }
    public Axis[] FoldedXAxes { get; }
    public Axis[] FoldedYAxes { get; }

    public ObservableCollection<GainRegionRow> RegionRows { get; }
    public ObservableCollection<string> Phases { get; }

    public ReactiveCommand<Unit, Unit> CalculateCommand { get; }
    public ReactiveCommand<Unit, Unit> StopCommand { get; }
    public ReactiveCommand<Unit, Unit> CopyTableCommand { get; }

    [Reactive] public partial double? WindowMin { get; set; }
    [Reactive] public partial double? WindowMax { get; set; }

    [Reactive] public partial string? SelectedPhase { get; set; }

    [Reactive] public partial string Message { get; private set; }
    [Reactive] public partial bool IsBusy { get; private set; }
    [Reactive] public partial bool HasResult { get; private set; }
    [Reactive] public partial bool CanCalculate { get; private set; }

    [Reactive] public partial string Summary { get; private set; }

    public string SummaryTip { get; }

    [Reactive] public partial string FoldedCaption { get; private set; }

    /// <summary>The work and the two records the panel is shown for; Calculate
    /// rebuilds that pair from the History.</summary>
    internal void SetRuns(string? work, int? simple, int? complex)
    {
        // Same work (ordinal comparison) and same two runs: nothing is reset, so a running
        // calculation and the shown result are kept.
        if (string.Equals(work, workFolder, StringComparison.Ordinal)
            && simple == simpleRun && complex == complexRun)
            return;
        // Cancel leaves cts in place, so the old request's finally block still owns it and clears
        // the busy state; its ShowStopped stays silent because the pair changed.
        cts?.Cancel();
        workFolder = work;
        simpleRun = simple;
        complexRun = complex;
        runsAreRecords = !string.IsNullOrWhiteSpace(work) && simple is not null && complex is not null;
        // Shape-driven reset: changing the pair invalidates the retained
        // result and clears its render surfaces in one place.
        ClearResult();
        // The message explains the state: same run twice, ready to calculate, or no runs picked
        // yet.
        Message = runsAreRecords
            ? (simple == complex
                ? "Simple and Complex are the same run. Pick two different runs."
                : "Calculate rebuilds both runs from the History, one Interpret each, and shows where the complex model gains.")
            : "The gain map needs two runs from the History. Only a run keeps the model it ran with, so the current result and saved models cannot rebuild the pattern. Pick two runs in Simple and Complex (pin them in the History to list them here).";
        Refresh();
    }

    internal void SetBlockedReason(string? reason)
    {
        // A blank reason counts as no reason.
        blockedReason = string.IsNullOrWhiteSpace(reason) ? null : reason;
        Refresh();
    }

    /// <summary>Null when ready; otherwise the reason the button is disabled
    /// (also the tooltip text).</summary>
    [Reactive] public partial string? CalculateDisabledReason { get; private set; }

    private void Refresh()
    {
        // Checks run in priority order and the first failing one names the reason; a busy panel
        // with the same run picked twice reports "A calculation is running.".
        string? reason = null;
        if (IsBusy)
            reason = "A calculation is running.";
        else if (!runsAreRecords)
            reason = "Pick two runs from the History in Simple and Complex.";
        else if (simpleRun == complexRun)
            reason = "Simple and Complex are the same run.";
        else
            reason = blockedReason;
        // CanCalculate is true exactly when no reason was found.
        CalculateDisabledReason = reason;
        CanCalculate = reason is null;
    }

    private void Stop() => cts?.Cancel();

    /// <summary>
    /// Resolution order: injected service, then one from the container, then one built from the
    /// recorder's store and the locator; null when either of those is missing.
    /// </summary>
    private IRunGainMapService? Service()
    {
        if (injected is not null)
            return injected;
        var container = Locator.ConstantContainer;
        if (container.Resolve<IRunGainMapService>() is { } resolved)
            return resolved;
        return container.Resolve<IRunHistoryRecorder>()?.Store is not { } store
               || container.Resolve<IModelGainLocator>() is not { } locator
            ? null
            : new RunGainMapService(store, locator);
    }

    private async Task CalculateAsync()
    {
        // Repeats the enablement checks and copies the pair into locals, so a SetRuns call during
        // the await cannot change what this request compares.
        if (workFolder is not { } work || simpleRun is not { } simple || complexRun is not { } complex
            || simple == complex)
            return;
        // Without a service the panel only reports it; no busy state is entered.
        if (Service() is not { } service)
        {
            Message = "The gain map is not available in this build: the run history service is missing. Compare the columns above.";
            return;
        }

        // From here on this request owns cts; any source left over is disposed first.
        cts?.Dispose();
        var request = new CancellationTokenSource();
        cts = request;
        // Busy then Refresh disables Calculate and, through the IsBusy binding, enables Stop.
        IsBusy = true;
        Refresh();
        Message = "Rebuilding run " + simple.ToString(CultureInfo.InvariantCulture)
                  + " and run " + complex.ToString(CultureInfo.InvariantCulture) + "…";
        try
        {
            var computed = await service.CompareAsync(work, simple, complex, options, request.Token);
            // A result that arrives after a stop or after the pair changed is not shown;
            // ShowStopped decides whether to say anything.
            if (request.IsCancellationRequested || PairChanged(work, simple, complex))
            {
                ShowStopped(request, work, simple, complex);
                return;
            }

            Show(computed);
        }
        catch (OperationCanceledException)
        {
            // Cancellation from the service ends up in the same place as a late successful answer.
            ShowStopped(request, work, simple, complex);
        }
        catch
        {
            // The status line names the failure; rethrow so it still reaches
            // observers.
            Message =
                "The gain map could not be calculated: an unexpected error happened while rebuilding the runs. It was reported; try again, or pick other runs.";
            throw;
        }
        finally
        {
            // Only the request that still owns cts clears the busy state; a
            // rerun that replaced it keeps its own.
            if (ReferenceEquals(cts, request))
            {
                cts = null;
                IsBusy = false;
                Refresh();
            }
            // Every request disposes its own source, even when a newer one replaced it in cts.
            request.Dispose();
        }
    }

    /// <summary>
    /// True when the request's work, simple or complex run differs from the pair now held; work is
    /// compared ordinally.
    /// </summary>
    private bool PairChanged(string work, int simple, int complex) => !(string.Equals(work, workFolder, StringComparison.Ordinal)
                                                                        && simple == simpleRun && complex == complexRun);

    // A stop either reports as a cancelled call or as a successful answer that
    // lost the race with the stop, so both paths go through this one. A
    // superseded request (the pair changed under it) says nothing.
    private void ShowStopped(CancellationTokenSource request, string work, int simple, int complex)
    {
        // Speaks only for the request that still owns cts and whose pair is still shown; a
        // superseded request stays silent.
        if (ReferenceEquals(cts, request) && !PairChanged(work, simple, complex))
            Message = "The calculation was stopped. Calculate again to rebuild the runs.";
    }

    internal void Show(RunGainMapResult computed)
    {
        // Cleared first because rows and phases are appended below, so an earlier result would
        // otherwise pile up.
        ClearResult();
        result = computed;
        // A refused map leaves every curve and the table empty and HasResult false, so Copy stays
        // disabled while result is still kept.
        if (computed.Map.Refusal is { } refusal)
        {
            Message = "The gain map does not apply here: " + refusal.Message;
            return;
        }

        var points = computed.Map.Points;
        measured.Values = [.. points.Select(p => new ObservablePoint(p.X, p.Y))];
        simpleCalc.Values = [.. points.Select(p => new ObservablePoint(p.X, p.YcSimple))];
        complexCalc.Values = [.. points.Select(p => new ObservablePoint(p.X, p.YcComplex))];
        difference.Values = [.. points.Select(p => new ObservablePoint(p.X, p.Difference))];
        // Series are named by run number; runs 3 and 7 give "Run 3", "Run 7" and a difference
        // named "Run 7 - Run 3".
        simpleCalc.Name = "Run " + computed.SimpleRun.ToString(CultureInfo.InvariantCulture);
        complexCalc.Name = "Run " + computed.ComplexRun.ToString(CultureInfo.InvariantCulture);
        difference.Name = complexCalc.Name + " - " + simpleCalc.Name;

        // Each region becomes one table row, its point count formatted by the injected formatting.
        foreach (var region in computed.Map.Regions)
            RegionRows.Add(new GainRegionRow(
                RegionName(region.Kind), region.Points, region.MeanResidualSimple, region.MeanResidualComplex,
                region.Gain, region.GainFraction)
            {
                PointsText = formatting.Count(region.Points)
            });
        foreach (var folded in computed.Map.Folded)
            Phases.Add(folded.Label);

        // Reads like "Run 3: χ² …, Rwp …   Run 7: χ² …, Rwp …", with non-finite values written as
        // "not finite".
        Summary = simpleCalc.Name + ": χ² " + Chi2Text(computed.Chi2Simple)
                  + ", Rwp " + RwpText(computed.Map.RwpSimple)
                  + "   " + complexCalc.Name + ": χ² " + Chi2Text(computed.Chi2Complex)
                  + ", Rwp " + RwpText(computed.Map.RwpComplex);
        HasResult = true;

        // An empty warning list clears the "Rebuilding…" message; otherwise all warnings are
        // joined by spaces.
        Message = computed.Warnings.Count == 0
            ? string.Empty
            : string.Join(" ", computed.Warnings.Select(static w => w.Message));
        // Setting the phase triggers the subscription only when the value changes (null to null
        // when no phase exists does not), so DrawFolded is also called directly.
        SelectedPhase = Phases.FirstOrDefault();
        DrawFolded();
        // Reapplies the current window to the axes now that new data is plotted.
        ApplyWindow();
    }

    private string Chi2Text(double chi2)
        => !double.IsFinite(chi2) ? "not finite" : formatting.Chi2Full(chi2);

    private string RwpText(double rwp)
        => !double.IsFinite(rwp) ? "not finite" : formatting.RFactor(rwp);

    /// <summary>
    /// Any kind other than Core and Between is shown as "Rest".
    /// </summary>
    internal static string RegionName(GainRegionKind kind) => kind switch
    {
        GainRegionKind.Core => "Peak core",
        GainRegionKind.Between => "Between phases",
        _ => "Rest",
    };

    // Every render surface in one place: a changed pair and a fresh result
    // both pass through here, so no surface can survive a swap.
    private void ClearResult()
    {
        result = null;
        HasResult = false;
        Summary = string.Empty;
        FoldedCaption = string.Empty;
        RegionRows.Clear();
        Phases.Clear();
        SelectedPhase = null;
        LineSeries<ObservablePoint>[] curves = [measured, simpleCalc, complexCalc, difference,
            foldedSimple, foldedComplex, foldedDifference];
        foreach (var curve in curves)
            curve.Values = [];
    }

    private void DrawFolded()
    {
        // No result, or no folded entry whose label matches the selected phase ordinally, clears
        // the three folded curves and the caption.
        if (result?.Map.Folded.FirstOrDefault(f => string.Equals(f.Label, SelectedPhase, StringComparison.Ordinal))
            is not { } folded)
        {
            foldedSimple.Values = [];
            foldedComplex.Values = [];
            foldedDifference.Values = [];
            FoldedCaption = string.Empty;
            return;
        }

        foldedSimple.Values = [.. folded.Bins.Select(b => new ObservablePoint(b.U, b.MeanResidualSimple))];
        foldedComplex.Values = [.. folded.Bins.Select(b => new ObservablePoint(b.U, b.MeanResidualComplex))];
        foldedDifference.Values = [.. folded.Bins.Select(b => new ObservablePoint(b.U, b.MeanDifference))];
        // RMS values use three decimals in invariant culture, so 1.23456 shows as "1.235".
        FoldedCaption = folded.Label + ": " + Brivirel.Models.Basic.UiText.Count(folded.ReflectionsUsed.Count, "reflection")
                        + ", axis " + AxisName(folded.Axis) + ". RMS (σ): simple " + folded.RmsSimple.ToString("F3", CultureInfo.InvariantCulture)
                        + ", complex " + folded.RmsComplex.ToString("F3", CultureInfo.InvariantCulture)
                        + ", difference " + folded.RmsDifference.ToString("F3", CultureInfo.InvariantCulture)
                        + ".";
    }

    /// <summary>
    /// Unknown axis codes are shown unchanged.
    /// </summary>
    internal static string AxisName(string axis) => axis switch
    {
        "toward_other_phase" => "toward the other phase",
        "toward_other_composition" => "toward the other end of the composition",
        "two_theta" => "along 2θ",
        "mixed" => "mixed directions",
        _ => axis,
    };

    // One window for both plots of the top row, so their axes read alike.
    private void ApplyWindow()
    {
        var min = WindowMin;
        var max = WindowMax;
        // An equal or inverted window clears both limits; a single bound given alone still
        // applies.
        if (min is double lo && max is double hi && lo >= hi)
            max = min = null;
        // Only the top-row X axes follow the window; the folded plot keeps its own range.
        foreach (var axis in PatternXAxes.Concat(DifferenceXAxes))
        {
            axis.MinLimit = min;
            axis.MaxLimit = max;
        }
    }

    /// <summary>
    /// Does nothing without a clipboard or without rows.
    /// </summary>
    private Task CopyTableAsync()
        => textClipboard is not null && RegionRows.Count > 0
            ? textClipboard.CopyToClipBoard(TableText())
            : Task.CompletedTask;

    /// <summary>
    /// Tab-separated text: one header line, then one line per region row using each row's
    /// preformatted text.
    /// </summary>
    internal string TableText()
    {
        var text = new StringBuilder();
        text.Append(
            "Region\tPoints\tMean residual simple (σ)\tMean residual complex (σ)\tGain\tGain fraction").AppendLine();
        foreach (var row in RegionRows)
            text.Append(row.Region).Append('\t')
                .Append(row.PointsText).Append('\t')
                .Append(row.MeanResidualSimpleText).Append('\t')
                .Append(row.MeanResidualComplexText).Append('\t')
                .Append(row.GainText).Append('\t')
                .Append(row.GainFractionText).AppendLine();
        return text.ToString();
    }

    /// <summary>Re-stroke on a theme change; the result survives untouched.</summary>
    internal int ThemeRepaints { get; private set; }

    internal void ChangeTheme()
    {
        // Counts repaints; the result, series values and window are left as they are.
        ThemeRepaints++;
        ApplyPalette();
    }

    private void ApplyPalette()
    {
        // Falls back to the default palette when no palette service is present.
        var p = palette?.Current ?? ChartPalette.Default;
        Stroke(measured, p.Observed);
        Stroke(simpleCalc, p.Calculated);
        // The complex model takes the fourth series colour in both the pattern and the folded
        // plot, so each model keeps one colour across charts.
        Stroke(complexCalc, p.SeriesAt(3));
        Stroke(difference, p.Difference);
        Stroke(foldedSimple, p.Calculated);
        Stroke(foldedComplex, p.SeriesAt(3));
        Stroke(foldedDifference, p.Difference);
        var text = new SKColor(p.AxisText);
        var grid = new SKColor(p.Grid);
        foreach (var axis in PatternXAxes.Concat(PatternYAxes).Concat(DifferenceXAxes).Concat(DifferenceYAxes)
                     .Concat(FoldedXAxes).Concat(FoldedYAxes))
        {
            // Each axis gets its own new paint objects for name, labels and grid separators.
            axis.NamePaint = new SolidColorPaint(text);
            axis.LabelsPaint = new SolidColorPaint(text);
            axis.SeparatorsPaint = new SolidColorPaint(grid);
        }
    }

    /// <summary>
    /// Every series is drawn with the same 1.5 stroke thickness; only the colour differs.
    /// </summary>
    private static void Stroke(LineSeries<ObservablePoint> series, uint color)
        => series.Stroke = new SolidColorPaint(new SKColor(color)) { StrokeThickness = 1.5f };
}
