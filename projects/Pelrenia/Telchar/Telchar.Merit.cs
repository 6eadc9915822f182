using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseLibrary;

namespace Pelrenia.Telchar;

// The judgement of a fit (merit), the guards of the recovery and the final Marathon, the preferred-orientation
// and peak-list reviews, and the review of the parameters the recovery fixed.
public sealed partial class Telchar : ITelchar
{
    /// <summary>
    /// The merit of the state the interpreter last ran: its reduced χ², how white the standardized
    /// residual is (1 - |1 - d/2| of its Durbin–Watson d) and the share of the residual's squares that
    /// lies outside runs of significant misfit (1 when the residual forms no peaks).
    /// </summary>
    private TelcharMerit EvaluateMerit()
    {
        var chart = interpreter.GetChartData();
        double[] y = FlattenAll(chart.Y);
        double[] yc = FlattenAll(chart.Yc);
        int n = System.Math.Min(y.Length, yc.Length);
        if (Errors.Count > 0 || n < 3)
            return new TelcharMerit(TelcharMeritLevel.Unsatisfactory, Chi2, 0d, 0d);
        double[] sigma = TelcharPeakListTools.BuildExperimentalSigma(chart.Y, interpreter.GetExperimentalErrors(), n);
        var r = new double[n];
        for (int i = 0; i < n; i++)
            r[i] = (y[i] - yc[i]) / sigma[i];

        double squares = 0d, differences = 0d;
        for (int i = 0; i < n; i++)
        {
            squares += r[i] * r[i];
            if (i > 0) differences += (r[i] - r[i - 1]) * (r[i] - r[i - 1]);
        }
        double whiteness = squares > 0d ? System.Math.Clamp(1d - System.Math.Abs(1d - differences / squares / 2d), 0d, 1d) : 1d;

        // A point belongs to a peak of the residual when the mean of the five points around it stands
        // more than three of its own standard deviations (3/√5) off zero.
        const int half = 2;
        double inPeaks = 0d;
        for (int i = 0; i < n; i++)
        {
            int from = System.Math.Max(0, i - half), to = System.Math.Min(n - 1, i + half);
            double mean = 0d;
            for (int k = from; k <= to; k++) mean += r[k];
            mean /= to - from + 1;
            if (System.Math.Abs(mean) * System.Math.Sqrt(to - from + 1) > 3d)
                inPeaks += r[i] * r[i];
        }
        double noPeakStructure = squares > 0d ? 1d - inPeaks / squares : 1d;

        double chi2 = Chi2;
        TelcharMeritLevel level =
            chi2 <= MaxAcceptableChi2 && whiteness >= MinWhiteness && noPeakStructure >= MinNoPeakStructure ? TelcharMeritLevel.Accepted
            : chi2 <= GofAcceptable && whiteness >= MinWhitenessAcceptable && noPeakStructure >= MinNoPeakStructureTolerant ? TelcharMeritLevel.Acceptable
            : TelcharMeritLevel.Unsatisfactory;
        return new TelcharMerit(level, chi2, whiteness, noPeakStructure);
    }

    /// <summary>The run's result: the final inscription as its object, the merit as its message.</summary>
    private GOSResult BuildMeritResult(TelcharMerit merit, string current, IProgress<TelcharMessage> p)
    {
        string verdict = merit.Level switch
        {
            TelcharMeritLevel.Accepted => "accepted",
            TelcharMeritLevel.Acceptable => "acceptable",
            _ => "unsatisfactory",
        };
        string message = FormattableString.Invariant(
            $"fit {verdict}: χ² = {merit.Chi2:0.###}, whiteness = {merit.Whiteness:0.###}, noPeakStructure = {merit.NoPeakStructure:0.###}; Rwp = {interpreter.GetRwp():0.###}");
        p?.Report(TelcharMessage.Phase("Merit", message, important: true));
        return new GOSResult(merit.Satisfactory, null, message, (byte)merit.Level, current);
    }

    /// <summary>Relative χ² drop, before → after; 0 for a NaN or non-positive start.</summary>
    private static double RelativeChi2Drop(double before, double after) => RelativeReducedChi2Drop(before, after);

    /// <summary>A recovery pass runs only while the previous step lowered χ² by at least 3 %.</summary>
    private static bool IsRecoveryPassWorthwhile(double before, double after) => RelativeChi2Drop(before, after) >= RecoveryChi2ImprovementThreshold;

    /// <summary>A recovered state is acceptable when χ² (or SSR) worsened by no more than 3 %.</summary>
    private static bool IsRecoveryOutcomeAcceptable(double before, double after)
        => !double.IsNaN(after) && !double.IsNaN(before) && after <= before * (1d + RecoveryChi2WorseningTolerance);

    /// <summary>
    /// The final Marathon is kept unless it left an interpreter error or did not lower χ² (within the
    /// tolerance); a worse fit after the function-limit recovery is told apart from a plain divergence.
    /// </summary>
    internal static FinalMarathonOutcome DecideFinalMarathonOutcome(bool interpreterError, bool recovered, double chi2Before, double chi2After)
    {
        if (interpreterError)
            return FinalMarathonOutcome.RevertInterpreterError;
        if (double.IsNaN(chi2Before) || chi2After <= chi2Before + Chi2ImprovementTolerance)
            return FinalMarathonOutcome.Keep;
        return recovered ? FinalMarathonOutcome.RevertRecoveryWorse : FinalMarathonOutcome.RevertDiverged;
    }

    /// <summary>Turns the one-by-one parameters (<c>!</c>) free (<c>@</c>), except those demoted for a coupling.</summary>
    private string PromoteOneByOneParameters(string text, IProgress<TelcharMessage> p)
    {
        var (promoted, changed) = TelcharTextTools.PromoteOneByOneToFree(textServices, text, correlationDemoted);
        if (changed.Count > 0)
            p?.Report(TelcharMessage.Step2("Release", FormattableString.Invariant(
                $"{changed.Count} one-by-one parameter(s) set free: {DescribeParameters(promoted, changed.Select(k => (k.Line, k.Order)))}"), soft: true));
        return promoted;
    }

    /// <summary>
    /// Sets one-by-one (<c>!</c>) the parameters on the line of the second member of every pair the
    /// interpreter's last correlation matrix gives above its limit.
    /// </summary>
    private string DemoteHighCorrelationParameters(string current, IProgress<TelcharMessage> p)
    {
        var correlation = interpreter.GetResults()?.Correlation;
        if (correlation is null)
            return current;
        var lines = correlation.PairsAboveLimit
            .Select(pair => correlation.Parameters[pair.J].Line - 1)
            .Where(line => line >= 0)
            .ToHashSet();
        var counts = TelcharTextTools.ComputeLineParameterCounts(textServices, current);
        var keys = TelcharTextTools.EnumerateNumberTokens(textServices, current)
            .Where(t => t.Marker == '@')
            .Select(t => TelcharTextTools.CountNewlines(current, t.Offset))
            .Where(lines.Contains)
            .Distinct()
            .SelectMany(line => Enumerable.Range(0, counts.GetValueOrDefault(line)).Select(order => (line, order)))
            .Where(k => !correlationPersistent.Contains(k))
            .ToList();
        if (keys.Count == 0)
            return current;
        var (demoted, changed) = TelcharTextTools.SetParametersOneByOneByKey(textServices, current, keys, true);
        foreach (var key in changed)
            correlationDemoted.Add((key.Line, key.Order));
        if (changed.Count > 0)
            p?.Report(TelcharMessage.Step2("Coupling", FormattableString.Invariant(
                $"{changed.Count} highly correlated parameter(s) set one-by-one (!): {DescribeParameters(demoted, changed.Select(k => (k.Line, k.Order)))}"), soft: true));
        return demoted;
    }

    /// <summary>Runs the original text again so the interpreter holds its state, and returns it.</summary>
    private async Task<string> RestoreOriginalAsync(string text, CancellationToken cancellationToken)
    {
        await ExecuteAsync(text, 'I', cancellationToken).ConfigureAwait(false);
        return text;
    }

    /// <summary>
    /// A convolution-window probe: the wall (ProfileXMax) pinned wide at <paramref name="depositPin"/>,
    /// so only the convolution window <paramref name="convolutionXMax"/> changes the curve.
    /// </summary>
    private static string BuildConvolutionProbe(string baseText, double depositPin, double convolutionXMax)
        => TelcharTruncationTools.SetExperimentalPropertyValue(
            TelcharTruncationTools.SetExperimentalPropertyValue(baseText, "ProfileXMax", depositPin),
            "ConvolutionXMax", convolutionXMax);

    /// <summary>
    /// Tries a POSphericalHarmonic on each phase whose reflections misfit on both sides (at most three),
    /// keeping a correction only when it lowers χ² by at least 15 %.
    /// </summary>
    private async Task<string> ApplyPreferredOrientationAsync(string current, int maxSteps, IProgress<TelcharMessage> p, CancellationToken cancellationToken)
    {
        var detected = await DetectPreferredOrientationCandidatesAsync(current, MaxPhasesForPreferredOrientation, cancellationToken).ConfigureAwait(false);
        if (detected is null || detected.Value.Misfits.Count == 0)
        {
            p?.Report(TelcharMessage.Phase("Orientation", "no phase shows a preferred-orientation misfit — no correction."));
            return await RestoreOriginalAsync(current, cancellationToken).ConfigureAwait(false);
        }
        TelcharMerit baseline = detected.Value.Baseline;
        foreach (var misfit in detected.Value.Misfits)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var phases = TelcharPreferredOrientationTools.EnumeratePhases(current);
            if (misfit.PhaseIndex >= phases.Count)
                continue;
            var (text, merit) = await TryAddPreferredOrientationAsync(current, phases[misfit.PhaseIndex], maxSteps, p, cancellationToken).ConfigureAwait(false);
            double gain = merit is null ? 0d : RelativeReducedChi2Drop(baseline.Chi2, merit.Chi2);
            string name = PhaseName(phases[misfit.PhaseIndex], misfit.PhaseIndex);
            if (text is not null && gain >= PreferredOrientationChi2GainThreshold)
            {
                current = text;
                baseline = merit;
                p?.Report(TelcharMessage.Step2("Orientation", FormattableString.Invariant(
                    $"kept the preferred orientation of phase {name}: χ² = {merit.Chi2:0.###} (gain {gain * 100:0.#}%)"), important: true));
            }
            else
                p?.Report(TelcharMessage.Step2("Orientation", FormattableString.Invariant(
                    $"dropped the preferred orientation of phase {name}: gain {gain * 100:0.#}% below {PreferredOrientationChi2GainThreshold * 100:0.#}%"), soft: true));
        }
        return await RestoreOriginalAsync(current, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// One review of a profile fit's ReflectionXI list against the last run: drops the peaks that are
    /// not observable, negative, reported by the interpreter or refined with a large esd, and adds the
    /// residual peaks standing more than four σ above the fit, away from the listed ones.
    /// </summary>
    private (bool Mutated, string Edited, List<ReflectionXILine> Removed, List<(double TwoTheta, double Intensity, int LineIndex)> Added) ReviewPeakList(string current, TelcharMerit merit)
    {
        var chart = interpreter.GetChartData();
        double[] x = FlattenAll(chart.X), y = FlattenAll(chart.Y), yc = FlattenAll(chart.Yc);
        int n = System.Math.Min(x.Length, System.Math.Min(y.Length, yc.Length));
        double[] sigma = TelcharPeakListTools.BuildExperimentalSigma(chart.Y, interpreter.GetExperimentalErrors(), n);
        var reflections = TelcharPeakListTools.ParseReflectionXIs(current);
        bool hasProfile = TelcharPeakListTools.TryParsePsVoigt7(current, out double[] ps7);
        var problemLines = (interpreter.GetParameterProblems() ?? []).Select(pp => pp.Line - 1).ToHashSet();
        var removed = TelcharPeakListTools.SelectReflectionsToRemove(reflections, hasProfile ? ps7 : null, x, sigma, n,
            problemLines, RemovalNoiseSigma, TinyPeakEsdRatio);
        string edited = removed.Count > 0 ? TelcharPeakListTools.RemoveLines(current, removed) : current;

        var kept = reflections.Except(removed).Select(r => r.TwoTheta).ToList();
        var peaks = new List<(double TwoTheta, double Intensity)>();
        for (int i = 1; i < n - 1; i++)
        {
            double residual = y[i] - yc[i];
            if (residual < InclusionNoiseSigma * sigma[i] || residual < y[i - 1] - yc[i - 1] || residual < y[i + 1] - yc[i + 1])
                continue;
            if (kept.Concat(peaks.Select(a => a.TwoTheta)).Any(t => System.Math.Abs(t - x[i]) < NewPeakMinSeparation))
                continue;
            // The intensity that gives the residual's height under the profile, else the height itself.
            double unit = hasProfile ? TelcharPeakListTools.ModeledPeakHeight(ps7, x[i], 1d) : double.NaN;
            peaks.Add((x[i], unit > 0d ? residual / unit : residual));
        }
        if (peaks.Count > 0)
            edited = TelcharPeakListTools.AppendReflections(edited, peaks);
        var listed = TelcharPeakListTools.ParseReflectionXIs(edited);
        var added = peaks.Select(a => (a.TwoTheta, a.Intensity,
            listed.OrderBy(l => System.Math.Abs(l.TwoTheta - a.TwoTheta)).First().LineIndex)).ToList();
        return (removed.Count > 0 || added.Count > 0, edited, removed, added);
    }

    /// <summary>
    /// Frees again, one at a time, the parameters the function-limit recovery fixed as literals: each
    /// is walked free and stays free when the walk converges, clears its problem and keeps χ² within
    /// the recovery tolerance. Returns the text and how many were released.
    /// </summary>
    private async Task<(string Text, int Released)> ReviewRecoveryFixedParametersAsync(string text, IProgress<TelcharMessage> p, CancellationToken cancellationToken)
    {
        if (recoveryFixedLog.Count == 0)
            return (text, 0);
        string current = text;
        await ExecuteAsync(current, 'I', cancellationToken).ConfigureAwait(false);
        double chi2 = Chi2;
        int released = 0;
        foreach (var anchor in recoveryFixedLog.ToList())
        {
            cancellationToken.ThrowIfCancellationRequested();
            var resolved = TelcharTextTools.ResolveParameterAnchor(textServices, current, anchor, out var status);
            if (resolved is not { } key || status != TelcharTextTools.AnchorStatus.Resolved)
                continue;
            int start = key.Offset, end = key.Offset;
            string freed = textServices.FitFixNumber(current, ref start, ref end);
            if (freed is null || freed[0] != '@')
                continue;
            string candidate = current[..start] + freed + current[(end + 1)..];
            string walked = await ExecuteAsync(candidate, 'W', cancellationToken).ConfigureAwait(false);
            string described = DescribeParameter(candidate, key.Line, key.Order);
            if (Errors.Count == 0 && !LastRunDiverged && IsRecoveryOutcomeAcceptable(chi2, Chi2) && !IsProblemPresentAt(key.Line + 1, key.Order))
            {
                current = walked;
                chi2 = Chi2;
                released++;
                recoveryFixedLog.Remove(anchor);
                p?.Report(TelcharMessage.Step2("Recover", FormattableString.Invariant($"released {described} again (χ² = {chi2:0.###})")));
            }
            else
                p?.Report(TelcharMessage.Step2("Recover", $"kept {described} fixed: freeing it again does not hold", soft: true));
        }
        await ExecuteAsync(current, 'I', cancellationToken).ConfigureAwait(false);
        return (current, released);
    }
}
