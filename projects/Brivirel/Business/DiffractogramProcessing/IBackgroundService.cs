/*
 * Declares the background contract over an x/y series: extraction driven by a BackgroundRequest,
 * saving a baseline into a work folder (which yields a string), and three fits that each return a
 * ChebyshevFitResult. Every member takes an optional CancellationToken, and every member except
 * SaveBaselineAsync also takes an optional string progress sink.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.Business.DiffractogramProcessing;

public interface IBackgroundService
{
    Task<BackgroundResult> ExtractAsync(
        double[] x,
        double[] y,
        string label,
        BackgroundRequest request,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);

    Task<string> SaveBaselineAsync(
        string workFolder,
        string sourceFileName,
        double[] x,
        double[] background,
        CancellationToken cancellationToken = default);

    Task<ChebyshevFitResult> FitChebyshevAsync(
        string workFolder,
        double[] x,
        double[] background,
        string label,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Fits caller-supplied points with the chosen CustomBackgroundFunction; it takes pointsX and
    /// pointsY rather than the full x grid and a background array.
    /// </summary>
    Task<ChebyshevFitResult> FitCustomFunctionAsync(
        string workFolder,
        double[] pointsX,
        double[] pointsY,
        CustomBackgroundFunction function,
        string label,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the same inputs as FitCustomFunctionAsync, except that the function is passed as
    /// inscription text instead of an enum value.
    /// </summary>
    Task<ChebyshevFitResult> FitCustomInscriptionAsync(
        string workFolder,
        double[] pointsX,
        double[] pointsY,
        string inscription,
        string label,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);
}
