using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using BaseLibrary;
using System.Globalization;

using Pelrenia.Analysis;
using Pelrenia.Interpreter;
using Pelrenia.Objects;

using static System.FormattableString;

namespace Pelrenia.Telchar;

public sealed partial class Telchar : ITelchar
{
    internal async Task<RestartOutcome> RunRestartsCoreAsync(RestartEvaluation final, int count, int degreesOfFreedom, IProgress<TelcharMessage>? p, RestartEvaluator evaluate, CancellationToken cancellationToken, RestartStartBuilder? buildStart = null)
    {
        ArgumentNullException.ThrowIfNull(final);
        ArgumentNullException.ThrowIfNull(evaluate);

        // The χ² band for calling a parameter start-dependent is 4 reduced-χ² units spread over
        // the degrees of freedom; with 200 degrees of freedom it is 0.02, or 2% of the best. Zero
        // or negative degrees of freedom count as one.
        var spreadTolerance = 4d / System.Math.Max(1, degreesOfFreedom);

        p?.Report(TelcharMessage.Phase("Restart", Invariant($"{count} restart(s) from the final state, refined parameters perturbed by up to {restartPerturbation.EsdMultiple:0.###} esd (seed 0x{restartPerturbation.SeedFor(1):X})"), true));

        var states = new List<RestartEvaluation> { final }; // Index 0 is the reference state.
        var vetoes = new List<string?> { null }; // The reference state is never vetoed.

        for (var i = 1; i <= count; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            string? repair = null;
            string perturbed;
            if (buildStart is null)
                perturbed = restartPerturbation.Perturb(textServices, final.Text, i, null);
            else
                (perturbed, repair) = await buildStart(final.Text, i, cancellationToken).ConfigureAwait(false);
            var evaluation = await evaluate(perturbed, cancellationToken).ConfigureAwait(false);

            // A NaN χ² from an interpreter error is left to the plausibility veto, which sees the
            // error in the health; a NaN without one is vetoed here so it can never be chosen.
            var veto = double.IsNaN(evaluation.Chi2) && !evaluation.Health.InterpreterError
                ? "χ² is not a number"
                : TelcharPlausibilityVeto.Veto(final.Health, evaluation.Health);

            // States and vetoes are appended together so that index i in both lists refers to
            // restart i, with the final state at 0.
            states.Add(evaluation);
            vetoes.Add(veto);
            var verdict = veto is not null ? "vetoed: " + veto
                        : IsBetter(evaluation.Chi2, final.Chi2) ? "better" : "not better";
            p?.Report(TelcharMessage.Step2("Restart", Invariant($"#{i} χ² {evaluation.Chi2:0.###} (final {final.Chi2:0.###}): {verdict}{(repair is null ? "" : " (" + repair + ")")}"), true));
            // The repair note belongs to this restart only and is cleared once it has been
            // reported.
            repair = null; // Consumed by the message above.
        }

        var bestIndex = TelcharPlausibilityVeto.ChooseLowestChi2WithoutVeto(final.Health, states.Select(s => (s.Chi2, s.Health)).ToList());
        // A restart replaces the final state only when it is unvetoed and beats the final χ² by
        // more than the relative margin in IsBetter; otherwise index 0, the reference, is kept.
        var keepIndex = bestIndex > 0 && IsBetter(states[bestIndex].Chi2, final.Chi2) ? bestIndex : 0;
        p?.Report(TelcharMessage.Step2("Restart", keepIndex == 0
            ? "kept the final state: no restart improved χ² without a veto"
            : Invariant($"kept restart #{keepIndex} (χ² {final.Chi2:0.###} → {states[keepIndex].Chi2:0.###})"), false));

        var attempts = BuildRestartAttempts(states, vetoes);
        var spreads = spreadAnalyzer.Analyze(attempts, spreadTolerance);
        if (spreads.Count > 0)
            p?.Report(TelcharMessage.Step2("Restart", Invariant($"depends on the starting point: {string.Join("; ", spreads.Select(DescribeSpread))} (χ² within {spreadTolerance:0.####%} of the best, {4d:0.#} χ²ᵣ over {degreesOfFreedom} degrees of freedom)"), false));
        var probe = new StartingPointProbe(count, restartPerturbation.EsdMultiple, restartPerturbation.SeedFor(1), attempts, keepIndex, spreadTolerance, spreads);

        return new RestartOutcome(states[keepIndex].Text, keepIndex, probe);
    }

    /// <summary>
    /// Whether <paramref name="chi2"/> is strictly better than the reference: a numeric value
    /// that is either lower or the first available when the reference is not one.
    /// </summary>
    static bool IsBetter(double chi2, double reference) =>
        !double.IsNaN(chi2) && (double.IsNaN(reference) || chi2 < reference * (1 - 1e-6));

    static string DescribeSpread(ParameterSpread s) =>
        string.Create(CultureInfo.InvariantCulture, $"{s.Label} from {s.Min.ToString("G6", CultureInfo.InvariantCulture)} to {s.Max.ToString("G6", CultureInfo.InvariantCulture)}");

    /// <summary>
    /// Records each evaluated restart's numeric parameter values against the text of the final
    /// state, giving the difference analysis a stable per-parameter key and a display label.
    /// The text treatment stays on this side: the analysis sees plain values and labels.
    /// </summary>
    IReadOnlyList<RestartAttempt> BuildRestartAttempts(List<RestartEvaluation> states, List<string?> vetoes)
    {
        var finalText = states[0].Text;
        var finalValues = ReadParameterValues(finalText);

        // Only tokens marked '!' or '@' are compared.
        var rigid = finalValues.Where(kv => kv.Value.Marker is '!' or '@').Select(kv => kv.Key).ToList();
        var labels = rigid.ToDictionary(k => k, k => DescribeParameter(finalText, k.phase, k.order));

        var attempts = new List<RestartAttempt>(states.Count);
        for (var i = 0; i < states.Count; i++)
        {
            var values = i == 0 ? finalValues : ReadParameterValues(states[i].Text);
            var parameters = new List<RestartParameterValue>(rigid.Count);
            foreach (var key in rigid)
                if (values.TryGetValue(key, out var v))
                    parameters.Add(new RestartParameterValue(key.phase + 1, key.order + 1, labels[key], v.Value, v.Esd));
            attempts.Add(new RestartAttempt(i, states[i].Chi2, vetoes[i], parameters));
        }

        return attempts;
    }

    /// <summary>
    /// The numeric token values of <paramref name="text"/> keyed by their line and order, so a
    /// restart's values line up against the final state's without any text rewriting.
    /// </summary>
    Dictionary<(int phase, int order), (double Value, double Esd, char Marker)> ReadParameterValues(string text)
    {
        var tokens = TelcharTextTools.EnumerateNumberTokens(textServices, text);
        // Each token's line number is its count of preceding newlines, so it is 0-based and
        // matches the split-line indices.
        var lines = new int[tokens.Count];
        for (int i = 0; i < tokens.Count; i++)
            lines[i] = TelcharTextTools.CountNewlines(text, tokens[i].Offset);
        var orders = TelcharTextTools.ComputeTokenOrders(textServices, text, tokens, lines);

        var result = new Dictionary<(int, int), (double, double, char)>();
        for (int i = 0; i < tokens.Count; i++)
        {
            var numeric = text[tokens[i].Offset..(tokens[i].End + 1)];
            var (value, esd, _) = TelcharPeakListTools.ParseValueEsd(numeric);
            // TryAdd keeps the first token for a duplicate line and order key; a missing esd is
            // stored as 0.
            result.TryAdd((lines[i], orders[i]), (value, esd ?? 0.0, tokens[i].Marker));
        }

        return result;
    }

    /// <summary>
    /// The starting state of restart <paramref name="restart"/>: refined parameters shifted by
    /// up to the configured number of fitting esds.
    /// If the perturbed start fails to construct (a value the statement will not accept), the
    /// failing lines are reduced toward the refined parameter and retried, so the restart still
    /// explores a different starting point.
    /// </summary>
    internal async Task<(string Text, string? RepairNote)> BuildRestartStartAsync(string final, int restart, CancellationToken cancellationToken)
    {
        // Keep rigid bodies whole so the refinement continues from a geometrically valid
        // parameterization.
        var perturbed = await KeepRigidBodiesAsync(final, restartPerturbation.Perturb(textServices, final, restart, null), cancellationToken).ConfigureAwait(false);
        var finalLines = final.Split('\n');
        var scale = new SortedDictionary<int, double>(); // line -> retained fraction of the step
        for (var round = 1; round <= 5; round++)
        {
            // Construct the perturbed start.
            await ExecuteAsync(perturbed, 'I', cancellationToken).ConfigureAwait(false);
            if (Errors.Count == 0) break; // It constructed. This is the start.

            var lines = perturbed.Split('\n');
            // Only lines that differ from the final text count as edited, and lines past the
            // shorter of the two texts are never considered.
            var edited = new HashSet<int>(Enumerable.Range(0, System.Math.Min(lines.Length, finalLines.Length)).Where(l => lines[l] != finalLines[l]));
            // Errors report 1-based lines, so they are shifted to 0-based before being matched
            // against the edited set.
            var failing = Errors.Select(e => e.Line - 1).Distinct().Where(edited.Contains).ToList();
            // If no error points at an edited line, every edited line is shrunk, because the
            // failure cannot be traced to a single line.
            if (failing.Count == 0) failing = edited.ToList();
            if (failing.Count == 0) break; // Nothing to shrink; leave it to the evaluation veto.

            foreach (var line in failing)
                scale[line] = round == 5 ? 0 : (scale.TryGetValue(line, out var s) ? s : 1) / 2; // Final attempt is back to the refined value.

            perturbed = await KeepRigidBodiesAsync(final, restartPerturbation.Perturb(textServices, final, restart, scale), cancellationToken).ConfigureAwait(false);
        }

        // The note reports lines as 1-based with their retained fraction, for example "start
        // reduced on line 12 (×0.25)".
        return (perturbed, scale.Count == 0 ? null : "start reduced on line " + string.Join(", ", scale.Select(kv => Invariant($"{kv.Key + 1} (×{kv.Value:0.###})"))));
    }

    async Task<string> KeepRigidBodiesAsync(string final, string perturbed, CancellationToken cancellationToken)
    {
        // When the perturbation changed nothing, or the final text has no rigid bodies, there is
        // nothing to rewrite.
        if (string.Equals(final, perturbed, StringComparison.Ordinal) || !final.Contains("RigidBody", StringComparison.Ordinal))
            return perturbed;

        // The final state is constructed first so that the interpreter rewrites the rigid members
        // against the unperturbed bodies.
        await ExecuteAsync(final, 'I', cancellationToken).ConfigureAwait(false);
        return interpreter.RewriteRigidMembersForEditedText(perturbed);
    }

    /// <summary>
    /// Constructs and refines one perturbed start, then runs its result to an Evaluation so
    /// <c>χ²</c> is the current model's.
    /// </summary>
    async Task<RestartEvaluation> EvaluateRestartAsync(string perturbed, CancellationToken cancellationToken)
    {
        await ExecuteAsync(perturbed, 'I', cancellationToken).ConfigureAwait(false); // Construct the start.
        if (Errors.Count > 0) return new RestartEvaluation(perturbed, double.NaN, CollectStateHealth(perturbed));

        var start = EnforcePhysicalConstraints(perturbed, null);
        string? refinedHealthText = null;
        string refined;
        if (runFinalMarathon)
            refined = await RunFinalMarathonAsync(start, null, cancellationToken, false, t => refinedHealthText = t).ConfigureAwait(false);
        else
        {
            refined = await ExecuteAsync(start, 'M', cancellationToken).ConfigureAwait(false); // Marathon.
            if (Errors.Count > 0) return new RestartEvaluation(start, double.NaN, CollectStateHealth(refined));
        }
        // Health is measured on the refined state before the constraints are enforced.
        refinedHealthText ??= refined;
        await ExecuteAsync(refinedHealthText, 'I', cancellationToken).ConfigureAwait(false);
        var health = CollectStateHealth(refinedHealthText);
        // Constraints are enforced here only on the plain marathon path, and only when the health
        // run reported no errors.
        if (!runFinalMarathon && Errors.Count == 0)
            refined = EnforcePhysicalConstraints(refined, null);
        await ExecuteAsync(refined, 'I', cancellationToken).ConfigureAwait(false); // Evaluation: χ² of this state.

        // χ² is taken from the last Evaluation run, so it belongs to the returned text; a
        // construction error makes it NaN.
        return new RestartEvaluation(refined, Errors.Count > 0 ? double.NaN : Chi2, health);
    }

    private TelcharAsymmetryFit StoppedAsymmetry(string prefix, string text, IProgress<TelcharMessage> progress, AsymmetryRecorder recorder)
    {
        // This reads the first error, so it must only be called when Errors is not empty.
        var message = prefix + Errors[0].ErrorToString();
        progress.Report(TelcharMessage.Phase("Stopped", message, true));
        return new TelcharAsymmetryFit(text, new GOSResult(false, null, message, 0, text), recorder.Lines);
    }

    /// <summary>
    /// <paramref name="baseText"/> with the profile window ending at
    /// <paramref name="depositPin"/> and the convolution ending at <paramref name="convX"/>.
    /// </summary>
    private static string TruncatedConvolution(double convX, string baseText, double depositPin) =>
        TelcharTruncationTools.SetExperimentalPropertyValue(
            TelcharTruncationTools.SetExperimentalPropertyValue(baseText, "ProfileXMax", depositPin),
            "ConvolutionXMax", convX);

    /// <summary>
    /// Passes progress on, stamping timed messages with the seconds since the previous report.
    /// </summary>
    private sealed class TelcharProgressTimer : IProgress<TelcharMessage>
    {
        readonly IProgress<TelcharMessage> inner;
        readonly Stopwatch sw;
        TimeSpan last = TimeSpan.Zero;

        public TelcharProgressTimer(IProgress<TelcharMessage> inner, Stopwatch sw)
        {
            this.inner = inner;
            this.sw = sw;
        }

        public void Report(TelcharMessage value)
        {
            var now = sw.Elapsed;
            // The first timed message measures from zero, which is when the stopwatch started.
            var seconds = (now - last).TotalSeconds;
            last = now;
            // Untimed messages still reset the interval, so each timed message reports only the
            // time since the report before it.
            inner.Report(value.Timed ? value with { ElapsedSeconds = seconds } : value);
        }
    }

    /// <summary>
    /// Passes progress on and keeps the details of the asymmetry steps.
    /// </summary>
    private sealed class AsymmetryRecorder : IProgress<TelcharMessage>
    {
        readonly IProgress<TelcharMessage>? inner;
        readonly List<string> lines;

        public AsymmetryRecorder(IProgress<TelcharMessage>? inner)
        {
            this.inner = inner;
            lines = new List<string>();
        }

        public IReadOnlyList<string> Lines
        {
            get
            {
                // Lines is read under the lock and returned as a copy, so callers never see the
                // list while Report is adding to it.
                lock (lines)
                    return lines.ToArray();
            }
        }

        public void Report(TelcharMessage value)
        {
            // Only details from the Asymmetry step are recorded; every message is still forwarded.
            if (value.Step == "Asymmetry")
            {
                lock (lines)
                    lines.Add(value.Detail);
            }
            inner?.Report(value);
        }
    }

    internal sealed record TelcharMerit(TelcharMeritLevel Level, double Chi2, double Whiteness, double NoPeakStructure)
    {
        public TelcharMeritLevel Level { get; init; } = Level;
        public double Chi2 { get; init; } = Chi2;
        public double Whiteness { get; init; } = Whiteness;
        public double NoPeakStructure { get; init; } = NoPeakStructure;
        /// <summary>
        /// Any level other than the default counts as satisfactory.
        /// </summary>
        public bool Satisfactory => Level != default;
    }

    private sealed record JointCorrection(
        bool IsAsymmetry,
        int PhaseIndex,
        string Name,
        double Threshold);

    /// <summary>
    /// One asymmetry attempt: a name for the report, the edited text, the announcement, and a
    /// function that returns the correction's output lines from a given text.
    /// </summary>
    private sealed record AsymmetryAttempt(
        string Name,
        string Edited,
        string Announcement,
        Func<string, IReadOnlyList<int>> CorrectionLines);
}
