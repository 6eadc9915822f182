/*
 * Wraps the DiffractionMethods spill-over fractions for ω-based callers, and adds a penumbra width
 * and a parallel-beam fraction. Each wrapper passes 2ω as the 2θ argument, so the results follow
 * the symmetric-reflection form of those functions. The Raw variants are the unnormalised forms
 * that CircularIlluminationFraction averages over chords.
 */
using BaseLibrary.Math;
using Pelrenia.Math;
using M = System.Math;

namespace Pelrenia.Diffractometer;

internal static class IlluminationFraction
{
    public static double Linear(double omegaDeg, double radiusMm, double lengthMm, double apertureDeg)
        => DiffractionMethods.SpillOverLinear(2 * omegaDeg, radiusMm, lengthMm, apertureDeg);

    public static double LinearRaw(double omegaDeg, double radiusMm, double lengthMm, double apertureDeg)
        => DiffractionMethods.SpillOverLinearRaw(2 * omegaDeg, radiusMm, lengthMm, apertureDeg);

    public static double Exact(double omegaDeg, double radiusMm, double lengthMm, double apertureDeg)
        => DiffractionMethods.SpillOverExact(2 * omegaDeg, radiusMm, lengthMm, apertureDeg);

    public static double ExactRaw(double omegaDeg, double radiusMm, double lengthMm, double apertureDeg)
        => DiffractionMethods.SpillOverExactRaw(2 * omegaDeg, radiusMm, lengthMm, apertureDeg);

    public static double Trapezoidal(double omegaDeg, double radiusMm, double lengthMm, double apertureDeg, double penumbraDeg)
        => DiffractionMethods.SpillOverTrapezoidal(2 * omegaDeg, radiusMm, lengthMm, apertureDeg, penumbraDeg);

    public static double TrapezoidalRaw(double omegaDeg, double radiusMm, double lengthMm, double apertureDeg, double penumbraDeg)
        => DiffractionMethods.SpillOverTrapezoidalRaw(2 * omegaDeg, radiusMm, lengthMm, apertureDeg, penumbraDeg);

    public static double Gaussian(double omegaDeg, double radiusMm, double lengthMm, double apertureDeg)
        => DiffractionMethods.SpillOverGaussian(2 * omegaDeg, radiusMm, lengthMm, apertureDeg);

    public static double GaussianRaw(double omegaDeg, double radiusMm, double lengthMm, double apertureDeg)
        => DiffractionMethods.SpillOverGaussianRaw(2 * omegaDeg, radiusMm, lengthMm, apertureDeg);

    public static double PenumbraDeg(double apparentFocusMm, double primaryRadiusMm,
                                     double slitDistanceToAxisMm, double apertureDeg)
    {
        // The source sits at the primary radius, so this is the slit-to-source distance.
        double demagnification = primaryRadiusMm - slitDistanceToAxisMm;
        // If the slit is at or beyond the source distance, no penumbra is given.
        if (demagnification <= 0)
            return 0;
        // For a 0.04 mm focus, R = 240 and a slit at 100 mm: 0.04/140 rad ≈ 0.0164°. The result is
        // capped at the aperture.
        return M.Clamp(MathMethods.Degrees(apparentFocusMm / demagnification), 0, apertureDeg);
    }

    public static double ParallelRaw(double omegaDeg, double beamWidthMm, double lengthMm)
        => M.Min(1, lengthMm * M.Sin(MathMethods.Radians(omegaDeg)) / beamWidthMm);

    public static double Parallel(double omegaDeg, double beamWidthMm, double lengthMm)
        => ParallelRaw(omegaDeg, beamWidthMm, lengthMm) / ParallelRaw(90, beamWidthMm, lengthMm);
}
