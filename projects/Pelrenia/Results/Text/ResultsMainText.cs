/*
 * Builds the saved plain-text results report line by line in a StringBuilder. GetResultText writes
 * the work header, the global agreement figures and the restraint block, then hands each
 * experimental to Experimental. Experimental writes its own figures and its radiation and profile
 * blocks from the shared general text, then passes each phase to Phase. Indentation grows by two
 * spaces per level, every line ends in CRLF, and numbers use the invariant culture, so the text
 * does not depend on the machine's locale.
 */
using System.Globalization;
using System.Text;
using BaseLibrary.Numbers;

namespace Pelrenia.Results.Text;

/// <summary>
/// The results of a pass as the text saved beside the work: the agreement of the fit (the "Chi²:"
/// line, followed by the "Corrected esd:" line when the esd were corrected), then each
/// experimental with its phases, cells and atoms. Values with an esd are written as 1.2345(6).
/// </summary>
public sealed class ResultsMainText : IResultsText<ResultsMain>
{
    /// <summary>
    /// One instance serves every radiation and profile block of all experimentals.
    /// </summary>
    private readonly ResultsObjectsGeneralText objects = new();

    public string GetResultText(ResultsMain results)
    {
        ArgumentNullException.ThrowIfNull(results);
        StringBuilder text = new();
        Line(text, "", "Results: " + results.WorkName);
        if (!string.IsNullOrWhiteSpace(results.NimFile))
            Line(text, "", "Inscription: " + results.NimFile);
        Line(text, "", "");
        // NaN or infinite figures print as "-" rather than as a number.
        Line(text, "", "Rwp: " + Number(results.Rwp, "F5"));
        Line(text, "", "Rp: " + Number(results.Rp, "F5"));
        Line(text, "", "Rexp: " + Number(results.RExp, "F5"));
        Line(text, "", "Chi²: " + Number(results.Chi2, "F5"));
        // Falls back to "yes" when no method name was stored.
        if (results.HasRobustEsd)
            Line(text, "", "Corrected esd: " + (string.IsNullOrWhiteSpace(results.RobustEsdMethod) ? "yes" : results.RobustEsdMethod));
        Line(text, "", "r²: " + Number(results.r2, "F5"));
        Line(text, "", "Points: " + results.TotalPoints.ToString(CultureInfo.InvariantCulture));
        // The pattern chi², the restraint summary and the list of restraints appear only when
        // there is at least one restraint.
        if (results.RestraintCount > 0)
        {
            Line(text, "", "Chi² of the pattern: " + Number(results.Chi2Pattern, "F5"));
            Line(text, "", $"Restraints: {results.RestraintCount.ToString(CultureInfo.InvariantCulture)}, sum {Number(results.RestraintSum, "G6")}, weight {Number(results.RestraintWeight, "G4")}");
            foreach (ResultsRestraint r in results.Restraints ?? [])
                Line(text, "  ", $"{r.Label} (line {r.Line.ToString(CultureInfo.InvariantCulture)}): {Number(r.Value, "G6")} target {Number(r.Target, "G6")} sigma {Number(r.Sigma, "G4")} residual {Number(r.Residual, "F2")}");
        }

        // Null experimentals, and further down null phases, are skipped rather than written.
        foreach (ResultsExperimental experimental in results.Experimentals ?? [])
            if (experimental is not null)
                Experimental(text, experimental);
        return text.ToString();
    }

    private void Experimental(StringBuilder text, ResultsExperimental experimental)
    {
        Line(text, "", "");
        Line(text, "", "Experimental: " + experimental.Label);
        Line(text, "  ", "Points: " + experimental.Points.ToString(CultureInfo.InvariantCulture));
        // The Durbin-Watson line appears only for a finite statistic; its ρ and esd factor may
        // still print as "-".
        if (double.IsFinite(experimental.DurbinWatson))
            Line(text, "  ", $"Durbin-Watson: {Number(experimental.DurbinWatson, "F4")}, serial ρ: {Number(experimental.SerialRho, "F4")}, esd factor: {Number(experimental.SerialFactor, "F3")}");
        if (experimental.MeasurementTemperatureK is not null)
            Line(text, "  ", $"Measurement temperature: {MeasurementTemperatureSourceText.Describe(experimental)} ({MeasurementTemperatureSourceText.ToText(experimental.MeasurementTemperatureSource)})");
        Esd(text, "  ", "Non-crystalline amount / %", experimental.NonCrystallineAmount);
        // Radiations come before profiles; each block is reindented by two spaces, which also
        // drops its blank lines.
        foreach (ResultsObjectsGeneral o in (experimental.Radiations ?? []).Concat(experimental.Profiles ?? []))
            text.Append(Indent(objects.GetResultText(o), "  "));
        foreach (ResultsPhase phase in experimental.Phases ?? [])
            if (phase is not null)
                Phase(text, phase);
    }

    private void Phase(StringBuilder text, ResultsPhase phase)
    {
        Line(text, "", "");
        Line(text, "  ", "Phase: " + phase.Label);
        Esd(text, "    ", "Amount / %", phase.Percentage);
        Esd(text, "    ", "Scale", phase.Scale);
        if (phase.Z > 0) Line(text, "    ", "Z: " + phase.Z.ToString(CultureInfo.InvariantCulture));
        Line(text, "    ", $"RBragg: {Number(phase.RBragg, "F5")}, RF: {Number(phase.RF, "F5")}");
        // A phase without a cell ends after its R values.
        if (phase.Cell is not { } cell)
            return;
        Line(text, "    ", $"Space group: {cell.SGHM} ({cell.SGNum.ToString(CultureInfo.InvariantCulture)})");
        Esd(text, "    ", "a / Å", cell.A);
        Esd(text, "    ", "b / Å", cell.B);
        Esd(text, "    ", "c / Å", cell.C);
        Esd(text, "    ", "α / °", cell.Alpha);
        Esd(text, "    ", "β / °", cell.Beta);
        Esd(text, "    ", "γ / °", cell.Gamma);
        Esd(text, "    ", "V / Å³", cell.Volume);
        Esd(text, "    ", "Density / g cm⁻³", cell.Density);
        if (cell.Atoms is { Count: > 0 })
        {
            Line(text, "    ", "Atoms: label type multiplicity Wyckoff x y z occupancy Uiso");
            foreach (ResultsAtom atom in cell.Atoms)
                Line(text, "      ", string.Join(" ", atom.DisplayLabel, atom.Type, atom.Multiplicity.ToString(CultureInfo.InvariantCulture),
                    atom.Wyckoff == '\0' ? "-" : atom.Wyckoff.ToString(), Esd(atom.X), Esd(atom.Y), Esd(atom.Z), Esd(atom.Occupation), Esd(atom.Uiso)));
        }
    }

    private static void Esd(StringBuilder text, string indent, string name, NumberESD value)
    {
        // A named value line is left out entirely when the value has none, whereas table cells
        // show "-".
        if (value.HasValue) Line(text, indent, name + ": " + Esd(value));
    }

    private static string Esd(NumberESD value) => value.HasValue ? value.NumberText ?? "-" : "-";

    private static string Number(double value, string format)
        => double.IsFinite(value) ? value.ToString(format, CultureInfo.InvariantCulture) : "-";

    /// <summary>
    /// Lines always end in CRLF whatever the platform, and Indent relies on this when it splits
    /// blocks.
    /// </summary>
    private static void Line(StringBuilder text, string indent, string line) => text.Append(indent).Append(line).Append("\r\n");

    private static string Indent(string block, string indent)
        => string.Concat(block.Split("\r\n", StringSplitOptions.RemoveEmptyEntries).Select(l => indent + l + "\r\n"));
}
