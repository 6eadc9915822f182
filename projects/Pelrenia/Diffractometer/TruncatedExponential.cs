/*
 * Gives the mean and variance, in decay lengths, of an exponential depth profile cut off at x
 * decay lengths. Small x uses series forms.
 */
using System;

namespace Pelrenia.Diffractometer;
using Math = System.Math;

internal static class TruncatedExponential
{
    public static double MeanInDecayLengths(double x)
    {
        // Below 1e-3 the closed form subtracts nearly equal numbers, so x/2 − x²/12 is used
        // instead.
        return x < 1e-3 ? x / 2.0 - (x * x) / 12.0 : 1.0 - x / (Math.Exp(x) - 1.0);
    }

    public static double VarianceInDecayLengths(double x)
    {
        // The same cancellation applies here, so x²/12 − x⁴/240 replaces it for small x.
        if (x < 1e-2) return (x * x) / 12.0 - (x * x * x * x) / 240.0;

        double exp = Math.Exp(-x);
        double one = 1.0 - exp;
        return 1.0 - (x * x * exp) / (one * one);
    }
}
