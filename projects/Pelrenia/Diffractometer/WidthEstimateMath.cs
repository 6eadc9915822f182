/*
 * Turns separate peak-broadening contributions into full widths at half maximum in degrees. Each
 * one is a profile's standard deviation scaled by FwhmPerSigma, and Quadrature combines them.
 */
using System;
using BaseLibrary.Math;

namespace Pelrenia.Diffractometer;
using Math = System.Math;

internal static class WidthEstimateMath
{
    public const double FwhmPerSigma = 2.3548200450309493;

    public static readonly double CircleSigmaPerLimit = Math.Sqrt(4.0 / 45.0);

    /// <summary>
    /// A uniform profile of full width w has sigma w/√12, so 1° gives about 0.680° FWHM.
    /// </summary>
    public static double Box(double fullWidthDeg) =>
        FwhmPerSigma * Math.Abs(fullWidthDeg) / Math.Sqrt(12.0);

    public static double Circle(double limitDeg) =>
        FwhmPerSigma * CircleSigmaPerLimit * Math.Abs(limitDeg);

    public static double Transparency(double deltaDeg, double? tau)
    {
        double linear = FwhmPerSigma * Math.Abs(deltaDeg);
        // Without tau, the unit variance of an untruncated exponential applies.
        double factor = tau is double t ? Math.Sqrt(TruncatedExponential.VarianceInDecayLengths(t)) : 1.0;
        return linear * factor;
    }

    public static double AxialLimitDeg(double reducedAxialLength, double twoThetaDeg) =>
        -MathMethods.Degrees(reducedAxialLength * reducedAxialLength / (2.0 * Math.Tan(MathMethods.Radians(twoThetaDeg))));

    /// <summary>
    /// A bandwidth of 0.001 at 90° gives 2·0.001·tan 45° = 0.002 rad, about 0.115°.
    /// </summary>
    public static double Spectral(double relativeBandwidth, double twoThetaDeg) =>
        MathMethods.Degrees(relativeBandwidth * 2.0 * Math.Tan(MathMethods.Radians(twoThetaDeg / 2.0)));

    public static double Quadrature(params ReadOnlySpan<double?> fwhmDeg)
    {
        double sumSquares = 0.0;
        // Null and NaN entries are skipped, so an empty or all-missing list yields 0.
        foreach (var fwhm in fwhmDeg)
            if (fwhm is double value && !double.IsNaN(value))
                sumSquares += value * value;
        return Math.Sqrt(sumSquares);
    }
}
