/*
 * Checks that each denoiser brings a noisy synthetic pattern at least 30 % closer to its
 * noise-free version.
 */
using Pelrenia.Services;

namespace Brivirel.Tests.Instrument;

public class DenoiseTests
{
    /// <summary>
    /// Root-mean-square difference of two equal-length arrays.
    /// </summary>
    private static double Rms(double[] a, double[] b) => Math.Sqrt(a.Zip(b, (p, q) => (p - q) * (p - q)).Average());

    [Fact]
    public void DenoisersBringANoisyPatternCloserToTheCleanOne()
    {
        // Both calls use the same seed, so the noisy pattern is the clean one plus noise scaled by
        // 15.
        var (_, clean) = PeakDetectionTests.Pattern(noise: 0);
        var (_, noisy) = PeakDetectionTests.Pattern(noise: 15);
        double before = Rms(noisy, clean);

        Assert.True(Rms(DenoiseServices.WaveletDenoise(noisy), clean) < 0.7 * before);
        Assert.True(Rms(DenoiseServices.SavitzkyGolayDenoise(noisy, 7, 2), clean) < 0.7 * before);
        // The penalized-likelihood denoiser reports the lambda it chose, which must be positive.
        double[] counts = DenoiseServices.PenalizedLikelihoodDenoise(noisy, out double lambda);
        Assert.True(lambda > 0);
        Assert.True(Rms(counts, clean) < 0.7 * before);
    }
}
