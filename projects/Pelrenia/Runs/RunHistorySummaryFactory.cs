using System;
using Pelrenia.Analysis;
using Pelrenia.Results;

namespace Pelrenia.Runs;

/// <summary>
/// Builds the compact record of a completed work run from its results and, when it holds data, its chart.
/// </summary>
public static class RunHistorySummaryFactory
{
    public static RunHistorySummary From(ResultsMain results, PelreniaChartData chart)
    {
        ArgumentNullException.ThrowIfNull(results);
        int refined = ModelSummaryFactory.RefinedParameterCount(results);
        // Only the first experimental slot is read; a null or empty list leaves experimental null,
        // so rho and Durbin-Watson fall back to NaN.
        ResultsExperimental experimental = results.Experimentals is { Count: > 0 } slots ? slots[0] : null;
        // The fit's reported rho, or NaN when no experimental slot holds one.
        double rho = experimental?.SerialRho ?? double.NaN;
        ModelSummary summary = ModelSummaryFactory.Summary(results, Usable(chart), refined, rho);

        return new RunHistorySummary(
            Rexp: Finite(results.RExp),                                  // the fit's own figure, never recomputed
            RefinedParameters: refined,
            Points: summary.Points,
            Reflections: summary.Reflections,
            SerialRho: Finite(rho),
            DataFingerprint: string.IsNullOrEmpty(summary.DataFingerprint) ? null : summary.DataFingerprint,
            DurbinWatson: Finite(experimental?.DurbinWatson ?? double.NaN));  // null when the fit supplied none
    }

    /// <summary>
    /// Maps NaN and infinities to null so the record holds either a real number or nothing.
    /// </summary>
    private static double? Finite(double value) => double.IsFinite(value) ? value : null;

    /// <summary>
    /// A chart with no X points counts as no chart, so the summary is built from the results alone.
    /// </summary>
    private static PelreniaChartData Usable(PelreniaChartData chart)
        => chart is { X.Length: > 0 } ? chart : null;
}
