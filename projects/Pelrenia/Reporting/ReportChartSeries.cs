/*
 * Describes one chart series: the X and Y column indexes it plots, its style, and optional
 * settings that default to null, ChartData or zero.
 */
namespace Pelrenia.Reporting;

public sealed record ReportChartSeries(
    string Name,
    int XColumn,
    int YColumn,
    ReportSeriesStyle Style,
    int? RowCount = null,
    ReportSeriesSource Source = ReportSeriesSource.ChartData,
    uint? Argb = null,
    string? Label = null,
    double TickLength = 0);
