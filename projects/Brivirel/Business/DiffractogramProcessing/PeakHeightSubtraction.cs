/*
 * Copies the app's peak and phase-line records into the library's matching types, runs the library
 * subtraction, and copies its three outputs back into an app-side result. Every argument other
 * than the peaks and phases is forwarded unchanged.
 */
using System.Collections.Generic;

namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>Façade over <see cref="Pelrenia.SearchMatch.PeakHeightSubtraction"/> with its own nested types.</summary>
public static class PeakHeightSubtraction
{
    public readonly record struct DetectedPeak(double TwoTheta, double Area, double Fwhm, double Eta);

    public readonly record struct PhaseLine(double D, double Intensity);

    public sealed class SubtractionResult
    {
        public required double[] ResidualAreas { get; init; }
        public required double[] ResidualHeights { get; init; }
        /// <summary>
        /// Each entry pairs a 2θ value with an intensity, as returned by the library.
        /// </summary>
        public required List<(double TwoTheta, double Intensity)> DrawReflections { get; init; }
    }

    public static SubtractionResult Subtract(
        IReadOnlyList<DetectedPeak> peaks,
        IReadOnlyList<IReadOnlyList<PhaseLine>> phases,
        double lambda,
        double twoThetaMin,
        double twoThetaMax,
        double matchToleranceDeg,
        double relativeIntensityThreshold)
    {
        var detected = new List<Pelrenia.SearchMatch.PeakHeightSubtraction.DetectedPeak>();
        detected.AddRange(peaks.Select(p => new Pelrenia.SearchMatch.PeakHeightSubtraction.DetectedPeak(p.TwoTheta, p.Area, p.Fwhm, p.Eta)));
        var detectedPeaks = detected.AsReadOnly();
        // Each phase becomes its own read-only list, so the grouping of lines per phase and their
        // order are kept.
        var phaseLines = new List<IReadOnlyList<Pelrenia.SearchMatch.PeakHeightSubtraction.PhaseLine>>();
        phaseLines.AddRange(phases.Select(phase =>
        {
            var lines = new List<Pelrenia.SearchMatch.PeakHeightSubtraction.PhaseLine>();
            lines.AddRange(phase.Select(l => new Pelrenia.SearchMatch.PeakHeightSubtraction.PhaseLine(l.D, l.Intensity)));
            return (IReadOnlyList<Pelrenia.SearchMatch.PeakHeightSubtraction.PhaseLine>)lines.AsReadOnly();
        }));
        var result = Pelrenia.SearchMatch.PeakHeightSubtraction.Subtract(detectedPeaks, phaseLines.AsReadOnly(), lambda, twoThetaMin, twoThetaMax, matchToleranceDeg, relativeIntensityThreshold);
        // The result holds the same array and list references the library returned. Nothing is
        // copied.
        return new SubtractionResult
        {
            ResidualAreas = result.ResidualAreas,
            ResidualHeights = result.ResidualHeights,
            DrawReflections = result.DrawReflections
        };
    }
}
