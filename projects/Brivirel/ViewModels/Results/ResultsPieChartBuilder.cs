using System;
using System.Collections.Generic;
using Brivirel.Models.Results;
using Pelrenia.Results;

namespace Brivirel.ViewModels.Results;

/// <summary>Shapes phase fractions and weighted area shares into pie-chart slice collections.</summary>
internal static class ResultsPieChartBuilder
{
    /// <summary>Builds pie slices for phase fractions, including non-crystalline when present.</summary>
    /// <param name="results">Experimental results.</param>
    /// <returns>Labeled slices for phases and, when defined, non-crystalline amount.</returns>
    public static PieSlices Phases(ResultsExperimental results)
    {
        ArgumentNullException.ThrowIfNull(results);

        var values = new List<double>();
        var labels = new List<string>();

        // A null phase list yields no slices rather than an exception; null entries are skipped
        // too.
        foreach (ResultsPhase? phase in results.Phases ?? [])
        {
            if (phase == null)
                continue;

            var percentage = phase.Percentage;
            // Missing, NaN, infinite, zero and negative percentages are dropped so the pie never
            // gets a slice it cannot draw.
            if (percentage.HasValue is false || double.IsFinite(percentage.Value) is false || percentage.Value <= 0d)
                continue;

            values.Add(percentage.Value);
            labels.Add(phase.Label);
        }

        // The non-crystalline slice is added only when at least one phase slice exists, so it
        // never forms a pie on its own.
        if (values.Count > 0 && results.NonCrystallineAmount.HasValue && results.NonCrystallineAmount.Value > 0d)
        {
            values.Add(results.NonCrystallineAmount.Value);
            labels.Add("Non-crystalline");
        }

        return new PieSlices(labels, values);
    }

    /// <summary>Builds pie slices for weighted peak and background areas (omitted when the peak area is zero).</summary>
    /// <param name="results">Experimental results.</param>
    /// <returns>Peak/background slices, or <see cref="PieSlices.Empty"/> when not applicable.</returns>
    public static PieSlices Areas(ResultsExperimental results)
    {
        ArgumentNullException.ThrowIfNull(results);

        // A zero peak area means there is nothing to compare, so the pie is omitted; the
        // background area is not checked.
        if (results.CrystallineArea.Value is 0d)
            return PieSlices.Empty;

        return new PieSlices(["Peaks", "Background"], [results.CrystallineArea.Value, results.BackgroundArea.Value]);
    }
}
