/*
 * Drives one automatic refinement of an inscription text from start to finished result: check
 * arguments, apply run options, evaluate a baseline, refine, then optionally edit the text and
 * refine again after each edit, and end with a final Marathon and a merit-based result. The text
 * moves through the stages as `current`, and each stage returns the next string. The interpreter's
 * Chi2 and Errors are read after each ExecuteAsync or refinement. Instance records (deferred
 * parameters, correlation streaks, recoveryFixedLog, the live-preview callback) are cleared at set
 * points so one stage's bookkeeping does not leak into the next. Cancellation is rethrown, and any
 * other exception becomes a failed GOSResult.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseLibrary;
using Pelrenia.Results;


namespace Pelrenia.Telchar;

// Automatic refinement of an inscription: initial setup, release refinement with recovery of deferred
// parameters, optional inscription edits (Zero, Displacement, truncation, ReflectionXI list, preferred
// orientation, asymmetry, Uiso→Uanis), and a final Marathon.
public sealed partial class Telchar : ITelchar {
    // ------------------------------------------------------------------
    // RunAsync sections (in execution order): ApplyInitialSetupAsync, RefineInscriptionAsync (release +
    // recovery), the inscription corrections (Zero, Displacement, truncation, peak list, preferred
    // orientation, asymmetry, Uiso→Uanis) and the merit/final-Marathon tail (FinishWithFinalMarathonAsync).
    // ------------------------------------------------------------------

    public async Task<GOSResult> RunAsync(string pelreniaText, TelcharRunOptions options, CancellationToken cancellationToken = default) {
        // Both arguments are checked before any instance state is touched, so a null throws
        // ArgumentNullException and leaves the object as it was.
        ArgumentNullException.ThrowIfNull(pelreniaText);
        ArgumentNullException.ThrowIfNull(options);
        var maxSteps = options.MaxSteps;
        var progress = options.Progress;
        // Run options are copied into instance settings first, and only then may the caller's
        // interpreter hook adjust the interpreter. A null hook is skipped.
        ApplyRunOptions(options);
        options.ConfigureInterpreter?.Invoke(interpreter);
        // Cleared per run so nothing recorded by an earlier call on this same instance reaches the
        // recovery-fixed review at the end of this run.
        recoveryFixedLog.Clear();
        // The untouched input is kept for the early failure paths and for the exception path,
        // which return it instead of a partly edited text.
        var original = pelreniaText;
        var sw = Stopwatch.StartNew();
        var startedAt = DateTime.Now;
        // Wraps the caller's progress with the stopwatch. With no progress sink it stays null, and
        // every phaseTimer?.Report below does nothing.
        IProgress<TelcharMessage> phaseTimer = progress == null ? null : new TelcharProgressTimer(progress, sw);
        try {
            string current = pelreniaText;
            // The header goes to the raw progress sink, not the timer. A blank workName is shown
            // as "the active work".
            progress?.Report(TelcharMessage.Verbatim(
                FormattableString.Invariant($"TELCHAR polishing '{(string.IsNullOrWhiteSpace(workName) ? "the active work" : workName)}' ({startedAt:yyyy-MM-dd HH:mm:ss})")));
            current = await ApplyInitialSetupAsync(current, options, phaseTimer, cancellationToken).ConfigureAwait(false);
            // Evaluate once so the baseline χ²/SSR can be reported before refining.
            await ExecuteAsync(current, 'I', cancellationToken).ConfigureAwait(false);
            // Fix physically impossible values up front (e.g. negative cell constants) — later
            // refinement then never carries a negative cell-constant variable.
            {
                // EnforcePhysicalConstraints hands back the same string instance when nothing
                // needed bounding, so a reference check detects an edit. The extra execution runs
                // only on a change, so the baseline χ² describes the constrained text.
                string constrained = EnforcePhysicalConstraints(current, phaseTimer);
                if (!ReferenceEquals(constrained, current)) {
                    current = constrained;
                    await ExecuteAsync(current, 'I', cancellationToken).ConfigureAwait(false);
                }
            }
            // The counts feed only the baseline message below: parameters that could be refined
            // and those already marked for refinement.
            var (refinable, existing) = CountParameters(current);
            phaseTimer?.Report(TelcharMessage.Phase(
                "Baseline",
                FormattableString.Invariant($"initial χ² = {Chi2:0.###}; SSR = {interpreter.GetSsr():G6} — {refinable} refinable parameter(s) of the inscription ({existing} already being refined)."),
                verbose: true));
            // The interpreter was just evaluated on this text, so the preview can be pushed
            // without executing again.
            PublishCurrentState(current);
            current = await RefineInscriptionAsync(current, maxSteps, phaseTimer, cancellationToken).ConfigureAwait(false);
            // Only the first interpreter error is reported. Unlike the later failure returns,
            // which carry the edited text, this one returns the original input.
            if (Errors.Count > 0) {
                phaseTimer?.Report(TelcharMessage.Phase("Stopped", "interpreter error: " + Errors[0].ErrorToString(), verbose: true));
                return new GOSResult(false, null, "Refinement failed: " + Errors[0].ErrorToString(), 0, original);
            }
            // Unless the inscription is already a profile fit, include a Zero correction (only when
            // instrument parameters are refined) and a Displacement in the Experimental paragraph,
            // each followed by a fresh refinement.
            if (options.AllowEditInscription && !new TelcharRefinementPolicy(textServices, current, refineInstrumentParameters, isLatticeStandard, refineAtomPositions: false).IsProfileFit) {
                if (refineInstrumentParameters) {
                    // Zero is offered only when instrument parameters are refined and the
                    // Experimental paragraph has none yet.
                    if (!new TelcharRefinementPolicy(textServices, current, refineInstrumentParameters, isLatticeStandard, refineAtomPositions: false).HasZeroInExperimental) {
                        var withZero = TelcharTextTools.InsertExperimentalChild(current, "Zero @0");
                        // String != compares values here. An insertion that left the text
                        // unchanged means nothing was added, and the extra refinement is skipped.
                        if (withZero != current) {
                            // When the inserted entry leaves both Zero and Displacement refined,
                            // the text is rewritten by MarkZeroDisplacementOneByOne before it is
                            // refined.
                            if (TelcharTextTools.BothZeroAndDisplacementRefined(withZero)) {
                                withZero = TelcharTextTools.MarkZeroDisplacementOneByOne(withZero);
                            }
                            phaseTimer?.Report(TelcharMessage.Phase("Include", "including a Zero correction in the Experimental paragraph, re-refining…"));
                            // Deferred parameters and correlation records from the previous
                            // refinement are dropped, so the re-refinement of the edited text
                            // starts without them.
                            problematic.Clear();
                            correlationDemoted.Clear(); correlationStreak.Clear(); correlationPersistent.Clear();
                            current = await RefineInscriptionAsync(withZero, maxSteps, phaseTimer, cancellationToken).ConfigureAwait(false);
                            if (Errors.Count > 0) {
                                phaseTimer?.Report(TelcharMessage.Phase("Stopped", "interpreter error after including Zero: " + Errors[0].ErrorToString(), verbose: true));
                                return new GOSResult(false, null, "Refinement failed after including Zero: " + Errors[0].ErrorToString(), 0, current);
                            }
                        }
                    }
                }
                // This check reads the text after a possible Zero insertion, so the
                // Zero-and-Displacement test below can be true only once Zero has been added here
                // or was already refined.
                if (!new TelcharRefinementPolicy(textServices, current, refineInstrumentParameters, isLatticeStandard, refineAtomPositions: false).HasDisplacementInExperimental) {
                    var withDisplacement = TelcharTextTools.InsertExperimentalChild(current, "Displacement @0");
                    if (withDisplacement != current) {
                        if (TelcharTextTools.BothZeroAndDisplacementRefined(withDisplacement)) {
                            withDisplacement = TelcharTextTools.MarkZeroDisplacementOneByOne(withDisplacement);
                        }
                        phaseTimer?.Report(TelcharMessage.Phase("Include", "including a Displacement in the Experimental paragraph, re-refining…"));
                        problematic.Clear();
                        correlationDemoted.Clear(); correlationStreak.Clear(); correlationPersistent.Clear();
                        current = await RefineInscriptionAsync(withDisplacement, maxSteps, phaseTimer, cancellationToken).ConfigureAwait(false);
                        if (Errors.Count > 0) {
                            phaseTimer?.Report(TelcharMessage.Phase("Stopped", "interpreter error after including Displacement: " + Errors[0].ErrorToString(), verbose: true));
                            return new GOSResult(false, null, "Refinement failed after including Displacement: " + Errors[0].ErrorToString(), 0, current);
                        }
                    }
                }
            }
            // Truncation-control review; the live preview is refreshed when it changed the inscription.
            if (options.AllowEditInscription) {
                // Kept to detect whether the truncation review changed anything, which is compared
                // ordinally below.
                var beforeTruncation = current;
                current = await ApplyTruncationTuningAsync(current, phaseTimer, cancellationToken).ConfigureAwait(false);
                if (Errors.Count > 0) {
                    phaseTimer?.Report(TelcharMessage.Phase("Stopped", "interpreter error after truncation review: " + Errors[0].ErrorToString(), verbose: true));
                    return new GOSResult(false, null, "Refinement failed after truncation review: " + Errors[0].ErrorToString(), 0, current);
                }
                if (!string.Equals(current, beforeTruncation, StringComparison.Ordinal)) {
                    // The live preview is refreshed only after a real edit.
                    // PublishInscriptionEditAsync executes the text first, and does nothing when
                    // no listener is set.
                    await PublishInscriptionEditAsync(current, cancellationToken);
                }
            }
            // Re-evaluating the current text makes EvaluateMerit read statistics of this exact
            // inscription and not of whatever ran last.
            await ExecuteAsync(current, 'I', cancellationToken).ConfigureAwait(false);
            phaseTimer?.Report(TelcharMessage.Phase(
                "Merit",
                "evaluating fit quality (χ², residual whiteness, peak structure)…",
                verbose: true));
            // Later stages reuse this merit and replace it after each stage that can change the
            // fit.
            var merit = EvaluateMerit();
            // ReflectionXI review for profile-fit inscriptions: drop ill-defined peaks, add residual peaks
            // the fit left behind, then refine again (at most three passes).
            if (options.AllowEditInscription && TelcharPeakListTools.IsProfileFitInscription(current)) {
                // The review needs a tolerable fit (χ² ≤ 3, whiteness ≥ 0.5, noPeakStructure ≥
                // MinNoPeakStructureTolerant); otherwise the run goes straight to the final Marathon.
                if (double.IsNaN(merit.Chi2) || !(merit.Chi2 <= 3.0)
                      || !(merit.Whiteness >= 0.5)
                      || !(merit.NoPeakStructure >= MinNoPeakStructureTolerant)) {
                    // Reached when any test fails. Each negated comparison is also true for NaN,
                    // so a NaN whiteness or noPeakStructure skips the review just like a NaN χ².
                    // Example: χ²=2.1 and whiteness=0.6 pass the first two tests, while χ²=3.4
                    // alone sends the run here.
                    phaseTimer?.Report(TelcharMessage.Phase("Peaks", FormattableString.Invariant(
                        $"review skipped — fit not tolerable (χ²={merit.Chi2:0.###} needs ≤ {3.0:0.#}; whiteness={merit.Whiteness:0.###} needs ≥ {0.5:0.#}; noPeakStructure={merit.NoPeakStructure:0.###} needs ≥ {MinNoPeakStructureTolerant:0.#})."), verbose: false));
                    // This early return skips the orientation, asymmetry and Uiso→Uanis stages
                    // entirely.
                    return await FinishWithFinalMarathonAsync(current, merit, phaseTimer, cancellationToken).ConfigureAwait(false);
                } else {
                    phaseTimer?.Report(TelcharMessage.Phase("Peaks", "reviewing the ReflectionXI list (drop ill-defined / add residual peaks)…"));
                    // At most three edit passes. The loop ends early on the first pass in which
                    // ReviewPeakList reports no change.
                    for (var pass = 0; pass < 3; pass++) {
                        // Returns the edited text with the removed peaks (2θ, intensity,
                        // zero-based line) and the added peaks (2θ, intensity, new zero-based
                        // line).
                        var (mutated, edited, removed, added) = ReviewPeakList(current, merit);
                        if (!mutated) {
                            break;
                        }
                        phaseTimer?.Report(TelcharMessage.Step2(
                            "Peaks",
                            FormattableString.Invariant($"pass {pass + 1}: removed {removed.Count}, added {added.Count} ReflectionXI, re-refining…"),
                            preserveEquals: false));
                        // Line numbers are stored zero-based and shown one-based, hence the +1.
                        foreach (var r in removed) {
                            phaseTimer?.Report(TelcharMessage.Step2("Peaks", FormattableString.Invariant(
                                $"  removed ReflectionXI 2θ={r.TwoTheta:0.######}, intensity={r.Intensity:0.######} (was at line {r.LineIndex + 1})")));
                        }
                        foreach (var (a2, i0, newIndex) in added) {
                            phaseTimer?.Report(TelcharMessage.Step2("Peaks", FormattableString.Invariant(
                                $"  added ReflectionXI 2θ={a2:0.######}, intensity={i0:0.######} (now at line {newIndex + 1})")));
                        }
                        // Besides the deferred and correlation records, the indefinite-parameter
                        // records are cleared here as well, which the Zero and Displacement edits
                        // do not do.
                        problematic.Clear();
                        saturatedIndefiniteLines.Clear();
                        indefiniteBestReducedChi2.Clear();
                        indefiniteNoGainStreak.Clear();
                        correlationDemoted.Clear(); correlationStreak.Clear(); correlationPersistent.Clear();
                        // The edited text, not the previous current, is refined, and its result
                        // becomes current for the next pass.
                        current = await RefineInscriptionAsync(edited, maxSteps, phaseTimer, cancellationToken).ConfigureAwait(false);
                        if (Errors.Count > 0) {
                            phaseTimer?.Report(TelcharMessage.Phase("Stopped", "interpreter error after peak-list edit: " + Errors[0].ErrorToString(), verbose: true));
                            return new GOSResult(false, null, "Refinement failed after peak-list edit: " + Errors[0].ErrorToString(), 0, current);
                        }
                        // The next ReviewPeakList pass judges the peaks against this updated
                        // merit.
                        merit = EvaluateMerit();
                    }
                }
            }
            // Optional fit refinements: a preferred orientation of the phases (when the inscription is not
            // a profile fit and has a phase with cell and atoms), and a beam asymmetry on an
            // instrument-refined fit.
            var orientationPhase =
                options.AllowEditInscription && processPreferredOrientation is true
                && new TelcharRefinementPolicy(textServices, current, refineInstrumentParameters, isLatticeStandard, refineAtomPositions: false) is { IsProfileFit: false, HasPhaseWithCellAndAtoms: true };
            // orientationPhase above needs processPreferredOrientation to be exactly true (null
            // counts as off) and a non-profile-fit policy with a phase that has cell and atoms.
            // The asymmetry review needs only editing to be allowed and instrument parameters to
            // be refined.
            var asymmetryPhase = options.AllowEditInscription && refineInstrumentParameters;
            // When both reviews apply, try them jointly first; if the joint correction is adopted, the
            // separate reviews are skipped.
            if (orientationPhase & asymmetryPhase) {
                // Tried only when both reviews apply. When the joint result is Pending, its text
                // is adopted and both single reviews are switched off.
                var joint = await ApplyJointCorrectionsAsync(current, maxSteps, phaseTimer, cancellationToken).ConfigureAwait(false);
                if (joint.Pending) {
                    current = joint.Text;
                    merit = EvaluateMerit();
                    orientationPhase = false;
                    asymmetryPhase = false;
                }
            }
            // The preferred-orientation review runs first, so the asymmetry review is judged against the
            // orientation-corrected fit.
            if (orientationPhase) {
                // Runs before the asymmetry review, and its result becomes the text the asymmetry
                // review starts from.
                current = await ApplyPreferredOrientationAsync(current, maxSteps, phaseTimer, cancellationToken).ConfigureAwait(false);
                if (Errors.Count > 0) {
                    phaseTimer?.Report(TelcharMessage.Phase("Stopped", "interpreter error after preferred-orientation review: " + Errors[0].ErrorToString(), verbose: true));
                    return new GOSResult(false, null, "Refinement failed after preferred-orientation review: " + Errors[0].ErrorToString(), 0, current);
                }
                merit = EvaluateMerit();
            }
            // When the joint correction was adopted, this flag is false and the stage is skipped.
            if (asymmetryPhase) {
                current = await ApplyAsymmetryCorrectionAsync(current, maxSteps, phaseTimer, cancellationToken).ConfigureAwait(false);
                if (Errors.Count > 0) {
                    phaseTimer?.Report(TelcharMessage.Phase("Stopped", "interpreter error after asymmetry review: " + Errors[0].ErrorToString(), verbose: true));
                    return new GOSResult(false, null, "Refinement failed after asymmetry review: " + Errors[0].ErrorToString(), 0, current);
                }
                merit = EvaluateMerit();
            }
            // The conversion receives the latest merit, so it sees the fit left by the orientation
            // and asymmetry stages.
            if (options.AllowEditInscription && convertUisoToUanis) {
                current = await ConvertUisoToUanisAsync(current, merit, maxSteps, phaseTimer, cancellationToken).ConfigureAwait(false);
                if (Errors.Count > 0) {
                    phaseTimer?.Report(TelcharMessage.Phase("Stopped", "interpreter error after Uiso→Uanis conversion: " + Errors[0].ErrorToString(), verbose: true));
                    return new GOSResult(false, null, "Refinement failed after Uiso→Uanis conversion: " + Errors[0].ErrorToString(), 0, current);
                }
                merit = EvaluateMerit();
            }
            // The normal exit. Every path that is not a failure ends in the final Marathon tail,
            // as does the early exit taken when the peak review is skipped.
            return await FinishWithFinalMarathonAsync(current, merit, phaseTimer, cancellationToken).ConfigureAwait(false);
        } catch (OperationCanceledException) {
            // Let the cancellation propagate: the run is aborted, so signal it rather than return a
            // "completed-but-failed" result.
            throw;
        } catch (Exception ex) {
            // Any failure other than cancellation becomes a failed result that carries the
            // exception and the original input text.
            phaseTimer?.Report(TelcharMessage.Phase("Error", ex.Message, verbose: false));
            return new GOSResult(false, ex, ex.Message, 0, original);
        } finally {
            // Runs on every exit, cancellation included, so a live-preview listener set for this
            // run is not called by later work on the instance.
            onParameterRefined = null;
            // The total time goes to the raw progress sink, so it appears even when the run threw.
            progress?.Report(TelcharMessage.Verbatim(FormattableString.Invariant($"===========total time {sw.Elapsed.TotalMilliseconds:F0}ms===========")));
        }
    }

    /// <inheritdoc />
    // Refines the inscription and runs the asymmetry review as the only correction (no peak review),
    // then the final Marathon; the result carries the inscription, the GOS result and the recorded
    // progress lines.
    public async Task<TelcharAsymmetryFit> RefineWithAsymmetryReviewAsync(string pelreniaText, TelcharRunOptions options, CancellationToken cancellationToken = default) {
        ArgumentNullException.ThrowIfNull(pelreniaText);
        ArgumentNullException.ThrowIfNull(options);
        ApplyRunOptions(options);
        options.ConfigureInterpreter?.Invoke(interpreter);
        recoveryFixedLog.Clear();
        // The recorder forwards to the caller's progress and keeps the lines for the returned fit.
        // The timer is always created here, so reports below need no null check.
        var recorder = new AsymmetryRecorder(options.Progress);
        var sw = Stopwatch.StartNew();
        var p = new TelcharProgressTimer(recorder, sw);
        try {
            string current = pelreniaText;
            // Unlike RunAsync, this baseline runs on the unchanged input: no initial setup and no
            // physical-constraint pass beforehand, although RefineInscriptionAsync enforces
            // constraints itself.
            await ExecuteAsync(current, 'I', cancellationToken).ConfigureAwait(false);
            p.Report(TelcharMessage.Phase(
                "Baseline",
                FormattableString.Invariant($"initial χ² = {Chi2:0.###}; SSR = {interpreter.GetSsr():G6}."),
                verbose: true));
            PublishCurrentState(current);
            current = await RefineInscriptionAsync(current, options.MaxSteps, p, cancellationToken).ConfigureAwait(false);
            if (Errors.Count > 0) {
                // A failure in the first refinement returns the caller's input text, not the
                // refined text.
                return HaltWith("Refinement failed: ", pelreniaText);
            }
            current = await ApplyAsymmetryCorrectionAsync(current, options.MaxSteps, p, cancellationToken).ConfigureAwait(false);
            if (Errors.Count > 0) {
                return HaltWith("Refinement failed after asymmetry review: ", current);
            }
            // Evaluated so that EvaluateMerit reads statistics of the asymmetry-reviewed text.
            await ExecuteAsync(current, 'I', cancellationToken).ConfigureAwait(false);
            var result = await FinishWithFinalMarathonAsync(current, EvaluateMerit(), p, cancellationToken).ConfigureAwait(false);
            // When the result's Object is not a string, the text handed to the final Marathon tail
            // is returned instead.
            return new TelcharAsymmetryFit(result.Object as string ?? current, result, recorder.Lines);

            // A local helper that reports the first interpreter error and packs it into a failed
            // fit, together with the lines recorded so far.
            TelcharAsymmetryFit HaltWith(string message, string inscription) {
                p.Report(TelcharMessage.Phase("Error", message + Errors[0].ErrorToString(), verbose: true));
                return new TelcharAsymmetryFit(
                    inscription,
                    new GOSResult(false, null, message + Errors[0].ErrorToString(), 0, inscription),
                    recorder.Lines);
            }
        } catch (OperationCanceledException) {
            throw;
        } catch (Exception ex) {
            p.Report(TelcharMessage.Phase("Error", ex.Message, verbose: false));
            // Any non-cancellation exception returns the input text with a failed result and the
            // recorded lines.
            return new TelcharAsymmetryFit(pelreniaText, new GOSResult(false, ex, ex.Message, 0, pelreniaText), recorder.Lines);
        } finally {
            // Clears the listener on every exit. Unlike RunAsync, no total-time line is written
            // here.
            onParameterRefined = null;
        }
    }

    // Fixes non-refinable properties that were set as variables (truncation controls, simulation
    // parameters) and — when editing is allowed — inserts a single-term Chebyshev baseline at the lowest
    // experimental intensity when none exists, and a MonochromatorTwoTheta entry when a phase with cell
    // and atoms has neither polarization nor monochromator in the Experimental paragraph.
    private async Task<string> ApplyInitialSetupAsync(string current, TelcharRunOptions options, IProgress<TelcharMessage> p, CancellationToken cancellationToken) {
        // Each fixer returns a rewritten text and the names it fixed. The rewrite is adopted only
        // when that list is not empty.
        var (constFixed, fixedConstants) = TelcharTextTools.FixNonRefinableProperties(textServices, current, TelcharConditions.NonRefinableExperimentalProperties);
        if (fixedConstants.Count > 0) {
            current = constFixed;
            p?.Report(TelcharMessage.Phase("Setup", FormattableString.Invariant(
                $"fixed non-refinable truncation control(s) that were set as variables: {string.Join(", ", fixedConstants)} — the interpreter does not allow refining them; kept the value as a literal.")));
        }
        var (simFixed, fixedSimulationParameters) = TelcharTextTools.FixSimulationRefinableParameters(textServices, current);
        if (fixedSimulationParameters.Count > 0) {
            current = simFixed;
            p?.Report(TelcharMessage.Phase("Setup", FormattableString.Invariant(
                $"fixed refinable parameter(s) inside the {string.Join(", ", fixedSimulationParameters)} paragraph(s): the simulation is the fixed reference/data generator and cannot be refined; kept the values as literals.")));
        }
        if (options.AllowEditInscription) {
            // One policy, built after the two fixes, answers every check below. The baseline
            // insertion does not rebuild it.
            var structure = new TelcharRefinementPolicy(textServices, current, refineInstrumentParameters, isLatticeStandard, refineAtomPositions: false);
            if (!structure.HasBaselineFunctionInExperimental) {
                // Executed so that LowestExperimentalIntensity reads the experimental data of this
                // text.
                await ExecuteAsync(current, 'I', cancellationToken).ConfigureAwait(false);
                var baseline = LowestExperimentalIntensity();
                var withBaseline = TelcharTextTools.InsertExperimentalChild(
                    current,
                    FormattableString.Invariant($"Chebyshev {baseline:0.######}"));
                if (withBaseline != current) {
                    current = withBaseline;
                    p?.Report(TelcharMessage.Phase("Setup", FormattableString.Invariant(
                        $"no baseline function in the Experimental paragraph: including a single-term Chebyshev background at the lowest experimental intensity ({baseline:0.######})."), verbose: true));
                }
            }
            // The entry is added only for a phase with cell and atoms, and only when neither
            // polarization nor a monochromator is present yet.
            if (structure.HasPhaseWithCellAndAtoms
                && !structure.HasPolarizationInExperimental
                && !structure.HasMonochromatorInExperimental) {
                var withMonochromator = TelcharTextTools.InsertExperimentalChild(
                    current,
                    "MonochromatorTwoTheta 0 // to apply Lorentz correction");
                if (withMonochromator != current) {
                    current = withMonochromator;
                    p?.Report(TelcharMessage.Phase("Setup", "no Lorentz correction in the Experimental paragraph: including a MonochromatorTwoTheta entry."));
                }
            }
        }

        return current;
    }

    /// <summary>
    /// Executes the edited text before sending its chart snapshot. It returns at once, without
    /// executing, when no listener is set.
    /// </summary>
    private async Task PublishInscriptionEditAsync(string inscription, CancellationToken cancellationToken) {
        if (onParameterRefined == null) {
            return;
        }

        await ExecuteAsync(inscription, 'I', cancellationToken).ConfigureAwait(false);
        onParameterRefined(new TelcharLiveUpdate(inscription, interpreter.GetChartData().Snapshot()));
    }

    /// Pushes the interpreter's current state out on the live-preview channel, without an Execute.
    /// No-op when there is no listener.
    private void PublishCurrentState(string inscription) {
        if (onParameterRefined == null) {
            return;
        }

        // Sends a snapshot of the chart data together with the given text, so the listener gets
        // the chart data as it stands at this call.
        onParameterRefined(new TelcharLiveUpdate(inscription, interpreter.GetChartData().Snapshot()));
    }

    // Runs the release refinement loop, then re-runs it for deferred (problematic) parameters while the
    // previous step lowered the χ² enough, at most 20 passes.
    private async Task<string> RefineInscriptionAsync(string text, int maxSteps, IProgress<TelcharMessage> p, CancellationToken cancellationToken) {
        // One-by-one promotion runs before the constraint pass, so the bounds are applied to the
        // promoted text.
        text = PromoteOneByOneParameters(text, p);
        // Enforce physical bounds FIRST so the recovery below never restores a variable to a negative
        // cell-constant value.
        string current = EnforcePhysicalConstraints(text, p);
        // Baseline χ² for the recovery guard below.
        var prevChi2Before = Chi2;
        // The preview shows the promoted, constrained text before refinement starts. With no
        // listener this does nothing.
        await PublishInscriptionEditAsync(current, cancellationToken);
        p?.Report(TelcharMessage.Phase("Release", "releasing parameters by impact (worst-fit selection)…"));
        // Returns the refined text and the counts of freed and processed parameters. Parameters it
        // defers are collected in problematic.
        var (step, passed, total) = await RunRefinementLoopAsync(current, maxSteps, p, cancellationToken).ConfigureAwait(false);
        current = step;
        var chi2After = Chi2;
        // Each pass needs deferred parameters and a worthwhile previous step. The reported
        // threshold is a 3% χ² drop, so a step from 10.0 to 9.9 (1%) stops recovery, while 10.0 to
        // 9.5 (5%) allows another pass.
        for (var pass = 0; pass < 20; pass++) {
            if (problematic.Count == 0) {
                break;
            }
            // Recovery must pay for itself: skip it when the previous step lowered the χ² too little.
            if (!IsRecoveryPassWorthwhile(prevChi2Before, chi2After)) {
                p?.Report(TelcharMessage.Phase("Recovery", FormattableString.Invariant(
                    $"skipping deferred-parameter recovery: previous step lowered the χ² by only {RelativeChi2Drop(prevChi2Before, chi2After) * 100.0:0.##}% (needs ≥ {3.0:0.#}%); freed {passed} of {total} processed parameter(s).")));
                break;
            }
            var chi2BeforePass = Chi2;
            // The snapshot is used only for the count in the message. problematic is emptied so
            // this pass refills it with only what it defers again.
            var recover = problematic.ToList();
            problematic.Clear();
            p?.Report(TelcharMessage.Phase("Recovery", FormattableString.Invariant($"recovering {recover.Count} deferred parameter(s) (pass {pass + 1})…")));
            (step, passed, total) = await RunRefinementLoopAsync(current, maxSteps, p, cancellationToken).ConfigureAwait(false);
            current = step;
            // The window moves forward, and the next guard judges the χ² change made by this
            // recovery pass alone.
            prevChi2Before = chi2BeforePass;
            chi2After = Chi2;
        }

        // Evaluated so that correlation demotion and the preview read the state of the final
        // refined text.
        await ExecuteAsync(current, 'I', cancellationToken).ConfigureAwait(false);
        if (EnableHighCorrelationDemotion) {
            current = DemoteHighCorrelationParameters(current, p);
        }
        PublishCurrentState(current);
        return current;
    }

    // The final Marathon (@M), run only when enabled: parameters the Marathon left blocked are resolved
    // from the pre-Marathon inscription (when recover is set), physically impossible values are re-bounded,
    // and an outcome that is not kept reverts to the pre-Marathon inscription. healthText receives the
    // inscription to use for the final health check.
    private async Task<string> RunFinalMarathonAsync(string current, IProgress<TelcharMessage> p, CancellationToken cancellationToken, bool recover = true, Action<string> healthText = null) {
        if (runFinalMarathon) {
            p?.Report(TelcharMessage.Phase("Marathon", "Execute several cycles…"));
            // The pre-Marathon text is the starting point for resolving blocked parameters and the
            // target of any revert.
            string marathonInput = current;
            await ExecuteAsync(current, 'I', cancellationToken).ConfigureAwait(false);
            // The χ² of the pre-Marathon text, used by DecideFinalMarathonOutcome to judge whether
            // the Marathon made the fit worse.
            var chi2BeforeMarathon = Chi2;
            current = await ExecuteAsync(current, 'M', cancellationToken).ConfigureAwait(false);
            var recovered = false;
            // A null or empty problem list skips resolution. A resolution is adopted only when it
            // changed the pre-Marathon text.
            if (recover && interpreter.GetParameterProblems() is { Count: > 0 }) {
                // The Marathon left blocked parameters: resolve them starting from the pre-Marathon inscription.
                var resolved = await ResolveBlockedIndirectAsync(marathonInput, 'M', p, cancellationToken).ConfigureAwait(false);
                if (resolved != marathonInput) {
                    current = resolved;
                    recovered = true;
                }
            }
            // Kept as the health-check text when the outcome is kept, so the check sees the
            // Marathon result before any re-bounding.
            var beforeConstraints = current;
            var constrained = EnforcePhysicalConstraints(current, p);   // @M may have drifted a cell constant below zero — re-bound it
            if (!ReferenceEquals(constrained, current)) {
                // The bounded text is run through another Marathon. When the second constraint
                // pass still moves a value, that value is frozen and only evaluated with 'I'.
                current = await ExecuteAsync(constrained, 'M', cancellationToken).ConfigureAwait(false);
                var settled = EnforcePhysicalConstraints(current, p);   // if the last fix still moved a value, freeze it before storing
                if (!ReferenceEquals(settled, current)) {
                    current = settled;
                    await ExecuteAsync(current, 'I', cancellationToken).ConfigureAwait(false);
                }
            }
            // A Marathon that left an interpreter error or worsened the fit is reverted to the
            // pre-Marathon inscription.
            var marathonOutcome = DecideFinalMarathonOutcome(
                Errors.Count > 0,
                recovered,
                chi2BeforeMarathon,
                Chi2);
            // The current χ² and the error code and detail are read before the revert, because the
            // re-execution below replaces them.
            if (marathonOutcome != FinalMarathonOutcome.Keep) {
                var after = Chi2;
                var code = Errors.Count > 0 ? Errors[0].Code : 0;
                var detail = Errors.Count > 0 ? Errors[0].ToString() ?? string.Empty : string.Empty;
                // Reverting also drops any resolved blocked-parameter text, since current is reset
                // to the pre-Marathon input.
                current = marathonInput;   // back to the valid pre-Marathon inscription
                await ExecuteAsync(current, 'I', cancellationToken).ConfigureAwait(false);
                p?.Report(TelcharMessage.Phase(
                    "Marathon",
                    marathonOutcome == FinalMarathonOutcome.RevertInterpreterError
                        ? FormattableString.Invariant($"the Marathon left an interpreter error (code {code}) — reverted to the valid pre-Marathon state and kept the worst-fit result. {detail}")
                        : marathonOutcome == FinalMarathonOutcome.RevertRecoveryWorse
                            ? FormattableString.Invariant($"the Marathon worsened the fit after the function-limit recovery (χ² {chi2BeforeMarathon:0.###} → {after:0.###}): reverted to the pre-Marathon state and kept the worst-fit result.")
                            : FormattableString.Invariant($"the Marathon worsened the fit (χ² {chi2BeforeMarathon:0.###} → {after:0.###}): reverted to the pre-Marathon state and kept the worst-fit result."),
                    verbose: true));
            }
            // Called only when the Marathon ran. The health text is the pre-constraint Marathon
            // text when kept, and the pre-Marathon text after a revert.
            healthText?.Invoke(
                marathonOutcome == FinalMarathonOutcome.Keep
                    ? beforeConstraints
                    : current);
        } else {
            // The text comes back unchanged, and healthText is never called, so the caller's
            // health text stays null.
            p?.Report(TelcharMessage.Phase("Marathon", "final Marathon skipped (RunFinalMarathon = false) — keeping the worst-fit release result."));
        }

        return current;
    }

    /// <summary>
    /// Runs the final Marathon, then releases parameters fixed during recovery. When any are
    /// released, it runs a second Marathon and re-evaluates merit, optionally restarts, and builds
    /// the result.
    /// </summary>
    private async Task<GOSResult> FinishWithFinalMarathonAsync(string current, TelcharMerit merit, IProgress<TelcharMessage> p, CancellationToken cancellationToken) {
        // Set through the callback. It stays null when no Marathon runs, and the restarts then
        // fall back to the current text.
        string finalHealthText = null;
        current = await RunFinalMarathonAsync(current, p, cancellationToken, true, text => finalHealthText = text).ConfigureAwait(false);
        // Any released parameters invalidate the health text taken from the first Marathon. A
        // second Marathon supplies a new one only when Marathons are enabled.
        var (reviewed, released) = await ReviewRecoveryFixedParametersAsync(current, p, cancellationToken).ConfigureAwait(false);
        if (released > 0) {
            current = reviewed;
            finalHealthText = null;
            if (runFinalMarathon) {
                current = await RunFinalMarathonAsync(current, p, cancellationToken, recover: true, text => finalHealthText = text).ConfigureAwait(false);
            }
        }
        // The merit passed in is replaced only when a Marathon ran or the review released
        // parameters, which are the only ways this tail can have changed the text.
        if (runFinalMarathon || released > 0) {
            await ExecuteAsync(current, 'I', cancellationToken).ConfigureAwait(false);
            merit = EvaluateMerit();
            PublishCurrentState(current);
        }
        // Restarts receive the health-check text, or the current text when none was recorded, and
        // may replace both the text and the merit.
        if (restartCount > 0) {
            (current, merit) = await RunRestartsAsync(current, finalHealthText ?? current, merit, p, cancellationToken).ConfigureAwait(false);
        }

        return BuildMeritResult(merit, current, p);
    }
}
