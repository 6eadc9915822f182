// Stands in for the TORRERENChartServices library (IChartServices, ChartServices): the colour
// comparison the chart view models use before they repaint a series.
using SkiaSharp;

namespace TORRERENChartServices;

public interface IChartServices
{
    bool IsEqual(SKColor first, SKColor second);

    /// <summary>color holds alpha, red, green, blue in that order.</summary>
    bool IsEqual(byte[]? color, SKColor other);
}

public class ChartServices : IChartServices
{
    public bool IsEqual(SKColor first, SKColor second) => first == second;

    // A missing array or one that is not four bytes long never equals a colour.
    public bool IsEqual(byte[]? color, SKColor other) =>
        color is { Length: 4 } && color[0] == other.Alpha && color[1] == other.Red && color[2] == other.Green && color[3] == other.Blue;
}
