using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelrenia.Telchar;

/// <summary>
/// Judges a correction model from joint refinements already finished. Each contribution is
/// measured against the joint fit. The measures are the SSR it saves, its ΔBIC, its gain per
/// parameter, the magnitude of the SSR left without it, and its relative χ² gain. The
/// contributions are then ranked and accepted by forward selection.
///
/// The first ranked contribution is kept when its ΔBIC pays for its parameters. Every later
/// one is kept only while the first is kept and its own ΔBIC is positive. It must also reach
/// its threshold, or be allowed to meet it after growth; in that case it is marked pending.
/// </summary>
internal static class TelcharCorrectionOrder
{
    /// <summary>
    /// Judges a correction set from joint refinements already finished; nothing here refines.
    /// </summary>
    /// <param name="ssrJoint">The joint refinement's SSR after the final correction.</param>
    /// <param name="chi2Joint">The joint refinement's final χ².</param>
    /// <param name="points">The observations the joint χ² sums over; each parameter is charged
    /// the logarithm of this count.</param>
    /// <param name="corrections">Powder profiles then scale blocks, in the order they were fitted.</param>
    /// <param name="jointVeto">Why the joint stage is unusable; <c>null</c> when it refined cleanly.</param>
    public static CorrectionOrderDecision Decide(
        double ssrJoint,
        double chi2Joint,
        int points,
        IReadOnlyList<CorrectionContribution> corrections,
        string? jointVeto = null)
    {
        ArgumentNullException.ThrowIfNull(corrections);

        // The joint stage's own verdict is read before either scoring test.
        if(jointVeto != null)
        {
            // A vetoed joint stage blocks the decision outright and returns no measures, whatever
            // its SSR and χ² are.
            return new CorrectionOrderDecision(true, "joint state vetoed: " + jointVeto, []);
        }

        // The negated comparisons also reject NaN. SSR must be strictly positive because the
        // magnitude below divides by it.
        if(double.IsNaN(chi2Joint) || double.IsNaN(ssrJoint) || !(ssrJoint > 0.0) || !(chi2Joint > 0.0))
        {
            return new CorrectionOrderDecision(true, "joint refinement left no valid χ²", []);
        }

        List<CorrectionMeasure> candidates = new(corrections.Count);
        foreach(CorrectionContribution c in corrections)
        {
            bool withoutFailed = double.IsNaN(c.SsrWithout) || double.IsNaN(c.Chi2Without);

            // What this contribution saves in SSR against the joint fit.
            double ssrWithout = withoutFailed ? double.PositiveInfinity : c.SsrWithout - ssrJoint;
            // The SSR saving is charged k·ln n. A saving of 20 with 3 parameters over 100 points
            // gives 20 − 3·4.61 ≈ 6.2. A failed state without the contribution gives +∞.
            double deltaBic = DeltaBic(ssrWithout, c.ParameterCount, points);

            // Per parameter: the mean measured improvement each knob is delivering.
            double perParameter = c.ParameterCount > 0 ? ssrWithout / c.ParameterCount : ssrWithout;

            // The SSR left without this contribution, relative to the joint fit's, as a
            // square-root ratio.
            double magnitude = withoutFailed ? double.PositiveInfinity : System.Math.Sqrt(System.Math.Max(c.SsrWithout, 0.0) / ssrJoint);

            // Relative χ² gain of the joint fit over the state without this contribution; a
            // failed state without it counts as a full gain.
            double chi2Gain = withoutFailed
                ? 1.0
                : (c.Chi2Without - chi2Joint) / c.Chi2Without;

            // Kept and ThresholdPending start false, and the selection loop below sets them.
            candidates.Add(new CorrectionMeasure(c, ssrWithout, deltaBic, perParameter, magnitude, chi2Gain, false, false));
        }

        // Contributions with no parameters sort last and are never kept, because the gain bar
        // needs at least one parameter. The index tie-break keeps fitted order among equal ΔBIC.
        List<CorrectionMeasure> ordered = candidates
            .Select((m, i) => (m, i))
            // Contributions with free parameters first, then by ΔBIC, otherwise in fitted order.
            .OrderByDescending(t => t.m.Correction.ParameterCount > 0)
            .ThenByDescending(t => t.m.DeltaBic)
            .ThenBy(t => t.i)
            .Select(t => t.m)
            .ToList();

        for(int i = 0; i < ordered.Count; i++)
        {
            CorrectionMeasure m = ordered[i];

            bool firstGainBar = m.Correction.ParameterCount > 0 && m.DeltaBic > 0;
            if(i == 0)
            {
                // The first entry must clear the bar on its own. If it fails, every later entry
                // fails too, because they read ordered[0].Kept, which is set here first.
                ordered[i] = m with { Kept = firstGainBar };
            }
            else
            {
                // A later contribution needs the first one kept and its own ΔBIC positive.
                bool netPositive = ordered[0].Kept && firstGainBar;

                // The negated ≥ makes a NaN gain or NaN threshold count as below the bar.
                bool belowBar = !(m.MarginalGain >= m.Correction.Threshold);

                // Below its threshold, a contribution that may meet it after growth is kept
                // pending.
                bool thresholdPending = netPositive && belowBar && m.Correction.ThresholdAfterGrowth;

                // A pending entry is always kept; it is one kept even though it is below its
                // threshold.
                ordered[i] = m with
                {
                    Kept = netPositive && (!belowBar || thresholdPending),
                    ThresholdPending = thresholdPending,
                };
            }
        }

        // Every measure is returned in ranked order, whether kept or not.
        return new CorrectionOrderDecision(false, null, ordered);
    }

    /// <summary>
    /// Occam weight of the fitted parameters: each extra parameter is charged <c>ln n</c>
    /// of the joint's observation count (at least two).
    /// </summary>
    /// <returns>ΔBIC — positive when the drop in joint χ² pays for the parameters
    /// (χ²_without − χ²_with − k·ln n). Larger is better.</returns>
    internal static double DeltaBic(double deltaChi2, int parameterCount, int points)
    {
        // The floor of two keeps the charge positive, since 0 or 1 points would give ln n ≤ 0.
        // With 1000 points each parameter costs about 6.91.
        return deltaChi2 - parameterCount * System.Math.Log(System.Math.Max(points, 2));
    }
}
