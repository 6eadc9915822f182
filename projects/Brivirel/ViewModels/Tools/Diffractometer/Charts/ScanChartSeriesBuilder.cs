namespace Brivirel.ViewModels.Tools.Diffractometer.Charts;

using System;
using System.Collections.Generic;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using SkiaSharp;

/// <summary>
/// Builds the live-chart content of the scanning window's charts, keeping
/// <see cref="ToolChartViewModel"/> down to property plumbing and bringing the
/// styling rules together in one place.
/// </summary>
/// <remarks>
/// A value may be NaN, in which case that sample is a gap in the curve rather
/// than a spike, and the value range is taken over the finite samples only.
/// </remarks>
internal static class ScanChartSeriesBuilder
{
    /// <summary>Width of the scan curve.</summary>
    internal const float CurveThickness = 1.8f;

    /// <summary>Width of the translucent halo under the scan curve.</summary>
    internal const float UnderlayThickness = 5f;

    /// <summary>Width of the guide lines.</summary>
    internal const float GuideThickness = 1.2f;

    /// <summary>
    /// The chart points of a series indexed by 2θ – one point per scan step,
    /// with an unmeasured step (a NaN value) as a gap.
    /// </summary>
    /// <exception cref="ArgumentException">
    /// <paramref name="twoThetaDeg"/> and <paramref name="values"/> disagree in length.
    /// </exception>
    internal static ObservablePoint[] Points(IReadOnlyList<double> twoThetaDeg, IReadOnlyList<double> values)
    {
        ArgumentNullException.ThrowIfNull(twoThetaDeg);
        ArgumentNullException.ThrowIfNull(values);
        // Points are paired by index, so a shorter list on either side would misplace or drop
        // steps.
        if (twoThetaDeg.Count != values.Count)
        {
            throw new ArgumentException("The series must have one value per scan step.", nameof(values));
        }

        ObservablePoint[] points = new ObservablePoint[values.Count];
        for (int i = 0; i < points.Length; i++)
        {
            double value = values[i];
            // A null Y leaves a gap in the line, whereas NaN or an infinity would be a point with
            // no finite position; the 2θ is kept so the step still has its place on the axis.
            points[i] = double.IsFinite(value)
                ? new ObservablePoint(twoThetaDeg[i], value)
                : new ObservablePoint(twoThetaDeg[i], null);
        }

        return points;
    }

    /// <summary>
    /// The finite range of the given series, or <see langword="null"/> when
    /// none of their values is finite.
    /// </summary>
    internal static (double Min, double Max)? Range(IEnumerable<IReadOnlyList<double>> series)
    {
        ArgumentNullException.ThrowIfNull(series);
        double min = double.PositiveInfinity;
        double max = double.NegativeInfinity;
        foreach (IReadOnlyList<double> values in series)
        {
            for (int i = 0; i < values.Count; i++)
            {
                double value = values[i];
                // NaN and both infinities are skipped, so the range rests on finite samples only.
                if (!double.IsFinite(value))
                {
                    continue;
                }

                min = Math.Min(min, value);
                max = Math.Max(max, value);
            }
        }

        // With no finite value, min stays +∞ and max −∞, so min <= max fails and null comes back;
        // a single finite value gives a zero-width range such as (3, 3).
        return min <= max ? (min, max) : null;
    }

    /// <summary>The two points of a vertical guide at <paramref name="x"/>.</summary>
    internal static ObservablePoint[] Vertical(double x, double min, double max) => new ObservablePoint[]
    {
        new ObservablePoint(x, min),
        new ObservablePoint(x, max),
    };

    /// <summary>The two points of a horizontal guide at <paramref name="y"/>.</summary>
    internal static ObservablePoint[] Horizontal(double start, double end, double y) => new ObservablePoint[]
    {
        new ObservablePoint(start, y),
        new ObservablePoint(end, y),
    };

    /// <summary>A scan curve.</summary>
    internal static LineSeries<ObservablePoint> Curve(string name, SKColor color, float thickness = CurveThickness) =>
        Line(name, color, thickness, dashed: false);

    /// <summary>A dashed guide line, shown in the legend unless told otherwise.</summary>
    internal static LineSeries<ObservablePoint> Guide(string name, SKColor color, bool isInLegend = true)
    {
        LineSeries<ObservablePoint> guide = Line(name, color, GuideThickness, dashed: true);
        // The drawing-2θ marker passes false here so it stays out of the legend.
        guide.IsVisibleAtLegend = isInLegend;
        return guide;
    }

    /// <summary>
    /// Geometry size 0 and null geometry paints draw a bare polyline with no point markers;
    /// smoothness 0 keeps straight segments between steps.
    /// </summary>
    private static LineSeries<ObservablePoint> Line(string name, SKColor color, float thickness, bool dashed) => new()
    {
        Name = name,
        Values = [],
        GeometrySize = 0,
        LineSmoothness = 0,
        Fill = null,
        GeometryStroke = null,
        GeometryFill = null,
        Stroke = new SolidColorPaint(color, thickness)
        {
            PathEffect = dashed ? new DashEffect(DashPattern) : null,
        },
    };

    /// <summary>
    /// Dash 6 units, then gap 4, repeated along the stroke.
    /// </summary>
    private static readonly float[] DashPattern = [6f, 4f];
}
