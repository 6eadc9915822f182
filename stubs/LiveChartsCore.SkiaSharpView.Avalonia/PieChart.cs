// Stand-in for LiveChartsCore.SkiaSharpView.Avalonia.PieChart (the package does not run on Avalonia 12): the pie
// chart control, drawn by LiveChartsCore.SkiaSharpView's SKPieChart through LiveChartsGeneratedCode.SourceGenChart.
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView.SKCharts;

namespace LiveChartsCore.SkiaSharpView.Avalonia;

/// <summary>Pie chart control: the series given, as slices.</summary>
public class PieChart : LiveChartsGeneratedCode.SourceGenChart, IPieChartView
{
    public PieChartEngine Core => ((SKPieChart)Current).Core;
    public double InitialRotation { get; set; }
    public double MaxAngle { get; set; } = 360;
    public double MinValue { get; set; }
    public double MaxValue { get; set; } = double.NaN;
    public bool IsClockwise { get; set; } = true;

    protected override InMemorySkiaSharpChart Build() => new SKPieChart(this);
}
