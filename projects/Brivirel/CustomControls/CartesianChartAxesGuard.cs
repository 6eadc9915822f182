using System.Linq;
using LiveChartsCore.SkiaSharpView.Avalonia;

namespace Brivirel.CustomControls;

/// <summary>
/// A chart is only updated by hand once both its axis collections are bound and hold an axis;
/// before that LiveCharts has nothing to scale the series against.
/// </summary>
public static class CartesianChartAxesGuard
{
    public static bool HasAxes(CartesianChart chart) =>
        chart.XAxes?.Any() == true && chart.YAxes?.Any() == true;
}
