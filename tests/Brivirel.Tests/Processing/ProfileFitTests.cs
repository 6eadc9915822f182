/*
 * Writes a noisy four-peak pattern to a temporary folder and runs ProfileFitService on it,
 * starting from guesses that are slightly off. It then checks the refined positions and the
 * calculated height at the first peak.
 */
using Pelrenia.SearchMatch;
using Pelrenia.SearchMatch.Contracts;

namespace Brivirel.Tests.Processing;

// Profile fit job through 018's ProfileFitService (the service the processing page registers).
public sealed class ProfileFitTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("profilefit").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public async Task Profile_fit_follows_the_peaks_of_a_synthetic_pattern()
    {
        double[] centres = [32, 41, 52, 63], heights = [1000, 600, 800, 400];
        var x = Enumerable.Range(0, 2001).Select(i => 28 + 0.02 * i).ToArray();
        // This is a Gaussian written with its full width at half maximum, 0.15°.
        double Peak(double t, int k) => heights[k] * Math.Exp(-4 * Math.Log(2) * Math.Pow((t - centres[k]) / 0.15, 2));
        var rng = new Random(11);
        // The peaks sit on a base of 50, with Box–Muller noise of standard deviation √m.
        var y = x.Select(t => 50 + Enumerable.Range(0, 4).Sum(k => Peak(t, k)))
            .Select(m => m + Math.Sqrt(m) * Math.Sqrt(-2 * Math.Log(1 - rng.NextDouble())) * Math.Cos(2 * Math.PI * rng.NextDouble())).ToArray();
        File.WriteAllLines(Path.Combine(folder, "p.xy"), x.Select((t, i) => FormattableString.Invariant($"{t} {y[i]}")));

        // The starting positions are 0.04° off the true centres; the heights, the 0.15° widths and
        // the base of 50 are given exactly.
        var result = await new ProfileFitService().FitAsync(folder, ["p.xy"], centres.Select(c => c + 0.04).ToArray(), heights, [0.15, 0.15, 0.15, 0.15], 50,
            new ProfileFitRequest { IsMonochromatic = true }, null, TestContext.Current.CancellationToken);

        // On failure the message shows the errors and the script that ran.
        Assert.False(result.HasErrors, string.Join("; ", result.Errors) + "\n" + result.Script);
        foreach (var c in centres)
            Assert.Contains(result.Peaks, p => Math.Abs(p.Position - c) < 0.02);
        var fit = result.Datasets[0];
        int top = Array.FindIndex(fit.X, t => t >= 32 - 1e-9);
        // At 32° the calculated curve must lie between 950 and 1150, around the 1000-high peak on
        // its base of 50.
        Assert.InRange(fit.YCalc[top], 950, 1150);
    }
}
