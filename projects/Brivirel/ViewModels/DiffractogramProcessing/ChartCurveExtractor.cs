/*
 * Turns visible chart series whose values are ObservablePoint sequences into ChartCurveData,
 * naming blank-named series "Curve".
 */
using System.Collections.Generic;
using System.Linq;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using Brivirel.ViewModels.Chart;

namespace Brivirel.ViewModels.DiffractogramProcessing;

internal static class ChartCurveExtractor
{
    /// <summary>
    /// Hidden series, other value types and points missing X or Y are skipped, so the result can be
    /// empty.
    /// </summary>
    public static IReadOnlyList<ChartCurveData> From(IEnumerable<ISeries> series)
        => [.. series.Where(s => s.IsVisible && s.Values is IEnumerable<ObservablePoint>)
            .Select(s => new ChartCurveData(
                string.IsNullOrWhiteSpace(s.Name) ? "Curve" : s.Name!,
                [.. ((IEnumerable<ObservablePoint>)s.Values!)
                    .Where(p => p.X is not null && p.Y is not null)
                    .Select(p => (p.X!.Value, p.Y!.Value))]))];
}
