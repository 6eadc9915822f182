/*
 * Holds a chart axis title with optional Min and Max bounds, each null unless given.
 */
namespace Pelrenia.Reporting;

public sealed record ReportChartAxis(
    string Title,
    double? Min = null,
    double? Max = null);
