namespace Brivirel.ViewModels.DiffractogramProcessing;

using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Brivirel.Business.DiffractogramProcessing;
using SearchMatchPhaseScriptBuilder = Brivirel.Business.DiffractogramProcessing.SearchMatchPhaseScriptBuilder;

using global::Pelrenia.CIF;
using global::Pelrenia.Math;
using global::Pelrenia.Objects.Crystallography;
using global::Pelrenia.Results;
using global::Pelrenia.SearchMatch;
using global::Pelrenia.SearchMatch.Contracts;

/// <summary>Estimates a stored phase's intensity scale onto a deconvoluted trace so the phase can be
///          subtracted. Runs an interval estimation of the phase through the profile-fit engine, samples
///          the computed pattern on the deconvoluted x grid, anchors its maximum at the residual's value
///          there, and subtracts the result.</summary>
public sealed class PhaseScaleEstimator
{
    private readonly IProfileFitService profileFitService;
    private readonly ICrystalServices crystalServices;

    public PhaseScaleEstimator(IProfileFitService profileFitService, ICrystalServices crystalServices)
    {
        this.profileFitService = profileFitService ?? throw new ArgumentNullException(nameof(profileFitService));
        this.crystalServices = crystalServices;
    }

    /// <summary>The x-axis interval read from the deconvoluted trace: the smaller and larger end of the
    ///          first and last x, and the grid spacing from the first two samples (0.02 when it cannot
    ///          be read).</summary>
    internal static (double First, double Last, double Step) IntervalOf(double[] x)
    {
        var first = x[0];
        var last = x[x.Length - 1];
        if (last < first)
        {
            (first, last) = (last, first);
        }

        // A single sample or a zero or NaN spacing falls back to 0.02; the negated test also
        // catches NaN.
        var step = x.Length > 1 ? Math.Abs(x[1] - x[0]) : 0.02;
        if (!(step > 0.0))
        {
            step = 0.02;
        }

        return (first, last, step);
    }

    /// <summary>Interval estimation of one profile Cell: builds the interval-estimation script,
    ///          interprets it in the work folder, reads the profile dataset. Returns the scale estimate
    ///          (residual at the pattern's maximum over that maximum) and the interval pattern sampled on
    ///          the deconvoluted x grid.</summary>
    public async Task<(double Scale, double[]? Pattern)> EstimateAsync(
        string cellBlock, string profileLine, double[] x, double[] residual,
        double lambda, string workFolder, CancellationToken ct, double lambda2 = 0.0, double tau = 0.0)
    {
        try
        {
            if (x.Length == 0)
            {
                // 0.001 is the fallback scale on every failure path, so callers always get a small
                // positive scale, never zero.
                return (Scale: 0.001, Pattern: null);
            }

            var (intervalMin, intervalMax, intervalStep) = IntervalOf(x);
            var script = SearchMatchPhaseScriptBuilder.BuildIntervalEstimation(
                lambda, intervalMin, intervalMax, intervalStep, profileLine, cellBlock, lambda2, tau);
            var result = await this.profileFitService.InterpretAsync(workFolder, script, null, ct).ConfigureAwait(false);
            var data = result.Datasets.FirstOrDefault(d => d.X.Length > 0);
            if (data is null || data.YCalc.Length == 0)
            {
                return (Scale: 0.001, Pattern: null);
            }

            // Pattern resampled onto the deconvoluted x grid (nearest sample).
            var pattern = new double[x.Length];
            for (var i = 0; i < x.Length; i++)
            {
                // Each x takes the nearest computed sample, so the pattern always has x.Length
                // entries whatever the engine grid is.
                pattern[i] = PeakLineGeometry.NearestSampleValue(data.X, data.YCalc, x[i]);
            }

            // Anchor the pattern at the residual itself: residual at the pattern maximum over that maximum.
            var maxVal = 0.0;
            var maxIndex = -1;
            for (var i = 0; i < data.YCalc.Length; i++)
            {
                if (data.YCalc[i] > maxVal)
                {
                    maxVal = data.YCalc[i];
                    maxIndex = i;
                }
            }

            // A pattern with no positive value still comes back, but with the fallback scale, so
            // subtracting it changes the residual very little.
            if (!(maxVal > 0.0) || maxIndex < 0)
            {
                return (Scale: 0.001, Pattern: pattern);
            }

            var argMax = maxIndex < data.X.Length ? data.X[maxIndex] : x[0];
            // Example: residual 50 at the pattern's peak position and pattern maximum 200 give
            // scale 0.25.
            var scale = PeakLineGeometry.NearestSampleValue(x, residual, argMax) / maxVal;
            if (!(scale > 0.0) || double.IsNaN(scale) || double.IsInfinity(scale))
            {
                scale = 0.001;
            }

            return (scale, pattern);
        }
        catch (OperationCanceledException)
        {
            // Cancellation propagates; every other failure is reduced to the fallback result.
            throw;
        }
        catch
        {
            return (Scale: 0.001, Pattern: null);
        }
    }

    /// <summary>Subtracts scale * pattern from the residual, clamped at zero.</summary>
    public static void SubtractFromResidual(double[] residual, double scale, double[] pattern)
    {
        if (pattern is null)
        {
            return;
        }

        var n = Math.Min(residual.Length, pattern.Length);
        for (var i = 0; i < n; i++)
        {
            // Clamping keeps the residual non-negative when the scaled pattern overshoots. Only
            // the overlapping length is touched.
            residual[i] = Math.Max(0.0, residual[i] - (scale * pattern[i]));
        }
    }

    /// <summary>Strips every Radiation line of the script but the FIRST one (ADR-0174 single binding: the
    ///          deconvoluted curve is ONE spectrum). The Cell block (via
    ///          <see cref="BuildReflectionBlockAsync"/>) carries the reflection positions and
    ///          intensities.</summary>
    public static string RemoveSecondaryRadiation(string script)
    {
        if (string.IsNullOrEmpty(script))
        {
            return script;
        }

        var sb = new StringBuilder(script.Length);
        const string Keyword = "Radiation";
        var kept = false;
        foreach (var raw in script.Replace("\r\n", "\n").Split('\n'))
        {
            var trimmed = raw.TrimStart();
            // Whole-word match, so a line whose first word merely begins with "Radiation" is not
            // taken for the command.
            var isRadiationCommand = trimmed.StartsWith(Keyword, StringComparison.OrdinalIgnoreCase)
                && (trimmed.Length == Keyword.Length || char.IsWhiteSpace(trimmed[Keyword.Length]));
            if (isRadiationCommand)
            {
                if (kept)
                {
                    continue; // A second (secondary) radiation line - dropped.
                }

                kept = true;
            }

            // Line endings come out as "\n", and a trailing newline is always added, even when the
            // input had none.
            sb.Append(raw).Append('\n');
        }

        return sb.ToString();
    }

    /// <summary>Builds the Cell reflection block from the phase's db record via the engine's own
    ///          CreateCell + ReflectionListToPelrenia, limited to the d-spacing band that the deconvoluted
    ///          axis covers. Returns <c>null</c> when the record yields no reflections.</summary>
    public async Task<string?> BuildReflectionBlockAsync(
        DBCrystal dbCrystal, double[] x, double lambda, double threshold, CancellationToken ct)
    {
        if (this.crystalServices is null || x.Length == 0 || !(lambda > 0.0))
        {
            return null;
        }

        // The axis ends, whether the grid ascends or descends...
        var first = x[0];
        var last = x[x.Length - 1];
        if (last < first)
        {
            (first, last) = (last, first);
        }

        // Bragg d falls as the angle rises, so the larger x end gives dMin and the smaller end
        // gives dMax.
        var dMin = DiffractionMethods.CalculeDBragg(last, lambda); // ...and with the right pairing
        var dMax = DiffractionMethods.CalculeDBragg(first, lambda);
        // The negated test also rejects NaN d values.
        if (!(dMin > 0.0) || !(dMax > dMin))
        {
            return null;
        }

        // The reflection lists can be large, so the conversion runs on the ThreadPool.
        return await Task.Run(() =>
        {
            ct.ThrowIfCancellationRequested();

            var phase = new ResultsPhase();
            // A non-null return from CreateCell is treated as failure, as is a missing or empty
            // reflection list.
            if (this.crystalServices.CreateCell(dbCrystal, out var cell, ref phase, dMin, dMax, true) is not null
                || cell?.Reflections is null || cell.Reflections.Count == 0)
            {
                return null;
            }

            // Ordered by descending d before conversion.
            var reflections = cell.Reflections.Select(r => r.Value)
                .OrderByDescending(r => r.D)
                .ToList();

            return this.crystalServices.ReflectionListToPelrenia(reflections, lambda, threshold, double.NaN, false);
        }, ct).ConfigureAwait(false);
    }
}
