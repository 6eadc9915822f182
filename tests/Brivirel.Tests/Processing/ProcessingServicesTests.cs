/*
 * A shared Pattern helper builds 3001-point patterns from 20° to 80°, returning the peaks and the
 * background as separate arrays. Each test sums or compares those parts to check one service: the
 * four background methods, the Chebyshev background fit, the Rachinger Kα2 strip, peak detection
 * and denoising.
 */
using Brivirel.Business.DiffractogramProcessing;
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.Tests.Processing;

// The processing jobs (background, K-alpha2 strip, peak detection, denoise) through 057's services.
public class ProcessingServicesTests
{
    /// <summary>
    /// This is a unit-height Gaussian centred on c with standard deviation w.
    /// </summary>
    private static double Gauss(double x, double c, double w) => Math.Exp(-0.5 * Math.Pow((x - c) / w, 2));

    // 20..80 deg, step 0.02; peaks of height 1000 (and, with kAlpha2, their Cu Kα2 partner at half height).
    private static (double[] X, double[] Peaks, double[] Background) Pattern(double[] centres, bool kAlpha2 = false)
    {
        var x = Enumerable.Range(0, 3001).Select(i => 20 + 0.02 * i).ToArray();
        var peaks = x.Select(t => centres.Sum(c =>
        {
            double y = 1000 * Gauss(t, c, 0.08);
            if (kAlpha2)
                y += 500 * Gauss(t, c + global::Pelrenia.Math.DiffractionMethods.KAlpha2DoubletShift(c, 1.540593, 1.544426), 0.08);
            return y;
        })).ToArray();
        // The background falls from 300 at 20°. At 52° it is 200 + 64 + 100·e^(-32/15) ≈ 276.
        var background = x.Select(t => 200 + 2 * (t - 20) + 100 * Math.Exp(-(t - 20) / 15)).ToArray();
        return (x, peaks, background);
    }

    [Theory]
    [InlineData(BackgroundMethod.Arpls)]
    [InlineData(BackgroundMethod.Snip)]
    [InlineData(BackgroundMethod.Polynomial)]
    [InlineData(BackgroundMethod.Pdf)]
    public async Task Background_is_removed_from_a_synthetic_pattern(BackgroundMethod method)
    {
        var (x, peaks, background) = Pattern([30, 45, 60, 72]);
        var y = peaks.Zip(background, (p, b) => p + b).ToArray();
        // The one request sets parameters for several methods, and the same request goes to every
        // method in the theory.
        var result = await new BackgroundService().ExtractAsync(x, y, "p", new BackgroundRequest { Method = method, ArplsLambda = 1e6, SnipMaxHalfWindow = 40, PolynomialDegree = 3 });
        // Away from the peaks the corrected pattern is near zero; at a peak the height survives.
        int between = Array.FindIndex(x, t => t >= 52);
        // The small tolerance lets the grid point for 45° count as 45 despite rounding in 20 +
        // 0.02·i.
        int top = Array.FindIndex(x, t => t >= 45 - 1e-9);
        Assert.InRange(result.Corrected[between], -40, 40);
        // The true peak height is 1000, and 880–1080 is accepted.
        Assert.InRange(result.Corrected[top], 880, 1080);
    }

    // The Background tool's Chebyshev fit (Telchar on the extracted baseline): one seeded constant stayed a constant.
    [Fact]
    public async Task A_Chebyshev_fitted_to_a_curved_baseline_follows_it()
    {
        // With no centres there are no peaks, only the curved background.
        var (x, _, background) = Pattern([]);
        string folder = Directory.CreateTempSubdirectory().FullName;
        var fit = await new BackgroundService().FitChebyshevAsync(folder, x, background, "b", null, TestContext.Current.CancellationToken);
        Assert.True(fit.Success, fit.Message);
        // The coefficients are evaluated over the whole pattern range, x[0] to x[^1].
        double[] curve = BackgroundFunctionEvaluator.Evaluate(CustomBackgroundFunction.Chebyshev, BackgroundFunctionEvaluator.ParseCoefficients(fit.Function)!, x[0], x[^1], x);
        // The curve must stay within 15 counts of the baseline at every point.
        Assert.True(curve.Zip(background, (c, b) => Math.Abs(c - b)).Max() < 15, fit.Function);

        // Three marked points fix no more than three terms: the curve through them, drawn across the pattern as the
        // Background tool draws it, stays near the baseline.
        int[] marked = [x.Length * 3 / 10, x.Length / 2, x.Length * 7 / 10];
        // The marked points sit at 30%, 50% and 70% of the pattern.
        double[] px = marked.Select(i => x[i]).ToArray(), py = marked.Select(i => background[i]).ToArray();
        var few = await new BackgroundService().FitCustomFunctionAsync(folder, px, py, CustomBackgroundFunction.Chebyshev, "b", null, TestContext.Current.CancellationToken);
        Assert.True(few.Success, few.Message);
        // The curve is defined on px[0]..px[^1] but evaluated at every x, so beyond the marked
        // points it is extrapolated, which is why the limit below is looser.
        double[] through = BackgroundFunctionEvaluator.Evaluate(CustomBackgroundFunction.Chebyshev, BackgroundFunctionEvaluator.ParseCoefficients(few.Function)!, px[0], px[^1], x);
        Assert.True(through.Zip(background, (c, b) => Math.Abs(c - b)).Max() < 200, few.Function);
    }

    [Fact]
    public async Task K_alpha2_is_stripped_by_Rachinger()
    {
        var (x, withDoublet, _) = Pattern([40, 65], kAlpha2: true);
        // The same peaks without the doublet give the reference the strip is compared with.
        var (_, alpha1Only, _) = Pattern([40, 65]);
        var result = await new KAlpha2StripService().StripAsync(x, withDoublet, "p", new KAlpha2StripRequest { Method = KStripMethod.Rachinger });
        double maxError = result.KAlpha1.Zip(alpha1Only, (a, b) => Math.Abs(a - b)).Max();
        // The largest deviation allowed is 30 counts on peaks 1000 high.
        Assert.True(maxError < 30, $"largest deviation {maxError}");
        // Kα₂ partner of the 65° peak is gone from the Kα₁ pattern.
        int partner = Array.FindIndex(x, t => t >= 65 + global::Pelrenia.Math.DiffractionMethods.KAlpha2DoubletShift(65, 1.540593, 1.544426) - 0.01);
        // At the partner's position the input is above 400, from the 500-high Kα2 peak. After the
        // strip, less than 100 counts remain above the Kα1-only pattern.
        Assert.True(withDoublet[partner] > 400 && result.KAlpha1[partner] < 100 + alpha1Only[partner]);
    }

    [Fact]
    public async Task Peaks_are_found_at_known_positions()
    {
        double[] centres = [28.4, 47.3, 56.1, 69.1];
        var (x, peaks, _) = Pattern(centres);
        var rng = new Random(3);
        // There is an offset of 20 with uniform noise between 0 and 4.
        var y = peaks.Select(p => p + 20 + rng.NextDouble() * 4).ToArray();
        var result = await new PeakDetectionService().DetectAsync(x, y, "p", new PeakDetectionRequest());
        foreach (var c in centres)
            Assert.Contains(result.Peaks, p => Math.Abs(p.Position - c) < 0.05);
    }

    [Fact]
    public async Task Denoise_lowers_the_noise_and_keeps_the_peak()
    {
        var (x, peaks, _) = Pattern([50]);
        var rng = new Random(5);
        // There is a base of 100 with uniform noise of ±15.
        var noisy = peaks.Select(p => p + 100 + 30 * (rng.NextDouble() - 0.5)).ToArray();
        var result = await new DiffractogramDenoiseService().DenoiseAsync(x, noisy, "p", new DenoiseRequest());
        // The RMS error is measured against the peaks plus the base of 100.
        double Rms(double[] y) => Math.Sqrt(y.Zip(peaks, (a, b) => Math.Pow(a - b - 100, 2)).Average());
        Assert.True(Rms(result.Y) < 0.7 * Rms(noisy));
        // The 1000-high peak must keep its top between 1000 and 1150 with the base included, so
        // smoothing may not flatten it.
        Assert.InRange(result.Y.Max(), 1000, 1150);
    }
}
