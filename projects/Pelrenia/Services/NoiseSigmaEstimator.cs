using BaseLibrary.Math;

namespace Pelrenia.Services;

/// <summary>
/// Estimativa de ruído de sinais de difração
/// </summary>
public static class NoiseSigmaEstimator
{
    /// <summary>Estima o desvio-padrão do ruído a partir das primeiras diferenças: σ̂ = σ̂(Δⱼ) / √2.</summary>
    public static double FromFirstDifferences(double[] y)
    {
        var n = y.Length;
        // Fewer than two points give no difference, so the noise is reported as zero.
        if (n < 2) { return 0; }
        var delta = new double[n - 1];
        for (var j = 0; j < n - 1; j++) { delta[j] = y[j + 1] - y[j]; }
        // The difference of two independent errors of equal σ has σ·√2, which is divided out here.
        return NumericMethods.EstimateNoiseStandardDeviation(delta) / System.Math.Sqrt(2.0);
    }
}
