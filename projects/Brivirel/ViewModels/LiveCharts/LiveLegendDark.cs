using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.SKCharts;
using SkiaSharp;

namespace Brivirel.ViewModels.LiveCharts;

/// <summary>
/// The diffractogram legend on a dark theme: the series light names.
/// </summary>
public class LiveLegendDark : SKDefaultLegend
{
    protected override void Initialize(LiveChartsCore.Chart chart)
    {
        chart.View.LegendTextPaint = new SolidColorPaint(new SKColor(230, 230, 230));
        base.Initialize(chart);
    }
}
