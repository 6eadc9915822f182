/*
 * Turns a ReportChart into an Open XML scatter chart and stores it in the given ChartPart. Build
 * asks the ranges callback for each series' cell data, skips series that get none, and appends one
 * styled scatter series per remaining series. While doing so it keeps a single finite minimum and
 * maximum across every x and y value. When equal axes are requested, both axes get that shared
 * range and the plot area is pinned to a fixed square-sided layout; otherwise the layout is left
 * automatic. Two value axes that reference each other by fixed ids complete the plot area, which
 * is wrapped in a chart space with a bottom legend.
 */
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;
using Pelrenia.Reporting;
using Index = DocumentFormat.OpenXml.Drawing.Charts.Index;

namespace Brivirel.Business.Reporting;

/// <summary>
/// <c>c:scatterChart</c>：point = セル値（x / y）。
/// </summary>
public sealed class XlsxScatterChartBuilder : IXlsxChartBuilder
{
    /// <summary>X / Y 軸それぞれの <c>c:axId</c>。</summary>
    private const uint XAxisId = 50010;
    private const uint YAxisId = 50020;

    /// <summary>
    /// xy の等式軸は正方形の plot 箱。
    /// / The square plot box for xy equal axes.
    /// </summary>
    internal const double SquarePlotLeft = 0.14, SquarePlotTop = 0.10, SquarePlotSide = 0.72;


    /// <summary>このビルダーが扱うチャート種別。</summary>
    public ReportChartKind Kind => ReportChartKind.Scatter;

    /// <summary>散布図を構築する。 / Build a scatter chart.</summary>
    public void Build(ChartPart part, ReportChart chart, Func<ReportChartSeries, XlsxSeriesRange?> ranges)
    {
        ArgumentNullException.ThrowIfNull(part);
        ArgumentNullException.ThrowIfNull(chart);
        ArgumentNullException.ThrowIfNull(ranges);

        var c = new ScatterChart(
            new ScatterStyle { Val = ScatterStyleValues.LineMarker },
            new VaryColors { Val = false });

        // Starting at the infinities lets the first finite value replace both bounds; if no finite
        // value is ever seen they stay infinite.
        var lo = double.PositiveInfinity;
        var hi = double.NegativeInfinity;

        // Only series that are actually appended advance this counter, so skipped series leave no
        // gap in idx and order.
        uint index = 0;
        foreach (var series in chart.Series)
        {
            // A null range means the series has no cells to plot, so it is dropped from the chart.
            if (ranges(series) is not { } range)
            {
                continue;
            }

            c.Append(Series(series, range, index++));
            // Both x and y feed the same lo/hi pair because equal axes need one common span.
            Extend(range.X, ref lo, ref hi);
            Extend(range.Y, ref lo, ref hi);
        }

        // These ids must match the ones passed to ValueAxis below, or the series would not bind to
        // the axes.
        c.Append(new AxisId { Val = XAxisId }, new AxisId { Val = YAxisId });

        double? xMin = chart.X?.Min;
        double? xMax = chart.X?.Max;
        double? yMin = chart.Y?.Min;
        double? yMax = chart.Y?.Max;
        if (chart.EqualAxes)
        {
            // An explicit bound replaces the data bound per axis, and then the wider of the two
            // axes wins. For example, with xMin 0, no yMin and data lo -2, shared is -2; with xMax
            // 10, no yMax and data hi 8, top is 10, so both axes run -2..10.
            var shared = Math.Min(xMin ?? lo, yMin ?? lo);
            var top = Math.Max(xMax ?? hi, yMax ?? hi);
            // With no finite data and no bounds, or with all values equal (lo = hi = 3), the
            // per-axis bounds are left as they were.
            if (double.IsFinite(shared) && double.IsFinite(top) && top > shared)
            {
                yMin = xMin = shared;
                yMax = xMax = top;
            }
        }

        // Each axis is given its own id first and then the id of the axis it crosses.
        var plotArea = new PlotArea(
            chart.EqualAxes ? SquareLayout() : new Layout(),
            c,
            XlsxChartXml.ValueAxis(XAxisId, YAxisId, AxisPositionValues.Bottom, chart.X?.Title, xMin, xMax),
            XlsxChartXml.ValueAxis(YAxisId, XAxisId, AxisPositionValues.Left, chart.Y?.Title, yMin, yMax));

        part.ChartSpace = XlsxChartXml.Space(chart.Title, plotArea, LegendPositionValues.Bottom);
    }

    /// <summary>正方形の明示置き位置。 / The explicit square placement for an xy chart with equal axes.</summary>
    private static Layout SquareLayout()
    {
        // Edge mode makes Left and Top absolute fractions of the chart, and the inner target
        // positions the plot box itself rather than the box plus its tick labels. Width and height
        // use the same fraction.
        return new Layout(new ManualLayout(
            new LayoutTarget { Val = LayoutTargetValues.Inner },
            new LeftMode { Val = LayoutModeValues.Edge },
            new TopMode { Val = LayoutModeValues.Edge },
            new Left { Val = SquarePlotLeft },
            new Top { Val = SquarePlotTop },
            new Width { Val = SquarePlotSide },
            new Height { Val = SquarePlotSide }));
    }

    /// <summary>series の種別に応じて marker / line / error bar / label を選ぶ</summary>
    private static ScatterChartSeries Series(ReportChartSeries series, XlsxSeriesRange range, uint index)
    {
        var s = new ScatterChartSeries(
            new Index { Val = index },
            new Order { Val = index },
            XlsxChartXml.SeriesName(series.Name));

        // A style not listed here gets no line, marker or label elements, only the values.
        switch (series.Style)
        {
            case ReportSeriesStyle.Markers:
            {
                // This style shows markers only; a color, when given, paints both the circle fill
                // and its outline.
                s.Append(XlsxChartXml.NoLine());
                var marker = new Marker(new Symbol { Val = MarkerStyleValues.Circle }, new Size { Val = 3 });
                if (series.Argb is { } color)
                {
                    marker.Append(new ChartShapeProperties(
                        XlsxChartXml.Fill(color),
                        new DocumentFormat.OpenXml.Drawing.Outline(XlsxChartXml.Fill(color))));
                }

                s.Append(marker);
                break;
            }
            case ReportSeriesStyle.Line:
                // 12700 EMU is a one-point line width.
                s.Append(XlsxChartXml.Line(series.Argb, 12700), NoMarker());
                break;
            case ReportSeriesStyle.Ticks:
                s.Append(XlsxChartXml.NoLine(), NoMarker());
                // Each point gets an upward error bar of fixed length TickLength in y units with
                // no end cap. When no color is given, it falls back to opaque black.
                s.Append(new ErrorBars(new ErrorDirection { Val = ErrorBarDirectionValues.Y },
                    new ErrorBarType { Val = ErrorBarValues.Plus },
                    new ErrorBarValueType { Val = ErrorValues.FixedValue },
                    new NoEndCap { Val = true },
                    new ErrorBarValue { Val = series.TickLength },
                    XlsxChartXml.Line(series.Argb ?? 0xFF000000U, 12700)));
                break;
            case ReportSeriesStyle.VerticalMark:
                s.Append(XlsxChartXml.Line(series.Argb, 12700), NoMarker());
                // This guard stops Count - 1 from wrapping around in the uint cast when the range
                // is empty.
                if (range.Y.Count > 0)
                {
                    s.Append(TopLabel((uint)(range.Y.Count - 1), series.Label ?? series.Name));
                }

                break;
        }

        // The values are appended last because the series schema requires them after the shape,
        // marker, label and error-bar elements.
        s.Append(
            new XValues(XlsxChartXml.Numbers(range.XFormula, range.X)),
            new YValues(XlsxChartXml.Numbers(range.YFormula, range.Y)),
            new Smooth { Val = false });

        return s;
    }

    /// <summary>線無し series のマーカー。 / The suppressed marker.</summary>
    private static Marker NoMarker() => new(new Symbol { Val = MarkerStyleValues.None });

    /// <summary>最終点の直上に出す系列名ラベル。 / A series name printed above the last point.</summary>
    private static DataLabels TopLabel(uint point, string text)
    {
        // Only the given point gets a label; the group-level flags are all off, so no other point
        // shows one.
        return new DataLabels(
            new DataLabel(
                new Index { Val = point },
                new ChartText(XlsxChartXml.Rich(text)),
                new DataLabelPosition { Val = DataLabelPositionValues.Top },
                new ShowLegendKey { Val = false },
                new ShowValue { Val = false },
                new ShowCategoryName { Val = false },
                new ShowSeriesName { Val = true },
                new ShowPercent { Val = false },
                new ShowBubbleSize { Val = false }),
            new ShowLegendKey { Val = false },
            new ShowValue { Val = false },
            new ShowCategoryName { Val = false },
            new ShowSeriesName { Val = false },
            new ShowPercent { Val = false },
            new ShowBubbleSize { Val = false });
    }

    /// <summary>有限値だけで最小値・最大値を広げる。</summary>
    private static void Extend(IReadOnlyList<double> values, ref double lo, ref double hi)
    {
        foreach (var value in values)
        {
            // NaN and infinite cells are ignored, so they never widen the range.
            if (double.IsFinite(value))
            {
                lo = Math.Min(lo, value);
                hi = Math.Max(hi, value);
            }
        }
    }
}
