/*
 * Compares two fits of the same measured pattern, a simple and a complex model, and shows where
 * the complex one lowers the weighted residuals. Locate first runs Refuse, so every later loop can
 * assume all arrays share one length and one grid. Describe then tags each reflection as strong,
 * finds its partner across phases, sets its displacement sign and marks it as isolated. Classify
 * uses those partners to label each point Core, Between or Rest, and Fold averages residuals
 * around each phase's isolated reflections. The drop in weighted sum of squares is then split
 * among the three regions.
 */
using Pelrenia.Results;

namespace Pelrenia.Analysis;

/// <summary>
/// Finds what a second phase corrects in a pattern that would otherwise have
/// been fitted well by one. Position matching carries over: a shift of a
/// phase's d-spacing must have the same sign at all of its reflections, and
/// telling phases apart by where their peaks are is exactly what the fit was
/// asked to do. Profile shape is compared only along that displacement axis,
/// never both.
/// </summary>
public sealed class ModelGainLocator : IModelGainLocator
{
    /// <summary>
    /// These labels fill ReflectionInfo.Source and the axis reported for each folded phase, so
    /// callers can tell how the fold direction was chosen.
    /// </summary>
    private const string AxisTowardPhase = "toward_other_phase";
    private const string AxisTowardComposition = "toward_other_composition";
    private const string AxisTwoTheta = "two_theta";
    private const string AxisMixed = "mixed";

    public ModelGainMap Locate(ModelPattern simple, ModelPattern complex, ModelGainOptions options)
    {
        ArgumentNullException.ThrowIfNull(simple);
        ArgumentNullException.ThrowIfNull(complex);
        ArgumentNullException.ThrowIfNull(options);

        // This must come before anything indexes the arrays, because it is what guarantees equal
        // lengths, equal X and equal W in both runs.
        var refusal = Refuse(simple, complex);
        if (refusal != null) return ModelGainMap.Refused(refusal.Code, refusal.Message);

        var n = complex.X.Length;
        var x = complex.X;
        var y = complex.Y;
        var w = complex.W;
        var r1 = new double[n];
        var r2 = new double[n];
        var d = new double[n];
        double ss_simple = 0, ss_complex = 0, ss_total = 0;
        for (var i = 0; i < n; i++)
        {
            // Residuals are scaled by the square root of the weight, so r1[i]² equals w[i]·res1²,
            // matching the sums below.
            var sigma = System.Math.Sqrt(w[i]);
            var res1 = y[i] - simple.Yc[i];
            var res2 = y[i] - complex.Yc[i];
            r1[i] = res1 * sigma;
            r2[i] = res2 * sigma;
            // Since res1 - res2 equals complex.Yc - simple.Yc, r1[i] - r2[i] equals d[i] at every
            // point.
            d[i] = (complex.Yc[i] - simple.Yc[i]) * sigma;
            ss_simple += w[i] * res1 * res1;
            ss_complex += w[i] * res2 * res2;
            // The weighted sum of y² is the denominator for both rms ratios, which work like an
            // Rwp.
            ss_total += w[i] * y[i] * y[i];
        }

        // Describe must run before Classify, because Between intervals come from the partners it
        // sets.
        var reflections = Describe(complex.Phases, options);
        var regions = Classify(x, reflections, options);
        var points = new GainPoint[n];
        for (var i = 0; i < n; i++)
        {
            points[i] = new GainPoint(x[i], y[i], simple.Yc[i], complex.Yc[i], r1[i], r2[i], d[i], regions[i]);
        }

        var folded = new List<FoldedResidual>(complex.Phases.Count);
        for (var p = 0; p < complex.Phases.Count; p++)
        {
            // Only strong, isolated reflections are folded; a phase with none gets a fold with no
            // bins and NaN rms values.
            var used = reflections.Where(r => r.Phase == p && r.Used).ToList();
            folded.Add(Fold(complex.Phases[p].Label, used, x, r1, r2, d, options));
        }

        // mss is positive when the complex model fits better; each region's share is its own sum
        // of r1² - r2² divided by mss.
        var mss = ss_simple - ss_complex;
        var regionStats = new List<GainRegion>(3);
        foreach (var kind in new[] { GainRegionKind.Core, GainRegionKind.Between, GainRegionKind.Rest })
        {
            var count = 0;
            double m1 = 0, m2 = 0, mss_region = 0;
            for (var i = 0; i < n; i++)
            {
                if (regions[i] != kind) continue;
                count++;
                m1 += r1[i];
                m2 += r2[i];
                mss_region += r1[i] * r1[i] - r2[i] * r2[i];
            }
            // The three regions cover every point, so the shares add to 1; for example, with mss
            // 10 and Core at 7, Core's share is 0.7. A region that got worse has a negative share.
            regionStats.Add(new GainRegion(kind, count, count > 0 ? m1 / count : double.NaN, count > 0 ? m2 / count : double.NaN, mss_region, mss != 0 ? mss_region / mss : double.NaN));
        }

        // NaN when every measured intensity is zero, since the ratio has no scale then.
        var rmsSimple = ss_total > 0 ? System.Math.Sqrt(ss_simple / ss_total) : double.NaN;
        var rmsComplex = ss_total > 0 ? System.Math.Sqrt(ss_complex / ss_total) : double.NaN;
        return new ModelGainMap(points, folded, regionStats, ss_simple, ss_complex, rmsSimple, rmsComplex, null);
    }

    /// <summary>
    /// Each run is checked on its own first, then the pair; the first failing check decides the
    /// code returned.
    /// </summary>
    private static ModelGainRefusal? Refuse(ModelPattern simple, ModelPattern complex)
    {
        foreach (var chart in new[] { simple, complex })
        {
            var n0 = chart.X?.Length ?? 0;
            if (n0 == 0 || chart.Y == null || chart.Y.Length != n0)
                return new ModelGainRefusal("different_points", "One of the two runs has no measured points to compare.");
            if (chart.Yc == null || chart.Yc.Length != n0)
                return new ModelGainRefusal("no_calculated", "One of the two runs has no calculated pattern for every point.");
            if (chart.W == null || chart.W.Length != n0 || !chart.W.Any(v => v > 0))
                return new ModelGainRefusal("no_weights", "One of the two runs has no point weights, so the residuals cannot be put in units of sigma.");
        }

        if (!string.Equals(simple.DataFingerprint, complex.DataFingerprint, StringComparison.Ordinal))
            return new ModelGainRefusal("different_data", "The two runs do not use the same data file, so their curves cannot be compared point by point.");

        // Indexing X[0] is sound here because the loop above rejected empty X.
        if (simple.X[0] != complex.X[0] || simple.X[^1] != complex.X[^1])
            return new ModelGainRefusal("different_window", "The two runs do not use the same 2theta window.");

        if (simple.X.Length != complex.X.Length)
            return new ModelGainRefusal("different_points", "The two runs do not have the same points.");
        for (var i = 0; i < simple.X.Length; i++)
        {
            if (simple.X[i] != complex.X[i]) return new ModelGainRefusal("different_points", "The two runs do not have the same points.");
            if (simple.Y[i] != complex.Y[i]) return new ModelGainRefusal("different_data", "The two runs do not use the same measured intensities.");
        }

        for (var i = 0; i < simple.W.Length; i++)
        {
            if (simple.W[i] != complex.W[i]) return new ModelGainRefusal("different_weights", "The two runs do not weight the points the same way (WeightPoint), so their residuals are not comparable.");
        }

        return null;
    }

    /// <summary>
    /// Sign 1 with Source two_theta is the default fold direction: plain increasing 2θ.
    /// </summary>
    private sealed class ReflectionInfo
    {
        public required int Phase { get; init; }
        public required GainReflection Reflection { get; init; }
        public required bool Strong { get; init; }
        public ReflectionInfo? Partner { get; set; }
        public bool Used { get; set; }
        public int Sign { get; set; } = 1;
        public string Source { get; set; } = "two_theta";
    }

    private static List<ReflectionInfo> Describe(IReadOnlyList<PhaseReflections> phases, ModelGainOptions options)
    {
        var reflections = new List<ReflectionInfo>();
        for (var p = 0; p < phases.Count; p++)
        {
            var list = phases[p].Reflections;
            var max = 0.0;
            foreach (var r in list) if (r.Intensity > max) max = r.Intensity;
            foreach (var r in list)
            {
                // For example, with StrongFraction 0.2 and a phase maximum of 1000, reflections of
                // 200 or more are strong; a phase whose intensities are all zero has none.
                reflections.Add(new ReflectionInfo { Phase = p, Reflection = r, Strong = max > 0 && r.Intensity >= options.StrongFraction * max });
            }
        }

        // The partner is the nearest reflection with the same hkl in another phase within
        // PartnerDistance; on equal distance the first found is kept.
        foreach (var info in reflections)
        {
            ReflectionInfo? best = null;
            var bestDistance = double.PositiveInfinity;
            foreach (var other in reflections)
            {
                if (other.Phase == info.Phase) continue;
                if (other.Reflection.H != info.Reflection.H || other.Reflection.K != info.Reflection.K || other.Reflection.L != info.Reflection.L) continue;
                var distance = System.Math.Abs(other.Reflection.TwoTheta - info.Reflection.TwoTheta);
                if (distance > options.PartnerDistance || distance >= bestDistance) continue;
                best = other;
                bestDistance = distance;
            }
            info.Partner = best;
            // The sign points toward the partner: own 30.0 and partner 30.2 give +1. A partner at
            // exactly the same 2θ gives no direction, so TowardSign is used instead.
            if (best != null && bestDistance > 0)
            {
                info.Sign = System.Math.Sign(best.Reflection.TwoTheta - info.Reflection.TwoTheta);
                info.Source = AxisTowardPhase;
            }
            else if (info.Reflection.TowardSign != 0)
            {
                info.Sign = System.Math.Sign(info.Reflection.TowardSign);
                info.Source = AxisTowardComposition;
            }
        }

        // A reflection is used only if it is strong and no other strong reflection of any phase,
        // apart from its own partner, lies within IsolationDistance.
        foreach (var r in reflections)
        {
            if (!r.Strong) continue;
            var isolated = true;
            foreach (var other in reflections)
            {
                if (ReferenceEquals(other, r) || !other.Strong || ReferenceEquals(other, r.Partner)) continue;
                if (System.Math.Abs(other.Reflection.TwoTheta - r.Reflection.TwoTheta) >= options.IsolationDistance) continue;
                isolated = false;
                break;
            }
            r.Used = isolated;
        }
        return reflections;
    }

    private static GainRegionKind[] Classify(double[] x, List<ReflectionInfo> reflections, ModelGainOptions options)
    {
        // Every reflection, weak ones included, marks a core position; sorting lets NearAny use
        // binary search.
        var core = reflections.Select(r => r.Reflection.TwoTheta).Order().ToArray();
        var between = new List<(double Low, double High)>();
        foreach (var r in reflections)
        {
            if (r.Partner == null) continue;
            between.Add((System.Math.Min(r.Reflection.TwoTheta, r.Partner.Reflection.TwoTheta), System.Math.Max(r.Reflection.TwoTheta, r.Partner.Reflection.TwoTheta)));
        }
        var regions = new GainRegionKind[x.Length];
        for (var i = 0; i < x.Length; i++)
        {
            // Core wins over Between: a point near any reflection is Core even inside a partner
            // span.
            if (NearAny(core, x[i], options.CoreDistance)) regions[i] = GainRegionKind.Core;
            else if (between.Any(v => x[i] >= v.Low && x[i] <= v.High)) regions[i] = GainRegionKind.Between;
            else regions[i] = GainRegionKind.Rest;
        }
        return regions;
    }

    private static bool NearAny(double[] sorted, double value, double distance)
    {
        if (sorted.Length == 0) return false;
        // A miss returns the complement of the next larger element's index. For {10, 20} and 18
        // that index is 1, so 20 - 18 = 2 and 18 - 10 = 8 are each tested strictly against
        // distance.
        var index = Array.BinarySearch(sorted, value);
        if (index >= 0) return true;
        index = ~index;
        return index < sorted.Length && sorted[index] - value < distance || index > 0 && value - sorted[index - 1] < distance;
    }

    private static FoldedResidual Fold(string label, List<ReflectionInfo> used, double[] x, double[] r1, double[] r2, double[] d, ModelGainOptions options)
    {
        // The small epsilon keeps exact multiples from flooring down: 0.3 / 0.1 gives
        // 2.9999999999999996, which becomes half 3 and size 7.
        var half = (int)System.Math.Floor(options.IsolationDistance / options.BinWidth + 1e-9);
        var size = 2 * half + 1;
        var s1 = new double[size];
        var s2 = new double[size];
        var sd = new double[size];
        var count = new int[size];
        foreach (var r in used)
        {
            var anchor = r.Reflection.TwoTheta;
            for (var i = 0; i < x.Length; i++)
            {
                // Multiplying by Sign makes positive offsets point along each reflection's
                // displacement axis, so reflections whose partners lie on opposite sides still
                // line up in the same bins.
                var offset = (x[i] - anchor) * r.Sign;
                if (System.Math.Abs(offset) > options.IsolationDistance + options.BinWidth / 2) continue;
                // Rounding is away from zero, so an offset of exactly half a bin, 0.05 with
                // BinWidth 0.1, goes to bin 1.
                var bin = (int)System.Math.Round(offset / options.BinWidth, MidpointRounding.AwayFromZero);
                if (bin < -half || bin > half) continue;
                s1[bin + half] += r1[i];
                s2[bin + half] += r2[i];
                sd[bin + half] += d[i];
                count[bin + half]++;
            }
        }

        var bins = new List<FoldedBin>(size);
        for (var b = 0; b < size; b++)
        {
            // Empty bins are skipped, so the offsets in the result can have gaps.
            if (count[b] == 0) continue;
            bins.Add(new FoldedBin((b - half) * options.BinWidth, s1[b] / count[b], s2[b] / count[b], sd[b] / count[b], count[b]));
        }

        // The source is two_theta when nothing is used, the shared source when all used
        // reflections agree, and mixed otherwise.
        var source = used.Count == 0 ? AxisTwoTheta : used.Select(r => r.Source).Distinct().Count() == 1 ? used[0].Source : AxisMixed;
        return new FoldedResidual(label, source, used.Select(r => r.Reflection).ToList(), bins, Rms(bins, b => b.MeanResidualSimple), Rms(bins, b => b.MeanResidualComplex), Rms(bins, b => b.MeanDifference));
    }

    /// <summary>
    /// Each bin counts equally here, however many points it averaged.
    /// </summary>
    private static double Rms(List<FoldedBin> bins, Func<FoldedBin, double> value)
    {
        if (bins.Count == 0) return double.NaN;
        double sum = 0;
        foreach (var bin in bins)
        {
            var v = value(bin);
            sum += v * v;
        }
        return System.Math.Sqrt(sum / bins.Count);
    }
}
