/*
 * Gives 2θ peak-position offsets in degrees for sample height displacement, absorption
 * transparency, thin samples and flat-specimen curvature. The transparency and flat-specimen
 * shifts come out negative. Finite thickness scales the infinite-thickness transparency by a
 * truncated-exponential mean.
 */
using BaseLibrary.Math;
using Pelrenia.Math;
using M = System.Math;

namespace Pelrenia.Diffractometer;

internal static class PeakShiftMath
{
    public static double DisplacementDeg(double twoThetaDeg, double heightDisplacementMm, double radiusMm)
        => DiffractionMethods.Displacement(twoThetaDeg, heightDisplacementMm / radiusMm);

    /// <summary>
    /// This is the infinite-thickness shift sin 2θ/(2μR), in radians.
    /// </summary>
    public static double TransparencyDeltaRad(double twoThetaDeg, double muPerMm, double radiusMm)
        => M.Sin(MathMethods.Radians(twoThetaDeg)) / (2 * muPerMm * radiusMm);

    public static double TransparencyDeg(double twoThetaDeg, double muPerMm, double radiusMm, double? thicknessMm)
    {
        double deltaRad = TransparencyDeltaRad(twoThetaDeg, muPerMm, radiusMm);
        if (thicknessMm is not { } t)
            return -MathMethods.Degrees(deltaRad);
        // For a finite thickness, this is the in-and-out path through the full thickness in decay
        // lengths, 2μt/sin θ.
        double muT = 2 * muPerMm * t / M.Sin(MathMethods.Radians(twoThetaDeg / 2));
        return -MathMethods.Degrees(deltaRad * TruncatedExponential.MeanInDecayLengths(muT));
    }

    public static double ThinSampleDeg(double twoThetaDeg, double thicknessMm, double radiusMm)
        => -MathMethods.Degrees(thicknessMm * M.Cos(MathMethods.Radians(twoThetaDeg / 2)) / radiusMm);

    public static double FlatSpecimenLimitDeg(double twoThetaDeg, double apertureDeg, double radiusMm, double sampleLengthMm)
    {
        double halfApertureRad = MathMethods.Radians(apertureDeg);
        double halfTwoTheta = MathMethods.Radians(twoThetaDeg / 2);
        // This takes the footprint α·R/sin θ, caps it at the sample length, and divides by 2R.
        double effectiveHalfLength = M.Min(halfApertureRad * radiusMm / M.Sin(halfTwoTheta), sampleLengthMm) / (2 * radiusMm);
        // For α = 1°, R = 240, 2θ = 30° and L = 20: the footprint is 16.18 mm, 16.18/480 = 0.0337,
        // and the shift is −0.0337²·sin 30° ≈ −0.0326°.
        return -MathMethods.Degrees(effectiveHalfLength * effectiveHalfLength * M.Sin(2 * halfTwoTheta));
    }

    public static double FlatSpecimenDeg(double twoThetaDeg, double apertureDeg, double radiusMm, double sampleLengthMm)
        => FlatSpecimenLimitDeg(twoThetaDeg, apertureDeg, radiusMm, sampleLengthMm) / 3;
}
