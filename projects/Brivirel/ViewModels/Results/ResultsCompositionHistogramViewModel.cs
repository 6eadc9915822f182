using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using ReactiveUI;
using Brivirel.Models.Results;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Chart;
using Pelrenia.Results;
using SkiaSharp;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Histogram of a composition distribution: the volume (or mass) fraction of each zone drawn
/// as bars, with the center's ESD band and the mean composition marked. The x-axis is the
/// distribution's variable.
/// </summary>
public sealed partial class ResultsCompositionHistogramViewModel : ViewModelBase
{
    private readonly IChartPalette? palette;
    private readonly ColumnSeries<ObservablePoint> bars;
    private ResultsCompositionDistribution? results;
    private System.Func<string> workFolder = () => null!;

    [ReactiveUI.SourceGenerators.Reactive]
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "ReactiveUI source generator.")]
    private string selectedFraction = string.Empty;

    public ResultsCompositionHistogramViewModel()
        : this(null)
    {
    }

    internal ResultsCompositionHistogramViewModel(IChartPalette? palette)
    {
        this.palette = palette;
        Fractions = ["Volume fraction", "Mass fraction"];
        bars = new ColumnSeries<ObservablePoint> { Values = System.Array.Empty<ObservablePoint>(), YToolTipLabelFormatter = PointTooltip };
        Series = [bars];
        XAxes = [new Axis { TextSize = 12, NameTextSize = 13 }];
        YAxes = [new Axis { TextSize = 12, NameTextSize = 13, MinLimit = 0 }];
        ChartFocus = new ChartFocusViewModel();
        ChartExport = new ChartExportViewModel(ExportName, ExportCurves, ExportFolder);
        ApplyPalette();
        // WhenAnyValue emits the current (empty) selection at once, which draws the empty chart.
        this.WhenAnyValue(x => x.SelectedFraction).Subscribe(OnFractionChanged);
    }

    public ChartFocusViewModel ChartFocus { get; }

    public ChartExportViewModel ChartExport { get; }

    internal string PhaseLabel { get; set; } = string.Empty;

    /// <summary>
    /// Supplies the export target folder. Called only when the user invokes an export.
    /// </summary>
    internal void SetWorkFolder(System.Func<string>? folder)
    {
        // A null folder source is replaced by a function returning null, so ExportFolder can
        // always be called without a null check on the delegate.
        workFolder = folder ?? (() => null!);
    }

    internal string ExportBaseName()
    {
        // A blank or whitespace-only label falls back to the generic base name.
        if (string.IsNullOrWhiteSpace(PhaseLabel))
        {
            return "composition-distribution";
        }
        char[] invalid = Path.GetInvalidFileNameChars();
        // Invalid file-name characters and whitespace become underscores, so a label such as "Fe
        // O" becomes "Fe_O-composition-distribution".
        return $"{new string(PhaseLabel.Trim().Select(c => invalid.Contains(c) || char.IsWhiteSpace(c) ? '_' : c).ToArray())}-composition-distribution";
    }

    /// <summary>The fractions the user can display.</summary>
    public IReadOnlyList<string> Fractions { get; }

    // Created once; Draw() updates their values in place.
    public new LiveChartsCore.ISeries[] Series { get; }

    public Axis[] XAxes { get; }

    public Axis[] YAxes { get; }

    [ReactiveUI.SourceGenerators.Reactive(SetModifier = ReactiveUI.SourceGenerators.AccessModifier.Private)]
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "ReactiveUI source generator.")]
    private RectangularSection[] sections = [];

    private double barWidth;

    [ReactiveUI.SourceGenerators.Reactive(SetModifier = ReactiveUI.SourceGenerators.AccessModifier.Private)]
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "ReactiveUI source generator.")]
    private bool hasBars;

    // Bar width in x-data units: the center-to-center spacing of this histogram's zones,
    // derived in Draw() — NaN while there are no results.
    private double BarWidth
    {
        set => barWidth = value;
    }

    // Count of palette re-applications (theme switches), for tests. Not UI state.
    internal int ThemeRepaints { get; private set; }

    internal void SetResults(ResultsCompositionDistribution? distribution)
    {
        results = distribution;
        Draw();
    }

    internal void Clear()
    {
        // Clearing goes through SetResults so that the chart is always redrawn to its empty state.
        SetResults(null);
    }

    internal void ChangeTheme()
    {
        ++ThemeRepaints;
        ApplyPalette();
        // Sections are rebuilt rather than recoloured, because each section's paint is created
        // from the palette when it is built.
        DrawSections(); // the center band / mean line use palette colours
    }

    // Hover text: the zone's variable value with both its volume and mass fraction.
    internal string TooltipFor(int index)
    {
        // An out-of-range index or missing results gives empty hover text rather than throwing.
        if (results is null || index < 0 || index >= results.Slices.Count)
        {
            return string.Empty;
        }
        ResultsCompositionSlice slice = results.Slices[index];
        CultureInfo culture = CultureInfo.InvariantCulture;
        return string.Format(
            culture,
            "{0} = {1}\n{2}: {3}\n{4}: {5}",
            AxisXName(results),
            ResultsNumberText.Finite(slice.X, "G6"),
            "Volume fraction",
            ResultsNumberText.Finite(slice.VolumeFraction, "F4"),
            "Mass fraction",
            ResultsNumberText.Finite(slice.MassFraction, "F4"));
    }

    // Export content: one curve per fraction kind.
    internal IReadOnlyList<ChartCurveData> ExportCurves()
    {
        // With no slices the export holds no curves at all, not two empty ones.
        if (results is null || results.Slices.Count == 0)
        {
            return [];
        }
        return
        [
            new ChartCurveData(
                "Volume fraction",
                results.Slices.Select(s => (s.X, s.VolumeFraction)).ToList()),
            new ChartCurveData(
                "Mass fraction",
                results.Slices.Select(s => (s.X, s.MassFraction)).ToList()),
        ];
    }

    private static string AxisXName(ResultsCompositionDistribution distribution)
    {
        // A blank variable name is shown as "x".
        return string.IsNullOrWhiteSpace(distribution.Variable) ? "x" : distribution.Variable!;
    }

    /// <summary>
    /// The selection is matched by its exact text, so any other value, including the initial empty
    /// string, plots volume fractions.
    /// </summary>
    private bool UsesMass => SelectedFraction == "Mass fraction";

    private void Draw()
    {
        Axis xAxis = XAxes[0];
        // The y-axis and series are renamed on every draw because the selected fraction may have
        // changed since the last draw.
        YAxes[0].Name = SelectedFraction;
        bars.Name = SelectedFraction;
        if (results is null || results.Slices.Count == 0)
        {
            bars.Values = System.Array.Empty<ObservablePoint>();
            xAxis.Name = results is null ? string.Empty : AxisXName(results);
            xAxis.MinLimit = null;
            xAxis.MaxLimit = null;
            xAxis.UnitWidth = 1;
            BarWidth = double.NaN;
            HasBars = false;
            DrawSections();
            return;
        }
        IReadOnlyList<ResultsCompositionSlice> slices = results.Slices;
        bool mass = UsesMass;
        ObservablePoint[] points = new ObservablePoint[slices.Count];
        for (int i = 0; i < slices.Count; ++i)
        {
            points[i] = new ObservablePoint(
                slices[i].X,
                mass ? slices[i].MassFraction : slices[i].VolumeFraction);
        }
        // One zone per data point: the zone width is the distance to the neighbour zone (the
        // data's axis range fallback when there is only one).
        double width = slices.Count >= 2
            ? slices[1].X - slices[0].X
            : double.IsFinite(results.XMax - results.XMin) && results.XMax > results.XMin
                ? results.XMax - results.XMin
                : 1;
        // Guards a non-positive or non-finite spacing (for example repeated or descending X
        // values, or an infinite gap) so the axis unit width and limits stay positive and finite.
        if (!double.IsFinite(width) || width <= 0)
        {
            width = 1;
        }
        xAxis.Name = AxisXName(results);
        xAxis.UnitWidth = width;
        // The limits pad half a zone on each side so the first and last bars are drawn whole; with
        // X values 1, 2, 3 and width 1 the axis runs from 0.5 to 3.5.
        xAxis.MinLimit = slices[0].X - width / 2.0;
        xAxis.MaxLimit = slices[^1].X + width / 2.0;
        BarWidth = width;
        bars.Values = points;
        HasBars = true;
        DrawSections();
    }

    // Half-width of the center band: the corrected ESD of the center when present, else its
    // ESD — NaN when the center has no ESD.
    internal static double BandEsd(BaseLibrary.Numbers.NumberESD center)
    {
        // A zero, negative or non-finite corrected ESD falls through to the plain ESD, and a
        // non-positive plain ESD yields NaN, so DrawSections then omits the band.
        if (double.IsFinite(center.ESDCorrected) && center.ESDCorrected > 0)
        {
            return center.ESDCorrected;
        }
        if (double.IsFinite(center.ESD) && center.ESD > 0)
        {
            return center.ESD;
        }
        return double.NaN;
    }

    // Marked features over the bars: a translucent vertical band across the center's ESD
    // range and a dashed vertical line at the mean composition.
    private void DrawSections()
    {
        if (results is null || results.Slices.Count == 0)
        {
            Sections = [];
            return;
        }
        // Without a palette source the default palette is used, so colours are defined even when
        // the parameterless constructor is used.
        ChartPalette pal = palette?.Current ?? ChartPalette.Default;
        List<RectangularSection> sections = [];
        BaseLibrary.Numbers.NumberESD center = results.Center;
        double band = BandEsd(center);
        // The band is added only when both the center value and its half-width are finite; a
        // center of 2.0 with ESD 0.1 shades x from 1.9 to 2.1.
        if (center.HasValue && double.IsFinite(center.Value) && double.IsFinite(band))
        {
            sections.Add(new RectangularSection
            {
                Xi = center.Value - band,
                Xj = center.Value + band,
                Fill = new SolidColorPaint(WithAlpha(pal.Calculated, 64)),
                Tag = "center",
            });
        }
        BaseLibrary.Numbers.NumberESD mean = results.MeanComposition;
        // The mean is drawn as a zero-width section (Xi equal to Xj) with no fill, so only its
        // dashed stroke shows.
        if (mean.HasValue && double.IsFinite(mean.Value))
        {
            sections.Add(new RectangularSection
            {
                Xi = mean.Value,
                Xj = mean.Value,
                Fill = null,
                Stroke = new SolidColorPaint(new SKColor(pal.Calculated))
                {
                    StrokeThickness = 2f,
                    PathEffect = new DashEffect([6f, 4f]),
                },
                Tag = "mean",
            });
        }
        Sections = sections.ToArray();
    }

    private static SKColor WithAlpha(uint argb, byte alpha)
    {
        return new SKColor(argb).WithAlpha(alpha);
    }

    // Recolours the bars, the axis names and labels, and the gridlines from the current palette.
    private void ApplyPalette()
    {
        ChartPalette pal = palette?.Current ?? ChartPalette.Default;
        bars.Fill = new SolidColorPaint(new SKColor(pal.SeriesAt(0)));
        // Bars carry no outline; only the fill colour follows the theme.
        bars.Stroke = null;
        SKColor axisText = new(pal.AxisText);
        SKColor grid = new(pal.Grid);
        foreach (Axis axis in XAxes.Concat(YAxes))
        {
            axis.NamePaint = new SolidColorPaint(axisText);
            axis.LabelsPaint = new SolidColorPaint(axisText);
            axis.SeparatorsPaint = new SolidColorPaint(grid);
        }
    }

    private string PointTooltip(LiveChartsCore.Kernel.ChartPoint<LiveChartsCore.Defaults.ObservablePoint, RoundedRectangleGeometry, LabelGeometry> p)
    {
        return TooltipFor(p.Index);
    }

    private string ExportName()
    {
        return ExportBaseName();
    }

    private string ExportFolder()
    {
        return workFolder();
    }

    private void OnFractionChanged(string fraction)
    {
        Draw();
    }
}
