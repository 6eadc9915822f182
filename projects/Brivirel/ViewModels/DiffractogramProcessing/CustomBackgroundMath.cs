/*
 * Turns a fitted background function's text into a curve over given abscissae, and samples an
 * extracted baseline at evenly spaced points to seed anchor points.
 */
using Brivirel.Business.DiffractogramProcessing;
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.ViewModels.DiffractogramProcessing;

internal static class CustomBackgroundMath
{
    internal static bool TryEvaluateFit(
        bool freeForm, CustomBackgroundFunction func, string functionText,
        double xMin, double xMax, double[] x, out double[] curve)
    {
        // On a false return, curve is left null.
        curve = null!;
        // In free-form mode the function kind and its coefficients are both detected from the
        // text. Otherwise the text is read as coefficients for func, and a null parse returns
        // false.
        if (freeForm)
        {
            if (!BackgroundFunctionEvaluator.TryDetectFunction(
                    functionText, out CustomBackgroundFunction detected, out double[] coeffs))
                return false;
            curve = BackgroundFunctionEvaluator.Evaluate(detected, coeffs, xMin, xMax, x);
            return true;
        }

        double[]? parsed = BackgroundFunctionEvaluator.ParseCoefficients(functionText);
        if (parsed == null)
            return false;
        curve = BackgroundFunctionEvaluator.Evaluate(func, parsed, xMin, xMax, x);
        return true;
    }

    /// <summary>
    /// Samples <paramref name="count"/> abscissae evenly across <paramref name="x"/> and
    /// reads the extracted baseline at each, yielding the seed anchor points.
    /// </summary>
    internal static (double[] Xs, double[] Ys) SampleBaselinePoints(
        double[] x, double[] baseline, int count)
    {
        var xs = new double[count];
        var ys = new double[count];
        double lo = x[0], hi = x[^1];
        for (int i = 0; i < count; i++)
        {
            // With lo=10, hi=80 and count=8, t steps by 10 from 10 to 80. A count of 1 uses lo
            // alone, which avoids dividing by zero, and a count of 0 returns empty arrays.
            double t = count == 1 ? lo : lo + ((hi - lo) * i / (count - 1));
            xs[i] = t;
            ys[i] = PeakLineGeometry.NearestSampleValue(x, baseline, t);
        }
        return (xs, ys);
    }
}
