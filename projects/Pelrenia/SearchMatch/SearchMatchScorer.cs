using System;
using System.Collections.Generic;
using System.Linq;
using Pelrenia.Math;
using Pelrenia.SearchMatch.Contracts;

namespace Pelrenia.SearchMatch;

using Math = System.Math;

/// <summary>
/// Scores a candidate phase pattern against an experimental powder pattern using the classical lab
/// “search-match” approach: the candidate's reflections are compared with the experimental lines.
///
/// Lines are compared as full <b>(d, intensity)</b> pairs: a candidate reflection counts as
/// matched only if an experimental line falls within a d-spacing tolerance. The tolerance is the
/// 2θ tolerance of the options, propagated into d for the wavelength in use. Only the d-window
/// that the confirmed 2θ range means (2θ ∈ [2θ_min, 2θ_max]) participates in scoring.
/// </summary>
public static class SearchMatchScorer
{
    private const double NoMonochromator2Theta = 0.0;
    private const double NoPolarizationPk = 0.0;

    /// <summary>
    /// Convert a (2θ, intensity) peak list into search-match lines: d = lambda/(2 sin θ), and the
    /// intensity divided by the Lorentz-polarization factor for the flat-specimen case without a
    /// monochromator (Monochromator2T = 0, Pk = 0). The lines are normalized to the strongest one
    /// and sorted by descending intensity.
    /// </summary>
    public static IReadOnlyList<SearchMatchLine> BuildExperimentalLines(IReadOnlyList<(double TwoTheta, double Intensity)> peaks, double lambda)
    {
        ArgumentNullException.ThrowIfNull(peaks);
        if (peaks.Count == 0 || lambda <= 0.0) return Array.Empty<SearchMatchLine>();

        var lines = new List<SearchMatchLine>(peaks.Count);
        foreach (var (two, i) in peaks)
        {
            // Angles at or beyond 0° and 180° have no finite Bragg d, so they are skipped before
            // conversion.
            if (double.IsNaN(two) || double.IsNaN(i) || two <= 0.0 || two >= 180.0) continue;
            double d = DiffractionMethods.CalculeDBragg(two, lambda);
            if (double.IsNaN(d) || d <= 0.0) continue;
            double lp = DiffractionMethods.LPFactor(two, NoMonochromator2Theta, NoPolarizationPk);
            // A zero or vanishing Lorentz-polarization factor gives a zero intensity here, so the
            // line is dropped instead of blowing up to infinity.
            double corrected = lp > 1e-12 ? i / lp : 0.0;
            if (corrected <= 0.0 || double.IsNaN(corrected)) continue;
            lines.Add(new SearchMatchLine(d, corrected));
        }

        return NormalizeByMaxIntensityDescending(lines);
    }

    public static IReadOnlyList<SearchMatchLine> NormalizeByMaxIntensityDescending(IReadOnlyList<SearchMatchLine> lines)
    {
        ArgumentNullException.ThrowIfNull(lines);
        double max = 0.0;
        for (int i = 0; i < lines.Count; i++)
        {
            if (lines[i].Intensity > max) max = lines[i].Intensity;
        }
        // With no positive intensity there is nothing to normalize against, so the result is empty
        // rather than a list of zero lines.
        if (max <= 0.0) return Array.Empty<SearchMatchLine>();

        var normalized = new List<SearchMatchLine>(lines.Count);
        for (int i = 0; i < lines.Count; i++)
        {
            double intensity = lines[i].Intensity;
            if (intensity <= 0.0 || lines[i].D <= 0.0)
            {
                continue;
            }
            normalized.Add(new SearchMatchLine(lines[i].D, intensity / max));
        }

        // Sorting by descending intensity puts the strongest line first; StrongestDKeys and the
        // required-peak ranking both depend on this order.
        normalized.Sort((a, b) => b.Intensity.CompareTo(a.Intensity));
        return normalized;
    }

    /// <summary>True when a score is computable: data and candidate cover a non-empty 2θ band.</summary>
    public static bool IsScorableRequest(IReadOnlyList<SearchMatchLine> experimental, double lambda, double twoThetaMin, double twoThetaMax)
    {
        ArgumentNullException.ThrowIfNull(experimental);
        return TryWindowInD(experimental, lambda, twoThetaMin, twoThetaMax, out _, out _);
    }

    /// <summary>
    /// The scoring window in d that the confirmed 2θ range means: d(2θ_min) is the largest
    /// d the data can see, d(2θ_max) the smallest.
    /// </summary>
    private static bool TryWindowInD(IReadOnlyList<SearchMatchLine> experimental, double lambda, double twoThetaMin, double twoThetaMax, out double dWinMin, out double dWinMax)
    {
        dWinMin = dWinMax = double.NaN;
        // A window needs a positive wavelength, at least one experimental line and 2θ_max strictly
        // above 2θ_min, otherwise no score is computed.
        if (experimental.Count == 0 || lambda <= 0.0 || twoThetaMax <= twoThetaMin) return false;

        // d falls as 2θ rises, so the upper angle gives the lower d bound and the lower angle the
        // upper one.
        dWinMin = DiffractionMethods.CalculeDBragg(twoThetaMax, lambda);
        dWinMax = DiffractionMethods.CalculeDBragg(twoThetaMin, lambda);
        return !double.IsNaN(dWinMin) && !double.IsNaN(dWinMax) && dWinMax > dWinMin;
    }

    public static SearchMatchScore Score(
        IReadOnlyList<SearchMatchLine> experimental,
        IReadOnlyList<SearchMatchLine> candidate,
        double lambda,
        double twoThetaMin,
        double twoThetaMax,
        SearchMatchOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(experimental);
        ArgumentNullException.ThrowIfNull(candidate);
        options ??= SearchMatchOptions.Default;

        if (candidate.Count == 0 || !TryWindowInD(experimental, lambda, twoThetaMin, twoThetaMax, out double dWinMin, out double dWinMax))
        {
            return SearchMatchScore.Zero;
        }

        // The floor of 1e-6 degrees keeps the propagated tolerance positive, because a zero
        // tolerance would divide by zero in the position term.
        double tol = System.Math.Max(1e-6, options.TwoThetaToleranceDeg);
        var tolerance = DTolerance.Build(lambda, tol, dWinMin, dWinMax);

        double candidateIntensityMatched = 0.0;
        double candidateIntensityTotal = 0.0;
        double positionWeightedMatched = 0.0;
        double intensityAgreementMatched = 0.0;
        double unmatchedStrongIntensity = 0.0;
        int matchedCount = 0;
        int representableCount = 0;

        // Track which experimental lines are explained, to compute Experimental coverage.
        var explainedExperimental = new bool[experimental.Count];

        foreach (var c in candidate)
        {
            // Candidate reflections outside the d-window count neither for nor against the
            // candidate, since the data cannot see them.
            if (c.D < dWinMin || c.D > dWinMax) continue;
            representableCount++;
            candidateIntensityTotal += c.Intensity;

            // Position tolerance in d for THIS candidate's d and λ.
            double posTol = tolerance.Evaluate(c.D);

            // Nearest experimental line within the tolerance.
            int bestIndex = -1;
            // Starting from posTol means only lines within the tolerance can win; with "<=" a
            // later line at an equal distance takes the match.
            double bestDistance = posTol;
            for (int i = 0; i < experimental.Count; i++)
            {
                double distance = System.Math.Abs(experimental[i].D - c.D);
                if (distance <= bestDistance)
                {
                    bestDistance = distance;
                    bestIndex = i;
                }
            }

            if (bestIndex >= 0)
            {
                matchedCount++;
                candidateIntensityMatched += c.Intensity;
                // Position weight runs from 1 at an exact match to 0 at the tolerance edge,
                // weighted by candidate intensity. For example, a distance of half the tolerance
                // on a line of intensity 0.8 adds 0.4.
                positionWeightedMatched += (1.0 - bestDistance / posTol) * c.Intensity;
                // Both intensities are normalized to the strongest line, so their difference lies
                // in [0, 1] in normal use; the clamp below covers anything outside that.
                double agreement = 1.0 - System.Math.Abs(c.Intensity - experimental[bestIndex].Intensity);
                if (agreement < 0.0) agreement = 0.0;
                intensityAgreementMatched += agreement * c.Intensity;
                // Several candidate reflections may claim the same experimental line, and it is
                // counted only once toward experimental coverage.
                explainedExperimental[bestIndex] = true;
            }
            else if (c.Intensity >= options.MissingPeakIntensityThreshold)
            {
                // A confident candidate reflection with no experimental line: evidence against.
                unmatchedStrongIntensity += c.Intensity;
            }
        }

        // Every candidate line is outside the window, or the candidate has no intensity there; a
        // Zero result avoids dividing by zero below.
        if (representableCount == 0 || candidateIntensityTotal <= 0.0)
        {
            // No part of the candidate's pattern falls inside the confirmed 2θ band: there is
            // genuinely nothing to compare.
            return SearchMatchScore.Zero;
        }

        // Supported part of the experimental pattern = experimental intensity inside the same d-window.
        double experimentalTotal = 0.0;
        double experimentalSupported = 0.0;
        for (int i = 0; i < experimental.Count; i++)
        {
            double d = experimental[i].D;
            if (d < dWinMin || d > dWinMax) continue;
            experimentalTotal += experimental[i].Intensity;
            if (explainedExperimental[i]) experimentalSupported += experimental[i].Intensity;
        }
        double experimentalCoverage = experimentalTotal > 0.0 ? experimentalSupported / experimentalTotal : 0.0;

        double candidateCoverage = candidateIntensityMatched / candidateIntensityTotal;
        double positionAgreement = candidateIntensityMatched > 0.0 ? positionWeightedMatched / candidateIntensityMatched : 0.0;
        double intensityAgreement = candidateIntensityMatched > 0.0 ? intensityAgreementMatched / candidateIntensityMatched : 0.0;
        // The penalty is exponential in the unmatched strong intensity. For example, with weight 2
        // and 0.5 unmatched, the factor is e^-1, about 0.37.
        double missingFactor = System.Math.Exp(-options.MissingPeakPenaltyWeight * unmatchedStrongIntensity);

        // The factors multiply, so any factor at zero (for example no matched line, giving zero
        // position agreement) sets the whole score to zero when its weight is positive.
        double score = 100.0
            * System.Math.Pow(candidateCoverage, options.CoverageWeight)
            * System.Math.Pow(positionAgreement, options.PositionWeight)
            * System.Math.Pow(intensityAgreement, options.IntensityWeight)
            * System.Math.Pow(experimentalCoverage, options.ExperimentalWeight)
            * missingFactor;

        // Pow of zero to a zero weight and similar edge cases are cleaned up here so callers never
        // receive NaN.
        if (double.IsNaN(score) || score < 0.0) score = 0.0;

        return new SearchMatchScore(score, candidateCoverage, positionAgreement, intensityAgreement, matchedCount, representableCount, unmatchedStrongIntensity, experimentalCoverage);
    }

    /// <summary>
    /// Explain the score: which experimental line each representable candidate reflection matched, and which
    /// experimental lines were explained. Uses the same window and tolerance rule as <see cref="Score"/>.
    /// </summary>
    public static SearchMatchLineMatches MatchLines(
        IReadOnlyList<SearchMatchLine> experimental,
        IReadOnlyList<SearchMatchLine> candidate,
        double lambda,
        double twoThetaMin,
        double twoThetaMax,
        SearchMatchOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(experimental);
        ArgumentNullException.ThrowIfNull(candidate);
        options ??= SearchMatchOptions.Default;

        // These guards mirror TryWindowInD, so MatchLines reports against the same window that
        // Score uses.
        if (experimental.Count == 0 || candidate.Count == 0 || lambda <= 0.0 || twoThetaMax <= twoThetaMin)
        {
            return SearchMatchLineMatches.Empty;
        }

        double d1a = DiffractionMethods.CalculeDBragg(twoThetaMax, lambda);
        double d1b = DiffractionMethods.CalculeDBragg(twoThetaMin, lambda);
        if (double.IsNaN(d1a) || double.IsNaN(d1b) || d1b <= d1a)
        {
            return SearchMatchLineMatches.Empty;
        }

        var tolerance = DTolerance.Build(lambda, System.Math.Max(1e-6, options.TwoThetaToleranceDeg), d1a, d1b);

        var matches = new List<SearchMatchLineMatch>();
        var explained = new bool[experimental.Count];

        foreach (var c in candidate)
        {
            if (c.D < d1a || c.D > d1b) continue;

            double posTol = tolerance.Evaluate(c.D);
            int bestIndex = -1;
            double bestDistance = posTol;
            for (int i = 0; i < experimental.Count; i++)
            {
                double distance = System.Math.Abs(experimental[i].D - c.D);
                if (distance <= bestDistance)
                {
                    bestDistance = distance;
                    bestIndex = i;
                }
            }

            if (bestIndex >= 0) explained[bestIndex] = true;
            // An unmatched reflection carries index -1 and a NaN distance, so callers must check
            // the index before reading the distance.
            matches.Add(new SearchMatchLineMatch(c.D, c.Intensity, bestIndex, bestIndex >= 0 ? bestDistance : double.NaN));
        }

        return new SearchMatchLineMatches(matches, explained, matches.Count);
    }

    /// <summary>
    /// <b>Required peaks as a hard constraint.</b> True when every declared required 2θ lies inside
    /// the confirmed range, has a candidate line within the position tolerance, and is explained by a
    /// distinct resolved observable among the strongest <c>RequiredPeakTopN</c> of the candidate.
    ///
    /// Deliberately a hard gate and NOT a score penalty: a candidate that fails is rejected, not
    /// scored zero. An empty required set always passes.
    /// </summary>
    public static bool SatisfiesRequiredPeaks(
        IReadOnlyList<SearchMatchLine> candidate,
        IReadOnlyList<double> requiredTwoTheta,
        double lambda,
        double twoThetaMin,
        double twoThetaMax,
        SearchMatchOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(candidate);
        ArgumentNullException.ThrowIfNull(requiredTwoTheta);
        if (requiredTwoTheta.Count == 0) return true;

        options ??= SearchMatchOptions.Default;
        if (candidate.Count == 0 || lambda <= 0.0 || twoThetaMax <= twoThetaMin) return false;

        double tol = System.Math.Max(1e-6, options.TwoThetaToleranceDeg);
        int topN = System.Math.Max(1, options.RequiredPeakTopN);

        // 0) the required angles must lie inside the confirmed range, otherwise they are not
        //    requirements but a misdeclared constant that should break here rather than gate silently.
        foreach (double required in requiredTwoTheta)
        {
            // The negated comparisons also reject a NaN required angle.
            if (!(required >= twoThetaMin) || !(required <= twoThetaMax)) return false;
        }

        // 1) every required angle has a candidate line within ±tol in 2θ, checked on the whole pattern.
        foreach (double required in requiredTwoTheta)
        {
            // Lower 2θ gives larger d, so required minus tol bounds the d interval from above. The
            // clamps keep both angles inside (0°, 180°).
            double dHigh = DiffractionMethods.CalculeDBragg(System.Math.Max(1e-6, required - tol), lambda);
            double dLow = DiffractionMethods.CalculeDBragg(System.Math.Min(179.999, required + tol), lambda);

            bool any = false;
            foreach (var line in candidate)
            {
                if (line.D >= dLow && line.D <= dHigh)
                {
                    any = true;
                    break;
                }
            }
            if (!any) return false;
        }

        // 2) RESOLVED observables, not raw lines: lines closer than the tolerance form ONE
        //    observable. Each required angle is assigned greedily to the first (strongest)
        //    observable that explains it, without backtracking.
        var observables = GroupObservablePeaksCore(candidate, lambda, twoThetaMin, twoThetaMax, tol);
        // Only the strongest topN resolved observables may explain requirements; observables are
        // already ordered by intensity.
        int usable = System.Math.Min(topN, observables.Count);
        var owner = new List<double>?[usable];
        foreach (double required in requiredTwoTheta)
        {
            bool assigned = false;
            for (int i = 0; i < usable; i++)
            {
                if (!observables[i].Explains(required, tol)) continue;
                // An observable already holding a required angle farther than the tolerance
                // from this one cannot explain this one too.
                if (owner[i] is not null && owner[i]!.Exists(other => System.Math.Abs(other - required) > tol)) continue;
                owner[i] ??= new List<double>();
                owner[i]!.Add(required);
                assigned = true;
                break;
            }
            if (!assigned) return false;
        }
        return true;
    }

    internal static List<(double TwoTheta, double Intensity)> GroupObservablePeaks(
        IReadOnlyList<SearchMatchLine> candidate,
        double lambda,
        double twoThetaMin,
        double twoThetaMax,
        double tolDeg)
    {
        ArgumentNullException.ThrowIfNull(candidate);
        return GroupObservablePeaksCore(candidate, lambda, twoThetaMin, twoThetaMax, System.Math.Max(1e-6, tolDeg))
            .ConvertAll(g => (g.TwoTheta, g.Intensity));
    }

    private static List<ObservablePeak> GroupObservablePeaksCore(
        IReadOnlyList<SearchMatchLine> candidate,
        double lambda,
        double twoThetaMin,
        double twoThetaMax,
        double tol)
    {
        var visible = new List<(double Two, double P)>();
        // The visible list is created before this guard but left unused when it returns early.
        if (lambda <= 0.0 || twoThetaMax <= twoThetaMin) return new List<ObservablePeak>();
        // Every candidate line inside the measured 2θ range [2θ_min, 2θ_max]
        // (closed d-bounds) is a potential observable; outside it is
        // invisible and contributes nothing, whatever its weight.
        double dHigh = DiffractionMethods.CalculeDBragg(twoThetaMax, lambda);
        double dLow = DiffractionMethods.CalculeDBragg(twoThetaMin, lambda);
        foreach (var line in candidate)
        {
            if (line.D < dHigh || line.D > dLow) continue;
            double two = DiffractionMethods.Calcule2ThetaBragg(line.D, lambda);
            // Multiplying by the Lorentz-polarization factor undoes the division made in
            // BuildExperimentalLines, giving back raw-scale peak heights before lines are summed.
            double p = line.Intensity * DiffractionMethods.LPFactor(two, 0.0, 0.0);
            if (p <= 0.0 || double.IsNaN(two)) continue;
            visible.Add((two, p));
        }
        visible.Sort((a, b) => a.Two.CompareTo(b.Two));

        // Group visible lines lying within tol (in 2θ) of the group's first line:
        // a group is one edge the instrument cannot resolve.
        var groups = new List<ObservablePeak>();
        int i0 = 0;
        while (i0 < visible.Count)
        {
            int end = i0 + 1;
            while (end < visible.Count && visible[end].Two - visible[i0].Two <= tol) end++;
            double total = 0.0, weighted = 0.0;
            for (int k = i0; k < end; k++)
            {
                total += visible[k].P;
                weighted += visible[k].P * visible[k].Two;
            }
            // The centre is the intensity-weighted mean 2θ. For example, lines at 30.00 and 30.04
            // with weights 3 and 1 give a centre of 30.01. Total is positive because zero weights
            // were dropped.
            groups.Add(new ObservablePeak(weighted / total, total, visible[i0].Two, visible[end - 1].Two, visible.GetRange(i0, end - i0).ConvertAll(v => v.Two)));
            i0 = end;
        }

        // Ties on intensity fall back to the lower 2θ, which keeps the order, and so the greedy
        // assignment, deterministic.
        groups.Sort((a, b) => b.Intensity.CompareTo(a.Intensity) is var c && c != 0 ? c : a.TwoTheta.CompareTo(b.TwoTheta));
        return groups;
    }

    /// <summary>
    /// A resolved instrumental observable: the lines the instrument cannot tell apart, explained
    /// by their intensity-weighted centre or by a member within the tolerance. A requirement is
    /// never attributed beyond the outer members of its own group plus the tolerance.
    /// </summary>
    private sealed record ObservablePeak(double TwoTheta, double Intensity, double FirstMember, double LastMember, List<double> Members)
    {
        public bool Explains(double r, double tol)
        {
            if (System.Math.Abs(TwoTheta - r) <= tol) return true;
            // This range check stops a wide group from claiming a requirement outside its own
            // members plus the tolerance.
            if (r < FirstMember - tol || r > LastMember + tol) return false;
            foreach (double m in Members) if (System.Math.Abs(m - r) <= tol) return true;
            return false;
        }
    }

    /// <summary>
    /// The d-tolerance for a 2θ tolerance: the propagated value Δ(d) = tol·π/180·d²·cos θ/λ is
    /// computed exactly at the lower bound, the middle and the upper bound of the d-window, and
    /// interpolated in between by the quadratic through those three anchors. The result is floored
    /// at half the smallest anchor (1e−6 when that is not positive).
    /// </summary>
    private readonly struct DTolerance
    {
        private readonly double x0;        // first anchor: the lower bound dMin
        private readonly double x1;        // second anchor: the middle dMid
        private readonly double c0;        // Δ(x0): tol at the lower bound
        private readonly double c1;        // first divided difference between x0 and x1
        private readonly double c2;        // second divided difference on the three anchors
        private readonly double floor;     // half the smallest anchor value

        private DTolerance(double x0, double x1, double c0, double c1, double c2, double floor)
        {
            this.x0 = x0;
            this.x1 = x1;
            this.c0 = c0;
            this.c1 = c1;
            this.c2 = c2;
            this.floor = floor;
        }

        /// <summary>Quadratic through d₀ (lower bound), d₁ (middle) and d₂ (upper bound) — the three exact Δ values already computed; see the type summary.</summary>
        public double Evaluate(double d)
        {
            // This is the Newton form of the quadratic through the three anchors, so it reproduces
            // the exact Δ at dMin, the middle and dMax.
            double quadratic = c0 + c1 * (d - x0) + c2 * (d - x0) * (d - x1);
            return quadratic < floor ? floor : quadratic;
        }

        public static DTolerance Build(double lambda, double tol2ThetaDeg, double dMin, double dMax)
        {
            // Three exact anchors at the ENDS and the MIDPOINT of the observable span.
            double anchor = 0.5 * (dMin + dMax);
            double tolMin = Exact(dMin, lambda, tol2ThetaDeg);
            double tolMid = Exact(anchor, lambda, tol2ThetaDeg);
            double tolMax = Exact(dMax, lambda, tol2ThetaDeg);
            // The window check guarantees dMax > dMin, so neither denominator is zero.
            double d1 = (tolMid - tolMin) / (anchor - dMin);
            double d2 = ((tolMax - tolMid) / (dMax - anchor) - d1) / (dMax - dMin);
            double floor = 0.5 * System.Math.Min(tolMin, System.Math.Min(tolMid, tolMax));
            return new DTolerance(dMin, anchor, tolMin, d1, d2, floor > 0.0 ? floor : 1e-6);
        }

        private static double Exact(double d, double lambda, double tol2ThetaDeg)
        {
            double lOverTwoD = lambda / (2.0 * d);
            double oneMinusSq = 1.0 - lOverTwoD * lOverTwoD;
            // Where λ/2d reaches 1 there is no Bragg angle, and cos θ is taken as 0 instead of
            // NaN.
            double cosTerm = oneMinusSq > 0.0 ? System.Math.Sqrt(oneMinusSq) : 0.0;
            return tol2ThetaDeg * System.Math.PI / 180.0 * d * d * cosTerm / lambda;
        }
    }

    /// <summary>
    /// The <paramref name="count"/> strongest experimental lines, ranked by intensity, as keys:
    /// each key is d rounded to integer thousandths; only positive keys are kept, without duplicates.
    /// </summary>
    public static IReadOnlyList<int> StrongestDKeys(IReadOnlyList<SearchMatchLine> experimental, int count)
    {
        ArgumentNullException.ThrowIfNull(experimental);
        if (experimental.Count == 0 || count <= 0) return Array.Empty<int>();

        return experimental
            .OrderByDescending(l => l.Intensity)
            .Take(count)
            .Select(l => (int)System.Math.Round(l.D * 1000.0))
            .Where(key => key > 0)
            .Distinct()
            .ToList();
    }
}
