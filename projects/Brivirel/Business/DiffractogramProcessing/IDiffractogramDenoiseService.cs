/*
 * Declares denoising of an x/y series. DenoiseAsync takes its method and settings from a
 * DenoiseRequest, while the other two members expose penalized-likelihood and Savitzky-Golay
 * smoothing with explicit parameters. Each member returns a DenoiseResult and accepts optional
 * string progress and cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.Business.DiffractogramProcessing;

public interface IDiffractogramDenoiseService
{
    Task<DenoiseResult> DenoiseAsync(
        double[] x,
        double[] y,
        string label,
        DenoiseRequest request,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Because lambda is nullable, callers may pass null for it; order defaults to 2 when omitted.
    /// </summary>
    Task<DenoiseResult> DenoisePenalizedLikelihoodAsync(
        double[] x,
        double[] y,
        string label,
        double? lambda,
        int order = 2,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);

    Task<DenoiseResult> DenoiseSavitzkyGolayAsync(
        double[] x,
        double[] y,
        string label,
        int windowLength,
        int polynomialOrder,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);
}
