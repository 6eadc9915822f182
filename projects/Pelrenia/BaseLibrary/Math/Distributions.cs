namespace BaseLibrary.Math;

/// <summary>
/// Cumulative distribution functions of statistical tests.
/// </summary>
public static class Distributions
{
    /// <summary>
    /// P(F ≤ x) for Fisher's F distribution with d1 and d2 degrees of freedom:
    /// I_{d1·x/(d1·x + d2)}(d1/2, d2/2); 0 for x ≤ 0.
    /// </summary>
    public static double FCumulative(double d1, double d2, double x)
        => x <= 0 ? 0 : RegularizedIncompleteBeta(d1 / 2, d2 / 2, d1 * x / (d1 * x + d2));

    /// <summary>
    /// The x with P(F ≤ x) = p (the critical value at p = 1 − α), found by bisection on the beta
    /// variable; F(1, 100) at 0.95 gives about 3.936.
    /// </summary>
    public static double FInverseCumulative(double d1, double d2, double p)
    {
        if (p <= 0)
            return 0;
        if (p >= 1)
            return double.PositiveInfinity;
        double low = 0, high = 1;
        for (int i = 0; i < 200 && high - low > 1e-15; i++)
        {
            double mid = (low + high) / 2;
            if (RegularizedIncompleteBeta(d1 / 2, d2 / 2, mid) < p)
                low = mid;
            else
                high = mid;
        }
        double t = (low + high) / 2;
        return d2 * t / (d1 * (1 - t));
    }

    /// <summary>I_x(a, b) by its continued fraction (modified Lentz), using the symmetry for large x.</summary>
    private static double RegularizedIncompleteBeta(double a, double b, double x)
    {
        if (x <= 0)
            return 0;
        if (x >= 1)
            return 1;
        double front = System.Math.Exp(LogGamma(a + b) - LogGamma(a) - LogGamma(b) + a * System.Math.Log(x) + b * System.Math.Log(1 - x));
        return x < (a + 1) / (a + b + 2)
            ? front * BetaContinuedFraction(a, b, x) / a
            : 1 - front * BetaContinuedFraction(b, a, 1 - x) / b;
    }

    private static double BetaContinuedFraction(double a, double b, double x)
    {
        const double tiny = 1e-300;
        double c = 1, d = 1 - (a + b) * x / (a + 1);
        d = 1 / (System.Math.Abs(d) < tiny ? tiny : d);
        double h = d;
        for (int m = 1; m <= 300; m++)
        {
            for (int step = 0; step < 2; step++)
            {
                double aa = step == 0
                    ? m * (b - m) * x / ((a + 2 * m - 1) * (a + 2 * m))
                    : -(a + m) * (a + b + m) * x / ((a + 2 * m) * (a + 2 * m + 1));
                d = 1 + aa * d;
                d = 1 / (System.Math.Abs(d) < tiny ? tiny : d);
                c = 1 + aa / c;
                if (System.Math.Abs(c) < tiny)
                    c = tiny;
                h *= d * c;
                if (step == 1 && System.Math.Abs(d * c - 1) < 1e-15)
                    return h;
            }
        }
        return h;
    }

    /// <summary>ln Γ(x) for x &gt; 0 (Lanczos, g = 7, nine terms).</summary>
    private static double LogGamma(double x)
    {
        double[] coefficients = [0.99999999999980993, 676.5203681218851, -1259.1392167224028, 771.32342877765313,
            -176.61502916214059, 12.507343278686905, -0.13857109526572012, 9.9843695780195716e-6, 1.5056327351493116e-7];
        if (x < 0.5)
            return System.Math.Log(System.Math.PI / System.Math.Sin(System.Math.PI * x)) - LogGamma(1 - x);
        x -= 1;
        double sum = coefficients[0];
        for (int i = 1; i < coefficients.Length; i++)
            sum += coefficients[i] / (x + i);
        double t = x + 7.5;
        return 0.5 * System.Math.Log(2 * System.Math.PI) + (x + 0.5) * System.Math.Log(t) - t + System.Math.Log(sum);
    }
}
