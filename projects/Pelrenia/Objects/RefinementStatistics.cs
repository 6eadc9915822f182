/*
 * Computes weighted goodness-of-fit figures comparing observed y with calculated yc under weights
 * w. ComputeFactors makes one pass for the weighted mean of y, then a second pass for the
 * residual, total and centred sums from which chi-squared, Rwp, Rexp and R² follow. The overloads
 * without n cover the full length of y, and w and yc must be at least as long as the range read.
 * ComputeRp, ComputeTailSsr and ComputeChi2Ssr each compute a single figure or pair without the
 * full set.
 */
using System.Runtime.CompilerServices;

namespace Pelrenia.Objects;

public static class RefinementStatistics
{
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public static (double Chi2, double Ssr, double Rexp, double Rwp, double R2) ComputeFactors(
        double[] y, double[] yc, double[] w, int countFit)
        => ComputeFactors(y, yc, w, countFit, y.Length);

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public static (double Chi2, double Ssr, double Rexp, double Rwp, double R2) ComputeFactors(
        double[] y, double[] yc, double[] w, int countFit, int n)
    {
        var ssr = 0.0;
        var ss = 0.0;
        var all = 0.0;
        var sy = 0.0;
        var sw = 0.0;

        for (int i = 0; i < n; i++)
        {
            sy += w[i] * y[i];
            sw += w[i];
        }

        // When the weights sum to zero this division makes the mean non-finite, and every value
        // built from ss then follows.
        sy /= sw;
        for (int i = 0; i < n; i++)
        {
            ssr += w[i] * System.Math.Pow(y[i] - yc[i], 2);
            all += w[i] * System.Math.Pow(y[i], 2);
            ss += w[i] * System.Math.Pow(y[i] - sy, 2);
        }

        // R² compares residual scatter with scatter about the weighted mean: ssr 10 and ss 200
        // give 0.95.
        var r2 = 1 - (ssr / ss);
        var rwp = System.Math.Sqrt(ssr / all);
        // n minus countFit acts as the degrees of freedom: n 100, countFit 5 and all 950 give
        // sqrt(0.1), about 0.316. When countFit is at least n, this value and chi2 are not finite
        // or not meaningful.
        var expect = System.Math.Sqrt((n - countFit) / all);
        var chi2 = ssr / (n - countFit);

        // The third element is Rexp, taken from expect.
        return (chi2, ssr, expect, rwp, r2);
    }

    /// <summary>
    /// Sums weighted squared residuals from index from up to the end of y.
    /// </summary>
    public static double ComputeTailSsr(double[] y, double[] yc, double[] w, int from)
    {
        var ssr = 0.0;
        for (int i = from; i < y.Length; i++)
            ssr += w[i] * System.Math.Pow(y[i] - yc[i], 2);
        return ssr;
    }

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public static double ComputeRp(double[] y, double[] yc, double[] w) => ComputeRp(y, yc, w, y.Length);

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public static double ComputeRp(double[] y, double[] yc, double[] w, int n)
    {
        var ap = 0.0;
        var nn = 0.0;
        for (var i = 0; i < n; i++)
        {
            // Points with zero or negative weight are left out. The remaining differences are
            // unweighted: y [10,20], yc [12,18], w [1,0] give 2/10 = 0.2.
            if (w[i] <= 0)
                continue;
            ap += System.Math.Abs(y[i] - yc[i]);
            nn += System.Math.Abs(y[i]);
        }
        return (ap / nn);
    }

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public static (double Chi2, double Ssr) ComputeChi2Ssr(double[] y, double[] yc, double[] w, int countFit)
    {
        var ssr = 0.0;
        for (int i = 0; i < y.Length; i++)
            ssr += w[i] * System.Math.Pow(y[i] - yc[i], 2);
        // These are the same chi-squared and ssr that ComputeFactors gives over all of y.
        return (ssr / (y.Length - countFit), ssr);
    }
}
