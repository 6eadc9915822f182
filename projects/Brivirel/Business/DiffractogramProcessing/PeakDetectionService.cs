/*
 * Runs peak detection and peak-width estimation through the Pelrenia services and converts what
 * they return into this application's types. Each public method checks its arguments for null on
 * the caller's thread, then does the work inside Task.Run. Detection goes through Detect, which
 * picks the derivative or wavelet path from request.Method and wraps the mapped peaks into a
 * result. Every service call returns an outcome; if Success is false or Object has the wrong type,
 * the code throws InvalidOperationException. The only state shared across calls is the services
 * instance kept for the object's lifetime. The cancellation token is not passed to the service
 * calls, so cancellation is only seen at the explicit checks around them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>
/// Wraps the Pelrenia peak-detection services behind <see cref="IPeakDetectionService"/>.
/// </summary>
public sealed class PeakDetectionService : IPeakDetectionService
{
    private readonly Pelrenia.Services.IPelreniaServices pelreniaServices;

    /// <summary>
    /// When no services instance is passed in, a new PelreniaServices is created, so each instance
    /// built without an argument gets its own.
    /// </summary>
    public PeakDetectionService(Pelrenia.Services.IPelreniaServices? pelreniaServices = null)
    {
        this.pelreniaServices = pelreniaServices ?? new Pelrenia.Services.PelreniaServices();
    }

    /// <inheritdoc />
    public Task<PeakDetectionResult> DetectAsync(
        double[] x,
        double[] y,
        string label,
        PeakDetectionRequest request,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // The label is not checked here, because Detect replaces a null or blank label with a
        // default.
        ArgumentNullException.ThrowIfNull(x);
        ArgumentNullException.ThrowIfNull(y);
        ArgumentNullException.ThrowIfNull(request);

        // The detection itself is CPU-bound, so run it off the caller's thread.
        return Task.Run(() => Detect(x, y, label, request, progress, cancellationToken), cancellationToken);
    }

    /// <inheritdoc />
    public Task<double[]> EstimateFwhmsAsync(
        double[] x,
        double[] y,
        IReadOnlyList<double> positions,
        PeakDetectionRequest request,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(x);
        ArgumentNullException.ThrowIfNull(y);
        ArgumentNullException.ThrowIfNull(positions);
        ArgumentNullException.ThrowIfNull(request);

        // CPU-bound, so run it off the caller's thread like detection does.
        return Task.Run(() =>
        {
            // The token given to Task.Run only stops a task that has not started yet. Once the
            // delegate is running, checks like this one are the only place cancellation is seen.
            cancellationToken.ThrowIfCancellationRequested();
            progress?.Report($"Estimating {positions.Count} peak width(s) (wavelet)…");

            var outcome = pelreniaServices.EstimateFwhmAtPositions(
                x,
                y,
                positions,
                request.MinScale,
                request.MaxScale,
                request.ScaleRatio);

            // A successful outcome whose Object is not a double[] also throws. The message comes
            // from the outcome's text first, then its exception's message, then a fixed fallback.
            if (!outcome.Success || outcome.Object is not double[] widths)
            {
                throw new InvalidOperationException(
                    outcome.Message ?? outcome.Exception?.Message ?? "FWHM estimation failed.");
            }

            return widths;
        }, cancellationToken);
    }

    private PeakDetectionResult Detect(
        double[] x,
        double[] y,
        string label,
        PeakDetectionRequest request,
        IProgress<string>? progress,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        // For example, a label of "  " becomes "pattern", so the result's name becomes
        // "pattern_peaks".
        string patternLabel = string.IsNullOrWhiteSpace(label) ? "pattern" : label;
        progress?.Report($"Detecting peaks in \"{patternLabel}\"…");

        (IReadOnlyList<DetectedPeak> peaks, double noiseSigma) =
            request.Method == PeakDetectionMethod.Derivative
                ? DetectDerivative(x, y, request)
                : DetectWavelet(x, y, request);

        // This check runs after the service has finished. If cancellation was requested during the
        // call, the computed peaks are thrown away and OperationCanceledException is raised
        // instead.
        ct.ThrowIfCancellationRequested();
        progress?.Report($"Done — {peaks.Count} peak(s).");

        // The caller's x array is passed on by reference, so the result shares it with the caller.
        return new PeakDetectionResult(x, peaks, noiseSigma, patternLabel + "_peaks");
    }

    private (IReadOnlyList<DetectedPeak> Peaks, double NoiseSigma) DetectWavelet(
        double[] x,
        double[] y,
        PeakDetectionRequest request)
    {
        var outcome = pelreniaServices.DetectPeaksWavelet(
            x,
            y,
            request.MinScale,
            request.MaxScale,
            request.ScaleRatio,
            request.NoiseSigma,
            request.NoiseThresholdFactor,
            request.RidgeGapFactor,
            request.MinRidgeCumulative,
            request.Zeta1,
            request.MaxScaleSkip);

        if (!outcome.Success || outcome.Object is not Pelrenia.Services.WaveletPeakDetectionServices.WaveletPeakResult wavelet)
        {
            throw new InvalidOperationException(
                outcome.Message ?? outcome.Exception?.Message ?? "Peak detection failed.");
        }

        var peaks = new List<DetectedPeak>(wavelet.Peaks.Count);
        foreach (var peak in wavelet.Peaks)
        {
            // DetectedPeak's six slots are filled in this order: position, scale, amplitude,
            // cumulative amplitude, ridge length and FWHM. The derivative path puts different
            // quantities into the same slots.
            peaks.Add(new DetectedPeak(
                peak.Position,
                peak.Scale,
                peak.Amplitude,
                peak.CumulativeAmplitude,
                peak.RidgeLength,
                peak.Fwhm));
        }

        return (peaks, wavelet.NoiseSigma);
    }

    private (IReadOnlyList<DetectedPeak> Peaks, double NoiseSigma) DetectDerivative(
        double[] x,
        double[] y,
        PeakDetectionRequest request)
    {
        var outcome = pelreniaServices.DetectPeaksDerivative(
            x,
            y,
            request.ConvolutePoints,
            request.NoiseSigma,
            request.NoiseFactor,
            request.DetectOverlaps,
            request.OverlapMergeFactor);

        if (!outcome.Success || outcome.Object is not Pelrenia.Services.DerivativePeakDetectionServices.DerivativePeakResult deriv)
        {
            throw new InvalidOperationException(
                outcome.Message ?? outcome.Exception?.Message ?? "Peak detection failed.");
        }

        var peaks = new List<DetectedPeak>(deriv.Peaks.Count);
        foreach (var p in deriv.Peaks)
        {
            // A NaN width is stored as 0.0. The same value fills both the scale slot and the FWHM
            // slot.
            double width = double.IsNaN(p.Width) ? 0.0 : p.Width;
            // The slots receive width, intensity, the absolute curvature and Source cast to int
            // plus one. So a Source of 0 is stored as a ridge length of 1, and the wavelet path's
            // meaning for that slot does not carry over.
            peaks.Add(new DetectedPeak(
                p.Position,
                width,
                p.Intensity,
                // Curvature is negative at a peak; mirror it.
                Math.Abs(p.Curvature),
                (int)p.Source + 1,
                width));
        }

        return (peaks, deriv.NoiseSigma);
    }
}
