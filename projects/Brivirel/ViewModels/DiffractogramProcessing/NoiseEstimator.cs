using Pelrenia.Services;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>Noise of a curve against its signal, for the series labels.</summary>
internal static class NoiseEstimator
{
    /// <summary>Noise σ (from first differences) as a percentage of the mean intensity; 0 when the mean is not positive.</summary>
    internal static double NoiseToSignalPercent(double[] y)
    {
        double mean = y.Average();
        return mean > 0 ? 100.0 * NoiseSigmaEstimator.FromFirstDifferences(y) / mean : 0;
    }
}
