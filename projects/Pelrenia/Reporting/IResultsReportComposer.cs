/*
 * Defines a single operation that turns results report data into a report document.
 */
namespace Pelrenia.Reporting;

public interface IResultsReportComposer
{
    ReportDocument Compose(ResultsReportData data);
}
