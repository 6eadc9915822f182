/*
 * Gives the equatorial footprint of a divergent or parallel beam on a flat sample, and the ω at
 * which that footprint overflows a sample of given length. The exact edge rays use the law of
 * sines about the goniometer axis. The linear forms replace sin(α/2) and the split by the
 * small-angle footprint. Each overflow method inverts one footprint formula for ω.
 */
using System;
using BaseLibrary.Math;
using M = System.Math;

namespace Pelrenia.Diffractometer;

internal static class EquatorialGeometry
{
    public static double IlluminatedSourceSideMm(double primaryRadiusMm, double apertureDeg, double omegaDeg)
    {
        double halfApertureRad = MathMethods.Radians(apertureDeg) / 2;
        // For R = 240, α = 1° and ω = 10°: 240·sin 0.5°/sin 10.5° ≈ 11.49 mm.
        return primaryRadiusMm * M.Sin(halfApertureRad) / M.Sin(MathMethods.Radians(omegaDeg) + halfApertureRad);
    }

    public static double IlluminatedOppositeSideMm(double primaryRadiusMm, double apertureDeg, double omegaDeg)
    {
        double halfApertureRad = MathMethods.Radians(apertureDeg) / 2;
        double omegaRad = MathMethods.Radians(omegaDeg);

        // When ω ≤ α/2 the edge ray never meets the surface on that side, so the reach is
        // unbounded.
        if (omegaRad <= halfApertureRad)
            return double.PositiveInfinity;

        // With the same inputs, 240·sin 0.5°/sin 9.5° ≈ 12.69 mm, which is longer than the source
        // side.
        return primaryRadiusMm * M.Sin(halfApertureRad) / M.Sin(omegaRad - halfApertureRad);
    }

    public static double IlluminatedApproximateMm(double primaryRadiusMm, double apertureDeg, double omegaDeg)
        => primaryRadiusMm * MathMethods.Radians(apertureDeg) / M.Sin(MathMethods.Radians(omegaDeg));

    public static double IlluminatedParallelMm(double beamWidthMm, double omegaDeg)
        => beamWidthMm / M.Sin(MathMethods.Radians(omegaDeg));

    public static double OverflowOppositeSideOmegaDeg(double primaryRadiusMm, double apertureDeg, double sampleLengthMm)
    {
        double halfApertureRad = MathMethods.Radians(apertureDeg) / 2;
        // Solves opposite reach = L/2 for ω. When 2R·sin(α/2) > L the argument exceeds 1 and
        // Math.Asin returns NaN.
        return MathMethods.Degrees(halfApertureRad + M.Asin(2 * primaryRadiusMm * M.Sin(halfApertureRad) / sampleLengthMm));
    }

    public static double OverflowBothSidesOmegaDeg(double primaryRadiusMm, double apertureDeg, double sampleLengthMm)
    {
        double halfApertureRad = MathMethods.Radians(apertureDeg) / 2;
        // Solves source-side reach = L/2 for ω. Below this ω both halves run off the sample.
        return MathMethods.Degrees(-halfApertureRad + M.Asin(2 * primaryRadiusMm * M.Sin(halfApertureRad) / sampleLengthMm));
    }

    public static double OverflowLinearOmegaDeg(double primaryRadiusMm, double apertureDeg, double sampleLengthMm)
        => MathMethods.Degrees(M.Asin(primaryRadiusMm * MathMethods.Radians(apertureDeg) / sampleLengthMm));

    public static double OverflowParallelOmegaDeg(double beamWidthMm, double sampleLengthMm)
        => MathMethods.Degrees(M.Asin(beamWidthMm / sampleLengthMm));
}
