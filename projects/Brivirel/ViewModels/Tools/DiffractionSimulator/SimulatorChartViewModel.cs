/*
 * Draws a simulated diffraction pattern on one chart and its change from an earlier pattern on a
 * second chart, both with the same 2θ range. Show fills the current, ghost and difference curves
 * from pattern data, and ShowWindow places a shaded window and a cursor line over the pattern
 * chart. Both methods take the same lock, so a curve update and a window update never interleave.
 * The series, axes and sections are built once in the constructor and then only changed in place.
 */
using System;
using System.Collections.Generic;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Brivirel.ViewModels.Tools.Diffractometer.Charts;
using Pelrenia.SearchMatch;
using SkiaSharp;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

public sealed class SimulatorChartViewModel : Brivirel.ViewModels.Base.ViewModelBase
{
    internal const string CurrentName = "Current";
    internal const string GhostName = "Before the edit";
    internal const string DifferenceName = "Current minus before";

    public SolidColorPaint LegendTextPaint { get; } = new(TextColor);

    private readonly LineSeries<ObservablePoint> current;
    private readonly LineSeries<ObservablePoint> ghost;
    private readonly LineSeries<ObservablePoint> difference;
    private readonly RectangularSection window;
    private readonly RectangularSection cursor;
    /// <summary>
    /// Taken by both Show and ShowWindow around every change to the curves, axes and sections.
    /// </summary>
    private readonly object sync = new();

    public SimulatorChartViewModel()
    {
        ghost = ScanChartSeriesBuilder.Curve(GhostName, GhostColor, 1.8f);
        current = ScanChartSeriesBuilder.Curve(CurrentName, CurrentColor, 1.8f);
        difference = ScanChartSeriesBuilder.Curve(DifferenceName, DifferenceColor, 1.8f);
        // The ghost comes before the current curve in this list, and the constructor builds them
        // in that order.
        PatternSeries = [ghost, current];
        DifferenceSeries = [difference];
        PatternXAxes = [NewAxis("2θ (°)")];
        PatternYAxes = [NewAxis("Intensity (a.u.)")];
        DifferenceXAxes = [NewAxis("2θ (°)")];
        DifferenceYAxes = [NewAxis("Difference (a.u.)")];
        // Starts hidden and stays hidden until ShowWindow gets both ends.
        window = new RectangularSection { Fill = new SolidColorPaint(WindowColor), IsVisible = false };
        // Has a stroke but no fill, so when both edges sit at one angle it shows as a single
        // vertical line.
        cursor = new RectangularSection { Stroke = new SolidColorPaint(CursorColor) { StrokeThickness = 2 }, IsVisible = false };
        PatternSections = [window, cursor];
    }

    public RectangularSection[] PatternSections { get; }

    internal RectangularSection Window => window;

    internal RectangularSection Cursor => cursor;

    internal void ShowWindow(double? startDeg, double? endDeg, double? currentDeg)
    {
        lock (sync)
        {
            window.Xi = startDeg;
            window.Xj = endDeg;
            // A half-known window stays hidden. For example, with start 20 and end null, Xi is
            // still set to 20 but nothing is drawn.
            window.IsVisible = startDeg.HasValue && endDeg.HasValue;
            // Both edges get the same angle, so the section collapses to a line at currentDeg;
            // null hides it.
            cursor.Xi = cursor.Xj = currentDeg;
            cursor.IsVisible = currentDeg.HasValue;
        }
    }

    public IReadOnlyList<ISeries> PatternSeries { get; }

    public IReadOnlyList<ISeries> DifferenceSeries { get; }

    public Axis[] PatternXAxes { get; }

    public Axis[] PatternYAxes { get; }

    public Axis[] DifferenceXAxes { get; }

    public Axis[] DifferenceYAxes { get; }

    internal LineSeries<ObservablePoint> Current => current;

    internal LineSeries<ObservablePoint> Ghost => ghost;

    internal LineSeries<ObservablePoint> Difference => difference;

    internal void Show(SimulatedPattern? pattern, SimulatedPattern? before, double[]? delta)
    {
        // Shows a null pattern or before as an empty curve rather than leaving old points on
        // screen.
        lock (sync) ShowUnderLock(pattern, before, delta);
    }

    private void ShowUnderLock(SimulatedPattern? pattern, SimulatedPattern? before, double[]? delta)
    {
        current.Values = pattern is null
            ? Array.Empty<ObservablePoint>()
            : ScanChartSeriesBuilder.Points(pattern.TwoTheta, pattern.Intensity);
        ghost.Values = before is null
            ? Array.Empty<ObservablePoint>()
            : ScanChartSeriesBuilder.Points(before.TwoTheta, before.Intensity);
        // Without an earlier pattern, the empty ghost is also kept out of the legend.
        ghost.IsVisibleAtLegend = before is not null;
        // A delta is only plotted when it has one value per angle. With 1000 angles and 999
        // deltas, the difference curve is cleared.
        difference.Values = pattern is not null && delta is not null && delta.Length == pattern.TwoTheta.Length
            ? ScanChartSeriesBuilder.Points(pattern.TwoTheta, delta)
            : Array.Empty<ObservablePoint>();

        // The difference panel shares the single scale, which is the point of it.
        double? minimum = pattern is { TwoTheta.Length: > 0 } ? pattern.TwoTheta[0] : null;
        // If the first angle is 5 and the last is 90, both X axes span 5 to 90. A null or empty
        // pattern sets both limits back to null.
        double? maximum = pattern is { TwoTheta.Length: > 0 } ? pattern.TwoTheta[^1] : null;
        DifferenceXAxes[0].MinLimit = PatternXAxes[0].MinLimit = minimum;
        DifferenceXAxes[0].MaxLimit = PatternXAxes[0].MaxLimit = maximum;
    }

    /// <summary>
    /// Every axis on both charts gets the same text, label and grid styling from here.
    /// </summary>
    private static Axis NewAxis(string name) => new()
    {
        Name = name,
        NamePaint = new SolidColorPaint(TextColor),
        LabelsPaint = new SolidColorPaint(TextColor),
        SeparatorsPaint = new SolidColorPaint(GridColor) { StrokeThickness = 1 },
        TextSize = 11,
        NameTextSize = 12,
    };

    private static readonly SKColor TextColor = SKColors.Gray;
    private static readonly SKColor GridColor = new(128, 128, 128, 64);
    private static readonly SKColor CurrentColor = new(30, 136, 229);
    private static readonly SKColor GhostColor = new(158, 158, 158);
    private static readonly SKColor DifferenceColor = new(229, 57, 53);
    /// <summary>
    /// This uses the current curve's hue at alpha 48, so the shaded window stays see-through over
    /// the curves.
    /// </summary>
    private static readonly SKColor WindowColor = new(30, 136, 229, 48);
    private static readonly SKColor CursorColor = new(255, 143, 0);
}
