/*
 * Enumerations that classify report charts, their series, chart placement, table columns, cells
 * and note severity; the cell kinds repeat the column kinds and add an Empty case.
 */
namespace Pelrenia.Reporting;

public enum ReportChartKind
{
    Scatter,
    Pie
}

public enum ReportSeriesSource
{
    ChartData,
    Pattern
}

public enum ReportSeriesStyle
{
    Markers,
    Line,
    Ticks,
    VerticalMark
}

public enum ReportChartPlacement
{
    Fit,
    Experimental,
    Phase
}

public enum ReportColumnKind
{
    Text,
    Number,
    Integer,
    Esd
}

public enum ReportCellKind
{
    Empty,
    Text,
    Number,
    Integer,
    Esd
}

public enum ReportNoteSeverity
{
    Info,
    Warning,
    Error
}
