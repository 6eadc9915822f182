/*
 * Averages the flat-sample spill-over fraction across the chords of a disc-shaped sample, for five
 * beam models. Each method hands CircularSampleMath.AverageOverIlluminatedWidth the flat fraction
 * for a chord length l, plus the chord lengths where that fraction changes form. The average
 * integrates in panels between those kinks, which keeps its quadrature accurate. The chord lengths
 * come from EquatorialGeometry footprints at the same ω, radius and aperture as the flat fraction.
 * d and h are local aliases only.
 */
using Pelrenia.Math;

namespace Pelrenia.Diffractometer;

internal static class CircularIlluminationFraction
{
    public static double LinearRaw(double omegaDeg, double radiusMm, double diameterMm,
                                   double beamAxialWidthMm, double apertureDeg)
    {
        double d = diameterMm, h = beamAxialWidthMm;
        // Only the total approximate footprint R·α/sin ω is a kink for the linear model. Below it
        // the chord is partly lit, and above it the chord is fully lit.
        double b = EquatorialGeometry.IlluminatedApproximateMm(radiusMm, apertureDeg, omegaDeg);
        return CircularSampleMath.AverageOverIlluminatedWidth(
            d, h, [b],
            l => IlluminationFraction.LinearRaw(omegaDeg, radiusMm, l, apertureDeg));
    }

    public static double ExactRaw(double omegaDeg, double radiusMm, double diameterMm,
                                  double beamAxialWidthMm, double apertureDeg)
    {
        double d = diameterMm, h = beamAxialWidthMm;
        // The exact model changes form when the chord is twice the source-side or twice the
        // opposite-side reach. When ω ≤ α/2 the opposite reach is infinite, and the average then
        // drops that break.
        return CircularSampleMath.AverageOverIlluminatedWidth(d, h,
            [SourceChord(radiusMm, apertureDeg, omegaDeg), OppositeChord(radiusMm, apertureDeg, omegaDeg)],
            l => IlluminationFraction.ExactRaw(omegaDeg, radiusMm, l, apertureDeg));
    }

    public static double TrapezoidalRaw(double omegaDeg, double radiusMm, double diameterMm,
                                        double beamAxialWidthMm, double apertureDeg, double penumbraDeg)
    {
        double lo = apertureDeg - penumbraDeg, hi = apertureDeg + penumbraDeg;
        double d = diameterMm, h = beamAxialWidthMm;
        // Kinks sit at both edges of the penumbra ramp, α−p and α+p, and on both sides of the
        // centre, giving four breaks.
        return CircularSampleMath.AverageOverIlluminatedWidth(d, h,
            [SourceChord(radiusMm, lo, omegaDeg), OppositeChord(radiusMm, lo, omegaDeg),
             SourceChord(radiusMm, hi, omegaDeg), OppositeChord(radiusMm, hi, omegaDeg)],
            l => IlluminationFraction.TrapezoidalRaw(omegaDeg, radiusMm, l, apertureDeg, penumbraDeg));
    }

    public static double GaussianRaw(double omegaDeg, double radiusMm, double diameterMm,
                                     double beamAxialWidthMm, double apertureDeg)
    {
        double d = diameterMm, h = beamAxialWidthMm;
        // Breaks at one, two and three times the aperture split the smooth Gaussian tails into
        // panels, so fewer nodes are needed per panel.
        return CircularSampleMath.AverageOverIlluminatedWidth(d, h,
            [SourceChord(radiusMm, apertureDeg, omegaDeg), OppositeChord(radiusMm, apertureDeg, omegaDeg),
             SourceChord(radiusMm, 2 * apertureDeg, omegaDeg), OppositeChord(radiusMm, 2 * apertureDeg, omegaDeg),
             SourceChord(radiusMm, 3 * apertureDeg, omegaDeg), OppositeChord(radiusMm, 3 * apertureDeg, omegaDeg)],
            l => IlluminationFraction.GaussianRaw(omegaDeg, radiusMm, l, apertureDeg));
    }

    public static double ParallelRaw(double omegaDeg, double beamWidthMm,
                                     double diameterMm, double beamAxialWidthMm)
    {
        double d = diameterMm, h = beamAxialWidthMm;
        // The parallel footprint b/sin ω is the single chord length where ParallelRaw stops being
        // capped at 1.
        double b = EquatorialGeometry.IlluminatedParallelMm(beamWidthMm, omegaDeg);
        return CircularSampleMath.AverageOverIlluminatedWidth(d, h, [b],
            l => IlluminationFraction.ParallelRaw(omegaDeg, beamWidthMm, l));
    }

    /// <summary>
    /// Doubled because the footprint reach is measured from the centre, and the break is compared
    /// against a full chord centred on the axis.
    /// </summary>
    private static double SourceChord(double radiusMm, double apertureDeg, double omegaDeg) =>
        2 * EquatorialGeometry.IlluminatedSourceSideMm(radiusMm, apertureDeg, omegaDeg);

    private static double OppositeChord(double radiusMm, double apertureDeg, double omegaDeg) =>
        2 * EquatorialGeometry.IlluminatedOppositeSideMm(radiusMm, apertureDeg, omegaDeg);
}
