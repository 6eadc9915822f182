/*
 * Computes Bragg-Brentano focusing-circle quantities from the primary radius, ω and 2θ. That is
 * the circle radius, where the diffracted rays refocus, the defocus against the secondary radius,
 * and arc lengths on the circle taken as radius times twice the inscribed angle.
 */
using BaseLibrary.Math;

namespace Pelrenia.Diffractometer;

internal static class FocusingMath
{
    public static double FocusingCircleRadiusMm(double primaryRadiusMm, double omegaDeg)
        => primaryRadiusMm / (2 * System.Math.Sin(MathMethods.Radians(omegaDeg)));

    public static double DiffractedFocusDistanceMm(double primaryRadiusMm, double omegaDeg, double twoThetaDeg)
    {
        double theta = MathMethods.Radians(omegaDeg);
        // In symmetric geometry ω = θ, so sin(2θ−ω) = sin ω and the focus falls at exactly R.
        return primaryRadiusMm * System.Math.Sin(MathMethods.Radians(twoThetaDeg - omegaDeg)) / System.Math.Sin(theta);
    }

    public static double DefocusMm(double secondaryRadiusMm, double diffractedFocusDistanceMm)
        => secondaryRadiusMm - diffractedFocusDistanceMm;

    public static double SampleToDetectorArcMm(double primaryRadiusMm, double omegaDeg, double twoThetaDeg)
        => 2 * FocusingCircleRadiusMm(primaryRadiusMm, omegaDeg)
             * MathMethods.Radians(twoThetaDeg - omegaDeg);

    public static double SourceToDetectorArcMm(double primaryRadiusMm, double omegaDeg, double twoThetaDeg)
        => 4 * FocusingCircleRadiusMm(primaryRadiusMm, omegaDeg)
             * MathMethods.Radians(twoThetaDeg / 2);
}
