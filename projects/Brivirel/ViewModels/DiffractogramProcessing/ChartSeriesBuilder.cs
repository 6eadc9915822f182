/*
 * Turns the selected diffractogram files and the view options into an ordered array of LiveCharts
 * series. Build goes through the data kinds in a fixed sequence: experimental points, denoised,
 * background and corrected, custom background, Kα-stripped, peaks, search-match model, then
 * profile fit. It adds a series only when that kind's visibility or mode flag is set and there is
 * data to draw. The private Has* predicates pick which files contribute, CombinePoints merges
 * their arrays with gap points, and the Create* factories style the result. Colours come from
 * ResolvePalette, and ComputeFlags uses the same predicates to report which kinds of data exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Brivirel.Business.DiffractogramProcessing;
using Brivirel.ViewModels.Chart;
using SkiaSharp;
using ChartLine = LiveChartsCore.SkiaSharpView.LineSeries<LiveChartsCore.Defaults.ObservablePoint>;
using ChartScatter = LiveChartsCore.SkiaSharpView.ScatterSeries<LiveChartsCore.Defaults.ObservablePoint>;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// Builds the main X-ray diffractogram chart series.
/// </summary>
/// <remarks>
/// Series colours follow the data state (denoised / background-subtracted / Kα-stripped / fitted)
/// and are taken from <see cref="ChartPalette"/>.
/// </remarks>
internal static class ChartSeriesBuilder
{
    /// <summary>Packed ARGB → SkiaSharp color.</summary>
    internal static SKColor ToSk(uint argb) => new(argb);

    /// <summary>Resolves the effective palette: the full palette when supplied, else one derived from the experimental color.</summary>
    internal static ChartPalette ResolvePalette(ChartSeriesInput input) =>
        input.Palette ?? ChartPalette.Default with { Observed = (uint)input.ExperimentalColor };

    /// <summary>
    /// Each predicate requires both the state flag and a non-null array, so a flagged file whose
    /// array is null is skipped; Build relies on this when it applies ! to the selected arrays.
    /// </summary>
    private static bool HasDenoised(DiffractogramProcessingFileViewModel f) =>
        f.HasDenoised && f.DenoisedY != null;

    private static bool HasBaseline(DiffractogramProcessingFileViewModel f) =>
        f.HasBackground && f.BackgroundY != null;

    /// <summary>
    /// Corrected data shares the HasBackground flag with the baseline but checks its own array, so
    /// a file may contribute to one series and not the other.
    /// </summary>
    private static bool HasCorrected(DiffractogramProcessingFileViewModel f) =>
        f.HasBackground && f.CorrectedY != null;

    private static bool HasKAlpha1(DiffractogramProcessingFileViewModel f) =>
        f.HasKStripped && f.KAlpha1Y != null;

    private static bool HasKAlpha2(DiffractogramProcessingFileViewModel f) =>
        f.HasKStripped && f.KAlpha2Y != null;

    /// <summary>
    /// Fit predicates also require FitX because fit arrays are plotted against FitX, not the file's
    /// measured X.
    /// </summary>
    private static bool HasFitBackground(DiffractogramProcessingFileViewModel f) =>
        f.HasProfileFit && f.FitX != null && f.FitBackgroundY != null;

    private static bool HasFitCalc(DiffractogramProcessingFileViewModel f) =>
        f.HasProfileFit && f.FitX != null && f.FitYc != null;

    /// <summary>Series flags: whether any selected file carries each kind of optional data.</summary>
    internal static SeriesFlags ComputeFlags(IReadOnlyList<DiffractogramProcessingFileViewModel> selected, int peakCount) =>
        new(
            Denoised: selected.Any(HasDenoised),
            Background: selected.Any(HasBaseline) || selected.Any(HasCorrected),
            KStripped: selected.Any(HasKAlpha1) || selected.Any(HasKAlpha2),
            Peaks: peakCount > 0,
            ProfileFit: selected.Any(HasFitCalc) || selected.Any(HasFitBackground));

    /// <summary>
    /// Builds all diffractogram series for the given input. The order in which series are added
    /// determines their Z-order.
    /// </summary>
    internal static ChartSeriesResult Build(ChartSeriesInput input)
    {
        IReadOnlyList<DiffractogramProcessingFileViewModel> selected = input.Selected;
        SeriesVisibility visibility = input.Visibility;
        List<ISeries> all = [];
        // Resolved once per build, so every series below uses the same palette; with no explicit
        // palette only Observed differs from the default.
        ChartPalette palette = ResolvePalette(input);

        // Experimental scatter — palette colour for a single file, per-file colours for several.
        if (visibility.Experimental && selected.Count == 1)
        {
            // A single dataset tuple means CombinePoints inserts no gap points; the colour is the
            // palette's Observed value rather than the file's own colour.
            all.Add(CreateScatterSeries(
                NoiseLabel("Experimental", [selected[0].Y]),
                [(selected[0].X, selected[0].Y)],
                ToSk(palette.Observed)));
        }
        else if (visibility.Experimental && selected.Count > 1)
        {
            // Several files get one series each, coloured by f.Color, so each file has its own
            // legend entry; the derived series further down instead merge all files into one
            // series.
            foreach (DiffractogramProcessingFileViewModel f in selected)
            {
                all.Add(CreateScatterSeries(
                    NoiseLabel("Experimental, " + f.DisplayName, [f.Y]),
                    [(f.X, f.Y)],
                    f.Color));
            }
        }

        // Datasets are gathered even when the series is hidden; all denoised files share one
        // series, separated by gap points.
        List<(double[] X, double[] Y)> denoisedDatasets = [.. selected.Where(HasDenoised).Select(f => (f.X, f.DenoisedY!))];
        if (visibility.Denoised && denoisedDatasets.Count > 0)
        {
            all.Add(CreateLineSeries(
                NoiseLabel("Denoised", denoisedDatasets.Select(d => d.Y)),
                denoisedDatasets,
                ToSk(palette.SeriesAt(0)),
                2f));
        }

        // Background and corrected datasets are both taken from files that pass the HasBackground
        // flag, each filtered on its own array.
        List<(double[] X, double[] Y)> backgroundDatasets = [.. selected.Where(HasBaseline).Select(f => (f.X, f.BackgroundY!))];
        List<(double[] X, double[] Y)> correctedDatasets = [.. selected.Where(HasCorrected).Select(f => (f.X, f.CorrectedY!))];

        // The baseline title carries no noise suffix, unlike the data series.
        if (visibility.Background && backgroundDatasets.Count > 0)
        {
            all.Add(CreateLineSeries(
                "Background",
                backgroundDatasets,
                ToSk(palette.Background),
                1.5f));
        }

        if (visibility.Corrected && correctedDatasets.Count > 0)
        {
            all.Add(CreateLineSeries(
                NoiseLabel("Background-corrected", correctedDatasets.Select(d => d.Y)),
                correctedDatasets,
                ToSk(palette.SeriesAt(5)),
                2f));
        }

        // Custom-background point series (anchor dots + fitted preview line).
        if (input.ShowCustomBackground && input.CustomBackground.Count > 0)
        {
            // The series owned by the custom-background object is added as it stands, only when
            // its Count is above zero.
            all.Add(input.CustomBackground.ChartSeries);
        }
        // Both fitted arrays must be non-empty; if their lengths differ, CombinePoints keeps only
        // the shorter length. The preview shares the Background colour with the computed baseline.
        if (input.ShowCustomBackground && input.CustomBackground.FitX is { Length: > 0 } fitX
            && input.CustomBackground.FitY is { Length: > 0 } fitY)
        {
            all.Add(CreateLineSeries(
                "Fitted background",
                [(fitX, fitY)],
                ToSk(palette.Background),
                1.6f));
        }

        List<(double[] X, double[] Y)> kAlpha1Datasets = [.. selected.Where(HasKAlpha1).Select(f => (f.X, f.KAlpha1Y!))];
        List<(double[] X, double[] Y)> kAlpha2Datasets = [.. selected.Where(HasKAlpha2).Select(f => (f.X, f.KAlpha2Y!))];

        // Kα1 and Kα2 are gated separately, so either can be shown alone even though both come
        // from HasKStripped files.
        if (visibility.KAlpha1 && kAlpha1Datasets.Count > 0)
        {
            all.Add(CreateLineSeries(
                NoiseLabel("Kα1 stripped", kAlpha1Datasets.Select(d => d.Y)),
                kAlpha1Datasets,
                ToSk(palette.SeriesAt(1)),
                2f));
        }

        // Drawn thinner (1.2) than the stripped Kα1 line (2).
        if (visibility.KAlpha2 && kAlpha2Datasets.Count > 0)
        {
            all.Add(CreateLineSeries(
                NoiseLabel("Kα2 removed", kAlpha2Datasets.Select(d => d.Y)),
                kAlpha2Datasets,
                ToSk(palette.SeriesAt(2)),
                1.2f));
        }

        // Peaks + required-peak markers (the latter only in search-match mode).
        LiveChartsCore.ISeries? peakSeries = null;
        // The peak series is kept aside as well as added, so the result can expose it; it stays
        // null when peaks are hidden or there are none.
        if (visibility.Peaks && input.Peaks.Count > 0)
        {
            peakSeries = input.Peaks.ChartSeries;
            all.Add(peakSeries);
        }
        // Required-peak markers need the Peaks visibility flag, search-match mode and a non-empty
        // collection.
        if (visibility.Peaks && input.SearchMatchMode
            && input.RequiredPeaks is { Count: > 0 } requiredPeaks)
        {
            all.Add(requiredPeaks.ChartSeries);
        }

        // Modeled diffractogram of the chosen search-match phases.
        if (input.SearchMatchMode
            && input.SearchMatchModelX is { Length: > 0 } modelX
            && input.SearchMatchModelY is { Length: > 0 } modelY)
        {
            // Shown whenever search-match mode has non-empty model arrays, with no visibility
            // flag; it uses the Calculated colour, the same as the profile-fit curve.
            all.Add(CreateLineSeries(
                $"Modeled ({input.ChosenPhaseCount} phase(s))",
                [(modelX, modelY)],
                ToSk(palette.Calculated),
                2f));
        }

        List<(double[] X, double[] Y)> fitBgDatasets = [.. selected.Where(HasFitBackground).Select(f => (f.FitX!, f.FitBackgroundY!))];
        // The matching files are kept, not just their arrays, so BuildFitCalcTitle reads χ² from
        // exactly the files that are drawn.
        List<DiffractogramProcessingFileViewModel> fitCalcFiles = [.. selected.Where(HasFitCalc)];
        List<(double[] X, double[] Y)> fitCalcDatasets = [.. fitCalcFiles.Select(f => (f.FitX!, f.FitYc!))];

        // Both fit series share the single ProfileFit visibility flag.
        if (visibility.ProfileFit && fitBgDatasets.Count > 0)
        {
            all.Add(CreateLineSeries(
                "Fit background",
                fitBgDatasets,
                ToSk(palette.SeriesAt(7)),
                1.2f));
        }

        if (visibility.ProfileFit && fitCalcDatasets.Count > 0)
        {
            all.Add(CreateLineSeries(
                BuildFitCalcTitle(fitCalcFiles),
                fitCalcDatasets,
                ToSk(palette.Calculated),
                2f));
        }

        // The array order is the drawing order: later series are drawn over earlier ones.
        return new ChartSeriesResult(all.ToArray(), peakSeries);
    }

    /// <summary>
    /// χ² is a fit-only quality metric surfaced ON the fitted-pattern series: shown for a
    /// single fit as "χ² = …", annotated for several fits as "χ² avg …".
    /// </summary>
    internal static string BuildFitCalcTitle(IReadOnlyList<DiffractogramProcessingFileViewModel> fitFiles)
    {
        // Files whose χ² is NaN are left out; if none remain, the title has no χ² part.
        List<double> chiSamples = [.. fitFiles
            .Where(f => !double.IsNaN(f.FitChi2))
            .Select(f => f.FitChi2)];
        if (chiSamples.Count == 0)
        {
            return "Calculated (fit)";
        }

        // The tolerance is relative, scaled by |first| + 1. For first = 2.5 the allowed gap is
        // 1e-9 × 3.5 = 3.5e-9, so fits that agree within that show "χ² = 2.5" instead of an
        // average.
        const double agreementTolerance = 1e-9;
        double first = chiSamples[0];
        bool allEqual = chiSamples.All(v => Math.Abs(v - first) <= agreementTolerance * (Math.Abs(first) + 1.0));
        // Invariant culture with up to three decimals: 1.23456 becomes "1.235" and 2 becomes "2",
        // regardless of the user's locale.
        string formatted = FormattableString.Invariant($"{(allEqual ? first : chiSamples.Average()):0.###}");
        return allEqual
            ? $"Calculated (fit), χ² = {formatted}"
            : $"Calculated (fit), χ² avg {formatted}";
    }

    /// <summary>Appends the estimated noise percentage to a series label: "Type, noise 12.3%".</summary>
    internal static string NoiseLabel(string type, IEnumerable<double[]> signals)
    {
        // Null and empty arrays are dropped. With none left, the bare type is returned; otherwise
        // the per-signal percentages are averaged, so 10.0 and 14.6 give "noise 12.3%".
        List<double[]> usable = [.. signals.Where(y => y != null && y.Length > 0)];
        return usable.Count == 0
            ? type
            : $"{type}, noise {usable.Average(NoiseEstimator.NoiseToSignalPercent):0.0}%";
    }

    /// <summary>
    /// Concatenates multiple (x, y) datasets into one point list, with an empty (null) point between
    /// datasets so LiveCharts2 breaks the line instead of connecting unrelated segments.
    /// </summary>
    internal static ObservablePoint[] CombinePoints(IReadOnlyList<(double[] X, double[] Y)> datasets)
    {
        // The gap point goes between datasets only, never before the first or after the last:
        // datasets of 3 and 2 points yield 6 points.
        List<ObservablePoint> combined = [];
        for (int d = 0; d < datasets.Count; d++)
        {
            if (d > 0)
            {
                combined.Add(new ObservablePoint(null, null));
            }

            (double[] X, double[] Y) ds = datasets[d];
            // Extra values in the longer array are ignored, so mismatched X/Y lengths never index
            // out of range.
            int n = Math.Min(ds.X.Length, ds.Y.Length);
            for (int i = 0; i < n; i++)
            {
                combined.Add(new ObservablePoint(ds.X[i], ds.Y[i]));
            }
        }

        return [.. combined];
    }

    internal static ISeries CreateScatterSeries(
        string name,
        IReadOnlyList<(double[] X, double[] Y)> datasets,
        SKColor color)
    {
        // Hollow markers of size 7 drawn by stroke only. In both tooltips, SecondaryValue is the x
        // coordinate and PrimaryValue the y.
        ChartScatter scatterSeries = new()
        {
            Name = name,
            XToolTipLabelFormatter = p => ChartTooltipText.Angle(p.Coordinate.SecondaryValue),
            YToolTipLabelFormatter = p => ChartTooltipText.Point(p.Coordinate.SecondaryValue, p.Coordinate.PrimaryValue),
            Values = CombinePoints(datasets),
            GeometrySize = 7,
            Fill = null,
            Stroke = new SolidColorPaint(color, 1.2f),
        };

        return scatterSeries;
    }

    /// <summary>
    /// A scatter series over caller-supplied points with a larger marker: filled with the given
    /// colour and drawn with a semi-transparent dark outline.
    /// </summary>
    internal static ISeries CreateCustomPointSeries(
        string name, IReadOnlyList<ObservablePoint> points, SKColor color)
    {
        // Points are used directly, without CombinePoints, so no gap points are inserted.
        ScatterSeries<ObservablePoint> series = new()
        {
            Name = name,
            XToolTipLabelFormatter = p => ChartTooltipText.Angle(p.Coordinate.SecondaryValue),
            YToolTipLabelFormatter = p => ChartTooltipText.Point(p.Coordinate.SecondaryValue, p.Coordinate.PrimaryValue),
            Values = points,
            GeometrySize = 11,
            Fill = new SolidColorPaint(color),
            Stroke = new SolidColorPaint(new SKColor(0, 0, 0, 160), 1f),
        };

        return series;
    }

    internal static ISeries CreateLineSeries(
        string name,
        IReadOnlyList<(double[] X, double[] Y)> datasets,
        SKColor color,
        float thickness)
    {
        // Merges the datasets with gap points, then hands off to the point-list overload.
        return CreateLineSeries(name, CombinePoints(datasets), color, thickness);
    }

    internal static ISeries CreateLineSeries(
        string name,
        IReadOnlyList<ObservablePoint> points,
        SKColor color,
        float thickness)
    {
        // No markers (size 0 and no geometry paints), straight segments (smoothness 0) and no area
        // fill, so only the stroke of the given thickness is drawn.
        ChartLine lineSeries = new()
        {
            Name = name,
            XToolTipLabelFormatter = p => ChartTooltipText.Angle(p.Coordinate.SecondaryValue),
            YToolTipLabelFormatter = p => ChartTooltipText.Point(p.Coordinate.SecondaryValue, p.Coordinate.PrimaryValue),
            Values = points,
            GeometrySize = 0,
            LineSmoothness = 0,
            Fill = null,
            GeometryStroke = null,
            GeometryFill = null,
            Stroke = new SolidColorPaint(color, thickness),
        };

        return lineSeries;
    }

    /// <summary>
    /// A plain stroked line series without point geometry and a fixed 1.5 px stroke, used for peak
    /// markers. Tooltips carry angle units.
    /// </summary>
    internal static ISeries CreatePeakLineSeries(
        string name, IReadOnlyList<ObservablePoint> points, SKColor color)
    {
        // Styled like CreateLineSeries, except the thickness is fixed at 1.5.
        ChartLine lineSeries = new()
        {
            Name = name,
            XToolTipLabelFormatter = p => ChartTooltipText.Angle(p.Coordinate.SecondaryValue),
            YToolTipLabelFormatter = p => ChartTooltipText.Point(p.Coordinate.SecondaryValue, p.Coordinate.PrimaryValue),
            Values = points,
            GeometrySize = 0,
            LineSmoothness = 0,
            Fill = null,
            GeometryStroke = null,
            GeometryFill = null,
            Stroke = new SolidColorPaint(color, 1.5f),
        };

        return lineSeries;
    }

    /// <summary>
    /// These colours come from ChartPalette.Default, not from the resolved palette, so they ignore
    /// any palette or experimental colour passed in the input. The indices for denoised, Kα1, Kα2,
    /// corrected and fit background match the ones Build passes to SeriesAt.
    /// </summary>
    internal static readonly SKColor ColorDenoised = ToSk(ChartPalette.Default.Series[0]);
    internal static readonly SKColor ColorKAlpha1 = ToSk(ChartPalette.Default.Series[1]);
    internal static readonly SKColor ColorKAlpha2 = ToSk(ChartPalette.Default.Series[2]);
    internal static readonly SKColor ColorPeaks = ToSk(ChartPalette.Default.Series[3]);
    internal static readonly SKColor ColorRequiredPeaks = ToSk(ChartPalette.Default.Series[4]);
    internal static readonly SKColor ColorFitCalc = ToSk(ChartPalette.Default.Calculated);
    internal static readonly SKColor ColorFitBackground = ToSk(ChartPalette.Default.Series[7]);
    internal static readonly SKColor ColorBackground = ToSk(ChartPalette.Default.Background);
    internal static readonly SKColor ColorCorrected = ToSk(ChartPalette.Default.Series[5]);
    internal static readonly SKColor ColorCustomBgPoints = ToSk(ChartPalette.Default.Series[6]);
}
