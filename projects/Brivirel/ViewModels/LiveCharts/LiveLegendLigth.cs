using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.SKCharts;
using SkiaSharp;

namespace Brivirel.ViewModels.LiveCharts;

/// <summary>
/// The diffractogram legend on a light theme: the series dark names.
/// </summary>
public class LiveLegendLigth : SKDefaultLegend
{
    protected override void Initialize(LiveChartsCore.Chart chart)
    {
        chart.View.LegendTextPaint = new SolidColorPaint(new SKColor(30, 30, 30));
        base.Initialize(chart);
    }
}
