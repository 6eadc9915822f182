/*
 * Gives each chart kind its own writer, which fills a chart part using ranges resolved by the
 * caller for each series.
 */
using System;
using Pelrenia.Reporting;
using DocumentFormat.OpenXml.Packaging;

namespace Brivirel.Business.Reporting;

/// <summary>
/// Writes a chart of one kind into a workbook chart part.
/// </summary>
public interface IXlsxChartBuilder
{
    /// <summary>
    /// The chart kind that this builder writes.
    /// </summary>
    ReportChartKind Kind { get; }

    /// <param name="ranges">resolves a series to its title, category range formula, and value range formula</param>
    void Build(ChartPart part, ReportChart chart, Func<ReportChartSeries, XlsxSeriesRange> ranges);
}
