using BaseLibrary.Math;
using M = System.Math;

namespace Pelrenia.Diffractometer;

internal static class SampleDisplacementMath
{
    public static double OnCircleDeg(double twoThetaDeg, double alongBeamMm, double acrossBeamMm, double radiusMm)
    {
        double twoThetaRad = MathMethods.Radians(twoThetaDeg);
        // This is a first-order shift from sample offsets along and across the beam, scaled by R.
        // Asin gives NaN once the offset passes R.
        return MathMethods.Degrees(M.Asin((alongBeamMm * M.Sin(twoThetaRad) - acrossBeamMm * M.Cos(twoThetaRad)) / radiusMm));
    }

    /// <summary>The same two axes, but for a flat detector that stays put instead of moving around the circle.</summary>
    public static double FlatDetectorDeg(double twoThetaDeg, double alongBeamMm, double acrossBeamMm, double distanceMm)
    {
        double twoThetaRad = MathMethods.Radians(twoThetaDeg);
        // The flat detector stays at distance D. The peak lands where the offset ray meets the
        // plane, and the result is that angle minus 2θ.
        double measured = M.Atan(((distanceMm + alongBeamMm) * M.Tan(twoThetaRad) - acrossBeamMm) / distanceMm);
        return MathMethods.Degrees(measured) - twoThetaDeg;
    }
}
