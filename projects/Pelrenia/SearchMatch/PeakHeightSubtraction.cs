using Pelrenia.Math;
using Pelrenia.SearchMatch.Contracts;

namespace Pelrenia.SearchMatch;

/// <summary>
/// Subtracts each already-identified phase's pseudo-Voigt peaks from the <i>observed</i> peak list and
/// leaves a residual peak list for the next identification round: the phase&rsquo;s LP-corrected reflection
/// stick set is scaled to the heights of the detected peaks with least squares, and that scaled pattern is
/// subtracted.
///
/// <para>The same scale factors give the set of reflection ticks to draw: each tick is placed at the
/// reflection position with intensity = its LP-corrected intensity &times; its phase&rsquo;s fitted scale factor.</para>
/// </summary>
public static class PeakHeightSubtraction
{
    /// <summary>A detected (experimental) peak: position (deg), area, FWHM (deg) and Lorentzian fraction
    /// &lsquo;eta&rsquo;. FWHM and eta are used to turn area into height and back; a peak without a profile
    /// (<paramref name="Fwhm"/> not positive) uses its area as height.</summary>
    public readonly record struct DetectedPeak(double TwoTheta, double Area, double Fwhm, double Eta);

    /// <summary>One reference reflection: <paramref name="D"/> is the d-spacing in Å, <paramref name="Intensity"/>
    /// the relative intensity (any positive scale).</summary>
    public readonly record struct PhaseLine(double D, double Intensity);

    /// <summary>Result of the height subtraction: a residual area list (ready to feed the next round), the
    /// matching residual heights, and the fitted stick set for the overlay.</summary>
    public sealed class SubtractionResult
    {
        public required double[] ResidualAreas { get; init; }
        public required double[] ResidualHeights { get; init; }
        /// <summary>(2&theta;&deg;, LP-corrected intensity &times; scale) sticks for <i>all</i> phases combined.</summary>
        public required System.Collections.Generic.List<(double TwoTheta, double FitIntensity)> DrawReflections { get; init; }
    }

    /// <summary>
    /// Peak-height subtraction of <paramref name="phases"/> from <paramref name="peaks"/>. For each phase: take its
    /// reflections in range (≥ <paramref name="relativeIntensityThreshold"/> × its strongest), compute each one's
    /// LP-corrected intensity, find the detected peak it coincides with, convert that intensity into a height with
    /// the detected peak's profile (<see cref="Pelrenia.Math.DiffractionMethods.psVoigtPeakHeight"/>, using its
    /// FWHM/η) and form the least-squares scale factor s = &Sigma;(H<sub>i</sub>·h<sub>i</sub>) /
    /// &Sigma;(h<sub>i</sub>·h<sub>i</sub>) over the matched reflections. The scaled heights of all phases are
    /// subtracted from the detected heights, clipped at zero, and converted back to areas. Peaks with no coinciding
    /// reference line keep their full detected height.
    /// </summary>
    /// <param name="peaks">Detected peaks of the current experimental profile; its elements index the
    /// result&rsquo;s <see cref="SubtractionResult.ResidualAreas"/>.</param>
    /// <param name="phases">Per-phase line lists (d in Å, intensity relative); a null or empty entry is skipped.</param>
    /// <param name="lambda">Wavelength (Å) used to convert phase d → 2θ.</param>
    /// <param name="twoThetaMin">Lower 2θ bound for considering phase peaks (deg).</param>
    /// <param name="twoThetaMax">Upper 2θ bound for considering phase peaks (deg).</param>
    /// <param name="matchToleranceDeg">Centre-distance tolerance (deg) for calling a phase peak &ldquo;explained by&rdquo; a detected peak.</param>
    /// <param name="relativeIntensityThreshold">Drop phase reflections weaker than this fraction of the phase&rsquo;s
    /// strongest before fitting. 0 keeps every line.</param>
    public static SubtractionResult Subtract(System.Collections.Generic.IReadOnlyList<DetectedPeak> peaks,
        System.Collections.Generic.IReadOnlyList<System.Collections.Generic.IReadOnlyList<PhaseLine>> phases,
        double lambda, double twoThetaMin, double twoThetaMax, double matchToleranceDeg, double relativeIntensityThreshold)
    {
        System.ArgumentNullException.ThrowIfNull(peaks);
        System.ArgumentNullException.ThrowIfNull(phases);
        var n = peaks.Count;
        // Per-peak experimental heights, indexed like peaks; every residual below is measured
        // against these, never against areas.
        var heights = new double[n];
        for (var i = 0; i < n; i++)
        {
            var p = peaks[i];
            // A peak without a usable FWHM (zero, negative or NaN) passes its area through
            // unchanged as its height, so area and height share one scale for it.
            heights[i] = HasProfile(p.Fwhm) ? p.Area * DiffractionMethods.psVoigtPeakHeight(p.Fwhm, p.Eta) : p.Area;
        }
        // Accumulates the scaled heights of every phase, so phases that hit the same detected peak
        // add up before the single clip at zero.
        var subtractedHeights = new double[n];
        var drawTicks = new System.Collections.Generic.List<(double TwoTheta, double FitIntensity)>();
        foreach (var phaseRecord in phases)
        {
            if (phaseRecord == null || phaseRecord.Count == 0) continue;
            // Filter weak phase reflections before fitting.
            var maxIntensity = 0.0;
            for (var k = 0; k < phaseRecord.Count; k++) if (phaseRecord[k].Intensity > maxIntensity) maxIntensity = phaseRecord[k].Intensity;
            // The cutoff is relative to this phase's own strongest line; a zero or negative
            // threshold, or a phase whose intensities are all non-positive, keeps every line.
            var minIntensity = relativeIntensityThreshold > 0 && maxIntensity > 0 ? relativeIntensityThreshold * maxIntensity : 0.0;
            // 1. LP-corrected reflections in range + LS-fit of the phase's scale s.
            var threshold = 0.0; var denom = 0.0;
            var contributions = new System.Collections.Generic.List<(int PeakIdx, double Height2Theta)>();
            var phaseTicks = new System.Collections.Generic.List<(double TwoTheta, double Intensity)>();
            for (var i = 0; i < phaseRecord.Count; i++)
            {
                var l = phaseRecord[i];
                if (l.Intensity < minIntensity) continue;
                var twoTheta = DiffractionMethods.Calcule2ThetaBragg(l.D, lambda);
                if (double.IsNaN(twoTheta) || twoTheta < twoThetaMin || twoTheta > twoThetaMax) continue;
                // A tick is drawn for every in-range line, matched or not, but only matched lines
                // enter the fit below.
                var hEx = l.Intensity * DiffractionMethods.LPFactor(twoTheta, 0, 0);
                if (hEx <= 0) continue;
                phaseTicks.Add((twoTheta, hEx));
                // Several reflections may land on the same detected peak; each adds its own term
                // to the fit and its own share to the subtraction.
                var peakIdx = NearestPeakWithin(peaks, twoTheta, matchToleranceDeg);
                if (peakIdx < 0) continue;
                var p = peaks[peakIdx];
                // The reference intensity is shaped with the detected peak's FWHM and eta, so it
                // is a height on the same profile as heights[peakIdx].
                var height = HasProfile(p.Fwhm) ? hEx * DiffractionMethods.psVoigtPeakHeight(p.Fwhm, p.Eta) : hEx;
                contributions.Add((peakIdx, height));
                threshold += heights[peakIdx] * height; denom += height * height;
            }
            // The scale is never negative, and a phase with no matched reflections (denom near
            // zero) gets scale 0 and subtracts nothing. Example: H = 10 and 4 against h = 2 and 1
            // gives s = (20+4)/(4+1) = 4.8.
            var scale = denom > 1e-30 ? System.Math.Max(0, threshold / denom) : 0.0;
            // 2. Scaled heights to subtract per matched peak, plus the scaled stick set for the overlay.
            foreach (var (peakIdx, height) in contributions) subtractedHeights[peakIdx] += scale * height;
            // Ticks for all phases go into one list in phase order, so the overlay cannot tell
            // phases apart.
            foreach (var t in phaseTicks) drawTicks.Add((t.TwoTheta, scale * t.Intensity));
        }
        var residualHeights = new double[n];
        var residualAreas = new double[n];
        for (var i = 0; i < n; i++)
        {
            var p = peaks[i];
            // Clipping at zero keeps oversubtracted peaks at zero residual height instead of
            // negative; peaks no phase touched keep their full height.
            var resH = System.Math.Max(0, heights[i] - subtractedHeights[i]);
            residualHeights[i] = resH;
            // Converting back with the same FWHM and eta lets the residual list feed the next
            // round as areas.
            residualAreas[i] = HasProfile(p.Fwhm) ? DiffractionMethods.psVoigtAreaFromHeight(resH, p.Fwhm, p.Eta) : resH;
        }
        return new SubtractionResult
        {
            ResidualAreas = residualAreas,
            ResidualHeights = residualHeights,
            DrawReflections = drawTicks
        };
    }

    private static bool HasProfile(double fwhm) => !double.IsNaN(fwhm) && fwhm > 0;

    /// <summary>Index of the detected peak whose 2θ is closest to <paramref name="twoTheta"/> within a tolerance
    /// &mdash; the global <paramref name="tolDeg"/> widened to half the peak&rsquo;s FWHM for a peak with a profile.
    /// -1 if none in range.</summary>
    private static int NearestPeakWithin(System.Collections.Generic.IReadOnlyList<DetectedPeak> peaks, double twoTheta, double tolDeg)
    {
        // Ties in distance keep the earlier index because the comparison is strict.
        int bestI = -1; double bestDist = double.MaxValue;
        for (var i = 0; i < peaks.Count; i++)
        {
            var d = System.Math.Abs(peaks[i].TwoTheta - twoTheta);
            var tol = tolDeg;
            // A broad peak catches lines within half its FWHM even when that exceeds tolDeg; e.g.
            // FWHM 0.4 with tolDeg 0.1 gives a window of ±0.2.
            if (HasProfile(peaks[i].Fwhm)) tol = System.Math.Max(tol, 0.5 * peaks[i].Fwhm);
            if (d <= tol && d < bestDist) { bestDist = d; bestI = i; }
        }
        return bestI;
    }
}
