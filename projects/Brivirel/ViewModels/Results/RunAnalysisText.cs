namespace Brivirel.ViewModels.Results
{
    using System;
    using System.Linq;
    using System.Text.Json;
    using Brivirel.Models.Results;
    using global::Pelrenia.Analysis;
    using global::Pelrenia.Runs;

    /// <summary>
    /// Turns a run's <see cref="RunAnalysis"/> into the text shown in the
    /// run-detail analysis tab.
    ///
    /// <para>
    /// Iterates <see cref="RunAnalysis.Findings"/> — the run-level
    /// <see cref="PlausibilityFinding"/>s.
    /// </para>
    /// </summary>
    internal static class RunAnalysisText
    {
        /// <summary>
        /// The text of the run-detail analysis tab: the statistics, the esd
        /// reading, every run-level finding with its threshold and what to do, and
        /// — when a comparison is given — the model comparison with its caveat.
        /// </summary>
        internal static string Build(
            RunAnalysis analysis,
            ModelComparison comparison,
            RefinementModelSnapshot simple,
            RefinementModelSnapshot complex,
            bool engineWritesEsdCorrection = false,
            bool engineWritesSerialCorrelation = false)
        {
            var builder = new System.Text.StringBuilder();
            builder.AppendLine("Analysis (Brivirel)");

            // With no analysis the tab still carries its heading plus one line, never an empty
            // string.
            if (analysis is null)
            {
                builder.AppendLine("Not available for this run.");
                return builder.ToString();
            }

            // A non-finite GoF (NaN or infinity) is left out entirely rather than printed.
            if (double.IsFinite(analysis.Gof))
            {
                builder.AppendLine(Invariant($"GoF (√χ²): {analysis.Gof:F4}"));
            }

            if (analysis.Diverged)
            {
                builder.AppendLine(
                    "The refinement DIVERGED: the numbers are from the starting point, not from a fit.");
            }

            // The serial-correlation reading, unless the engine writes its own.
            if (analysis.EsdCorrection is { } correction && !engineWritesSerialCorrelation)
            {
                builder.AppendLine(Invariant(
                    $"Durbin-Watson (first Experimental, informative, not applied to esd): {correction.DurbinWatson:F3}; rho: {correction.Rho:F3}; AR(1) factor: {correction.Factor:F2}"));
            }

            // Likewise the esd reading is left out when the engine writes its own correction.
            if (!engineWritesEsdCorrection)
            {
                builder.AppendLine(analysis.EsdReading);
            }

            // Every finding is listed with its value, threshold and hint.
            builder.AppendLine(Invariant($"Plausibility findings: {analysis.Findings.Count}"));
            foreach (var finding in analysis.Findings)
            {
                var item = PlausibilityItem.From(finding);
                // Each part appears only when its text is non-empty, and the comma only when both
                // do. A value of "1.2" with threshold "1.0" gives "value 1.2, threshold 1.0"; with
                // neither, no brackets are added.
                var values = (item.ValueText.Length > 0 ? "value " + item.ValueText : string.Empty)
                           + (item.ValueText.Length > 0 && item.ThresholdText.Length > 0 ? ", " : string.Empty)
                           + (item.ThresholdText.Length > 0 ? "threshold " + item.ThresholdText : string.Empty);
                builder.AppendLine(
                    Invariant($"\t[{finding.Severity}] {finding.Code} {finding.Subject}: {finding.Message}")
                    + (values.Length > 0 ? " (" + values + ")" : string.Empty));
                if (!string.IsNullOrWhiteSpace(finding.Hint))
                {
                    builder.AppendLine("\t\tWhat to do: " + finding.Hint);
                }
            }

            // The comparison with the simpler model: the significance test, or
            // the reason it was refused.
            if (comparison is not null)
            {
                builder.AppendLine();
                // The null-conditional access means a missing snapshot prints as empty quotes
                // instead of throwing.
                builder.AppendLine(Invariant($"Model comparison: \"{simple?.DisplayName}\" against \"{complex?.DisplayName}\""));
                // A refusal replaces the whole test output; the caveat below is still appended
                // either way.
                if (comparison.Refusal is { } refusal)
                {
                    builder.AppendLine("Refused: " + refusal);
                }
                else
                {
                    builder.AppendLine(Invariant($"R ratio: {comparison.RRatio:F4}; critical: {comparison.RCritical:F4}; p: {comparison.PValue:G3}; alpha: {comparison.Alpha:F2}"));
                    // ObservationsUsed is printed with F0, so a fractional count is rounded in the
                    // text.
                    builder.AppendLine(Invariant($"Observations used: {comparison.ObservationsUsed:F0} ({comparison.Observations.ToString().ToLowerInvariant()}); added parameters: {comparison.AddedParameters}"));
                    builder.AppendLine(comparison.ComplexIsBetter
                        ? "The model with more parameters is better at this significance."
                        : "The extra parameters are not justified at this significance.");
                }

                builder.AppendLine(comparison.Caveat);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Every interpolated number goes through the invariant culture, so the tab always shows a
        /// dot as the decimal separator, whatever the user's locale.
        /// </summary>
        private static string Invariant(FormattableString text) => FormattableString.Invariant(text);

    }
}
