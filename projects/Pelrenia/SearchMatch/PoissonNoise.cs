namespace Pelrenia.SearchMatch;

/// <summary>
/// Simulates photon-counting shot noise on a calculated powder pattern: each channel's count becomes a
/// Poisson draw with its noiseless expected value.
/// </summary>
public static class PoissonNoise
{
    // Count-space rate below which inverse-transform (Knuth) sampling is used;
    // above it the PTRS rejection sampler takes over.
    private const double KnuthLimit = 10.0;

    /// <summary>
    /// Rescales <paramref name="y"/> so its peak equals <paramref name="maxCounts"/>, draws each channel
    /// Poisson(value * scale), and rescales back to the original intensity scale. A non-positive
    /// <paramref name="maxCounts"/> or an all-zero pattern returns an unmodified copy (noise disabled).
    /// </summary>
    public static double[] Apply(double[] y, double maxCounts, int seed)
    {
        ArgumentNullException.ThrowIfNull(y);
        var peak = 0.0;
        foreach (var value in y)
        {
            if (value > peak)
            {
                peak = value;
            }
        }

        // A flat or all-negative pattern has no peak to scale to, so a copy is returned rather
        // than the input array.
        if (peak <= 0.0 || maxCounts <= 0.0)
        {
            return [.. y];
        }

        // For example a peak of 250 and maxCounts 10000 gives scale 40, so a channel of 5 draws
        // Poisson(200) and returns roughly 5 ± 0.35.
        var scale = maxCounts / peak;
        var random = new Random(seed);
        var noisy = new double[y.Length];
        for (var i = 0; i < y.Length; i++)
        {
            // Non-positive channels stay exactly 0; a fixed seed makes the whole noisy pattern
            // reproducible.
            noisy[i] = y[i] > 0.0 ? Sample(random, y[i] * scale) / scale : 0.0;
        }
        return noisy;
    }

    /// <summary>Draws a single Poisson(<paramref name="lambda"/>) variate as an integer count.</summary>
    public static long Sample(Random random, double lambda)
    {
        // Written as !(lambda > 0) so NaN as well as zero or negative rates return 0.
        if (!(lambda > 0.0))
        {
            return 0L;
        }

        return lambda < KnuthLimit ? Knuth(random, lambda) : Ptrs(random, lambda);
    }

    private static long Knuth(Random random, double lambda)
    {
        var expMinusLambda = System.Math.Exp(-lambda);
        var p = random.NextDouble();
        var k = 0L;
        // Multiplying uniforms until the product drops below e^-lambda yields k with Poisson
        // probability; the expected loop count grows with lambda, hence the limit of 10.
        while (p > expMinusLambda)
        {
            k++;
            p *= random.NextDouble();
        }
        return k;
    }

    // PTRS (Hörmann 1993): transformed-rejection sampler for Poisson, for lambda >= 10.
    private static long Ptrs(Random random, double lambda)
    {
        var sqrtLambda = System.Math.Sqrt(lambda);
        var logLambda = System.Math.Log(lambda);
        // Hat constants depend only on lambda, so they are computed once per call and reused
        // across rejection rounds.
        var b = 0.931 + (2.53 * sqrtLambda);
        var a = -0.059 + (0.02483 * b);
        var invAlpha = 1.1239 + (1.1328 / (b - 3.4));
        var vrApex = 0.9277 - (3.6224 / (b - 2.0));

        while (true)
        {
            var u = random.NextDouble() - 0.5;
            var v = random.NextDouble();
            var us = 0.5 - System.Math.Abs(u);
            // Candidate count from the transformed uniform; the +0.43 offset and the a/us term
            // shape the hat around lambda.
            var k = (long)System.Math.Floor(((2.0 * a / us + b) * u) + lambda + 0.43);
            // Squeeze region: most draws are accepted here without evaluating any logarithm.
            if (us >= 0.07 && v <= vrApex)
            {
                return k;
            }
            // Negative counts lie outside the Poisson support and are redrawn.
            if (k < 0)
            {
                continue;
            }
            // Tails near us = 0 are rejected cheaply before the log test.
            if (us < 0.013 && v > us)
            {
                continue;
            }
            // Exact acceptance test: compares the log of the scaled hat value against the log
            // Poisson mass -lambda + k·ln(lambda) - ln(k!).
            if (System.Math.Log(v) + System.Math.Log(invAlpha) - System.Math.Log((a / (us * us)) + b) <= -lambda + (k * logLambda) - LogFactorial(k))
            {
                return k;
            }
        }
    }

    // Exact ln(k!) for small k; Stirling series beyond.
    private static double LogFactorial(long k)
    {
        // Below 10 the exact sum is cheap; for example k = 4 gives ln2+ln3+ln4 ≈ 3.178.
        if (k < 10)
        {
            var sum = 0.0;
            for (var i = 2L; i <= k; i++)
            {
                sum += System.Math.Log(i);
            }
            return sum;
        }

        var n = (double)k;
        var invN = 1.0 / n;
        // Stirling series truncated after the 1/1260n^5 term.
        return (n * System.Math.Log(n)) - n + (0.5 * System.Math.Log(2.0 * System.Math.PI * n)) +
            (invN / 12.0) - (invN * invN * invN / 360.0) + (invN * invN * invN * invN * invN / 1260.0);
    }
}
