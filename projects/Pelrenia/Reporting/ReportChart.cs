/*
 * Describes one chart: its table, series and optional axes; Experimental must equal a pattern's
 * Label for cross-experimental series.
 */
namespace Pelrenia.Reporting;

/// <summary>
/// Both axes default to null and EqualAxes to false when omitted.
/// </summary>
public sealed record ReportChart(
    string Key, ReportChartKind Kind, ReportChartPlacement Placement,
    string Experimental, string Phase, string Title, string Caption,
    ReportTable Data, IReadOnlyList<ReportChartSeries> Series,
    ReportChartAxis X = null, ReportChartAxis Y = null, bool EqualAxes = false);
