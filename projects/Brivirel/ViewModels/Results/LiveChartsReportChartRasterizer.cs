/*
 * Renders one report chart to PNG bytes. Render checks its inputs and derives a text scale and a
 * height from the pixel width. It then builds either pie slices or cartesian series from the
 * report data and hands them to the charts business. Cartesian series become scatter markers,
 * vertical ticks or plain lines, and non-finite values become gaps or are skipped. The static
 * helpers need no charts business, so they can be called on their own.
 */
using System;
using System.Collections.Generic;
using SolteLin;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Pelrenia.Reporting;
using SkiaSharp;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Turns a report chart into LiveCharts series and has the charts business render them to a PNG image.
/// </summary>
public sealed class LiveChartsReportChartRasterizer : IReportChartRasterizer
{
    /// <summary>The charts business: the given one, the registered one, or the default.</summary>
    private readonly IGOSChartsBusiness charts;

    /// <summary>Creates the rasterizer, resolving the charts business from the registry when none is given.</summary>
    public LiveChartsReportChartRasterizer(IGOSChartsBusiness? charts = null)
    {
        // The registry is only asked when no charts business is passed in; if that lookup yields
        // null too, a new TORRERENChartsBusiness is used.
        this.charts = charts
                      ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<IGOSChartsBusiness>()
                      ?? new TORRERENChartsBusiness();
    }

    public byte[] Render(ResultsReportData data, ReportChart chart, int widthPx)
    {
        ArgumentNullException.ThrowIfNull(data);
        ArgumentNullException.ThrowIfNull(chart);
        // Widths under 16 pixels throw before any series is built.
        ArgumentOutOfRangeException.ThrowIfLessThan(widthPx, 16);

        // The scale grows only beyond 860 pixels: 1720 pixels gives 2.0, and any width up to 860
        // stays at 1.0.
        double scale = TextScale(widthPx);
        int heightPx = HeightFor(chart, widthPx);
        // Pie charts put the legend on the right and use no axis titles or limits; every other
        // kind goes the cartesian way with a bottom legend.
        if (chart.Kind == ReportChartKind.Pie)
        {
            return charts.RenderPieChartPng(PieSeries(data, chart), string.Empty,
                                            LegendPosition.Right, widthPx, heightPx, scale);
        }

        // A chart without an X or Y spec gets an empty title and null limits for that axis.
        return charts.RenderCartesianChartPng(
            CartesianSeries(data, chart, (float)scale),
            string.Empty,
            chart.X?.Title ?? string.Empty,
            chart.Y?.Title ?? string.Empty,
            LegendPosition.Bottom,
            widthPx,
            heightPx,
            chart.X?.Min,
            chart.X?.Max,
            chart.Y?.Min,
            chart.Y?.Max,
            scale);
    }

    /// <summary>
    /// Equal-axes charts are square; others are 0.62 of the width, so 1000 pixels wide gives 620
    /// high.
    /// </summary>
    internal static int HeightFor(ReportChart chart, int widthPx) => chart.EqualAxes
        ? widthPx
        : (int)Math.Round(widthPx * 0.62);

    /// <summary>Text and mark sizes are LiveCharts' device-independent units; render resolution supplies pixel density.</summary>
    internal static double TextScale(int widthPx) => Math.Max(1.0, widthPx / 860.0);

    internal static List<ISeries> CartesianSeries(ResultsReportData data, ReportChart chart, float scale)
    {
        List<ISeries> series = [];
        foreach (ReportChartSeries spec in chart.Series)
        {
            (double[] x, double[] y) = ReportChartData.Resolve(data, chart, spec);
            // A series without Argb gets no paint of its own: markers then have a null Fill and
            // lines leave Stroke unset.
            SolidColorPaint? paint = spec.Argb is { } argb ? new SolidColorPaint(new SKColor(argb)) : null;
            // The label is used when present, otherwise the series name.
            string name = spec.Label ?? spec.Name;
            switch (spec.Style)
            {
                case ReportSeriesStyle.Markers:
                    // Markers are 3 units across at scale 1 and 6 at scale 2, with no outline.
                    series.Add(new ScatterSeries<ObservablePoint>
                    {
                        Name = name,
                        Values = Points(x, y),
                        GeometrySize = 3.0f * scale,
                        Fill = paint,
                        Stroke = null
                    });
                    break;
                case ReportSeriesStyle.Ticks:
                    // Ticks are drawn as one line series broken into separate vertical strokes.
                    series.Add(Line(name, TickPoints(x, y, spec.TickLength), paint, scale));
                    break;
                default:
                    series.Add(Line(name, Points(x, y), paint, scale));
                    break;
            }
        }

        return series;
    }

    internal static List<ISeries> PieSeries(ResultsReportData data, ReportChart chart)
    {
        List<ISeries> pieces = [];
        // Only the first series feeds a pie; a chart with no series gives an empty list.
        ReportChartSeries? spec = chart.Series.Count > 0 ? chart.Series[0] : null;
        if (spec is null)
        {
            return pieces;
        }

        string[] labels = ReportChartData.ResolveLabels(data, chart, spec);
        // Each finite Y value becomes its own one-value series, named by the label at the same
        // index; skipped values keep the indices aligned, and a missing label gives an empty name.
        double[] values = ReportChartData.Resolve(data, chart, spec).Y;
        for (int i = 0; i < values.Length; i++)
        {
            if (!double.IsFinite(values[i]))
            {
                continue;
            }

            pieces.Add(new PieSeries<double>
            {
                Name = i < labels.Length ? labels[i] : string.Empty,
                Values = [values[i]]
            });
        }

        return pieces;
    }

    private static LineSeries<ObservablePoint> Line(
        string name, List<ObservablePoint> points, SolidColorPaint? paint, float scale)
    {
        // Lines draw no point geometry, no area fill and straight segments only.
        LineSeries<ObservablePoint> line = new()
        {
            Name = name,
            Values = points,
            GeometrySize = 0,
            GeometryFill = null,
            GeometryStroke = null,
            Fill = null,
            LineSmoothness = 0
        };
        if (paint is not null)
        {
            // The paint object itself is changed to a 1.5-unit stroke scaled like the text, so 3
            // at scale 2.
            paint.StrokeThickness = 1.5f * scale;
            line.Stroke = paint;
        }

        return line;
    }

    internal static List<ObservablePoint> Points(double[] x, double[] y)
    {
        List<ObservablePoint> points = new(x.Length);
        // y must be at least as long as x, since the loop runs over x; a non-finite coordinate
        // gives a point with null coordinates, so the index is kept and the line breaks there.
        for (int i = 0; i < x.Length; i++)
        {
            points.Add(double.IsFinite(x[i]) && double.IsFinite(y[i])
                ? new ObservablePoint(x[i], y[i])
                : new ObservablePoint(null, null));
        }

        return points;
    }

    internal static List<ObservablePoint> TickPoints(double[] x, double[] y, double length)
    {
        // Each tick takes at most three points: a null separator, its base and its top.
        List<ObservablePoint> points = new(x.Length * 3);
        for (int i = 0; i < x.Length; i++)
        {
            if (!double.IsFinite(x[i]) || !double.IsFinite(y[i]))
            {
                continue;
            }

            // Separators go only between ticks, never first. For example, x=[1,2], y=[0,0] and
            // length 0.5 give (1,0), (1,0.5), null, (2,0), (2,0.5).
            if (points.Count > 0)
            {
                points.Add(new ObservablePoint(null, null));
            }

            points.Add(new ObservablePoint(x[i], y[i]));
            points.Add(new ObservablePoint(x[i], y[i] + length));
        }

        return points;
    }
}
