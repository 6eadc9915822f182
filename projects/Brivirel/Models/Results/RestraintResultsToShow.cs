/*
 * Wraps a ResultsRestraint for display, rendering its numbers as text, appending an optional
 * thermal temperature to the form, and flagging large residuals. ThermalTemperatureOf derives the
 * temperature the constructor expects from the results' phase cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelrenia.Results;

namespace Brivirel.Models.Results;

public class RestraintResultsToShow
{
    /// <summary>
    /// The comparison is strict, so a residual of -3.2 is violated but 3.0 is not.
    /// </summary>
    public const double ViolationLimit = 3.0;

    /// <summary>
    /// The NaN default leaves FormText without a temperature suffix.
    /// </summary>
    public RestraintResultsToShow(
        ResultsRestraint restraint,
        double thermalTemperatureK = double.NaN)
    {
        Value = restraint;
        ThermalTemperatureK = thermalTemperatureK;
    }

    public ResultsRestraint Value { get; }

    public double ThermalTemperatureK { get; }

    public string Label => Value.Label;

    public string FormText
    {
        get
        {
            string? form = Value.Form;

            if (form is null || form.Length <= 0)
            {
                return string.Empty;
            }

            // For example, form "Eq" at 293.456 K gives "Eq, 293.46 K".
            return System.Double.IsFinite(ThermalTemperatureK)
                ? FormattableString.Invariant($"{form}, {ThermalTemperatureK:0.##} K")
                : form;
        }
    }

    public string LabelText =>
        FormText.Length == 0
            ? Label
            : $"{Label} ({FormText})";

    public int Line => Value.Line;

    public string ValueText => ResultsNumberText.Finite(Value.Value, "F4");

    public string TargetText => ResultsNumberText.Finite(Value.Target, "F4");

    public string SigmaText => ResultsNumberText.Finite(Value.Sigma, "G4");

    public string ResidualText => ResultsNumberText.SignedText(Value.Residual);

    public string ContributionText => ResultsNumberText.Finite(Value.Contribution, "N4");

    /// <summary>
    /// A NaN or infinite residual never counts as violated.
    /// </summary>
    public bool IsViolated =>
        System.Double.IsFinite(Value.Residual) && Math.Abs(Value.Residual) > ViolationLimit;

    public string Flag => IsViolated ? "!" : string.Empty;

    public SeverityLevel Level => SeverityLevels.FromGlyph(Flag);

    public static double ThermalTemperatureOf(ResultsRestraint restraint, ResultsMain? results)
    {
        // Without a form, FormText is empty, so no temperature is looked up.
        if (restraint.Form is not { Length: > 0 } || results?.Experimentals is null)
        {
            return double.NaN;
        }

        List<ResultsThermalRestraint> thermal = results.Experimentals
            .SelectMany(e => e.Phases ?? new List<ResultsPhase>())
            .Select(p => p.Cell?.ThermalRestraint)
            .OfType<ResultsThermalRestraint>()
            .Where(r => r.HasRestraint && System.Double.IsFinite(r.TemperatureK))
            .ToList();

        double[] temps = thermal.Select(r => r.TemperatureK).Distinct().ToArray();

        // When every qualifying thermal restraint shares one temperature, it applies regardless of
        // label.
        if (temps.Length == 1)
        {
            return temps[0];
        }

        // Otherwise sites are matched by label, e.g. site labels Fe1 and O2 give "bvs_Fe1/O2".
        // Zero or several distinct matching temperatures yield NaN.
        double[] matching = thermal
            .Where(r => r.Sites.Any(s => "bvs_" + string.Join("/", s.Labels) == restraint.Label))
            .Select(r => r.TemperatureK)
            .Distinct()
            .ToArray();

        return matching.Length == 1 ? matching[0] : double.NaN;
    }
}
