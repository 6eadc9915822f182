using System;
using System.Threading;
using System.Threading.Tasks;
using Brivirel.Models.DiffractogramProcessing;
using ValriMex.GR2R.Network;

namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>
/// GR2R denoise with the pretrained model shipped with the program (when one ships) or with the
/// model trained on the user's data in this session.
/// </summary>
public sealed class Gr2rTrainedDenoiseService : IGr2rTrainedDenoiseService
{
    private readonly Lazy<Gr2rNetworkDenoiser?> embedded = new(Gr2rNetworkDenoiser.LoadEmbedded);
    private Gr2rTrainedModel? sessionModel;

    /// <summary>An embedded pretrained model is present.</summary>
    public bool IsAvailable => embedded.Value is not null;

    /// <summary>A model was trained in this session.</summary>
    public bool HasSessionModel => sessionModel is not null;

    public void UseTrainedModel(Gr2rTrainedModel model) => sessionModel = model ?? throw new ArgumentNullException(nameof(model));

    public Task<double[]> DenoiseAsync(double[] y, IProgress<string>? progress = null, CancellationToken cancellationToken = default) =>
        DenoiseAsync(y, false, 1, progress, cancellationToken);

    /// <summary>Denoises with the session model (<paramref name="useSessionModel"/>) or the embedded one, averaging <paramref name="samples"/> recorrupted passes.</summary>
    public Task<double[]> DenoiseAsync(double[] y, bool useSessionModel, int samples,
        IProgress<string>? progress = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(y);
        Gr2rNetworkDenoiser denoiser = (useSessionModel ? sessionModel?.Denoiser : embedded.Value)
            ?? throw new InvalidOperationException(useSessionModel ? "No GR2R model was trained in this session." : "No embedded GR2R model is available.");
        return Task.Run(() =>
        {
            cancellationToken.ThrowIfCancellationRequested();
            progress?.Report("GR2R denoise…");
            return denoiser.Denoise(y, samples);
        }, cancellationToken);
    }
}
