/*
 * Holds a detector geometry as a direct distance, a beam centre in pixels and a tilt with its
 * tilt-plane rotation.
 */
namespace Pelrenia.Diffractometer;

public sealed record Fit2DGeometry
{
    public double DirectDistanceMm { get; init; } = 150.0;

    public double CenterXPx { get; init; }
    public double CenterYPx { get; init; }

    public double TiltDeg { get; init; }
    public double TiltPlaneRotationDeg { get; init; }
}
