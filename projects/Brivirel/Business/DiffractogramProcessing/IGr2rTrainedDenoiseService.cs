using System;
using System.Threading;
using System.Threading.Tasks;
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.Business.DiffractogramProcessing;

public interface IGr2rTrainedDenoiseService
{
    /// <summary>
    /// Callers should check this before calling DenoiseAsync.
    /// </summary>
    bool IsAvailable { get; }

    /// <summary>
    /// Takes only intensities, with no x axis.
    /// </summary>
    Task<double[]> DenoiseAsync(
        double[] y,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>A model was trained on the user's data in this session.</summary>
    bool HasSessionModel { get; }

    /// <summary>Uses <paramref name="model"/> as the session model.</summary>
    void UseTrainedModel(Gr2rTrainedModel model);

    /// <summary>Denoises with the session model or the embedded one, averaging <paramref name="samples"/> Monte Carlo passes.</summary>
    Task<double[]> DenoiseAsync(
        double[] y,
        bool useSessionModel,
        int samples,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);
}
