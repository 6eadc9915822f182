/*
 * Defines a single operation that builds results report data from a results report input.
 */
namespace Pelrenia.Reporting;

public interface IResultsReportDataBuilder
{
    ResultsReportData Build(ResultsReportInput input);
}
