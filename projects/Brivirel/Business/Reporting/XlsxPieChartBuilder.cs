using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;
using Pelrenia.Reporting;
using Chart = DocumentFormat.OpenXml.Drawing.Charts;

namespace Brivirel.Business.Reporting;

/// <summary>
/// An Excel pie chart. Every slice of a series shares one series formatting, so <c>VaryColors</c>
/// is on: each slice is tinted differently, the way a pie is meant to read. More than one series
/// is allowed, and each one is a complete set of slices.
/// </summary>
public sealed class XlsxPieChartBuilder : IXlsxChartBuilder
{
    /// <summary>
    /// The chart as an Excel pie chart.
    /// </summary>
    public ReportChartKind Kind => ReportChartKind.Pie;

    /// <summary>
    /// A pie chart with every slice of a series sharing one series formatting, but each of them
    /// tinted separately, holding its labels and its values against the sheet's own cells.
    /// </summary>
    /// <param name="part">The chart part to build into.</param>
    /// <param name="chart">The chart to draw.</param>
    /// <param name="ranges">The labels-and-values formulas of one series.</param>
    public void Build(ChartPart part, ReportChart chart, Func<ReportChartSeries, XlsxSeriesRange?> ranges)
    {
        ArgumentNullException.ThrowIfNull(part);
        ArgumentNullException.ThrowIfNull(chart);
        ArgumentNullException.ThrowIfNull(ranges);

        // VaryColors has to stay the first child of the pie chart.
        var pie = new PieChart(new VaryColors { Val = true });

        // Counts appended series only, so Index and Order stay contiguous from zero even when a
        // series is skipped; two series without ranges among four still give 0 and 1.
        var slice = 0u;
        foreach (var series in chart.Series)
        {
            var range = ranges(series);

            // A series with no range is left out entirely; if every series is skipped, the pie
            // holds no series at all.
            if (range is not null)
            {
                pie.Append(new PieChartSeries(
                    new Chart.Index { Val = slice },
                    new Order { Val = slice },
                    XlsxChartXml.SeriesName(series.Name),
                    new DataLabels(
                        new ShowLegendKey { Val = false },
                        new ShowValue { Val = false },
                        new ShowCategoryName { Val = true },
                        new ShowSeriesName { Val = false },
                        new ShowPercent { Val = true },
                        new ShowBubbleSize { Val = false },
                        new Separator("\n"),
                        new ShowLeaderLines { Val = true }),
                    new CategoryAxisData(XlsxChartXml.Strings(range.XFormula, range.Labels)),
                    new Values(XlsxChartXml.Numbers(range.YFormula, range.Y))));

                slice++;
            }
        }

        // The schema expects FirstSliceAngle after every series, so it must be appended once the
        // loop is done. Zero starts the first slice at the top.
        pie.Append(new FirstSliceAngle { Val = 0 });

        part.ChartSpace = XlsxChartXml.Space(chart.Title, new PlotArea(new Layout(), pie), LegendPositionValues.Right);
    }
}
