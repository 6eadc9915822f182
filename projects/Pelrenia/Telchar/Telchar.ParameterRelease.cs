/*
 * Frees one fixed numeric parameter of a model text for refinement and decides whether to keep it
 * or revert it. ReleaseNextParameterAsync first builds a probe text with every eligible fixed
 * number freed and every refined number fixed, then ranks the candidates by their impacts. It
 * releases only the winner and runs a Walk ('W'). It compares χ² or SSR before and after, then
 * keeps the result, reverts it, or calls ResolveJointDivergenceAsync when the Walk diverged. The
 * problematic set, saturatedIndefiniteLines, the streak dictionaries and recoveryFixedLog persist
 * between calls, so a deferred or saturated parameter is skipped on later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pelrenia.Objects;

namespace Pelrenia.Telchar;

public sealed partial class Telchar : ITelchar
{
    /// <summary>
    /// Result categories for a final run: keep it, or revert it because of an interpreter error, a
    /// worse recovery, or divergence.
    /// </summary>
    internal enum FinalMarathonOutcome
    {
        Keep = 0,
        RevertInterpreterError = 1,
        RevertRecoveryWorse = 2,
        RevertDiverged = 3,
    }

    internal delegate Task<RestartEvaluation> RestartEvaluator(string perturbed, CancellationToken cancellationToken);

    internal delegate Task<(string, string)> RestartStartBuilder(string final, int restart, CancellationToken cancellationToken);

    internal enum TelcharMeritLevel
    {
        Unsatisfactory = 0,
        Acceptable = 1,
        Accepted = 2,
    }

    /// <summary>
    /// Returns the decision and the text to continue from: the Walk result when the parameter is
    /// kept, otherwise the prepared text, a truncated text or a coupling-resolved text.
    /// </summary>
    private async Task<(TelcharDecision Decision, string Text)> ReleaseNextParameterAsync(string text, IProgress<TelcharMessage>? progress, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(text);
        // Entry slots are ensured before tokenizing, so the offsets, lines and orders below refer
        // to the prepared text, not to the input text.
        string prepared = TelcharTextTools.EnsureIndefiniteEntrySlots(textServices, text, saturatedIndefiniteLines);
        var candidates = new List<(NumberToken Token, int Line, int Order)>();
        var edits = new List<(int Start, int End, string Replacement)>();
        var policy = new TelcharRefinementPolicy(textServices, prepared, refineInstrumentParameters, isLatticeStandard, false, profileInExperimental, refineU, profileFitOnlyScale);
        List<NumberToken> tokens = TelcharTextTools.EnumerateNumberTokens(textServices, prepared);
        // Line numbers are zero-based counts of newlines before each token's offset. Reports add 1
        // to them.
        var lines = new int[tokens.Count];
        for (int index = 0; index < tokens.Count; index++)
        {
            lines[index] = TelcharTextTools.CountNewlines(prepared, tokens[index].Offset);
        }
        int[] orders = TelcharTextTools.ComputeTokenOrders(textServices, prepared, tokens, lines);
        // Per-line parameter counts are used later to tell whether the chosen parameter is the
        // last one on its line.
        Dictionary<int, int> lineParameterCounts = TelcharTextTools.ComputeLineParameterCounts(textServices, prepared);

        // Fixed numbers are candidates for release; every refined number is fixed in the probe text.
        for (int index = 0; index < tokens.Count; index++)
        {
            NumberToken token = tokens[index];
            int line = lines[index];
            int order = orders[index];
            // A blank marker denotes a fixed number. It becomes a candidate only if the policy
            // gives it a non-default mode and neither its key nor its line has been deferred or
            // saturated.
            if (token.Marker == ' ')
            {
                if (policy.GetMode(line, order, ' ') != default && !problematic.Contains((line, order)) && !saturatedIndefiniteLines.Contains(line))
                {
                    int start = token.Offset;
                    int end = token.Offset;
                    // FitFixNumber widens start and end by reference to the span it replaces and
                    // returns the toggled form, or null when no toggle is possible. Such a token
                    // is then silently dropped.
                    string? freed = textServices.FitFixNumber(prepared, ref start, ref end);
                    if (freed != null)
                    {
                        candidates.Add((token, line, order));
                        edits.Add((start, end, freed));
                    }
                }
            }
            else
            {
                int start = token.Offset;
                int end = token.Offset;
                // Refined numbers are fixed in the probe, so the impact run measures the
                // candidates alone.
                string? fixedNumber = textServices.FitFixNumber(prepared, ref start, ref end);
                if (fixedNumber != null)
                {
                    edits.Add((start, end, fixedNumber));
                }
            }
        }

        if (candidates.Count == 0)
        {
            // The prepared text is returned even here, so any slots it added are kept.
            return (TelcharDecision.None, prepared);
        }

        string probeText = TelcharTextTools.ApplyEdits(prepared, edits);
        IReadOnlyList<ParameterImpact> impacts = await ComputeParameterImpactAsync(probeText, cancellationToken).ConfigureAwait(false);
        // SSR is read after the impact run and before the Walk, and serves as the "before" value
        // for every comparison below.
        double ssrBefore = Ssr;
        List<(int Line, int Order)> keys = candidates.Select(c => (c.Line, c.Order)).ToList();
        // If the impact run itself left interpreter errors, no impact is trusted, and all
        // candidates are handed to the deferral path.
        if (Errors.Count > 0)
        {
            TelcharDecision deferred = await DeferRejectedCandidatesAsync(prepared, keys, progress, cancellationToken).ConfigureAwait(false);
            return (deferred, prepared);
        }

        // Matched entries pair a candidate index with its impact. Unmatched indices are added to
        // problematic so the next call skips them.
        var (matched, unmatched) = TelcharImpactTools.MatchImpactsToCandidates(textServices, probeText, keys, impacts);
        foreach (int missing in unmatched)
        {
            problematic.Add(keys[missing]);
            progress?.Report(TelcharMessage.Step2("Release", DescribeParameter(prepared, keys[missing].Line, keys[missing].Order) + ": no impact returned by the derivative run [deferred]", false));
        }
        if (matched.Count == 0)
        {
            return (new TelcharDecision { VariableChosen = false, CandidatesEvaluated = candidates.Count, DeferredCount = unmatched.Count }, prepared);
        }

        List<ParameterImpact> matchedImpacts = matched.Select(m => m.Item2).ToList();
        // Prefers the largest AbsDerivative among SameSign impacts. The strict comparison keeps
        // the earlier one on a tie. For example, with impacts of 0.2 (same sign), 5.0 (mixed) and
        // 0.1 (same sign), index 0 wins, and 5.0 is considered only if no impact is SameSign.
        int chosen = -1;
        double largest = -1d;
        for (int index = 0; index < matchedImpacts.Count; index++)
        {
            if (matchedImpacts[index].SameSign && matchedImpacts[index].AbsDerivative > largest)
            {
                largest = matchedImpacts[index].AbsDerivative;
                chosen = index;
            }
        }
        if (chosen < 0)
        {
            for (int index = 0; index < matchedImpacts.Count; index++)
            {
                if (matchedImpacts[index].AbsDerivative > largest)
                {
                    largest = matchedImpacts[index].AbsDerivative;
                    chosen = index;
                }
            }
            // This is reached only when no AbsDerivative exceeds the starting value of -1, for
            // instance when all of them are NaN.
            if (chosen < 0)
            {
                return (TelcharDecision.None, prepared);
            }
            progress?.Report(TelcharMessage.Step2("Release", "no parameter remains far from its minimum; releasing the highest-impact remaining one so every refinable parameter is tried before stopping (coverage)", true));
        }

        // matched[chosen].Item1 indexes into candidates, not into tokens.
        var (chosenToken, chosenLine, chosenOrder) = candidates[matched[chosen].Item1];
        ParameterImpact chosenImpact = matchedImpacts[chosen];
        string keyword = textServices.GetFirstWordInLine(ref prepared, chosenToken.Offset)?.Trim() ?? string.Empty;
        if (keyword.Length == 0)
        {
            keyword = "(expression)";
        }

        int releaseStart = chosenToken.Offset;
        int releaseEnd = chosenToken.Offset;
        // The release is redone on the prepared text, not on the probe, so previously refined
        // parameters stay refined. Substring(releaseEnd + 1) shows that the end offset is
        // inclusive.
        string? released = textServices.FitFixNumber(prepared, ref releaseStart, ref releaseEnd);
        string releasedText = released == null ? prepared : prepared.Substring(0, releaseStart) + released + prepared.Substring(releaseEnd + 1);
        // When a Zero or Displacement entry is released while both entries are refined, they are
        // marked to refine one by one.
        if (released != null
            && (keyword.Equals("Zero", StringComparison.OrdinalIgnoreCase) || keyword.Equals("Displacement", StringComparison.OrdinalIgnoreCase))
            && TelcharTextTools.BothZeroAndDisplacementRefined(releasedText))
        {
            releasedText = TelcharTextTools.MarkZeroDisplacementOneByOne(releasedText);
        }

        string refinedText = await ExecuteAsync(releasedText, 'W', cancellationToken).ConfigureAwait(false);
        bool recovered = false;
        // Snapshots taken so that a reverted release can restore the deferral set and the recovery
        // log.
        var problematicBefore = new HashSet<(int, int)>(problematic);
        var recoveryLogBefore = new List<TelcharTextTools.ParameterAnchor>(recoveryFixedLog);
        IReadOnlyList<ParameterProblem>? parameterProblems = interpreter.GetParameterProblems();
        if (parameterProblems != null && parameterProblems.Count > 0)
        {
            string resolved = await ResolveBlockedIndirectAsync(releasedText, 'W', progress, cancellationToken).ConfigureAwait(false);
            // A recovery counts only if it actually changed the text.
            if (resolved != releasedText)
            {
                refinedText = resolved;
                recovered = true;
            }
        }

        double chi2After = Chi2;
        double ssrAfter = Ssr;
        // A diverged Walk, a NaN χ² or a non-positive χ² or SSR makes χ² unusable, and the
        // comparisons then fall back to SSR.
        bool chi2Comparable = !ReleaseWalkDiverged(chosenLine, chosenOrder) && !double.IsNaN(chi2After) && chi2After > 0d && ssrAfter > 0d && ssrBefore > 0d;
        double chi2Before = 0d;
        if (chi2Comparable)
        {
            // the released parameter costs one degree of freedom
            double degreesOfFreedom = ssrAfter / chi2After;
            chi2Before = ssrBefore / (degreesOfFreedom + 1d);
        }

        // The tail parameter of an indefinite entry is its last order. For example, a line with 4
        // parameters has its tail at order 3.
        bool indefiniteTail = TelcharTextTools.IsIndefiniteEntryKeyword(keyword) && chosenOrder == lineParameterCounts.GetValueOrDefault(chosenLine) - 1;
        bool recoveryAcceptable = recovered && (chi2Comparable ? IsRecoveryOutcomeAcceptable(chi2Before, chi2After) : IsRecoveryOutcomeAcceptable(ssrBefore, ssrAfter));
        bool recoveryWorse = recovered && !recoveryAcceptable;
        bool saturated = false;
        bool improved;
        if (indefiniteTail && chi2Comparable && !recoveryWorse)
        {
            // The first tail release on a line seeds the best value with chi2Before. After that, a
            // gain must beat the best by 3%: with a best of 2.0, chi2After must fall below 1.94.
            if (!indefiniteBestReducedChi2.TryGetValue(chosenLine, out double best))
            {
                best = chi2Before;
                indefiniteBestReducedChi2[chosenLine] = best;
            }
            if (chi2After < best * 0.97)
            {
                indefiniteBestReducedChi2[chosenLine] = chi2After;
                indefiniteNoGainStreak[chosenLine] = 0;
                improved = true;
            }
            else if (chosenOrder == 0)
            {
                improved = true;
                progress?.Report(TelcharMessage.Step2("Release", FormattableString.Invariant($"'{keyword}' (line {chosenLine + 1}): base term released, χ² {chi2Before:0.###} → {chi2After:0.###} (the base term does not count toward the extension patience): kept"), true));
            }
            else
            {
                // The streak resets only on a 3% gain. The second consecutive shortfall marks the
                // entry saturated and forces a revert.
                int streak = indefiniteNoGainStreak.GetValueOrDefault(chosenLine) + 1;
                indefiniteNoGainStreak[chosenLine] = streak;
                if (streak >= 2)
                {
                    improved = false;
                    saturated = true;
                }
                else
                {
                    improved = true;
                    progress?.Report(TelcharMessage.Step2("Release", FormattableString.Invariant($"'{keyword}' (line {chosenLine + 1}): added parameter, χ² {chi2Before:0.###} → {chi2After:0.###} (gain below the 3% criterion; {streak} of 2) — kept to test the next one"), true));
                }
            }
        }
        else if (chi2Comparable)
        {
            // Any relative drop larger than 1e-6 counts as an improvement.
            improved = chi2After < chi2Before * 0.999999;
        }
        else
        {
            improved = !double.IsNaN(ssrAfter) && ssrAfter < ssrBefore * 0.999999;
        }

        // A diverged Walk makes χ² incomparable, so the patience block above was skipped.
        // Divergence of a non-base tail parameter is counted here instead, without double
        // counting.
        if (ReleaseWalkDiverged(chosenLine, chosenOrder) && indefiniteTail && chosenOrder > 0)
        {
            int streak = indefiniteNoGainStreak.GetValueOrDefault(chosenLine) + 1;
            indefiniteNoGainStreak[chosenLine] = streak;
            saturated = streak >= 2;
        }

        // Ablation is skipped for a saturated entry, which is truncated instead.
        if (ReleaseWalkDiverged(chosenLine, chosenOrder) && !saturated)
        {
            var (couplingResolved, couplingText, demoted) = await ResolveJointDivergenceAsync(releasedText, chosenLine, chosenOrder, cancellationToken).ConfigureAwait(false);
            if (couplingResolved)
            {
                // A key demoted in 3 or more successful ablations is recorded as persistent. The
                // chosen key is removed from problematic so it can be retried on the demoted text.
                correlationDemoted.Add(demoted);
                int couplingStreak = correlationStreak.GetValueOrDefault(demoted) + 1;
                correlationStreak[demoted] = couplingStreak;
                if (couplingStreak >= 3)
                {
                    correlationPersistent.Add(demoted);
                }
                problematic.Remove((chosenLine, chosenOrder));
                progress?.Report(TelcharMessage.Step2("Coupling", FormattableString.Invariant($"the Walk diverged jointly — set the parameter at line {demoted.Item1 + 1} (order {demoted.Item2}) one-by-one (!) [hidden coupling resolved by ablation]"), true));
                return (new TelcharDecision { VariableChosen = false, CandidatesEvaluated = candidates.Count, RevertedCount = 1 }, couplingText);
            }
        }

        bool unstable = double.IsNaN(chi2After) || Errors.Count > 0;
        // A revert happens on divergence, on instability, or when there was neither an improvement
        // nor an acceptable recovery.
        if (ReleaseWalkDiverged(chosenLine, chosenOrder) || unstable || (!improved && !recoveryAcceptable))
        {
            // When only a worse recovery caused the revert, the intersection drops the keys the
            // recovery added to problematic. The recovery log is restored on every revert.
            bool revertRecovery = recoveryWorse && !ReleaseWalkDiverged(chosenLine, chosenOrder) && !unstable;
            if (revertRecovery)
            {
                problematic.IntersectWith(problematicBefore);
            }
            recoveryFixedLog.Clear();
            recoveryFixedLog.AddRange(recoveryLogBefore);
            problematic.Add((chosenLine, chosenOrder));
            string revertedText = prepared;
            if (saturated)
            {
                saturatedIndefiniteLines.Add(chosenLine);
                // Truncates the last 2 parameters of the saturated line, working from the prepared
                // text.
                revertedText = TelcharTextTools.TruncateIndefiniteEntrySaturated(textServices, prepared, chosenLine, 2);
                progress?.Report(TelcharMessage.Step2("Release", FormattableString.Invariant($"'{keyword}' (line {chosenLine + 1}): 2 added parameters in a row did not improve the χ² by the 3% criterion — removed the last 2 parameter(s), leaving a single fixed 0 [entry saturated]"), true));
            }
            else
            {
                // The first matching reason is reported, in this order: interpreter error, NaN χ²,
                // divergence, worse recovery, no drop.
                string reason = unstable
                    ? Errors.Count > 0
                        ? FormattableString.Invariant($"left an interpreter error ({Errors[0].Code}) — this parameter destabilizes the model")
                        : "the χ² became NaN — this parameter destabilizes the model"
                    : LastRunDiverged
                        ? "the Walk diverged"
                        : revertRecovery
                            ? chi2Comparable
                                ? FormattableString.Invariant($"the function-limit recovery left χ² {chi2Before:0.###} → {chi2After:0.###}, worse than before the release")
                                : FormattableString.Invariant($"the function-limit recovery left SSR {ssrBefore:G4} → {ssrAfter:G4}, worse than before the release")
                            : chi2Comparable
                                ? FormattableString.Invariant($"χ² {chi2Before:0.###} → {chi2After:0.###} did not drop (criterion: any reduction)")
                                : FormattableString.Invariant($"SSR {ssrBefore:G4} → {ssrAfter:G4} did not drop (criterion: any reduction)");
                progress?.Report(TelcharMessage.Step2("Release", FormattableString.Invariant($"parameter {chosenOrder + 1} of '{keyword}' (line {chosenLine + 1}): {reason} [reverted & deferred]"), true));
            }
            return (new TelcharDecision { VariableChosen = false, CandidatesEvaluated = candidates.Count, RevertedCount = 1 }, revertedText);
        }

        // Line and ParameterIndex are one-based, while the keys used internally are zero-based.
        return (new TelcharDecision
        {
            VariableChosen = true,
            Offset = chosenToken.Offset,
            Value = chosenImpact.Value,
            Derivative = chosenImpact.Derivative,
            Identifier = chosenImpact.Identifier,
            EntryKeyword = keyword,
            Line = chosenLine + 1,
            ParameterIndex = chosenOrder + 1,
            Chi2AfterWalk = chi2After,
            CandidatesEvaluated = candidates.Count,
            RevertedCount = 0,
            FixedByRecovery = recovered && IsCandidateFixedByRecovery(problematicBefore, problematic, (chosenLine, chosenOrder)),
        }, refinedText);
    }

    /// <summary>
    /// Tries to end a joint divergence by setting single refined parameters one by one. Every probe
    /// starts from the same input text, so at most one parameter is demoted. The first probe whose
    /// Walk neither diverges nor leaves errors wins, and its result text and key are returned.
    /// </summary>
    private async Task<(bool Resolved, string Text, (int Line, int Order) Demoted)> ResolveJointDivergenceAsync(string refinedText, int seedLine, int seedIndex, CancellationToken cancellationToken)
    {
        List<NumberToken> tokens = TelcharTextTools.EnumerateNumberTokens(textServices, refinedText);
        if (tokens.Count == 0)
        {
            return (false, refinedText, default);
        }
        var lines = new int[tokens.Count];
        for (int index = 0; index < tokens.Count; index++)
        {
            lines[index] = TelcharTextTools.CountNewlines(refinedText, tokens[index].Offset);
        }
        int[] orders = TelcharTextTools.ComputeTokenOrders(textServices, refinedText, tokens, lines);
        (int, int) seed = (seedLine, seedIndex);
        bool seedRefined = false;
        var others = new List<(int, int)>();
        for (int index = 0; index < tokens.Count; index++)
        {
            // An '@' marker is treated as a refined parameter. The seed must be among them, and at
            // least one other refined parameter must exist.
            if (tokens[index].Marker == '@')
            {
                (int, int) key = (lines[index], orders[index]);
                if (key == seed)
                {
                    seedRefined = true;
                }
                else
                {
                    others.Add(key);
                }
            }
        }
        if (!seedRefined || others.Count == 0)
        {
            return (false, refinedText, default);
        }

        // nearest refined parameters first: a hidden coupling is most likely on neighbouring lines
        others.Sort((a, b) => System.Math.Abs(a.Item1 - seedLine).CompareTo(System.Math.Abs(b.Item1 - seedLine)));
        // The seed is always probed first, and the probe count is capped at MaxAblationProbes.
        var probes = new List<(int, int)> { seed };
        probes.AddRange(others);
        int probeCount = System.Math.Min(probes.Count, MaxAblationProbes);
        for (int probe = 0; probe < probeCount; probe++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            (int, int) key = probes[probe];
            string probeText = TelcharTextTools.SetParametersOneByOneByKey(textServices, refinedText, new[] { key }, true).Item1;
            // The same reference comes back when nothing could be changed, so the Walk is skipped
            // for that key.
            if (ReferenceEquals(probeText, refinedText))
            {
                continue;
            }
            string result = await ExecuteAsync(probeText, 'W', cancellationToken).ConfigureAwait(false);
            if (!LastRunDiverged && Errors.Count == 0)
            {
                return (true, result, key);
            }
        }
        return (false, refinedText, default);
    }
}
