/*
 * Declares profile fitting over named experimental files in a work folder, seeded with per-peak
 * positions, intensities and FWHMs plus a background floor, and configured by a ProfileFitRequest.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Brivirel.Business.DiffractogramProcessing;

public interface IProfileFitService
{
    Task<ProfileFitResult> FitAsync(
        string workFolder,
        IReadOnlyList<string> experimentalFileNames,
        double[] peakPositions,
        double[] peakIntensities,
        double[] peakFwhms,
        double backgroundFloor,
        ProfileFitRequest request,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the same inputs as FitAsync but returns a string inscription instead of a
    /// ProfileFitResult.
    /// </summary>
    Task<string> BuildInscriptionAsync(
        string workFolder,
        IReadOnlyList<string> experimentalFileNames,
        double[] peakPositions,
        double[] peakIntensities,
        double[] peakFwhms,
        double backgroundFloor,
        ProfileFitRequest request,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);
}
