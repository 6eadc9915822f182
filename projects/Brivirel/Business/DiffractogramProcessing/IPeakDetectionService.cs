/*
 * Declares peak detection on an x/y series and FWHM estimation at given peak positions, both
 * configured by the same PeakDetectionRequest type.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.Business.DiffractogramProcessing;

public interface IPeakDetectionService
{
    Task<PeakDetectionResult> DetectAsync(
        double[] x,
        double[] y,
        string label,
        PeakDetectionRequest request,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The caller supplies the peak positions, so this member finds no peaks itself and returns one
    /// double array of FWHMs.
    /// </summary>
    Task<double[]> EstimateFwhmsAsync(
        double[] x,
        double[] y,
        IReadOnlyList<double> positions,
        PeakDetectionRequest request,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);
}
