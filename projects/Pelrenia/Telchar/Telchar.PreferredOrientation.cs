/*
 * Grows a phase's preferred-orientation spherical-harmonic terms, tests peak-profile asymmetry
 * corrections, and tries converting isotropic displacement to anisotropic. Each step edits the
 * inscription text, re-refines it, and compares the result with the fit from before the edit. All
 * paths share one interpreter session: ExecuteAsync and RefineInscriptionAsync leave behind the
 * Errors, Ssr and merit of the latest run, so each method reads those right after its own call.
 * Every refinement of an edited text is preceded by ResetRefinementMemoryAfterEdit. The asymmetry
 * path runs from residual detection, through one or two candidate attempts (Split and/or Circle),
 * to a decision that weighs gain, SSR and BIC; when it rejects, it re-executes and publishes the
 * unchanged text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Pelrenia.Analysis;
using Pelrenia.Basic;
using Pelrenia.Objects;

namespace Pelrenia.Telchar
{
    public sealed partial class Telchar : ITelchar
    {
        /// <summary>
        /// Adds spherical-harmonic terms one round at a time, for at most five rounds, keeping each
        /// round whose refined χ² pays off, and returns the last accepted text with its merit. A
        /// round that fails or stops the loop is dropped, but the session is not re-executed, so it
        /// may still hold that round's state.
        /// </summary>
        private async System.Threading.Tasks.Task<(string Text, TelcharMerit Merit)> GrowPreferredOrientationAsync(string text, PhaseBlock phase, TelcharMerit merit, int maxSteps,
                                                                                                                           System.IProgress<TelcharMessage>? progress, CancellationToken cancellationToken)
        {
            // The harmonic line is found from the phase line and is used only in the progress
            // label, shown one-based.
            int line = TelcharPreferredOrientationTools.FindPOSphericalHarmonicLine(text, phase.LineIndex);
            string phaseName = (string.IsNullOrWhiteSpace(phase.Label) ? "the phase" : $"\"{phase.Label}\"") + FormattableString.Invariant($" (line {line + 1})");
            // currentCount tracks the accepted text, and only changes when a round is accepted.
            int currentCount = TelcharPreferredOrientationTools.CountPOSphericalHarmonicParameters(text, phase.LineIndex);

            for (int grow = 0; grow < 5; grow++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Each round starts from the last accepted text, never from a rejected candidate.
                string candidate = TelcharPreferredOrientationTools.AppendPOSphericalHarmonicParameters(text, phase.LineIndex, 1);
                // An unchanged string means no term could be appended, so growing cannot go on.
                if (candidate == text)
                {
                    break;
                }

                // The candidate is only executed here, not refined, so that Errors reflects the
                // interpreter's response to the new count before NextPoParameterCount reads it.
                await ExecuteAsync(candidate, 'I', cancellationToken).ConfigureAwait(false);
                // The interpreter's response can ask for a count larger than one step, and
                // refinedCount carries that count; false ends the growth with the current text.
                if (!TelcharPreferredOrientationTools.NextPoParameterCount(currentCount, Errors, out int refinedCount))
                {
                    break;
                }

                // Tops the candidate up to the count that was asked for. Example: currentCount 2
                // and refinedCount 4 means the candidate holds 3 terms, so one more is appended.
                if (refinedCount > currentCount + 1)
                {
                    candidate = TelcharPreferredOrientationTools.AppendPOSphericalHarmonicParameters(candidate, phase.LineIndex,
                                                                                                     refinedCount - (currentCount + 1));
                }

                (string Refined, TelcharMerit Merit) trial = await RefineForPreferredOrientationAsync(candidate, maxSteps, progress, cancellationToken)
                                                                 .ConfigureAwait(false);
                // A null result means the refinement left interpreter errors, so the round is
                // discarded.
                if (trial.Refined is null || trial.Merit is null)
                {
                    break;
                }

                // The gain is measured against the last accepted merit, not the merit passed in on
                // the first round.
                double gain = RelativeReducedChi2Drop(merit.Chi2, trial.Merit.Chi2);

                // Below three terms a round is accepted whatever its gain, even a negative one.
                // From three terms on, it must cut χ² by at least 1%. Example: χ² 2.00 → 1.99
                // gives 0.5%, so the loop stops and the 3-term text stays.
                if (currentCount >= 3 && gain < 0.01)
                {
                    break;
                }

                // Accepting a round moves text, merit and count forward together, so the next
                // round grows from this state.
                text = trial.Refined;
                merit = trial.Merit;
                currentCount = refinedCount;
                progress?.Report(TelcharMessage.Step2("Orientation",
                                                      FormattableString.Invariant($"grew POSphericalHarmonic on phase {phaseName} to {refinedCount} parameter(s): χ² = {merit.Chi2:0.###} (gain {gain * 100:0.#}%, grow if ≥ {1.0:0.#}%)"), soft: true));
            }

            return (text, merit);
        }

        /// <summary>
        /// Refines an edited inscription from a fresh refinement memory and returns nulls when the
        /// run left interpreter errors, so callers only test for null.
        /// </summary>
        private async System.Threading.Tasks.Task<(string? Text, TelcharMerit? Merit)> RefineForPreferredOrientationAsync(string text, int maxSteps,
                                                                                                                             System.IProgress<TelcharMessage>? progress, CancellationToken cancellationToken)
        {
            ResetRefinementMemoryAfterEdit();

            // EvaluateMerit reads the session left by this refinement, so nothing may execute
            // between these two steps.
            string refined = await RefineInscriptionAsync(text, maxSteps, progress, cancellationToken).ConfigureAwait(false);
            if (Errors.Count > 0)
            {
                return (null, null);
            }

            return (refined, EvaluateMerit());
        }

        /// <summary>
        /// Gives the fractional χ² improvement, which is positive when after is smaller. Example:
        /// 2.0 → 1.5 gives 0.25, and 2.0 → 2.2 gives −0.1.
        /// </summary>
        private static double RelativeReducedChi2Drop(double before, double after)
        {
            // NaN on either side, or a before that is zero or negative, counts as no gain rather
            // than a division by zero or a NaN.
            if (double.IsNaN(before) || double.IsNaN(after) || !(before > 0.0))
            {
                return 0.0;
            }

            return (before - after) / before;
        }

        /// <summary>
        /// Picks where an asymmetry correction can go, and returns either the text unchanged or the
        /// refined text of the chosen correction.
        /// </summary>
        private async System.Threading.Tasks.Task<string> ApplyAsymmetryCorrectionAsync(string text, int maxSteps,
                                                                                        System.IProgress<TelcharMessage>? progress, CancellationToken cancellationToken)
        {
            progress?.Report(TelcharMessage.Phase("Asymmetry", "checking for peak-profile asymmetry (instrumental)…"));
            ExperimentalProfile experimental = TelcharAsymmetryTools.FindExperimentalProfile(text);
            // With no profile in the Experimental paragraph, the search moves to the profiles
            // inside the phases.
            if (experimental.Kind is ExperimentalProfileKind.None)
            {
                return await ApplyPhaseProfileAsymmetryCorrectionAsync(text, maxSteps, progress, cancellationToken).ConfigureAwait(false);
            }

            // An existing correction of either kind blocks any new one.
            if (TelcharAsymmetryTools.HasAnyAsymmetryCorrection(text, experimental.LineIndex))
            {
                // Any correction that is not a Split child is reported as Circle.
                string kind = TelcharAsymmetryTools.HasSplitChild(text, experimental.LineIndex) ? "Split" : "Circle";
                progress?.Report(TelcharMessage.Step2("Asymmetry",
                                                      "asymmetry correction (" + kind + ") already present — Split and Circle are mutually exclusive, so no new correction is added."));
                return text;
            }

            // A dense pattern (many instrument-described / unmodelled phases, no
            // multiphase structure) whose profile overlaps its neighbours hides the
            // peak-flank structure, so the residual gate sees no asymmetry even where the
            // f:_r_exp chi2 still benefits; in that case let the chi2 decide.
            int phasesOutsideSimulation = TelcharAsymmetryTools.CountPhasesOutsideSimulation(text);
            // Decides from the count of phases outside the simulation whether the residual check
            // may veto the attempt before any χ² test.
            bool gateOnResidual = TelcharAsymmetryTools.ShouldGateOnResidual(phasesOutsideSimulation);
            (TelcharMerit Merit, double Ssr, TelcharStateHealth Health, AsymmetryAnalysis Analysis)? detected
                = await DetectAsymmetryAsync(text, progress, cancellationToken, gateOnResidual).ConfigureAwait(false);
            // Null means the baseline run failed, there were too few chart points, or the residual
            // gate found no structure.
            if (detected is null)
            {
                return text;
            }

            (TelcharMerit baseline, double baselineSsr, TelcharStateHealth baselineHealth, AsymmetryAnalysis analysis) = detected.Value;
            // The sign of Handedness only chooses the wording of the report.
            string handedness = analysis.Handedness > 0 ? "left-positive/right-negative" : "right-positive/left-negative";
            // The message tells whether the residual showed a clear angle dependence, a dense
            // pattern that hides it, or neither, in which case the χ² comparison decides.
            string observed = analysis.Detected
                                  ? FormattableString.Invariant($"angle-dependent asymmetry detected ({analysis.AsymmetricPeakCount} peak(s), {handedness}, low/high σ {analysis.LowAngleMeanStrength:0.#}/{analysis.HighAngleMeanStrength:0.#})")
                                  : !gateOnResidual && !TelcharAsymmetryTools.ShouldTryCorrection(analysis, 3)
                                      ? FormattableString.Invariant($"dense pattern ({phasesOutsideSimulation} phases), {analysis.AsymmetricPeakCount} asymmetric peak(s) of {analysis.TotalPeaks} in the residual (overlapping phases hide the flank structure, so the χ² decides)")
                                      : FormattableString.Invariant($"{analysis.AsymmetricPeakCount} asymmetric peak(s) without a clear angle dependence (low/high σ {analysis.LowAngleMeanStrength:0.#}/{analysis.HighAngleMeanStrength:0.#}), so the χ² decides");

            // The Circle edit is built in both branches, because it is tried either as the
            // alternative to a Split or as the only candidate.
            string editedWithCircle = TelcharTextTools.InsertExperimentalChild(text, "Circle 0 0 0");
            List<AsymmetryAttempt> attempts = new List<AsymmetryAttempt>(2);
            // For a splittable profile, Split is tried first and Circle second; the two
            // corrections are exclusive, so each is an edit of the original text.
            if (experimental.Kind is ExperimentalProfileKind.Splittable)
            {
                attempts.Add(new AsymmetryAttempt("Split",
                                                  TelcharAsymmetryTools.InsertProfileChild(text, experimental.LineIndex, "Split 0 0 0"),
                                                  FormattableString.Invariant($"{observed} — including a Split in the '{experimental.Keyword}' profile, re-refining…"),
                                                  ExperimentalSplitLines));
                attempts.Add(new AsymmetryAttempt("Circle", editedWithCircle,
                                                  FormattableString.Invariant($"{observed}: also trying a Circle in the Experimental paragraph instead of the Split, re-refining…"),
                                                  ExperimentalCircleLines));
            }
            else
            {
                attempts.Add(new AsymmetryAttempt("Circle", editedWithCircle,
                                                  FormattableString.Invariant($"{observed}: including a Circle in the Experimental paragraph (Voigt profile), re-refining…"),
                                                  ExperimentalCircleLines));
            }

            // The baseline values from detection describe the unedited text, and every candidate
            // is judged against them.
            return await ChooseAsymmetryCorrectionAsync(text, attempts, baseline, baselineSsr, baselineHealth, maxSteps, progress, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Per-phase profile asymmetry when the Experimental paragraph holds no
        /// profile: the phase profiles outside the simulation are tied together with a
        /// shared Split (when all of them are splittable), else with a shared Circle.
        /// </summary>
        private async System.Threading.Tasks.Task<string> ApplyPhaseProfileAsymmetryCorrectionAsync(string text, int maxSteps,
                                                                                                    System.IProgress<TelcharMessage>? progress, CancellationToken cancellationToken)
        {
            // Only profiles outside the simulation are candidates for the shared correction.
            List<PhaseProfile> targets = TelcharAsymmetryTools.FindPhaseProfiles(text).Where(p => !p.InSimulation).ToList();
            if (targets.Count == 0)
            {
                progress?.Report(TelcharMessage.Step2("Asymmetry",
                                                      "no psVoigt/Gauss/Lorentz/Voigt profile in the Experimental paragraph nor in the phases: asymmetry review skipped."));
                return text;
            }

            // A single non-splittable profile rules out the Split attempt for all of them, because
            // the Split is shared.
            bool allSplittable = targets.All(p => p.Kind is ExperimentalProfileKind.Splittable);

            // A shared correction only ties together the profiles of one instrument.
            int experimentalCount = targets.Select(t => t.RootLineIndex).Distinct().Count();
            if (experimentalCount > 1)
            {
                progress?.Report(TelcharMessage.Step2("Asymmetry",
                                                      FormattableString.Invariant($"profiles inside the phases of {experimentalCount} Experimental paragraphs: a shared Split would tie different instruments together, asymmetry review skipped.")));
                return text;
            }

            // The search for an existing correction covers only the target profiles, and any hit
            // stops the review.
            string? existing = TelcharAsymmetryTools.FindExistingPhaseAsymmetryCorrection(text, targets);
            if (existing is not null)
            {
                progress?.Report(TelcharMessage.Step2("Asymmetry",
                                                      "asymmetry correction already present (" + existing + ") in the inscription: Split and Circle are mutually exclusive, so no new correction is added."));
                return text;
            }

            (TelcharMerit Merit, double Ssr, TelcharStateHealth Health, AsymmetryAnalysis Analysis)? detected
                = await DetectAsymmetryAsync(text, progress, cancellationToken, gateOnResidual: false).ConfigureAwait(false);
            if (detected is null)
            {
                return text;
            }

            (TelcharMerit baseline, double baselineSsr, TelcharStateHealth baselineHealth, AsymmetryAnalysis analysis) = detected.Value;

            // One set of shared variables per sample, reused for both attempts.
            var sharedSplitIds = TelcharAsymmetryTools.ChooseSharedSplitIdentifiers(textServices, text);
            // The closure captures the identifiers and locates the correction lines in whichever
            // refined text it is given.
            Func<string, IReadOnlyList<int>> sharedLines = refined => TelcharAsymmetryTools.SharedSplitLines(refined, sharedSplitIds);

            string handedness = analysis.Handedness > 0 ? "left-positive/right-negative" : "right-positive/left-negative";
            string observed = analysis.Detected
                                  ? FormattableString.Invariant($"angle-dependent asymmetry detected ({analysis.AsymmetricPeakCount} peak(s), {handedness}, low/high σ {analysis.LowAngleMeanStrength:0.#}/{analysis.HighAngleMeanStrength:0.#})")
                                  : FormattableString.Invariant($"profile inside the phases, {analysis.AsymmetricPeakCount} asymmetric peak(s) of {analysis.TotalPeaks} in the residual (the per-phase profiles hide the flank structure, so the χ² decides)");

            // A phase may hold more than one target profile, so phase lines are made distinct and
            // the Circle is inserted once per phase.
            List<int> phaseLines = targets.Select(t => t.PhaseLineIndex).Distinct().ToList();
            List<AsymmetryAttempt> attempts = new List<AsymmetryAttempt>(2);
            if (allSplittable)
            {
                List<int> profileLines = targets.Select(t => t.ProfileLineIndex).ToList();
                // The message reads three identifiers, so ChooseSharedSplitIdentifiers must return
                // at least three entries.
                attempts.Add(new AsymmetryAttempt("Split", TelcharAsymmetryTools.InsertSharedSplitInPhases(text, profileLines, sharedSplitIds),
                                                  FormattableString.Invariant($"{observed}: including a Split shared by {targets.Count} phase profile(s) through the variables {sharedSplitIds[0]}, {sharedSplitIds[1]}, {sharedSplitIds[2]}, re-refining…"),
                                                  sharedLines));
            }

            // The wording shows whether the Circle is the second attempt or the only one.
            string promise = allSplittable ? "also trying" : "including";
            attempts.Add(new AsymmetryAttempt("Circle", TelcharAsymmetryTools.InsertSharedCircleInPhases(text, phaseLines, sharedSplitIds),
                                              FormattableString.Invariant($"{observed}: {promise} a Circle shared by {phaseLines.Count} phase(s) through the variables {sharedSplitIds[0]}, {sharedSplitIds[1]}, {sharedSplitIds[2]}, re-refining…"),
                                              sharedLines));

            return await ChooseAsymmetryCorrectionAsync(text, attempts, baseline, baselineSsr, baselineHealth, maxSteps, progress, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Evaluates the inscription and looks for peak-profile asymmetry in the
        /// residual around the detected peaks.
        /// </summary>
        private async System.Threading.Tasks.Task<(TelcharMerit Merit, double Ssr, TelcharStateHealth Health, AsymmetryAnalysis Analysis)?>
        DetectAsymmetryAsync(string text, System.IProgress<TelcharMessage>? progress, CancellationToken cancellationToken, bool gateOnResidual = true)
        {
            // Executes the unedited text so that the merit, SSR, health and chart read below all
            // describe the baseline.
            await ExecuteAsync(text, 'I', cancellationToken).ConfigureAwait(false);
            if (Errors.Count > 0)
            {
                return null;
            }

            TelcharMerit baseline = EvaluateMerit();
            // Ssr is captured now, because a later refinement overwrites it.
            double baselineSsr = Ssr;
            TelcharStateHealth health = CollectStateHealth(text);

            Pelrenia.PelreniaChartData chartData = interpreter.GetChartData();
            double[] allX = FlattenAll(chartData.X);
            double[] allY = FlattenAll(chartData.Y);
            double[] allYc = FlattenAll(chartData.Yc);
            // The series may differ in length, so the common length n bounds the peak search;
            // fewer than 8 points is too little to judge.
            int n = System.Math.Min(allX.Length, System.Math.Min(allY.Length, allYc.Length));
            if (n < 8)
            {
                return null;
            }

            // Peaks are located on the calculated pattern Yc, not on the observed one. Arrays are
            // copied only when longer than n.
            List<(double Position, double Fwhm)> peaks = Pelrenia.Services.WaveletPeakDetectionServices
                                                                 .DetectPeaks(allX.Length == n ? allX : ((ReadOnlySpan<double>)allX).Slice(0, n).ToArray(),
                                                                              allYc.Length == n ? allYc : ((ReadOnlySpan<double>)allYc).Slice(0, n).ToArray())
                                                                 .Peaks
                                                                 .Select(pk => (pk.Position, pk.Fwhm))
                                                                 .ToList();
            // The tuning values are passed straight to AnalyzeAsymmetry, and their meaning is
            // defined there.
            double threshold = 0.3;
            double minStrength = 2.0;
            int maxReported = 3;
            AsymmetryAnalysis analysis = TelcharAsymmetryTools.AnalyzeAsymmetry(allX, allY, allYc, peaks, threshold, minStrength, 3.0, maxReported, AsymmetryAngleLenience);
            // When gated, fewer than the required three asymmetric peaks ends the check with no
            // correction.
            if (gateOnResidual && !TelcharAsymmetryTools.ShouldTryCorrection(analysis, 3))
            {
                progress?.Report(TelcharMessage.Step2("Asymmetry",
                                                      FormattableString.Invariant($"no asymmetry structure in the residual ({analysis.AsymmetricPeakCount} asymmetric peak(s) of {analysis.TotalPeaks}; needs ≥ 3) — no correction added."), soft: true));
                return null;
            }

            return (baseline, baselineSsr, health, analysis);
        }

        /// <summary>
        /// Returns the Split child's line in the refined text, or an empty list when none is found,
        /// which makes the counted parameter total zero.
        /// </summary>
        private static IReadOnlyList<int> ExperimentalSplitLines(string refined)
        {
            int splitLine = TelcharAsymmetryTools.FindSplitChildLine(refined, TelcharAsymmetryTools.FindExperimentalProfile(refined).LineIndex);
            return splitLine < 0 ? Array.Empty<int>() : new List<int> { splitLine };
        }

        /// <summary>
        /// Same as ExperimentalSplitLines, but for the Circle line.
        /// </summary>
        private static IReadOnlyList<int> ExperimentalCircleLines(string refined)
        {
            int circleLine = TelcharAsymmetryTools.FindCircleLine(refined);
            return circleLine < 0 ? Array.Empty<int>() : new List<int> { circleLine };
        }

        /// <summary>
        /// Number of data points for the Bayesian Information Criterion: SSR / reducedχ²
        /// gives the degrees of freedom, to which the refined parameters are added.
        /// </summary>
        private int PointsForBic(double ssr, double reducedChi2, string text)
        {
            // A χ² that is zero, negative or NaN gives 0 points instead of dividing by it.
            if (!(reducedChi2 > 0.0))
            {
                return 0;
            }

            // Example: SSR 500 with reduced χ² 2.5 gives 200 degrees of freedom, and 15 refined
            // parameters bring the total to 215.
            return (int)System.Math.Round(ssr / reducedChi2) + TelcharTextTools.CountRefined(textServices, text);
        }

        /// <summary>
        /// Each refinement takes its own decisions (the problematic ledger and the
        /// "stopped changing" streaks) — after an inscription edit the new machine must
        /// be free to retreat from earlier decisions.
        /// </summary>
        private void ResetRefinementMemoryAfterEdit()
        {
            // The seven collections are cleared together so that no earlier ledger or streak
            // carries into the next refinement.
            problematic.Clear();
            saturatedIndefiniteLines.Clear();
            indefiniteBestReducedChi2.Clear();
            indefiniteNoGainStreak.Clear();
            correlationDemoted.Clear();
            correlationStreak.Clear();
            correlationPersistent.Clear();
        }

        /// <summary>
        /// Refines each candidate inscription from the same warm start and measures
        /// what the evidence says about it (its χ², the SSR and the physical-plausibility
        /// state health). The choice comes from <see cref="TelcharAsymmetryChoice"/>,
        /// which weighs the reported gain, the weighted SSR and the BIC.
        /// </summary>
        private async System.Threading.Tasks.Task<(AsymmetryChoiceDecision Decision, List<string> RefinedTexts)>
        MeasureAsymmetryAttemptsAsync(string text, IReadOnlyList<AsymmetryAttempt> attempts, TelcharMerit baseline, double baselineSsr, TelcharStateHealth baselineHealth,
                                      int maxSteps, string channel, System.IProgress<TelcharMessage>? progress, CancellationToken cancellationToken)
        {
            List<AsymmetryCandidate> candidates = new List<AsymmetryCandidate>(attempts.Count);
            List<string> refinedTexts = new List<string>(attempts.Count);
            // Attempts whose edit left the text unchanged are skipped, so candidates and
            // refinedTexts stay aligned with each other but not with attempts.
            foreach (AsymmetryAttempt attempt in attempts)
            {
                string refined;
                if (attempt.Edited != text)
                {
                    progress?.Report(TelcharMessage.Phase(channel, attempt.Announcement, soft: true));
                    // Each candidate starts from a cleared refinement memory, so the first
                    // attempt's decisions do not bias the second.
                    ResetRefinementMemoryAfterEdit();
                    refined = await RefineInscriptionAsync(attempt.Edited, maxSteps, progress, cancellationToken).ConfigureAwait(false);
                    // A failed run keeps a candidate with NaN χ² and SSR and no veto, and Decide
                    // must handle it.
                    bool failed = Errors.Count > 0;
                    double chi2 = failed ? double.NaN : EvaluateMerit().Chi2;
                    double ssr = failed ? double.NaN : Ssr;
                    // The veto compares the physical plausibility after refinement with the
                    // baseline health from before the edit.
                    string? veto = failed ? null : TelcharPlausibilityVeto.Veto(baselineHealth, CollectStateHealth(refined));
                    // Only parameters refined on the correction's own lines count as its cost. A
                    // missing line gives 0, which DescribeRejectedAsymmetry reports as no refined
                    // parameter.
                    int parameterCount = attempt.CorrectionLines(refined).Sum(line => TelcharTextTools.CountRefinedOnLine(textServices, refined, line));
                    candidates.Add(new AsymmetryCandidate(attempt.Name, parameterCount, chi2, ssr, veto, failed));
                    refinedTexts.Add(refined);
                }
            }

            // The baseline χ² is passed where PointsForBic expects the reduced χ², and 0.01 is the
            // minimum relative gain.
            AsymmetryChoiceDecision decision = TelcharAsymmetryChoice.Decide(baselineSsr, baseline.Chi2, PointsForBic(baselineSsr, baseline.Chi2, text), candidates, 0.01);
            foreach (AsymmetryCandidateMeasure measured in decision.Measures)
            {
                progress?.Report(TelcharMessage.Step2(channel, TelcharAsymmetryChoice.Describe(measured, baseline.Chi2), soft: true));
            }

            return (decision, refinedTexts);
        }

        /// <summary>
        /// Decides between keeping a refined candidate and reverting, and makes sure the session
        /// ends evaluated on the returned text.
        /// </summary>
        private async System.Threading.Tasks.Task<string> ChooseAsymmetryCorrectionAsync(string text, IReadOnlyList<AsymmetryAttempt> attempts,
                                                                                         TelcharMerit baseline, double baselineSsr, TelcharStateHealth baselineHealth,
                                                                                         int maxSteps, System.IProgress<TelcharMessage>? progress, CancellationToken cancellationToken)
        {
            // When no edit changed the text there is nothing to refine, so no session work is
            // done.
            if (attempts.All(a => a.Edited == text))
            {
                progress?.Report(TelcharMessage.Step2("Asymmetry", "could not insert the asymmetry correction — inscription unchanged."));
                return text;
            }

            var (decision, refinedTexts) = await MeasureAsymmetryAttemptsAsync(text, attempts, baseline, baselineSsr, baselineHealth, maxSteps, "Asymmetry", progress, cancellationToken).ConfigureAwait(false);
            AsymmetryCandidateMeasure? chosen = decision.Chosen;
            if (chosen is null)
            {
                // Picks the rejected candidate to explain: runs that finished come before failed
                // or NaN ones, then the highest ΔBIC, with NaN treated as the lowest.
                AsymmetryCandidateMeasure rejected = decision.Measures
                                                             .OrderBy(m => m.Candidate.Failed || double.IsNaN(m.Candidate.Chi2))
                                                             .ThenByDescending(m => double.IsNaN(m.DeltaBic) ? double.NegativeInfinity : m.DeltaBic)
                                                             .First();
                progress?.Report(DescribeRejectedAsymmetry(rejected, baseline.Chi2));

                // The last refinement ran on a candidate: leave the session evaluated on
                // the unchanged inscription.
                await ExecuteAsync(text, 'I', cancellationToken).ConfigureAwait(false);
                PublishCurrentState(text);
                return text;
            }

            // ChosenIndex indexes refinedTexts, which holds only the attempts that were actually
            // refined.
            string kept = refinedTexts[decision.ChosenIndex];
            // The session holds the last candidate refined, so it is re-executed only when the
            // choice is an earlier one.
            if (decision.ChosenIndex != refinedTexts.Count - 1)
            {
                await ExecuteAsync(kept, 'I', cancellationToken).ConfigureAwait(false);
                PublishCurrentState(kept);
            }

            // Every measure other than the chosen one is listed with its ΔBIC.
            string alternatives = string.Concat(decision.Measures
                                                        .Where(m => !ReferenceEquals(m, chosen))
                                                        .Select(m => FormattableString.Invariant($" over {m.Candidate.Name} (ΔBIC {m.DeltaBic:0.#})")));
            progress?.Report(TelcharMessage.Phase("Asymmetry",
                                                  FormattableString.Invariant($"kept the asymmetry correction (χ² {baseline.Chi2:0.###} → {chosen.Candidate.Chi2:0.###}, {chosen.Gain * 100:0.#}% better, ≥ {1.0:0.#}%). Chosen: {chosen.Candidate.Name} (ΔBIC {chosen.DeltaBic:0.#}){alternatives}."), soft: true));
            return kept;
        }

        /// <summary>
        /// Checks run in a fixed order (failure, veto, no refined parameter, gain below 1%, else
        /// BIC), and the first match gives the reason.
        /// </summary>
        private static TelcharMessage DescribeRejectedAsymmetry(AsymmetryCandidateMeasure m, double baselineChi2)
        {
            AsymmetryCandidate candidate = m.Candidate;
            if (candidate.Failed || double.IsNaN(candidate.Chi2) || double.IsNaN(candidate.Ssr))
            {
                return TelcharMessage.Step2("Asymmetry", "correction left an interpreter issue — reverted to the inscription without it.", soft: true);
            }
            if (candidate.Veto is not null)
            {
                return TelcharMessage.Step2("Asymmetry", FormattableString.Invariant($"correction vetoed: {candidate.Veto} (χ² {baselineChi2:0.###} → {candidate.Chi2:0.###}): reverted."), soft: true);
            }
            if (candidate.ParameterCount <= 0)
            {
                return TelcharMessage.Step2("Asymmetry", FormattableString.Invariant($"correction left no refined parameter (χ² {baselineChi2:0.###} → {candidate.Chi2:0.###}): reverted."), soft: true);
            }
            // The negated comparison also catches a NaN gain.
            if (!(m.Gain >= 0.01))
            {
                return TelcharMessage.Step2("Asymmetry", FormattableString.Invariant($"correction did not improve the fit enough (χ² {baselineChi2:0.###} → {candidate.Chi2:0.###}, gain {m.Gain * 100:0.#}% < {1.0:0.#}%) — reverted."), soft: true);
            }

            return TelcharMessage.Step2("Asymmetry", FormattableString.Invariant($"correction does not pay for its parameters (ΔBIC {m.DeltaBic:0.#} ≤ 0): reverted."), soft: true);
        }

        /// <summary>
        /// Tries replacing Uiso with Uanis and keeps the anisotropic model unless the conversion
        /// fails or χ² worsens by more than 5%. Every revert path re-executes and publishes the
        /// isotropic text.
        /// </summary>
        private async System.Threading.Tasks.Task<string> ConvertUisoToUanisAsync(string text, TelcharMerit baseline, int maxSteps,
                                                                                  System.IProgress<TelcharMessage>? progress, CancellationToken cancellationToken)
        {
            var pol = new TelcharRefinementPolicy(
            textServices, text,
            refineInstrumentParameters,
            isLatticeStandard,
            false, false, true);
            // The policy built from the current text and settings decides whether any atom can be
            // converted.
            if (!pol.HasConvertibleIsotropicAtom)
            {
                progress?.Report(TelcharMessage.Phase("Uanis", "no isotropic (Uiso) atom to convert — keeping the isotropic model."));
                return text;
            }

            progress?.Report(TelcharMessage.Phase("Uanis", "converting isotropic displacement (Uiso) to anisotropic (Uanis) and re-refining…"));
            // An unchanged text means there is no Experimental paragraph to hold the directive.
            string edited = TelcharTextTools.InsertExperimentalChild(text, "TransformUisoToUanis");
            if (edited == text)
            {
                progress?.Report(TelcharMessage.Phase("Uanis", "no Experimental paragraph to host the conversion: keeping the isotropic model."));
                return text;
            }

            // The interpreter's response, not the edited text, is the inscription refined later.
            string conversionResponse = await ExecuteAsync(edited, 'I', cancellationToken).ConfigureAwait(false);
            // The conversion counts as not applied when errors remain, when the directive is still
            // in the response (ignoring case), or when the response equals the original text.
            if (Errors.Count != 0
                || conversionResponse.IndexOf("TransformUisoToUanis", StringComparison.OrdinalIgnoreCase) >= 0
                || string.Equals(conversionResponse, text, StringComparison.Ordinal))
            {
                progress?.Report(TelcharMessage.Step2("Uanis", "conversion did not apply — keeping the isotropic model.", soft: true));
                await ExecuteAsync(text, 'I', cancellationToken).ConfigureAwait(false);
                PublishCurrentState(text);
                return text;
            }

            ResetRefinementMemoryAfterEdit();

            string refined = await RefineInscriptionAsync(conversionResponse, maxSteps, progress, cancellationToken).ConfigureAwait(false);
            // On errors a NaN χ² placeholder is used, so the revert test below catches the run.
            TelcharMerit uanisMerit = Errors.Count == 0
                                          ? EvaluateMerit()
                                          : new TelcharMerit(TelcharMeritLevel.Unsatisfactory, double.NaN, 0.0, 0.0);
            double dropChi2 = RelativeReducedChi2Drop(baseline.Chi2, uanisMerit.Chi2);
            // Up to 5% worse is tolerated. Example: baseline 2.0 → 2.08 gives −0.04 and is kept;
            // 2.0 → 2.2 gives −0.10 and is reverted.
            if (Errors.Count > 0 || double.IsNaN(uanisMerit.Chi2) || dropChi2 < -0.05)
            {
                progress?.Report(Errors.Count > 0
                                     ? TelcharMessage.Step2("Uanis", "conversion left an interpreter issue — reverted to the isotropic model.", soft: true)
                                     : TelcharMessage.Step2("Uanis", FormattableString.Invariant($"the anisotropic model worsened the fit (χ² {baseline.Chi2:0.###} → {uanisMerit.Chi2:0.###}, {-dropChi2 * 100:0.#}% worse > {5.0:0.#}%) — reverted to the isotropic model."), soft: true));
                await ExecuteAsync(text, 'I', cancellationToken).ConfigureAwait(false);
                PublishCurrentState(text);
                return text;
            }

            progress?.Report(TelcharMessage.Phase("Uanis", FormattableString.Invariant($"kept the anisotropic model (Uiso → Uanis; χ² {baseline.Chi2:0.###} → {uanisMerit.Chi2:0.###})."), soft: true));
            // On success the session already holds this refinement, so no re-execution is needed.
            return refined;
        }
    }
}
