/*
 * Defines a scan as start, end and step in degrees, and derives the number of sample points from
 * them.
 */
namespace Pelrenia.Diffractometer;
using Math = System.Math;

public sealed record ScanRange
{
    public const int MaxPoints = 1000000;

    public double StartDeg { get; init; } = 5.0;
    public double EndDeg { get; init; } = 120.0;
    public double StepDeg { get; init; } = 0.05;

    /// <summary>
    /// Yields 0 for a non-positive step, an end not above the start, or any NaN. Defaults:
    /// floor(115/0.05 + 1e-9) + 1 = 2301 points; the 1e-9 keeps a quotient that lands just below a
    /// whole number from losing a point.
    /// </summary>
    public int PointCount => StepDeg <= 0.0 || EndDeg <= StartDeg || double.IsNaN(StartDeg + EndDeg + StepDeg)
        ? 0
        : (int)System.Math.Min(System.Math.Floor((EndDeg - StartDeg) / StepDeg + 1e-9) + 1, int.MaxValue);
}
