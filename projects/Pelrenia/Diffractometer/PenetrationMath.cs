using BaseLibrary.Math;
using M = System.Math;

namespace Pelrenia.Diffractometer;

/// <summary>
/// The depth a ray reaches in the material, and what share of the signal comes from within that depth.
/// Its two legs are followed at the incident glancing angle ω and at the 2θ-ω leg towards the detector.
/// </summary>
public static class PenetrationMath
{
    /// <summary>
    /// This is the sum of the incident and exit path lengths per unit depth. Both sines must be
    /// positive, which means 0 &lt; ω &lt; 2θ.
    /// </summary>
    public static double PathFactor(double omegaDeg, double twoThetaDeg)
        => 1 / M.Sin(MathMethods.Radians(omegaDeg))
         + 1 / M.Sin(MathMethods.Radians(twoThetaDeg - omegaDeg));

    public static double SignalFraction(double depthMm, double muPerMm, double pathFactor)
        => 1 - M.Exp(-muPerMm * depthMm * pathFactor);

    public static double DepthOneOverEMm(double muPerMm, double pathFactor)
        => 1 / (muPerMm * pathFactor);

    /// <summary>
    /// This inverts SignalFraction. A fraction of 1 gives infinity, and a fraction of 0.5 gives
    /// ln2/(μ·k).
    /// </summary>
    public static double DepthForFractionMm(double fraction, double muPerMm, double pathFactor)
        => -M.Log(1 - fraction) / (muPerMm * pathFactor);

    /// <summary>The depth-integrated volume seen by the instrument. With a thickness the depth range is finite.</summary>
    public static double EffectiveVolumeMm3(double illuminatedAreaMm2, double muPerMm, double pathFactor, double? thicknessMm)
    {
        // The depth is the 1/e depth, reduced by the captured signal fraction when the plate is
        // finite.
        double depthMm = 1 / (muPerMm * pathFactor);
        if (thicknessMm is { } t)
            depthMm *= SignalFraction(t, muPerMm, pathFactor);
        return illuminatedAreaMm2 * depthMm;
    }
}
