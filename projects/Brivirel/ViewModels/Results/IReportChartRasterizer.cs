using Pelrenia.Reporting;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Rasterizes the selected report chart for Treść raportu – S011. The model-side filler
/// passes an injectable rasterizer (headless tests fake it; the view injects a
/// LiveCharts2 exporter). Declared here, next to the collector and filler contracts, so
/// the interface override invariant has a single declaration scope even though the UI
/// injection lives in <c>Brivirel.Business.Results</c>.
/// </summary>
public interface IReportChartRasterizer
{
    /// <summary>Encoded PNG of <paramref name="chart"/>; thrown failures are caught by the filler.</summary>
    byte[] Render(ResultsReportData data, ReportChart chart, int widthPx);
}
