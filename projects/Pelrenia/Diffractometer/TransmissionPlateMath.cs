/*
 * Computes absorption, the optimal μt, direct-beam transmission and footprint fractions for a
 * transmission plate at ω, with paths scaled by the sines of the incident and exit angles.
 * RelativeToOptimum calls OptimalMuT and AbsorptionFactor, and divides μt·A at the given μt by the
 * same product at the optimum.
 */
using BaseLibrary.Math;
using M = System.Math;

namespace Pelrenia.Diffractometer;

/// <summary>
/// Absorption of a plate whose incident and exit legs leave it at different angles to its faces.
/// </summary>
internal static class TransmissionPlateMath
{
    /// <returns>ω in degrees, the symmetric reflection ω = 90° − 2θ/2.</returns>
    public static double SymmetricOmegaDeg(double twoThetaDeg)
        => 90 - twoThetaDeg / 2;

    /// <summary>
    /// Absorption paths below are μt divided by this value. At ω = 30° the incident path is 2μt.
    /// </summary>
    public static double IncidenceCosine(double omegaDeg)
        => M.Sin(MathMethods.Radians(omegaDeg));

    /// <summary>
    /// The exit leg meets the face at 2θ+ω.
    /// </summary>
    public static double ExitCosine(double twoThetaDeg, double omegaDeg)
        => M.Sin(MathMethods.Radians(twoThetaDeg + omegaDeg));

    public static double AbsorptionFactor(double muT, double incidenceCosine, double exitCosine)
    {
        double incident = muT / incidenceCosine;
        double exit = muT / exitCosine;
        double delta = incident - exit;
        // The whole expression equals (e^−exit − e^−incident)/(incident − exit). Close to equal
        // paths the series 1 − δ/2 stands in to avoid 0/0, giving e^−exit.
        double smallerPath = M.Abs(delta) < 1e-8 ? 1 - delta / 2 : -double.ExpM1(-delta) / delta;
        return M.Exp(-exit) * smallerPath;
    }

    public static double OptimalMuT(double incidenceCosine, double exitCosine)
    {
        double incident = 1 / incidenceCosine;
        double exit = 1 / exitCosine;
        double logRatio = incident / exit - 1;
        // Gives ln(a/b)/(a/b−1), with a and b the path factors. The series avoids 0/0 when the
        // paths are equal.
        double series = M.Abs(logRatio) < 1e-8 ? 1 - logRatio / 2 : M.Log(1 + logRatio) / logRatio;
        // The result is ln(a/b)/(a−b). With equal paths it reduces to 1/a, which is 1 at normal
        // incidence.
        return series / exit;
    }

    /// <summary>Normalised to 1 at the optimal μt for the same geometry.</summary>
    public static double RelativeToOptimum(double muT, double incidenceCosine, double exitCosine)
    {
        double optimum = OptimalMuT(incidenceCosine, exitCosine);
        // Equals 1 when muT is the optimum and falls off on either side.
        return muT * AbsorptionFactor(muT, incidenceCosine, exitCosine)
             / (optimum * AbsorptionFactor(optimum, incidenceCosine, exitCosine));
    }

    public static double DirectBeamTransmission(double muT, double incidenceCosine)
        => M.Exp(-muT / incidenceCosine);

    public static double FootprintMm(double beamWidthMm, double omegaDeg)
        => beamWidthMm / M.Sin(MathMethods.Radians(omegaDeg));

    /// <summary>
    /// The share of the beam width the sample intercepts. It is capped at 1 once the footprint fits
    /// within L.
    /// </summary>
    public static double BeamFractionOnSample(double beamWidthMm, double sampleLengthMm, double omegaDeg)
        => M.Min(1, sampleLengthMm * M.Sin(MathMethods.Radians(omegaDeg)) / beamWidthMm);

    /// <summary>
    /// The inverse ratio, capped at 1 once the footprint covers the whole sample.
    /// </summary>
    public static double SampleFractionIlluminated(double beamWidthMm, double sampleLengthMm, double omegaDeg)
        => M.Min(1, beamWidthMm / (sampleLengthMm * M.Sin(MathMethods.Radians(omegaDeg))));
}
