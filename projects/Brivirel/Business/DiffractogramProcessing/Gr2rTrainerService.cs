/*
 * Fits a GR2R denoising network in pure C# on background threads from a set of count patterns,
 * then wraps the learned weights in a denoiser model. Arguments are checked on the caller's
 * thread. The rest runs inside Task.Run: estimate the patch count to decide on early stopping, map
 * parameters onto training options, train with throttled progress reports, then build the model.
 * One cancellation token is checked before training, passed to the trainer, and checked again
 * afterwards.
 */
using ValriMex.GR2R.Network;
using ValriMex.GR2R.Network.Training;
using Brivirel.Models.Basic;
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>
/// Pure C#: loads the corpus, fits the <c>ValriMex.GR2R</c> network weights, and converts
/// them to a portable model.
/// </summary>
public sealed class Gr2rTrainerService : IGr2rTrainerService
{
    // Held-out fraction and early-stopping patience.
    private const double ValidationFraction = 0.15;
    private const int MinValidationPatches = 10;
    private const int EarlyStopPatience = 12;

    public Task<Gr2rTrainedModel> TrainAsync(
        IReadOnlyList<IReadOnlyList<double>> patternsCounts,
        Gr2rTrainParameters parameters,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(patternsCounts);
        ArgumentNullException.ThrowIfNull(parameters);
        if (patternsCounts.Count == 0)
            throw new ArgumentException("Select at least one diffractogram to train on.", nameof(patternsCounts));

        // Passing the token to Task.Run as well lets an already cancelled token cancel the task
        // before the lambda starts.
        return Task.Run(() =>
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Early stopping is only used when the held-out split has at least 10 patches.
            long patches = EstimatePatchCount(patternsCounts, parameters.Window, parameters.Stride);
            // Early stopping needs at least 67 patches: 66 × 0.15 = 9.9 is below 10, while 67 ×
            // 0.15 = 10.05 is enough. With fewer, both the validation fraction and the patience
            // are set to zero.
            bool useVal = patches * ValidationFraction >= MinValidationPatches;

            var options = new PureGr2rTrainingOptions
            {
                Depth = parameters.Depth,
                Width = parameters.Width,
                Kernel = parameters.Kernel,
                SoftplusOutput = parameters.UseNll,
                UseNll = parameters.UseNll,
                Alpha = parameters.Alpha,
                Epochs = parameters.Epochs,
                Window = parameters.Window,
                Stride = parameters.Stride,
                LearningRate = parameters.LearningRate,
                Seed = parameters.Seed,
                ValidationFraction = useVal ? ValidationFraction : 0.0,
                Patience = useVal ? EarlyStopPatience : 0,
            };

            int total = parameters.Epochs;
            progress?.Report($"Training GR2R on {UiText.Count(patternsCounts.Count, "pattern")}, {total} epochs (pure C#, no TorchSharp)…");

            var weights = PureGr2rTrainer.Train(
                patternsCounts,
                options,
                (epoch, loss) =>
                {
                    // The epoch number is zero-based, so it is shown as epoch + 1. With 12 epochs,
                    // reports go out at epochs 0, 5, 10 and 11, which are the first, every fifth
                    // and the last.
                    if (epoch == 0 || epoch == total - 1 || epoch % 5 == 0)
                        progress?.Report($"Training… epoch {epoch + 1}/{total}  loss={loss:F4}");
                },
                cancellationToken);

            // If cancellation was requested while training ran, this throws instead of producing a
            // model.
            cancellationToken.ThrowIfCancellationRequested();
            progress?.Report("Training complete.");
            // The model records the requested epoch count, not a count returned by the trainer.
            return new Gr2rTrainedModel(new Gr2rNetworkDenoiser(weights), total);
        }, cancellationToken);
    }

    // Number of sliding training windows; a pattern no longer than one window counts as one.
    private static long EstimatePatchCount(IReadOnlyList<IReadOnlyList<double>> patterns, int window, int stride)
    {
        // Clamping the window and stride to at least 1 keeps the division below from dividing by
        // zero.
        if (window < 1) window = 1;
        if (stride < 1) stride = 1;
        long count = 0;
        foreach (var pattern in patterns)
        {
            if (pattern == null || pattern.Count == 0) continue;
            int numel = pattern.Count;
            // For example, 1000 points with window 256 and stride 128 give (1000 − 256) / 128 = 5
            // by integer division, plus 1, so 6 patches. Null or empty patterns add nothing.
            count += numel <= window ? 1 : (numel - window) / stride + 1;
        }
        return count;
    }
}
