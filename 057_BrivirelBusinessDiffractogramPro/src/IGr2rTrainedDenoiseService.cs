using System;
using System.Threading;
using System.Threading.Tasks;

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
}
