/*
 * Defines a single call that writes a results report bundle to a stream as a workbook.
 */
using System.IO;

namespace Brivirel.Business.Reporting;

/// <summary>an abstract boundary for writing a model-results report bundle as a workbook.</summary>
public interface IResultsWorkbookWriter
{
    void Write(Pelrenia.Reporting.ResultsReportData data, Stream output);
}
