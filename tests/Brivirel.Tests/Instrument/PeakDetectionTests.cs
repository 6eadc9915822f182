/*
 * Builds a seeded synthetic diffraction pattern, which DenoiseTests reuses, and checks that the
 * wavelet and derivative detectors each find its three peaks.
 */
using Pelrenia.Services;

namespace Brivirel.Tests.Instrument;

public class PeakDetectionTests
{
    /// <summary>
    /// Shared with DenoiseTests through Pattern.
    /// </summary>
    internal static readonly double[] Centres = [20.0, 35.0, 48.0];

    /// <summary>Three Gaussian peaks (sigma 0.08 deg) on a sloping background, with seeded Gaussian noise.</summary>
    internal static (double[] X, double[] Y) Pattern(double noise = 3.0)
    {
        // The fixed seed makes every call with the same noise level return the same pattern.
        var random = new Random(7);
        // 2501 points run from 10 to 60 in steps of 0.02.
        double[] x = new double[2501], y = new double[x.Length];
        double[] heights = [1000, 500, 800];
        for (int i = 0; i < x.Length; i++)
        {
            x[i] = 10 + 0.02 * i;
            // Linear sloping background.
            y[i] = 100 + 0.5 * x[i];
            for (int k = 0; k < Centres.Length; k++)
                y[i] += heights[k] * Math.Exp(-0.5 * Math.Pow((x[i] - Centres[k]) / 0.08, 2));
            // Box–Muller: 1 - NextDouble lies in (0, 1], so the log never sees zero.
            y[i] += noise * Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * Math.Cos(2 * Math.PI * random.NextDouble());
        }
        return (x, y);
    }

    private static void AssertFound(IEnumerable<double> positions)
    {
        var found = positions.ToList();
        // The detector must find exactly three peaks, with no spurious extras.
        Assert.Equal(Centres.Length, found.Count);
        foreach (double centre in Centres)
            Assert.Contains(found, p => Math.Abs(p - centre) < 0.03);
    }

    [Fact]
    public void WaveletDetectionFindsThePeaksOfANoisyPattern()
    {
        var (x, y) = Pattern();
        var result = WaveletPeakDetectionServices.DetectPeaks(x, y);
        AssertFound(result.Peaks.Select(p => p.Position));
    }

    [Fact]
    public void DerivativeDetectionFindsThePeaksOfANoisyPattern()
    {
        var (x, y) = Pattern();
        var result = DerivativePeakDetectionServices.DetectPeaks(x, y);
        AssertFound(result.Peaks.Select(p => p.Position));
    }
}
