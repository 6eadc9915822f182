/*
 * Tries an asymmetry profile correction (a Split child or a Circle) and up to three phase
 * preferred-orientation corrections together, then keeps only those that pay for their parameters.
 * The main method inserts every candidate and refines them jointly. It then measures each one by
 * re-running with that correction's parameters zeroed and lets TelcharCorrectionOrder decide. It
 * drops what loses, grows the kept orientation corrections, settles pending thresholds and checks
 * the result against the baseline. All methods share the interpreter's last-run state (Errors,
 * Chi2, Ssr, EvaluateMerit), so the order of ExecuteAsync calls decides which text the merits
 * describe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pelrenia.Telchar;

public sealed partial class Telchar : ITelchar
{
    /// <summary>
    /// Returns Pending false with the untouched text whenever the joint path is not taken or any
    /// step fails, and Pending true once the joint comparison has finished. Every failure goes
    /// through FallBackToFixedOrderAsync, which first re-executes the original text.
    /// </summary>
    async Task<(bool Pending, string Text)> ApplyJointCorrectionsAsync(string text, int maxSteps, IProgress<TelcharMessage> progress, CancellationToken cancellationToken)
    {
        var profile = TelcharAsymmetryTools.FindExperimentalProfile(text);
        // With no Experimental profile, or with an asymmetry correction already present, there is
        // nothing to compare jointly, so it returns without executing anything.
        if (profile.Kind is ExperimentalProfileKind.None || TelcharAsymmetryTools.HasAnyAsymmetryCorrection(text, profile.LineIndex))
            return (false, text);
        // The residual gate for asymmetry detection depends on how many phases lie outside a
        // simulation block.
        bool gate = TelcharAsymmetryTools.ShouldGateOnResidual(TelcharAsymmetryTools.CountPhasesOutsideSimulation(text));
        var detection = await DetectAsymmetryAsync(text, null, cancellationToken, gate).ConfigureAwait(false);
        // A null reason makes the fallback silent: the state is restored but nothing is published
        // or reported.
        if (detection is null)
            return await FallBackToFixedOrderAsync(text, null, progress, cancellationToken).ConfigureAwait(false);
        var baseline = detection.Value.Merit;
        double baselineSsr = detection.Value.Ssr;
        var baselineHealth = detection.Value.Health;
        // At most three orientation candidates are taken, in the order ScorePhaseMisfits returns
        // them.
        var poCandidates = await DetectPreferredOrientationCandidatesAsync(text, 3, cancellationToken).ConfigureAwait(false);
        if (poCandidates is null || poCandidates.Value.Misfits.Count == 0)
            return await FallBackToFixedOrderAsync(text, null, progress, cancellationToken).ConfigureAwait(false);
        var phases = poCandidates.Value.Phases;
        bool split = profile.Kind is ExperimentalProfileKind.Splittable;
        // A splittable profile gets a Split child on its own line; otherwise a Circle goes into
        // the Experimental paragraph.
        string joint = split
            ? TelcharAsymmetryTools.InsertProfileChild(text, profile.LineIndex, "Split 0 0 0")
            : TelcharTextTools.InsertExperimentalChild(text, "Circle 0 0 0");
        // An unchanged text means the insertion found no place for the child.
        if (joint == text)
            return await FallBackToFixedOrderAsync(text, null, progress, cancellationToken).ConfigureAwait(false);
        // The asymmetry correction always sits at index 0 with PhaseIndex -1 and a 1 % threshold.
        // Later code relies on that index through kept.Contains(0) and keptNames[0].
        List<JointCorrection> corrections = [new JointCorrection(true, -1,
            split ? FormattableString.Invariant($"Split in '{profile.Keyword}'") : "Circle", 0.01)];
        foreach (var misfit in poCandidates.Value.Misfits)
        {
            // Phases are re-enumerated from the growing joint text because each earlier insertion
            // shifts the line indices of later phases.
            var phase = TelcharPreferredOrientationTools.EnumeratePhases(joint)[misfit.PhaseIndex];
            var inserted = await InsertSizedPreferredOrientationAsync(joint, phase, cancellationToken).ConfigureAwait(false);
            if (inserted is null)
                continue;
            joint = inserted;
            corrections.Add(new JointCorrection(false, misfit.PhaseIndex,
                $"POSphericalHarmonic on phase {PhaseName(phases[misfit.PhaseIndex], misfit.PhaseIndex)}",
                PreferredOrientationChi2GainThreshold));
        }

        // Fewer than two entries means only the asymmetry correction is present, so there is no
        // joint comparison to make.
        if (corrections.Count < 2)
            return await FallBackToFixedOrderAsync(text, "could not insert the preferred-orientation correction", progress, cancellationToken).ConfigureAwait(false);
        progress?.Report(TelcharMessage.Phase("Order", FormattableString.Invariant(
            $"asymmetry and preferred orientation are both candidates: inserting {string.Join(", ", corrections.Select(c => c.Name))} and refining them together…"), important: true));
        var refinedResult = await RefineForPreferredOrientationAsync(joint, maxSteps, progress, cancellationToken).ConfigureAwait(false);
        string refined = refinedResult.Text;
        if (refined is null)
            return await FallBackToFixedOrderAsync(text, "the joint refinement left an interpreter error", progress, cancellationToken).ConfigureAwait(false);
        // Re-executes the refined text so that EvaluateMerit, Ssr and Errors describe it rather
        // than the last refinement step.
        await ExecuteAsync(refined, 'I', cancellationToken).ConfigureAwait(false);
        var jointMerit = EvaluateMerit();
        double ssrJoint = Ssr;
        string jointVeto = Errors.Count > 0
            ? "interpreter error"
            : TelcharPlausibilityVeto.Veto(baselineHealth, CollectStateHealth(refined));
        // The test hook is consulted only when no real veto was found.
        jointVeto ??= jointVetoForTest?.Invoke("joint");
        var contributions = new List<CorrectionContribution>(corrections.Count);
        var lines = new List<int>(corrections.Count);
        // On a veto, no contributions are measured, and Decide receives the veto with an empty
        // list.
        if (jointVeto is null)
            foreach (var correction in corrections)
            {
                var id = FindJointCorrectionLine(refined, correction);
                if (id < 0)
                    return await FallBackToFixedOrderAsync(text, $"could not locate {correction.Name}", progress, cancellationToken).ConfigureAwait(false);
                lines.Add(id);
                int k = TelcharTextTools.CountRefinedOnLine(textServices, refined, id);
                // An ablation run with this correction's parameters set to zero; its Chi2 and Ssr
                // give the fit without the correction, at the same refined values for everything
                // else.
                await ExecuteAsync(TelcharTextTools.ZeroLineParameters(textServices, refined, id), 'W', cancellationToken).ConfigureAwait(false);
                // A failed, diverged or NaN run is still recorded, with NaN values, so that Decide
                // can see the correction could not be measured.
                bool measurable = Errors.Count == 0 && !LastRunDiverged && !double.IsNaN(Chi2);
                contributions.Add(new CorrectionContribution(
                    correction.Name, k,
                    measurable ? Chi2 : double.NaN,
                    measurable ? Ssr : double.NaN,
                    correction.Threshold, !correction.IsAsymmetry));
            }

        int pAll = PointsForBic(ssrJoint, jointMerit.Chi2, refined);
        var decision = TelcharCorrectionOrder.Decide(ssrJoint, jointMerit.Chi2, pAll, contributions, jointVeto);
        if (decision.FallBack)
            return await FallBackToFixedOrderAsync(text, decision.FallBackReason, progress, cancellationToken).ConfigureAwait(false);
        foreach (var measure in decision.Measures)
            progress?.Report(TelcharMessage.Step2("Order", FormattableString.Invariant(
                $"{measure.Correction.Name}: Δχ² {measure.DeltaChi2:0.#} with {measure.Correction.ParameterCount} parameter(s), ΔBIC {measure.DeltaBic:0.#}, Δχ²/k {measure.DeltaChi2PerParameter:0.#}, Hamilton R {measure.HamiltonR:0.####}; χ² without it {measure.Correction.Chi2Without:0.###} → joint {jointMerit.Chi2:0.###} ({measure.MarginalGain * 100:0.#}%, own threshold {measure.Correction.Threshold * 100:0.#}%): {(measure.ThresholdPending ? "kept, threshold checked after growth" : measure.Kept ? "kept" : "dropped")}"), important: true));
        // The contributions were added in the same order as the corrections, so an index into one
        // is an index into the other.
        int CorrectionIndex(CorrectionMeasure m) => contributions.IndexOf(m.Correction);
        var kept = decision.Measures.Where(m => m.Kept).Select(CorrectionIndex).ToHashSet();
        var pending = new HashSet<int>(decision.Measures.Where(m => m.ThresholdPending).Select(CorrectionIndex));
        string final = refined;
        var finalMerit = jointMerit;
        // Dropped corrections are ordered by descending line so that removing one never shifts the
        // line of another still to be removed.
        var dropped = corrections
            .Select((correction, i) => (correction, i, line: lines[i]))
            .Where(t => !kept.Contains(t.i))
            .OrderByDescending(t => t.line)
            .ToList();
        if (dropped.Count > 0)
        {
            // An orientation correction is removed through its phase line, which is looked up
            // again in the current text. The stored line is used only for ordering.
            foreach (var (dc, _, line) in dropped)
                final = dc.IsAsymmetry
                    ? TelcharTextTools.RemoveLine(final, line)
                    : TelcharPreferredOrientationTools.RemovePOSphericalHarmonic(final, TelcharPreferredOrientationTools.EnumeratePhases(final)[dc.PhaseIndex].LineIndex);
            // With nothing kept, it restores and publishes the original text but still reports
            // Pending true. A splittable profile then gets one Circle attempt on that original
            // state, which was just executed as that method requires.
            if (kept.Count == 0)
            {
                await ExecuteAsync(text, 'I', cancellationToken).ConfigureAwait(false);
                PublishCurrentState(text);
                progress?.Report(TelcharMessage.Phase("Order",
                    "no correction pays for its parameters in the joint comparison: none kept.", important: true));
                if (!split)
                    return (true, text);
                string droppedJoint = (await TryCircleAfterDroppedJointSplitAsync(text, EvaluateMerit(),
                    maxSteps, progress, cancellationToken).ConfigureAwait(false)).Text;
                return (true, droppedJoint);
            }

            // The remaining corrections are refined again without the dropped ones, and this
            // result becomes the new reference merit.
            var removedResult = await RefineForPreferredOrientationAsync(final, maxSteps, progress, cancellationToken).ConfigureAwait(false);
            string withoutDropped = removedResult.Text;
            var withoutDroppedMerit = removedResult.Merit;
            if (withoutDropped is null || withoutDroppedMerit is null)
                return await FallBackToFixedOrderAsync(text, "the refinement without the dropped correction left an interpreter error", progress, cancellationToken).ConfigureAwait(false);
            final = withoutDropped;
            finalMerit = withoutDroppedMerit;
        }

        // Grow the kept preferred-orientation corrections.
        for (int i = 0; i < corrections.Count; i++)
        {
            var correction = corrections[i];
            if (correction.IsAsymmetry || !kept.Contains(i))
                continue;
            // Growth failures are ignored: the text and merit from before growth stay in place.
            var phase = TelcharPreferredOrientationTools.EnumeratePhases(final)[correction.PhaseIndex];
            var grown = await GrowPreferredOrientationAsync(final, phase, finalMerit, maxSteps, progress, cancellationToken).ConfigureAwait(false);
            if (grown.Text is not null && grown.Merit is not null)
            {
                final = grown.Text;
                finalMerit = grown.Merit;
            }
        }

        // Settle the corrections whose threshold was left pending until after
        // growth, each against its own threshold.
        foreach (int i in pending.OrderByDescending(i => i))
        {
            var correction = corrections[i];
            // Pending corrections are settled from the highest correction index down. Each one is
            // located again because growth has changed the text.
            var line = FindJointCorrectionLine(final, correction);
            if (line < 0)
                return await FallBackToFixedOrderAsync(text, $"could not locate {correction.Name} after growth", progress, cancellationToken).ConfigureAwait(false);
            await ExecuteAsync(TelcharTextTools.ZeroLineParameters(textServices, final, line), 'W', cancellationToken).ConfigureAwait(false);
            bool withoutMeasurable = Errors.Count == 0 && !LastRunDiverged && !double.IsNaN(Chi2) && Chi2 > 0;
            // For example, χ² 2.0 without it and 1.9 with it gives (2.0 − 1.9) / 2.0 = 0.05, which
            // is kept against a 0.01 threshold. An unmeasurable run yields 1, so the correction is
            // kept.
            double marginalAfter = withoutMeasurable ? (Chi2 - finalMerit.Chi2) / Chi2 : 1;
            bool keepAfter = marginalAfter >= correction.Threshold;
            progress?.Report(TelcharMessage.Step2("Order", FormattableString.Invariant(
                $"{correction.Name} after growth: χ² without it {(withoutMeasurable ? Chi2 : double.NaN):0.###} → {finalMerit.Chi2:0.###} ({marginalAfter * 100:0.#}%, own threshold {correction.Threshold * 100:0.#}%): {(keepAfter ? "kept" : "dropped")}"), important: true));
            if (!keepAfter)
            {
                // Removing the correction from kept also removes its name from the final report.
                kept.Remove(i);
                final = TelcharPreferredOrientationTools.RemovePOSphericalHarmonic(final,
                    TelcharPreferredOrientationTools.EnumeratePhases(final)[correction.PhaseIndex].LineIndex);
                var refinedResultAfter = await RefineForPreferredOrientationAsync(final, maxSteps, progress, cancellationToken).ConfigureAwait(false);
                string withoutAfter = refinedResultAfter.Text;
                var withoutAfterMerit = refinedResultAfter.Merit;
                if (withoutAfter is null || withoutAfterMerit is null)
                    return await FallBackToFixedOrderAsync(text, "the refinement without the dropped correction left an interpreter error", progress, cancellationToken).ConfigureAwait(false);
                final = withoutAfter;
                finalMerit = withoutAfterMerit;
            }
        }

        // Settlement: re-run the final text and require the kept corrections to
        // improve on the baseline by at least the top correction's threshold.
        var top = decision.Measures[0];
        // Settlement re-executes the final text, so the merit, the veto and the later Circle
        // comparison all see its state.
        await ExecuteAsync(final, 'I', cancellationToken).ConfigureAwait(false);
        finalMerit = EvaluateMerit();
        // The drop is measured from the baseline taken before any joint insertion, against the
        // threshold of the first decision measure, whether or not that correction was kept.
        double relativeDrop = RelativeReducedChi2Drop(baseline.Chi2, finalMerit.Chi2);
        string settlementVeto = Errors.Count > 0 ? "interpreter error" : TelcharPlausibilityVeto.Veto(baselineHealth, CollectStateHealth(final));
        settlementVeto ??= jointVetoForTest?.Invoke("final");
        if (settlementVeto is not null || relativeDrop < top.Correction.Threshold)
            return await FallBackToFixedOrderAsync(text, settlementVeto is not null
                ? $"final state vetoed: {settlementVeto}"
                : FormattableString.Invariant($"the kept corrections improve χ² {baseline.Chi2:0.###} → {finalMerit.Chi2:0.###} ({relativeDrop * 100:0.#}%), below the {top.Correction.Threshold * 100:0.#}% of {top.Correction.Name}"),
                progress, cancellationToken).ConfigureAwait(false);

        // Sorting by index puts the asymmetry name first whenever it is kept, which the Circle
        // swap below depends on.
        var keptNames = kept.Order().Select(i => corrections[i].Name).ToList();

        // Index 0 is the Split only when the profile was splittable; a non-splittable profile's
        // Circle is never compared again.
        if (split && kept.Contains(0))
        {
            // A kept Split is compared against a Circle in its place.
            var choice = await ChooseCircleOverJointSplitAsync(text, final, finalMerit, baseline, baselineSsr,
                baselineHealth, maxSteps, progress, cancellationToken).ConfigureAwait(false);
            final = choice.Text;
            finalMerit = choice.Merit;
            if (choice.SwitchedToCircle)
                keptNames[0] = "Circle";
        }
        else if (split)
        {
            // A dropped Split still gets a Circle attempt on the settled state. On success, Circle
            // is added at the front of the names.
            var dropResult = await TryCircleAfterDroppedJointSplitAsync(final, finalMerit, maxSteps, progress, cancellationToken).ConfigureAwait(false);
            final = dropResult.Text;
            finalMerit = dropResult.Merit;
            if (dropResult.SwitchedToCircle)
                keptNames.Insert(0, "Circle");
        }

        // Only this path and the none-kept path publish a state while returning Pending true.
        PublishCurrentState(final);
        progress?.Report(TelcharMessage.Phase("Order", FormattableString.Invariant(
            $"kept {string.Join(", ", keptNames)} (χ² {baseline.Chi2:0.###} → {finalMerit.Chi2:0.###})."), important: true));
        return (true, final);
    }

    /// <summary>
    /// Replaces the kept Split with a Circle when TelcharAsymmetryChoice prefers it against the
    /// pre-joint baseline. The interpreter must have last executed final, because Ssr is read from
    /// that run.
    /// </summary>
    async Task<(string Text, TelcharMerit Merit, bool SwitchedToCircle)> ChooseCircleOverJointSplitAsync(
        string text, string final, TelcharMerit finalMerit, TelcharMerit baseline, double baselineSsr,
        TelcharStateHealth baselineHealth, int maxSteps, IProgress<TelcharMessage> progress, CancellationToken cancellationToken)
    {
        var splitSsr = Ssr;
        var splitLines = ExperimentalSplitLines(final);
        if (splitLines.Count == 0)
            return (final, finalMerit, false);

        int splitK = TelcharTextTools.CountRefinedOnLine(textServices, final, splitLines[0]);
        // The candidate removes the first Split line and puts a Circle in the Experimental
        // paragraph.
        var candidate = TelcharTextTools.InsertExperimentalChild(TelcharTextTools.RemoveLine(final, splitLines[0]), "Circle 0 0 0");
        if (TelcharAsymmetryTools.FindCircleLine(candidate) < 0)
            return (final, finalMerit, false);

        var attempt = new AsymmetryAttempt("Circle", candidate,
            "trying a Circle in the Experimental paragraph instead of the kept Split, re-refining…",
            ExperimentalCircleLines);
        // The Circle is measured as an asymmetry attempt relative to final. Its measured candidate
        // is then set against a Split candidate built from the kept state's χ², Ssr and parameter
        // count.
        var (decision, texts) = await MeasureAsymmetryAttemptsAsync(final, [attempt],
            baseline, baselineSsr, baselineHealth, maxSteps, "Order", progress, cancellationToken).ConfigureAwait(false);
        var circle = decision.Measures[0].Candidate;
        var splitCandidate = new AsymmetryCandidate("Split", splitK, finalMerit.Chi2, splitSsr, null, false);
        // Both candidates are decided against a 1 % threshold.
        var choice = TelcharAsymmetryChoice.Decide(baselineSsr, baseline.Chi2,
            PointsForBic(baselineSsr, baseline.Chi2, text), [splitCandidate, circle],
            0.01);
        // Measure 0 is always the Split, because the candidate list puts it first.
        progress?.Report(TelcharMessage.Step2("Order", TelcharAsymmetryChoice.Describe(choice.Measures[0], baseline.Chi2), important: true));
        var splitMeasure = choice.Measures[0];
        var circleMeasure = choice.Measures[1];
        if (choice.ChosenIndex == 1)
        {
            progress?.Report(TelcharMessage.Step2("Order", FormattableString.Invariant(
                $"Chosen: Circle (ΔBIC {circleMeasure.DeltaBic:0.#}) over Split (ΔBIC {splitMeasure.DeltaBic:0.#})."), important: true));
            // The merit comes from the interpreter state left by the Circle measurement.
            return (texts[0], EvaluateMerit(), true);
        }

        // The Circle measurement ran other texts, so final is executed again to make the
        // interpreter match the returned Split state.
        await ExecuteAsync(final, 'I', cancellationToken).ConfigureAwait(false);
        progress?.Report(TelcharMessage.Step2("Order", FormattableString.Invariant(
            $"Chosen: Split (ΔBIC {splitMeasure.DeltaBic:0.#}) over Circle (ΔBIC {circleMeasure.DeltaBic:0.#})."), important: true));
        return (final, finalMerit, false);
    }

    // After the joint comparison dropped the Split, tries a Circle in the
    // Experimental paragraph instead.
    async Task<(string Text, TelcharMerit Merit, bool SwitchedToCircle)> TryCircleAfterDroppedJointSplitAsync(
        string state, TelcharMerit stateMerit, int maxSteps, IProgress<TelcharMessage> progress, CancellationToken cancellationToken)
    {
        var candidate = TelcharTextTools.InsertExperimentalChild(state, "Circle 0 0 0");
        if (TelcharAsymmetryTools.FindCircleLine(candidate) < 0)
            return (state, stateMerit, false);
        // Ssr and the merit passed in must belong to state. Both callers execute state just before
        // calling.
        double stateSsr = Ssr;
        var stateHealth = CollectStateHealth(state);
        var attempt = new AsymmetryAttempt("Circle", candidate,
            "the joint comparison dropped the Split: trying a Circle in the Experimental paragraph, re-refining…",
            ExperimentalCircleLines);
        string chosen = await ChooseAsymmetryCorrectionAsync(state, [attempt], stateMerit, stateSsr, stateHealth,
            maxSteps, progress, cancellationToken).ConfigureAwait(false);
        // An unchanged string means no Circle was chosen.
        return chosen == state
            ? (state, stateMerit, false)
            : (chosen, EvaluateMerit(), true);
    }

    /// <summary>
    /// Returns the line of the correction in text: the phase's POSphericalHarmonic line, or for
    /// asymmetry the Split child of a splittable profile, falling back to the Circle line. A
    /// negative value means it was not found.
    /// </summary>
    static int FindJointCorrectionLine(string text, JointCorrection correction)
    {
        if (!correction.IsAsymmetry)
            return TelcharPreferredOrientationTools.FindPOSphericalHarmonicLine(
                text, TelcharPreferredOrientationTools.EnumeratePhases(text)[correction.PhaseIndex].LineIndex);
        var profile = TelcharAsymmetryTools.FindExperimentalProfile(text);
        int child = profile.Kind is ExperimentalProfileKind.Splittable
            ? TelcharAsymmetryTools.FindSplitChildLine(text, profile.LineIndex) : -1;
        return child >= 0 ? child : TelcharAsymmetryTools.FindCircleLine(text);
    }

    /// <summary>
    /// Always re-executes the original text so that later fixed-order steps start from its state.
    /// It publishes and reports only when a reason is given, and always returns Pending false.
    /// </summary>
    async Task<(bool Pending, string Text)> FallBackToFixedOrderAsync(string text, string reason, IProgress<TelcharMessage> progress, CancellationToken cancellationToken)
    {
        await ExecuteAsync(text, 'I', cancellationToken).ConfigureAwait(false);
        if (reason is not null)
        {
            PublishCurrentState(text);
            progress?.Report(TelcharMessage.Phase("Order", $"{reason}: falling back to the fixed order (preferred orientation, then asymmetry).", important: true));
        }

        return (false, text);
    }

    /// <summary>
    /// Returns null when the text does not run cleanly. Otherwise it returns the merit, the phases
    /// and at most take misfit phases that are candidates for a new orientation correction.
    /// </summary>
    async Task<(TelcharMerit Baseline, List<PhaseBlock> Phases, List<PhaseMisfit> Misfits)?> DetectPreferredOrientationCandidatesAsync(
        string current, int take, CancellationToken cancellationToken)
    {
        await ExecuteAsync(current, 'I', cancellationToken).ConfigureAwait(false);
        if (Errors.Count > 0)
            return null;
        var baseline = EvaluateMerit();
        // Running in mode '3' provides the reflection and chart data for the misfit scoring. Note
        // that the baseline merit was taken from the 'I' run before it.
        await ExecuteAsync(current, '3', cancellationToken).ConfigureAwait(false);
        var reflections = interpreter.GetOptionalChartData(false, false, true, false).Reflections;
        var chart = interpreter.GetChartData();
        double[] x = FlattenAll(chart.X);
        double[] observed = FlattenAll(chart.Y);
        double[] calculated = FlattenAll(chart.Yc);
        var phases = TelcharPreferredOrientationTools.EnumeratePhases(current);
        var poPolicy = new TelcharRefinementPolicy(textServices, current, refineInstrumentParameters, isLatticeStandard, false, false, true, false);
        // A misfit qualifies only when it is two-sided, reaches at least 0.5 relative misfit, and
        // belongs to a Rietveld phase outside any simulation block that has no POSphericalHarmonic
        // yet.
        var misfits = TelcharPreferredOrientationTools
            .ScorePhaseMisfits(reflections, x, observed, calculated, PreferredOrientationWindow, 5.0, PreferredOrientationMisfitRelative)
            .Where(m => m.PhaseIndex >= 0 && m.PhaseIndex < phases.Count && m.TwoSided && m.MaxRelative >= .5
                        && poPolicy.IsRietveldPhase(phases[m.PhaseIndex].LineIndex)
                        && !poPolicy.IsInSimulationBlock(phases[m.PhaseIndex].LineIndex)
                        && !TelcharPreferredOrientationTools.HasPOSphericalHarmonic(current, phases[m.PhaseIndex].LineIndex))
            .Take(take)
            .ToList();
        return (baseline, phases, misfits);
    }

    /// <summary>
    /// Unlabelled phases are numbered from one, so index 0 gives #1; labelled phases are quoted.
    /// </summary>
    static string PhaseName(PhaseBlock phase, int index) => string.IsNullOrWhiteSpace(phase.Label) ? FormattableString.Invariant($"#{index + 1}") : "\"" + phase.Label + "\"";

    /// <summary>
    /// Inserts a sized orientation correction on one phase, refines it and grows it. It returns
    /// (null, null) when insertion or refinement fails.
    /// </summary>
    async Task<(string text, TelcharMerit merit)> TryAddPreferredOrientationAsync(string baseText, PhaseBlock phase, int maxSteps,
        IProgress<TelcharMessage> progress, CancellationToken cancellationToken)
    {
        string inserted = await InsertSizedPreferredOrientationAsync(baseText, phase, cancellationToken).ConfigureAwait(false);
        if (inserted is null)
            return (null, null);
        string refinable = inserted;
        // The reported line is one-based.
        int insertedLine = TelcharPreferredOrientationTools.FindPOSphericalHarmonicLine(refinable, phase.LineIndex);
        string phaseLabel = string.IsNullOrWhiteSpace(phase.Label) ? "the phase" : $"\"{phase.Label}\"";
        progress?.Report(TelcharMessage.Step2("Orientation", FormattableString.Invariant(
            $"testing a preferred-orientation correction on phase {phaseLabel}: POSphericalHarmonic added at line {insertedLine + 1}, re-refining…"), important: true));
        var refined = await RefineForPreferredOrientationAsync(refinable, maxSteps, progress, cancellationToken).ConfigureAwait(false);
        string final = refined.Text;
        var currentMerit = refined.Merit;

        if (final is null || currentMerit is null)
            return (null, null);
        return await GrowPreferredOrientationAsync(final, phase, currentMerit, maxSteps, progress, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns null when the phase already has a POSphericalHarmonic or the insertion changes
    /// nothing. Otherwise it returns the text with the correction sized to the parameter count the
    /// interpreter asks for.
    /// </summary>
    async Task<string> InsertSizedPreferredOrientationAsync(string baseText, PhaseBlock phase, CancellationToken cancellationToken)
    {
        if (TelcharPreferredOrientationTools.HasPOSphericalHarmonic(baseText, phase.LineIndex))
            return null;
        string text = TelcharPreferredOrientationTools.InsertPhaseChild(baseText, phase.LineIndex, "POSphericalHarmonic 0");
        if (text == baseText)
            return null;
        // There are at most two sizing passes. Each executes the text and, if the errors name a
        // required parameter count, rewrites the line with it. A pass stops early when no count is
        // reported or the rewrite changes nothing.
        for (int attempt = 0; attempt < 2; attempt++)
        {
            await ExecuteAsync(text, 'I', cancellationToken).ConfigureAwait(false);
            if (!TelcharPreferredOrientationTools.TryGetRequiredParameterCount(Errors, out int required))
                break;
            string sized = TelcharPreferredOrientationTools.SetPOSphericalHarmonicParameterCount(text, phase.LineIndex, required);
            if (sized == text)
                break;
            text = sized;
        }

        return text;
    }
}
