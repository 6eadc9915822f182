/*
 * Tunes the experimental truncation settings Cutoff, ConvolutionXMax and ProfileXMax, keeps atom
 * occupancy, Uiso and Uanis inside physical limits, runs the one-parameter-at-a-time release loop
 * and the restart search. Almost every method works through the shared interpreter: ExecuteAsync
 * with 'I' interprets a text and with 'W' re-optimizes it, and only afterwards do Errors, the
 * chart data and the parameter problems describe that text. Probe runs therefore overwrite
 * interpreter state, so callers re-execute the text they return. Rejected or clamped parameter
 * keys are collected in the shared problematic set for a later recovery pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pelrenia.Telchar
{
    public sealed partial class Telchar : ITelchar
    {
        /// <summary>
        /// Interprets the text, takes the residual y − yc to estimate the noise σ, and takes a peak
        /// height and baseline χ² from it. It then decides each knob: Cutoff from σ against the
        /// step it leaves, ConvolutionXMax by probing, and ProfileXMax by measuring what the
        /// current wall cuts off against a wall as wide as the data. Decided values are written
        /// into the original text, which is refit with 'W'. The refit is kept only if χ² satisfies
        /// the acceptance rule; otherwise the original is reinterpreted and returned. Every early
        /// exit returns the untouched text.
        /// </summary>
        private async System.Threading.Tasks.Task<string> ApplyTruncationTuningAsync(string text, System.IProgress<TelcharMessage> progress, System.Threading.CancellationToken cancellationToken)
        {
            progress?.Report(TelcharMessage.Phase("Truncation", "checking peak-profile truncation against the background noise…", false));
            await ExecuteAsync(text, 'I', cancellationToken).ConfigureAwait(false);
            if (Errors.Count > 0)
                return text;
            var chart = interpreter.GetChartData();
            double[] x = FlattenAll(chart.X);
            double[] y = FlattenAll(chart.Y);
            double[] yc = FlattenAll(chart.Yc);
            // The X, Y and Yc series can differ in length once flattened, so all later indexing is
            // limited to the shortest.
            int n = System.Math.Min(x.Length, System.Math.Min(y.Length, yc.Length));
            if (n < 8)
            {
                progress?.Report(TelcharMessage.Step2("Truncation", "not enough data points — truncation review skipped.", false));
                return text;
            }
            double[] residual = new double[n];
            for (int i = 0; i < n; i++)
                residual[i] = y[i] - yc[i];
            double sigma = Pelrenia.Math.Statistic.EstimateSigma(residual);
            // Yc is cut to n so the peak-height estimate covers the same points as the residual.
            var (_, i0max) = TelcharTruncationTools.EstimateBackgroundAndPeakHeight(yc.Length == n ? yc : yc[..n], 0.1);
            double xRange = x[n - 1] - x[0];
            TelcharMerit baseline = EvaluateMerit();
            // The negated comparisons also reject NaN, which a plain "<= 0" test would let
            // through.
            if (!(sigma > 0d) || !(i0max > 0d) || !(xRange > 0d) || double.IsNaN(baseline.Chi2) || baseline.Chi2 <= 0d)
            {
                progress?.Report(TelcharMessage.Step2("Truncation", "could not estimate noise / peak height / baseline χ² — skipped.", false));
                return text;
            }
            // A missing Cutoff is read as 0.001 and a missing ProfileXMax as 4.
            double cutoff0 = TelcharTruncationTools.ReadExperimentalProperty(text, "Cutoff") ?? 0.001;
            double xmax0Raw = TelcharTruncationTools.ReadExperimentalProperty(text, "ProfileXMax") ?? 4d;
            // A non-positive ProfileXMax is treated as a wall spanning the whole x range, e.g.
            // data from 10 to 130 gives an effective wall of 120.
            double xmax0Eff = xmax0Raw <= 0d ? xRange : xmax0Raw;
            // ConvolutionXMax falls back to the raw ProfileXMax, not the effective one, and then
            // to 4.
            double conv0Eff = TelcharTruncationTools.ReadExperimentalProperty(text, "ConvolutionXMax")
                ?? TelcharTruncationTools.ReadExperimentalProperty(text, "ProfileXMax") ?? 4d;
            double[] localSigma = TelcharPeakListTools.BuildExperimentalSigma(chart.Y, interpreter.GetExperimentalErrors(), n);
            KnobDecision cutoff = TelcharTruncationTools.DecideCutoff(sigma, i0max, cutoff0, 3d, 2d, 1d, 1e-06, 0.01, 0.05);
            double probeCutoff = cutoff.Action == TruncationDirection.None ? cutoff0 : cutoff.Target;
            // Later probes run under the Cutoff that will actually be written, so the convolution
            // and wall measurements match the final setting.
            string baseForProbe = probeCutoff == cutoff0 ? text : TelcharTruncationTools.SetExperimentalPropertyValue(text, "Cutoff", probeCutoff);
            double? convDeclare = await TuneConvolutionXMaxAsync(baseForProbe, TruncationConvolutionProbeDeposit, localSigma, n, cancellationToken).ConfigureAwait(false);
            double probeConv = convDeclare ?? conv0Eff;
            string probeBase = TelcharTruncationTools.SetExperimentalPropertyValue(baseForProbe, "ConvolutionXMax", probeConv);
            // Setting ProfileXMax to the full x range gives the reference pattern with no wall
            // truncation; the current wall is compared against it.
            double[] refWall = await ProbeYcAsync(TelcharTruncationTools.SetExperimentalPropertyValue(probeBase, "ProfileXMax", xRange), n, cancellationToken).ConfigureAwait(false);
            double[] currentWall = await ProbeYcAsync(TelcharTruncationTools.SetExperimentalPropertyValue(probeBase, "ProfileXMax", xmax0Eff), n, cancellationToken).ConfigureAwait(false);
            // A failed probe leaves the interpreter on probe text, so the original state is
            // re-established before returning.
            if (refWall.Length == 0 || currentWall.Length == 0)
                return await RestoreOriginalAsync(text, cancellationToken).ConfigureAwait(false);
            double wallLeftover = TelcharTruncationTools.MaxDiscarded(refWall, currentWall);
            // Searches between a wall of 1 and the full range for the narrowest wall whose
            // discarded intensity stays at or below 1σ.
            double tailMeetsNoise = await BisectMinimalWallAsync(probeBase, refWall, 1d * sigma, 1d, xRange, n, cancellationToken).ConfigureAwait(false);
            KnobDecision wall = TelcharTruncationTools.DecideWall(sigma, xmax0Eff, tailMeetsNoise, wallLeftover, 3d, 2d, TruncationProfileXMaxSafety, 1d, xRange, 0.05);
            // Nothing to change: the probe runs still have to be undone, so the original is
            // restored instead of just returned.
            if (cutoff.Action == TruncationDirection.None && wall.Action == TruncationDirection.None && !convDeclare.HasValue)
            {
                progress?.Report(TelcharMessage.Step2("Truncation",
                    FormattableString.Invariant($"truncation already within the noise — Cutoff step {cutoff0 * i0max:G3} and ProfileXMax leftover {wallLeftover:G3} vs σ {sigma:G3} (no change)."), true));
                return await RestoreOriginalAsync(text, cancellationToken).ConfigureAwait(false);
            }
            // The candidate starts from the original text, not the probe text, so only the knobs
            // that were decided change.
            string candidate = text;
            if (cutoff.Action != TruncationDirection.None)
            {
                candidate = TelcharTruncationTools.SetExperimentalPropertyValue(candidate, "Cutoff", cutoff.Target);
                progress?.Report(TelcharMessage.Step2("Truncation",
                    FormattableString.Invariant($"Cutoff {TruncationVerb(cutoff.Action)}: {cutoff0:G4} → {cutoff.Target:G4} (leaves a step {cutoff0 * i0max:G3} → {cutoff.Target * i0max:G3} vs σ {sigma:G3})"), true));
            }
            else
            {
                progress?.Report(TelcharMessage.Step2("Truncation",
                    FormattableString.Invariant($"Cutoff kept {cutoff0:G4} (step {cutoff0 * i0max:G3} within {3d:0.#}σ = {3d * sigma:G3})"), false));
            }
            if (convDeclare.HasValue)
            {
                double conv = convDeclare.Value;
                candidate = TelcharTruncationTools.SetExperimentalPropertyValue(candidate, "ConvolutionXMax", conv);
                progress?.Report(TelcharMessage.Step2("Truncation",
                    FormattableString.Invariant($"ConvolutionXMax written {conv:G4}° (FFT convolution channel in use; smallest window that captures the profile kernel, decouples ProfileXMax)"), true));
            }
            else
            {
                progress?.Report(TelcharMessage.Step2("Truncation", "ConvolutionXMax not written (FFT convolution channel unused: single profile or analytic psVoigt, or window already adequate)", false));
            }
            if (wall.Action != TruncationDirection.None)
            {
                candidate = TelcharTruncationTools.SetExperimentalPropertyValue(candidate, "ProfileXMax", wall.Target);
                progress?.Report(TelcharMessage.Step2("Truncation",
                    FormattableString.Invariant($"ProfileXMax {TruncationVerb(wall.Action)}: {xmax0Raw:G4} → {wall.Target:G4} (the tail meets the noise at ~{tailMeetsNoise:G3}°; leftover {wallLeftover:G3} vs σ {sigma:G3})"), true));
            }
            else
            {
                progress?.Report(TelcharMessage.Step2("Truncation",
                    FormattableString.Invariant($"ProfileXMax kept {xmax0Raw:G4} (the tail meets the noise at ~{tailMeetsNoise:G3}°, within the wall)"), false));
            }
            progress?.Report(TelcharMessage.Phase("Truncation", "re-optimizing with the adjusted truncation…", false));
            string refit = await ExecuteAsync(candidate, 'W', cancellationToken).ConfigureAwait(false);
            var problems = interpreter.GetParameterProblems();
            // If the refit reports parameter problems, the resolver's text replaces the refit only
            // when it differs from the candidate.
            if (problems != null && problems.Count > 0)
            {
                string resolved = await ResolveBlockedIndirectAsync(candidate, 'W', progress, cancellationToken).ConfigureAwait(false);
                if (resolved != candidate)
                    refit = resolved;
            }
            // An interpreter error after the refit gives an Unsatisfactory merit with NaN χ², and
            // the Errors check below rejects it anyway.
            TelcharMerit after = Errors.Count == 0 ? EvaluateMerit() : new TelcharMerit(TelcharMeritLevel.Unsatisfactory, double.NaN, 0d, 0d);
            double drop = RelativeReducedChi2Drop(baseline.Chi2, after.Chi2);
            // Loosening any knob, or writing ConvolutionXMax, must earn at least a 0.01 drop. A
            // tightening alone may worsen χ² by up to the tolerance. For example, a drop of 0.005
            // rejects a loosened change.
            bool loosened = cutoff.Action == TruncationDirection.Loosen || wall.Action == TruncationDirection.Loosen || convDeclare.HasValue;
            bool accepted = Errors.Count == 0 && (loosened ? drop >= 0.01 : -drop <= TruncationChi2WorsenTolerance);
            if (!accepted)
            {
                progress?.Report(TelcharMessage.Step2("Truncation",
                    FormattableString.Invariant($"adjustment did not pay off (χ² {baseline.Chi2:0.###} → {after.Chi2:0.###}) — reverted."), true));
                // Reinterprets the original so the interpreter state matches the text being
                // returned.
                await ExecuteAsync(text, 'I', cancellationToken).ConfigureAwait(false);
                return text;
            }
            progress?.Report(TelcharMessage.Phase("Truncation",
                FormattableString.Invariant($"kept truncation adjustment (χ² {baseline.Chi2:0.###} → {after.Chi2:0.###})."), true));
            return refit;
        }
        /// <summary>
        /// Only Tighten and Loosen get their own verb; every other direction reads as "kept".
        /// </summary>
        private static string TruncationVerb(TruncationDirection direction)
        {
            switch (direction)
            {
                case TruncationDirection.Tighten:
                    return "tightened";
                case TruncationDirection.Loosen:
                    return "loosened";
            }
            return "kept";
        }
        /// <summary>
        /// Bisection keeps lo on the "still discards more than targetTail" side; hi is taken as
        /// acceptable without being probed. If lo already meets the target, lo is returned. Eight
        /// halvings shrink the bracket 256-fold, e.g. from [1, 41] to a width of about 0.16, and
        /// the upper end is returned so the result errs toward the wider wall.
        /// </summary>
        private async System.Threading.Tasks.Task<double> BisectMinimalWallAsync(string baseForProbe, double[] refWall, double targetTail, double lo, double hi, int n, System.Threading.CancellationToken cancellationToken)
        {
            if (!(await WallDiscardedAsync(baseForProbe, lo, refWall, n, cancellationToken).ConfigureAwait(false) > targetTail))
                return lo;
            for (int it = 0; it < 8; it++)
            {
                double mid = 0.5 * (lo + hi);
                if (await WallDiscardedAsync(baseForProbe, mid, refWall, n, cancellationToken).ConfigureAwait(false) > targetTail)
                    lo = mid;
                else
                    hi = mid;
            }
            return hi;
        }
        /// <summary>
        /// A failed probe counts as infinite leftover, so the bisection treats that wall as too
        /// narrow and moves lo up.
        /// </summary>
        private async Task<double> WallDiscardedAsync(string baseForProbe, double w, double[] refWall, int n, System.Threading.CancellationToken cancellationToken)
        {
            double[] candidate = await ProbeYcAsync(TelcharTruncationTools.SetExperimentalPropertyValue(baseForProbe, "ProfileXMax", w), n, cancellationToken).ConfigureAwait(false);
            return candidate.Length == 0 ? double.PositiveInfinity : TelcharTruncationTools.MaxDiscarded(refWall, candidate);
        }
        /// <summary>
        /// Runs an interpretation that replaces the interpreter state. It returns an empty array on
        /// error or when fewer than n calculated points come back, and otherwise the first n
        /// points.
        /// </summary>
        private async System.Threading.Tasks.Task<double[]> ProbeYcAsync(string probeText, int n, System.Threading.CancellationToken cancellationToken)
        {
            await ExecuteAsync(probeText, 'I', cancellationToken).ConfigureAwait(false);
            if (Errors.Count > 0)
                return System.Array.Empty<double>();
            double[] yc = FlattenAll(interpreter.GetChartData().Yc);
            if (yc.Length < n)
                return System.Array.Empty<double>();
            return yc.Length == n ? yc : yc[..n];
        }
        /// <summary>
        /// Compares the pattern at the cap with the pattern at a window of 2, using per-point σ. If
        /// they agree within 1σ everywhere, null means the window does not matter. Otherwise six
        /// windows are tried on a geometric ladder from 2 toward the cap, and the first one that
        /// agrees with the cap is returned. For example, a cap of 128 gives a ratio of 2 and tries
        /// 2, 4, 8, 16, 32 and 64. If none agrees, the cap itself is returned.
        /// </summary>
        private async System.Threading.Tasks.Task<double?> TuneConvolutionXMaxAsync(string baseText, double depositPin, double[] localSigma, int n, System.Threading.CancellationToken cancellationToken)
        {
            double floor = 2d;
            double cap = TruncationConvolutionCap;
            double[] ycCap = await ProbeYcAsync(BuildConvolutionProbe(baseText, depositPin, cap), n, cancellationToken).ConfigureAwait(false);
            double[] ycFloor = await ProbeYcAsync(BuildConvolutionProbe(baseText, depositPin, floor), n, cancellationToken).ConfigureAwait(false);
            if (ycCap.Length == 0 || ycFloor.Length == 0)
                return null;
            if (MaxLocalDiscrepancy(ycCap, ycFloor, localSigma, n) <= 1d)
                return null;
            double ratio = System.Math.Pow(cap / floor, 1d / 6d);
            double w = floor;
            for (int step = 0; step < 6; step++)
            {
                double conv = System.Math.Min(w, cap);
                double[] ycMid = await ProbeYcAsync(BuildConvolutionProbe(baseText, depositPin, conv), n, cancellationToken).ConfigureAwait(false);
                if (ycMid.Length != 0 && MaxLocalDiscrepancy(ycCap, ycMid, localSigma, n) <= 1d)
                    return conv;
                w *= ratio;
            }
            return cap;
        }
        /// <summary>
        /// Largest |a − b| in units of the local σ. A missing or non-positive σ at a point falls
        /// back to 1, which makes that point an absolute difference.
        /// </summary>
        private static double MaxLocalDiscrepancy(double[] a, double[] b, double[] sigma, int n)
        {
            double worst = 0d;
            int m = System.Math.Min(n, System.Math.Min(a.Length, b.Length));
            for (int i = 0; i < m; i++)
            {
                double s = i < sigma.Length && sigma[i] > 0d ? sigma[i] : 1d;
                double norm = System.Math.Abs(a[i] - b[i]) / s;
                if (norm > worst) worst = norm;
            }
            return worst;
        }
        /// <summary>
        /// Only atoms that have a Uiso without a Uiso model are clamped to the
        /// temperature-dependent bounds. Clamped atoms are recorded as problematic.
        /// </summary>
        private string EnforcePhysicalUiso(string text, System.IProgress<TelcharMessage>? progress)
        {
            var policy = new TelcharRefinementPolicy(textServices, text, refineInstrumentParameters, isLatticeStandard);
            var (uisoMin, uisoMax) = UisoBoundsAt(interpreter.GetInscriptionTemperatures());
            var (rewritten, atoms) = TelcharTextTools.ClampImplausibleAtomUiso(
                textServices, text,
                line => policy.AtomHasUiso(line) && !policy.AtomUisoHasModel(line),
                uisoMin, uisoMax);
            if (atoms.Count == 0)
                return text;
            foreach (var key in atoms) problematic.Add(key);
            progress?.Report(TelcharMessage.Step2("Uiso",
                FormattableString.Invariant($"clamped {atoms.Count} atom Uiso (refined or fixed) outside the physical range [{uisoMin:0.####}, {uisoMax:0.####}] Å² to the nearest limit")));
            return rewritten;
        }
        internal static (double Lower, double Upper) UisoBoundsAt(IReadOnlyList<double> temperatures)
            => BoundsAt(temperatures, UisoLowerBound, UisoUpperBound);

        /// <summary>
        /// Uanis shares the Uiso lower bound but uses an upper bound of 0.075 at the reference
        /// scale.
        /// </summary>
        internal static (double Lower, double Upper) UanisBoundsAt(IReadOnlyList<double> temperatures)
            => BoundsAt(temperatures, UisoLowerBound, 0.075);

        /// <summary>
        /// Scales the reference range to each temperature and takes the union: the smallest lower
        /// and the largest upper of all finite results. With no temperatures, or no finite result,
        /// the unscaled reference range is used.
        /// </summary>
        private static (double Lower, double Upper) BoundsAt(IReadOnlyList<double> temperatures, double roomLower, double roomUpper)
        {
            if (temperatures == null || temperatures.Count == 0)
                return (roomLower, roomUpper);
            double lower = double.PositiveInfinity, upper = double.NegativeInfinity;
            foreach (double T in temperatures)
            {
                var (a, b) = Pelrenia.Math.DebyeMethods.ScaleRange(roomLower, roomUpper, T, 150d, 600d, 295d);
                if (double.IsFinite(a) && double.IsFinite(b)) { lower = System.Math.Min(lower, a); upper = System.Math.Max(upper, b); }
            }
            return double.IsFinite(lower) && double.IsFinite(upper) ? (lower, upper) : (roomLower, roomUpper);
        }
        /// <summary>
        /// The interpreter supplies the clamped Uanis rows for each line. A rewrite counts only
        /// when the replace call returns a different string instance. Components whose released
        /// marking the rewrite removed are found afterwards and deferred as problematic.
        /// </summary>
        private string EnforcePhysicalUanis(string text, System.IProgress<TelcharMessage>? progress)
        {
            var (lower, upper) = UanisBoundsAt(interpreter.GetInscriptionTemperatures());
            var rewrites = interpreter.GetUanisPhysicalClampRewrites(lower, upper);
            if (rewrites == null || rewrites.Count == 0)
                return text;
            string result = text;
            int rewritten = 0;
            foreach (var (line, row) in rewrites)
            {
                string next = TelcharTextTools.ReplaceLineParameters(result, line, "Uanis", row);
                if (!ReferenceEquals(next, result))
                {
                    result = next;
                    rewritten++;
                }
            }
            if (rewritten > 0 && progress != null)
                progress.Report(TelcharMessage.Step2("Uanis",
                    FormattableString.Invariant($"clamped {rewritten} anisotropic ADP (Uanis) tensor(s) (refined or fixed) back to the physical range [{lower:0.####}, {upper:0.####}] Å² (positive-definite, site symmetry preserved)")));
            var unmarked = TelcharTextTools.KeysUnmarkedByRewrite(
                textServices, text, result,
                rewrites.Select(r => r.Line - 1).ToList());
            if (unmarked.Count > 0)
            {
                foreach (var key in unmarked) problematic.Add(key);
                if (progress != null)
                    progress.Report(TelcharMessage.Step2("Uanis",
                        FormattableString.Invariant($"deferred {unmarked.Count} Uanis component(s): the physical clamp undid their release; they return in the recovery pass")));
            }
            return result;
        }
        /// <summary>
        /// Clamps occupancies above 1 (a full site) down to 1 and records the affected atoms as
        /// problematic.
        /// </summary>
        private string EnforcePhysicalOccupancy(string text, System.IProgress<TelcharMessage>? progress)
        {
            var policy = new TelcharRefinementPolicy(textServices, text, refineInstrumentParameters, isLatticeStandard);
            var (rewritten, atoms) = TelcharTextTools.ClampImplausibleAtomOccupancy(
                textServices, text, policy.OccupancyOrder, 1d);
            if (atoms.Count == 0)
                return text;
            foreach (var key in atoms) problematic.Add(key);
            progress?.Report(TelcharMessage.Step2("Occupancy",
                FormattableString.Invariant($"clamped {atoms.Count} atom occupancy (refined or fixed) above the physical maximum {1d:0.###} (full site) to the limit")));
            return rewritten;
        }
        /// <summary>
        /// Reads Errors, parameter problems and Uanis counts from the interpreter, so it is
        /// meaningful only right after that text has been interpreted.
        /// </summary>
        internal TelcharStateHealth CollectStateHealth(string text)
        {
            var policy = new TelcharRefinementPolicy(textServices, text, refineInstrumentParameters, isLatticeStandard);
            var (implausibleUiso, implausibleOccupancy) = TelcharTextTools.CountImplausibleAtomValues(
                textServices, text,
                line => policy.AtomHasUiso(line) && !policy.AtomUisoHasModel(line),
                policy.OccupancyOrder);
            return new TelcharStateHealth(
                Errors.Count > 0,
                interpreter.GetParameterProblems()?.Count ?? 0,
                implausibleUiso,
                interpreter.CountNonPositiveDefiniteUanis(),
                implausibleOccupancy);
        }

        internal async Task<TelcharStateHealth> InterpretAndCollectStateHealthAsync(string text,
            System.Threading.CancellationToken cancellationToken = default)
        {
            await ExecuteAsync(text, 'I', cancellationToken).ConfigureAwait(false);
            return CollectStateHealth(text);
        }

        internal async Task<string> InterpretAndEnforcePhysicalConstraintsAsync(string text,
            System.IProgress<TelcharMessage>? progress = null,
            System.Threading.CancellationToken cancellationToken = default)
        {
            await ExecuteAsync(text, 'I', cancellationToken).ConfigureAwait(false);
            return EnforcePhysicalConstraints(text, progress);
        }
        /// <summary>
        /// Occupancy is always enforced first. Uiso and then Uanis follow only when displacement
        /// enforcement is on, and each step works on the previous step's output.
        /// </summary>
        private string EnforcePhysicalConstraints(string text, System.IProgress<TelcharMessage>? progress)
        {
            var result = EnforcePhysicalOccupancy(text, progress);
            if (enforcePhysicalDisplacement)
            {
                result = EnforcePhysicalUiso(result, progress);
                result = EnforcePhysicalUanis(result, progress);
            }
            return result;
        }
        /// <summary>
        /// With no experimental points the lowest intensity is reported as 0 instead of +∞.
        /// </summary>
        private double LowestExperimentalIntensity()
        {
            double[] flat = FlattenAll(interpreter.GetChartData().Y);
            double min = double.PositiveInfinity;
            for (int i = 0; i < flat.Length; i++)
                if (flat[i] < min) min = flat[i];
            return double.IsPositiveInfinity(min) ? 0d : min;
        }

        /// <summary>
        /// Two passes: the first sums the lengths, the second copies the series in order into one
        /// array. Null groups and null series are skipped; null input gives an empty array.
        /// </summary>
        private static double[] FlattenAll(double[][][]? data)
        {
            if (data == null)
                return [];
            int total = 0;
            foreach (double[][] outer in data)
                if (outer != null)
                    foreach (double[] series in outer)
                        total += series?.Length ?? 0;
            double[] flat = new double[total];
            int offset = 0;
            foreach (double[][] outer in data)
                if (outer != null)
                    foreach (double[] series in outer)
                        if (series != null)
                        {
                            Array.Copy(series, 0, flat, offset, series.Length);
                            offset += series.Length;
                        }
            return flat;
        }
        /// <summary>
        /// Releases one parameter per iteration until maxSteps succeed or the attempt budget runs
        /// out. A maxSteps below 1 is treated as 1, and the budget is cap·4 + 64, e.g. 104 attempts
        /// for 10 steps. A round that chose nothing and reverted nothing continues if it deferred
        /// candidates and otherwise ends the loop. The third value returned counts successful steps
        /// plus reverted ones.
        /// </summary>
        private async System.Threading.Tasks.Task<(string Text, int Steps, int Attempts)> RunRefinementLoopAsync(
            string text,
            int maxSteps,
            System.IProgress<TelcharMessage>? progress,
            System.Threading.CancellationToken cancellationToken)
        {
            int cap = maxSteps < 1 ? 1 : maxSteps;
            int steps = 0, reverted = 0, attempts = 0;
            int maxAttempts = cap * 4 + 64;
            string current = text;
            var (estimate, alreadyRefined) = CountParameters(text);
            while (steps < cap && attempts < maxAttempts)
            {
                cancellationToken.ThrowIfCancellationRequested();
                attempts++;
                var (decision, refined) = await ReleaseNextParameterAsync(current, progress, cancellationToken).ConfigureAwait(false);
                current = refined;
                if (decision.VariableChosen)
                {
                    steps++;
                    progress?.Report(TelcharMessage.Step2("Release",
                        DescribeReleaseLine(decision.ParameterIndex, decision.EntryKeyword, decision.Line,
                            decision.Derivative, alreadyRefined + steps, estimate, Chi2, decision.FixedByRecovery),
                        individual: true));
                    // The live update is published before the physical clamp, so listeners see the
                    // text as the release produced it.
                    onParameterRefined?.Invoke(new TelcharLiveUpdate(current, interpreter.GetChartData().Snapshot()));
                    current = EnforcePhysicalConstraints(current, progress);
                    continue;
                }
                if (decision.RevertedCount == 0)
                {
                    if (decision.DeferredCount != 0)
                        continue;
                    break;
                }
                reverted += decision.RevertedCount;
            }
            return (current, steps, steps + reverted);
        }
        private int EstimateRefinableParameters(string text)
            => CountParameters(text).inRun;
        /// <summary>
        /// Counts number tokens whose refine mode is not Blocked, and separately those among them
        /// marked '!' or '@'. Line indices come from counting the newlines before each token, so
        /// they are 0-based.
        /// </summary>
        internal (int inRun, int recoveryOnly) CountParameters(string text)
        {
            var policy = new TelcharRefinementPolicy(textServices, text, refineInstrumentParameters, isLatticeStandard,
                false, profileInExperimental, refineU, profileFitOnlyScale);
            var tokens = TelcharTextTools.EnumerateNumberTokens(textServices, text);
            var lineNumbers = new int[tokens.Count];
            for (int i = 0; i < tokens.Count; i++)
                lineNumbers[i] = TelcharTextTools.CountNewlines(text, tokens[i].Offset);
            var orders = TelcharTextTools.ComputeTokenOrders(textServices, text, tokens, lineNumbers);
            int count = 0, recoveryOnly = 0;
            for (int i = 0; i < tokens.Count; i++)
            {
                int line = lineNumbers[i];
                int order = orders[i];
                if (policy.GetMode(line, order, tokens[i].Marker) != RefineMode.Blocked)
                {
                    count++;
                    if (tokens[i].Marker is '!' or '@') recoveryOnly++;
                }
            }
            return (count, recoveryOnly);
        }
        private static int OffsetOfLineStart(string text, int line0Based)
        {
            if (line0Based <= 0)
                return 0;
            int line = 0;
            for (int i = 0; i < text.Length; i++)
                if (text[i] == '\n' && ++line == line0Based)
                    return i + 1;
            return text.Length;
        }
        /// <summary>
        /// Called when a derivative run failed, so Errors is expected to be non-empty. Blamed
        /// candidates are deferred one by one with the error on their line; error lines are 1-based
        /// while key lines are 0-based, and the first error is used when no line matches. If no
        /// candidate is blamed, the whole round is deferred. The original is then reinterpreted so
        /// the interpreter state matches it.
        /// </summary>
        private async Task<TelcharDecision> DeferRejectedCandidatesAsync(string original,
            IReadOnlyList<(int Line, int Index)> candidateKeys,
            System.IProgress<TelcharMessage>? progress, System.Threading.CancellationToken cancellationToken)
        {
            var errors = Errors;
            var rejected = TelcharImpactTools.CandidatesRejectedByDerivativeRun(candidateKeys, errors);
            if (rejected.Count > 0)
            {
                foreach (int k in rejected)
                {
                    var error = errors.FirstOrDefault(e => e.Line - 1 == candidateKeys[k].Line) ?? errors[0];
                    problematic.Add(candidateKeys[k]);
                    progress?.Report(TelcharMessage.Step2("Release",
                        FormattableString.Invariant($"{DescribeParameter(original, candidateKeys[k].Line, candidateKeys[k].Index)}: the derivative run rejected it (interpreter error {TelcharImpactTools.DescribeRejection(error)}) [deferred]"),
                        individual: false));
                }
            }
            else
            {
                rejected = [.. Enumerable.Range(0, candidateKeys.Count)];
                foreach (int k in rejected)
                    problematic.Add(candidateKeys[k]);
                progress?.Report(TelcharMessage.Step2("Release",
                    FormattableString.Invariant($"derivative run failed ({errors[0].ErrorToString()}) and no candidate could be blamed: deferring the {rejected.Count} candidate(s) of this round")));
            }
            await ExecuteAsync(original, 'I', cancellationToken).ConfigureAwait(false);
            return new TelcharDecision
            {
                VariableChosen = false,
                CandidatesEvaluated = candidateKeys.Count,
                DeferredCount = rejected.Count
            };
        }
        private string DescribeParameter(string text, int line0Based, int indexInLine)
        {
            // A line with no leading word is labelled as an expression; the line and parameter
            // index are shown 1-based.
            string? entry = textServices.GetFirstWordInLine(ref text, OffsetOfLineStart(text, line0Based))?.Trim();
            if (string.IsNullOrEmpty(entry))
                entry = "(expression)";
            return $"parameter {indexInLine + 1} of '{entry}' (line {line0Based + 1})";
        }

        private string DescribeParameters(string text, IEnumerable<(int Line, int Index)> keys)
        {
            var keyList = keys.ToList();
            var described = keyList.Select(k => DescribeParameter(text, k.Line, k.Index)).ToList();
            // An empty key list yields a generic phrase instead of an empty string.
            return described.Count > 0 ? string.Join("; ", described) : "the parameter(s)";
        }
        internal int RecoveryFixedCount => recoveryFixedLog.Count;
        /// <summary>
        /// The health baseline is taken from finalHealthText, but the baseline χ² comes from final.
        /// Degrees of freedom are the number of experimental points minus the number of parameter
        /// values marked '!' or '@'. After the search, the chosen text is reinterpreted; only when
        /// a start other than index 0 wins are the merit and the published state updated.
        /// </summary>
        private async Task<(string Text, TelcharMerit Merit)> RunRestartsAsync(
            string final, string finalHealthText, TelcharMerit merit,
            IProgress<TelcharMessage>? p, CancellationToken cancellationToken)
        {
            await ExecuteAsync(finalHealthText, 'I', cancellationToken).ConfigureAwait(false);
            TelcharStateHealth baseline = CollectStateHealth(finalHealthText);
            await ExecuteAsync(final, 'I', cancellationToken).ConfigureAwait(false);
            // An interpreter error leaves the baseline χ² as NaN rather than a stale value.
            double baselineChi2 = Errors.Count > 0 ? double.NaN : Chi2;
            int degreesOfFreedom = FlattenAll(interpreter.GetChartData().Y).Length
                - ReadParameterValues(final).Values.Count(v => v.Item3 is '!' or '@');
            RestartOutcome outcome = await RunRestartsCoreAsync(
                new RestartEvaluation(final, baselineChi2, baseline), restartCount, degreesOfFreedom, p,
                EvaluateRestartAsync, cancellationToken, BuildRestartStartAsync).ConfigureAwait(false);
            await ExecuteAsync(outcome.Text, 'I', cancellationToken).ConfigureAwait(false);
            if (outcome.ChosenIndex > 0)
            {
                merit = EvaluateMerit();
                PublishCurrentState(outcome.Text);
            }
            onStartingPointProbe?.Invoke(outcome.Probe);
            return (outcome.Text, merit);
        }
    }
}
