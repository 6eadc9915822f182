namespace Brivirel.ViewModels.Tools.Diffractometer.Charts;

using System;
using System.Collections.Generic;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using SkiaSharp;
using global::Pelrenia.Diffractometer;

/// <summary>
/// The view model behind one chart of the scanning window: a LiveCharts chart
/// with the scan curves, the vertical marker of the drawing's 2θ and the guide
/// lines.
/// </summary>
/// <remarks>
/// The axes are fixed at the chart's creation. The labels carry the text
/// colors directly.
/// </remarks>
public sealed partial class ToolChartViewModel : ViewModelBase
{
    /// <summary>Name of the 2θ axis.</summary>
    internal const string TwoThetaAxisName = "2θ (°)";

    /// <summary>Name of the vertical drawing-2θ marker.</summary>
    internal const string MarkerName = "2θ of the drawing";

    /// <summary>Margin of a degenerate value range, as a fraction of its magnitude.</summary>
    internal const double AxisMarginFraction = 0.05;

    private static readonly SKColor TextColor = SKColors.Gray;
    private static readonly SKColor GridColor = new(128, 128, 128, 64);
    /// <summary>
    /// Opaque mid gray, distinct from the translucent grid color.
    /// </summary>
    private static readonly SKColor MarkerColor = new(0x9E, 0x9E, 0x9E);

    private readonly List<ISeries> series = [];
    private readonly List<Curve> curves = [];
    private readonly LineSeries<ObservablePoint> marker;

    /// <summary>
    /// NaN until ShowTwoTheta is called, which keeps the marker empty at first.
    /// </summary>
    private double twoThetaDeg = double.NaN;

    /// <summary>The text paint of the legend.</summary>
    public SolidColorPaint LegendTextPaint { get; } = new(TextColor);

    internal ToolChartViewModel(string title, string valueAxisName)
    {
        Title = title;
        XAxes = [NewAxis(TwoThetaAxisName)];
        YAxes = [NewAxis(valueAxisName)];
        marker = ScanChartSeriesBuilder.Guide(MarkerName, MarkerColor, isInLegend: false);
        // The marker is added before any curve, so it is always the first entry of Series.
        series.Add(marker);
    }

    /// <summary>The chart title.</summary>
    [Reactive]
    public partial string Title { get; internal set; }

    /// <summary>Whether the chart is shown.</summary>
    [Reactive]
    public partial bool IsVisible { get; private set; }

    /// <summary>The chart content.</summary>
    public IReadOnlyList<ISeries> Series => series;

    /// <summary>The horizontal axes – fixed at the chart's creation.</summary>
    public Axis[] XAxes { get; }

    /// <summary>The vertical axes – fixed at the chart's creation.</summary>
    public Axis[] YAxes { get; }

    /// <summary>The current finite value range of the curves.</summary>
    internal (double Min, double Max)? ValueRange { get; private set; }
    /// <summary>
    /// The first and last 2θ of the scan; VerticalAt draws the marker only inside it, bounds
    /// included.
    /// </summary>
    internal (double From, double To)? Span { get; private set; }

    /// <summary>The vertical drawing-2θ marker of this chart.</summary>
    internal LineSeries<ObservablePoint> Marker => marker;

    /// <summary>Adds a scan curve.</summary>
    internal LineSeries<ObservablePoint> AddCurve(
        string name,
        SKColor color,
        Func<DiffractometerScanResult, double[]> values,
        float thickness = ScanChartSeriesBuilder.CurveThickness)
    {
        ArgumentNullException.ThrowIfNull(values);
        LineSeries<ObservablePoint> curve = ScanChartSeriesBuilder.Curve(name, color, thickness);
        // The selector is stored next to its series so each curve's values can be pulled from a
        // scan result later.
        curves.Add(new Curve(curve, values));
        series.Add(curve);
        return curve;
    }

    /// <summary>Adds a guide line.</summary>
    internal LineSeries<ObservablePoint> AddGuide(string name, SKColor color)
    {
        LineSeries<ObservablePoint> guide = ScanChartSeriesBuilder.Guide(name, color);
        series.Add(guide);
        return guide;
    }

    /// <summary>
    /// Draws the curves of a scan when <paramref name="isShown"/>, hides the chart otherwise. The value
    /// axis covers the finite values of the curves and <paramref name="include"/> (a guide's value), widened
    /// when flat; the marker follows the new ranges.
    /// </summary>
    internal void Show(DiffractometerScanResult result, bool isShown = true, double? include = null)
    {
        ArgumentNullException.ThrowIfNull(result);
        IsVisible = isShown;
        if (!isShown)
        {
            return;
        }

        List<IReadOnlyList<double>> values = [];
        foreach (Curve curve in curves)
        {
            double[] curveValues = curve.Values(result);
            values.Add(curveValues);
            curve.Series.Values = ScanChartSeriesBuilder.Points(result.TwoThetaDeg, curveValues);
        }

        if (include is { } value)
        {
            values.Add([value]);
        }

        ValueRange = Widen(ScanChartSeriesBuilder.Range(values));
        Span = result.TwoThetaDeg.Length > 0 ? (result.TwoThetaDeg[0], result.TwoThetaDeg[^1]) : null;
        YAxes[0].MinLimit = ValueRange?.Min;
        YAxes[0].MaxLimit = ValueRange?.Max;
        RefreshMarker();
    }

    /// <summary>
    /// Shows the drawing's 2θ – NaN when none is shown, so the marker is not
    /// drawn.
    /// </summary>
    internal void ShowTwoTheta(double value)
    {
        // The value is kept so the marker can be rebuilt later from the stored 2θ.
        twoThetaDeg = value;
        RefreshMarker();
    }

    /// <summary>The vertical guide at 2θ when it lies in the scan span, none otherwise.</summary>
    internal ObservablePoint[] VerticalAt(double twoTheta)
    {
        // The marker needs both a value range for its height and a span for its position; the
        // negated test also turns a NaN 2θ away, since every comparison with NaN is false.
        if (ValueRange is not var (min, max) || Span is not var (first, last) || !(twoTheta >= first && twoTheta <= last))
        {
            // An empty set of values leaves the marker series with nothing to draw instead of a
            // point out of view.
            return [];
        }

        return ScanChartSeriesBuilder.Vertical(twoTheta, min, max);
    }

    /// <summary>
    /// Reading the current ranges each time keeps the marker at the latest bounds whenever they
    /// change.
    /// </summary>
    private void RefreshMarker() => marker.Values = VerticalAt(twoThetaDeg);

    /// <summary>
    /// Inflates a degenerate value range (a flat one, or one around 0) so that
    /// the value axis has a margin above and under it. The inflation is
    /// proportional to the magnitude of the range's upper end, or 1 when that
    /// is zero.
    /// </summary>
    private static (double Min, double Max)? Widen((double Min, double Max)? range)
    {
        // The tolerance scales with the upper end, but never below 1e-12 absolute: for max = 1000,
        // ranges narrower than 1e-9 count as flat.
        if (range is not var (min, max) || max - min > 1e-12 * Math.Max(1d, Math.Abs(max)))
        {
            return range;
        }

        // For a flat range at 20 the margin is 1, giving (19, 21); a flat range at 0 gets (−1, 1),
        // since a margin proportional to 0 would leave it flat.
        double margin = max != 0 ? Math.Abs(max) * AxisMarginFraction : 1d;
        return (min - margin, max + margin);
    }

    private static Axis NewAxis(string name) => new()
    {
        Name = name,
        NamePaint = new SolidColorPaint(TextColor),
        LabelsPaint = new SolidColorPaint(TextColor),
        SeparatorsPaint = new SolidColorPaint(GridColor) { StrokeThickness = 1 },
        TextSize = 11,
        NameTextSize = 12,
    };

    private sealed record Curve(LineSeries<ObservablePoint> Series, Func<DiffractometerScanResult, double[]> Values);
}
