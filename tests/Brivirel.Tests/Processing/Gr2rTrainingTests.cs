/*
 * Both tests build a clean synthetic pattern and add Gaussian noise with standard deviation √m, as
 * in counting statistics. Each denoises the noisy pattern and requires its RMS error against the
 * clean one to drop by a fixed fraction.
 */
using Brivirel.Business.DiffractogramProcessing;
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.Tests.Processing;

// GR2R denoise trained on the user's own data: Gr2rTrainerService -> Gr2rTrainedDenoiseService (the page's "train on my data");
// and with the pretrained model shipped in the program (the page's "GR2R").
public class Gr2rTrainingTests
{
    [Fact]
    public async Task A_model_trained_on_noisy_patterns_lowers_their_noise()
    {
        var rng = new Random(2);
        // Box–Muller: using 1 - NextDouble keeps the log argument in (0,1], so log(0) never
        // occurs.
        double Gauss() => Math.Sqrt(-2 * Math.Log(1 - rng.NextDouble())) * Math.Cos(2 * Math.PI * rng.NextDouble());
        // There are 1024 points with a peak every 256 points at offset 128, σ = 6, height 800, on
        // a base of 200, so four peaks in all.
        var clean = Enumerable.Range(0, 1024).Select(i => 200 + 800 * Math.Exp(-0.5 * Math.Pow((i % 256 - 128) / 6.0, 2))).ToArray();
        var noisy = clean.Select(m => m + Math.Sqrt(m) * Gauss()).ToArray();

        var model = await new Gr2rTrainerService().TrainAsync([noisy], new Gr2rTrainParameters
        {
            Epochs = 80, Depth = 3, Width = 8, Kernel = 7, Window = 128, Stride = 32, LearningRate = 3e-3,
        }, null, TestContext.Current.CancellationToken);
        var service = new Gr2rTrainedDenoiseService();
        service.UseTrainedModel(model);
        var denoised = await service.DenoiseAsync(noisy, true, 8, null, TestContext.Current.CancellationToken);

        double Rms(double[] y) => Math.Sqrt(y.Zip(clean, (a, b) => (a - b) * (a - b)).Average());
        // The denoised error must be under 60% of the noisy error.
        Assert.True(Rms(denoised) < 0.6 * Rms(noisy), $"{Rms(denoised)} vs {Rms(noisy)}");
    }

    [Fact]
    public async Task The_shipped_model_lowers_the_noise_of_a_pattern()
    {
        var rng = new Random(3);
        double Gauss() => Math.Sqrt(-2 * Math.Log(1 - rng.NextDouble())) * Math.Cos(2 * Math.PI * rng.NextDouble());
        // There are 3000 points on a background that decays from 700 toward 300, with a 3000-high
        // peak of σ = 4 every 300 points, so ten peaks in all.
        var clean = Enumerable.Range(0, 3000).Select(i => 300 + 400 * Math.Exp(-i / 900.0) + 3000 * Math.Exp(-0.5 * Math.Pow((i % 300 - 150) / 4.0, 2))).ToArray();
        var noisy = clean.Select(m => m + Math.Sqrt(m) * Gauss()).ToArray();

        var service = new Gr2rTrainedDenoiseService();
        // The shipped model needs no training call to be available.
        Assert.True(service.IsAvailable);
        var denoised = await service.DenoiseAsync(noisy, false, 5, null, TestContext.Current.CancellationToken);

        double Rms(double[] y) => Math.Sqrt(y.Zip(clean, (a, b) => (a - b) * (a - b)).Average());
        // The limit here is 70% of the noisy error.
        Assert.True(Rms(denoised) < 0.7 * Rms(noisy), $"{Rms(denoised)} vs {Rms(noisy)}");
    }
}
