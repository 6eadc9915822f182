using Pelrenia.Reporting;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Picks the chart the current options request, rasterizes it, and returns the document
/// with its figure section filled — the same document when no chart is requested
/// (Treść raportu – S011; <c>ReportFigureFiller</c> implements it).
/// </summary>
public interface IReportFigureFiller
{
    /// <summary>
    /// Returns the same document, not a copy, when the options request no chart; a failed
    /// rasterization is caught here.
    /// </summary>
    ReportDocument Fill(ReportDocument document, ResultsReportData data);
}
