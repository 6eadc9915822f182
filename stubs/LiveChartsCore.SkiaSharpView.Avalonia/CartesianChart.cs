// Stand-in for LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart (the package does not run on Avalonia 12); the
// work is done by its base, LiveChartsGeneratedCode.SourceGenCartesianChart.
namespace LiveChartsCore.SkiaSharpView.Avalonia;

/// <summary>Cartesian chart control.</summary>
public class CartesianChart : LiveChartsGeneratedCode.SourceGenCartesianChart
{
}
