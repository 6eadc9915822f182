using Pelrenia.Reporting;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// The report chart set the Charts page currently offers — selection and order — so the
/// figure section and its picker come from one list, no gaps (S011). Analysis and
/// correlation charts are live views owned by the analysis VMs; the data chart and the
/// experimental chart live here and in <c>ProfileChartsViewModel</c>, so this contract
/// gathers the three in Charts-page picker order.
/// </summary>
public interface IResultsChartCollector
{
    /// <summary>
    /// The current chart set as report models: analysis and correlation charts
    /// pass through;
    /// the data chart (reflection index) and the experimental chart (residual) arrive
    /// rasterized as PNG, computed through the same renderer as their on-screen views.
    /// Empty when nothing has been interpreted yet.
    /// </summary>
    System.Threading.Tasks.Task<IReadOnlyList<ReportChart>> CollectAsync(ResultsChartCollectRequest request,
        CancellationToken ct);
}
