/*
 * Turns refinement results into display objects. MicrostructureResultsToShow recursively mirrors a
 * ResultsReflection tree and reads each value live from the wrapped reflection. PhaseSummaryToShow
 * formats one ResultsPhase into fixed strings once, in its constructor, using ResultsNumberText.
 * The snapshot classes are plain property bags for System.Text.Json, with runtime-only members
 * marked JsonIgnore.
 */
using BaseLibrary.Numbers;
using Pelrenia.Results;
using System;
using System.Collections.Generic;
using System.Linq;
#pragma warning disable CA1416

namespace Brivirel.Models.Results
{
    /// <summary>Display wrapper for the microstructure results of one reflection.</summary>
    public class MicrostructureResultsToShow
    {
        /// <summary>
        /// Every forwarding property reads this reflection on each access, so the wrapper always
        /// shows the reflection's current values.
        /// </summary>
        ResultsReflection result;

        /// <summary>Number of reflections pooled for the microstructure.</summary>
        public int Count => result.Count;

        /// <summary>Miller index H.</summary>
        public int? H => result.H;

        /// <summary>Miller index K.</summary>
        public int? K => result.K;

        /// <summary>Miller index L.</summary>
        public int? L => result.L;

        /// <summary>Diffraction angle 2θ.</summary>
        public NumberESD TwoTheta => result.TwoTheta;

        /// <summary>Domain size.</summary>
        public NumberESD Size => result.Size;

        /// <summary>Apparent domain size.</summary>
        public NumberESD ApparentSize => result.ApparentSize;

        /// <summary>RMS strain.</summary>
        public NumberESD StrainRMS => result.StrainRMS;

        /// <summary>Maximum strain.</summary>
        public NumberESD StrainMax => result.StrainMax;

        /// <summary>Nested microstructures, null when there are none.</summary>
        public IReadOnlyList<MicrostructureResultsToShow> SubMicrostructures { get; }

        public MicrostructureResultsToShow(ResultsReflection result)
        {
            this.result = result;
            // SubMicrostructures stays null, not an empty list, when SubReflections is null or
            // empty. The recursion wraps the whole sub-reflection tree eagerly at construction.
            if (result.SubReflections != null && result.SubReflections.Count > 0)
            {
                SubMicrostructures = result.SubReflections
                    .Select(x => new MicrostructureResultsToShow(x))
                    .ToList();
            }
        }
    }

    /// <summary>
    /// Display-ready strings summarizing one refined phase.
    /// </summary>
    public class PhaseSummaryToShow
    {
        /// <summary>
        /// All text is computed here once, so later changes to the phase are not reflected. Phase
        /// must be non-null because its members are read without a null check.
        /// </summary>
        public PhaseSummaryToShow(
            string experimental,
            ResultsPhase phase,
            bool hasEsdCorrection,
            string severity)
        {
            // A null experimental name becomes an empty string, so bindings never see null.
            Experimental = experimental ?? string.Empty;
            Value = phase;
            Phase = phase.Label ?? string.Empty;
            AmountText = Text(phase.Percentage);
            // The corrected amount appears only when three things hold: correction was requested,
            // the percentage has a value, and ResultsNumberText reports a corrected ESD. It is
            // then formatted with two decimals; otherwise it is empty.
            AmountCorrectedText = hasEsdCorrection && phase.Percentage.HasValue
                && ResultsNumberText.HasCorrectedEsd(phase.Percentage)
                ? ResultsNumberText.WithEsd(
                    phase.Percentage.Value, phase.Percentage.ESDCorrected, "F2")
                : string.Empty;

            RBraggText = ResultsNumberText.Finite(phase.RBragg, "F4");
            RFText = ResultsNumberText.Finite(phase.RF, "F4");

            // A missing cell passes NaN to Finite rather than null, so a missing cell and a NaN
            // index take the same path.
            GiiText = ResultsNumberText.Finite(phase.Cell?.GlobalInstabilityIndex ?? double.NaN, "F3");
            GiiCorrectedText = ResultsNumberText.Thermal(phase.Cell?.Thermal?.GiiCorrected);

            // Per reflection, Size is preferred and ApparentSize is used only when Size is
            // unusable. Strain below does the same with StrainRMS and StrainMax.
            SizeText = RangeText(
                phase.Reflections, r => r.Size, r => r.ApparentSize);

            StrainText = RangeText(
                phase.Reflections, r => r.StrainRMS, r => r.StrainMax);

            AText = Text(phase.Cell?.A);
            BText = Text(phase.Cell?.B);
            CText = Text(phase.Cell?.C);
            AlphaText = Text(phase.Cell?.Alpha);
            BetaText = Text(phase.Cell?.Beta);
            GammaText = Text(phase.Cell?.Gamma);
            VolumeText = Text(phase.Cell?.Volume);

            // The comparison is exact and case-sensitive: "error" maps to "!", "warning" to "?",
            // and anything else, null included, to empty. Level later maps this glyph back to a
            // SeverityLevel.
            Flag = severity == "error" ? "!" : severity == "warning" ? "?" : string.Empty;
        }

        /// <summary>
        /// Forwards experimental, phase, hasEsdCorrection and severity to the constructor above.
        /// </summary>
        public PhaseSummaryToShow(
            string experimental,
            ResultsPhase phase,
            double esdFactor,
            bool hasEsdCorrection,
            string severity)
            : this(experimental, phase, hasEsdCorrection, severity)
        {
        }

        /// <summary>Original phase result.</summary>
        public ResultsPhase Value { get; }
        public string Experimental { get; }
        public string Phase { get; }
        public string AmountText { get; }
        public string AmountCorrectedText { get; }
        public string RBraggText { get; }
        public string RFText { get; }
        public string GiiText { get; }
        public string GiiCorrectedText { get; }
        public string SizeText { get; }
        public string StrainText { get; }
        public string AText { get; }
        public string BText { get; }
        public string CText { get; }
        public string AlphaText { get; }
        public string BetaText { get; }
        public string GammaText { get; }
        public string VolumeText { get; }
        public string Flag { get; }

        /// <summary>The row's severity derived from its flag glyph.</summary>
        public SeverityLevel Level => SeverityLevels.FromGlyph(Flag);

        /// <summary>
        /// Returns empty both when the nullable is null, as with a missing cell, and when the
        /// NumberESD itself has no value. A null ToString result also becomes empty.
        /// </summary>
        private static string Text(NumberESD? number)
            => number.HasValue && number.Value.HasValue
                ? number.Value.ToString() ?? string.Empty
                : string.Empty;

        /// <summary>
        /// Used as a relative tolerance in RangeText, scaled by max(1, |max|). Below magnitude 1 it
        /// acts as an absolute tolerance of 1e-9.
        /// </summary>
        public const double SameValueTolerance = 1e-9;

        /// <summary>Min to max label over the main (or fallback) value of the
        ///  reflections; a single value when the range is degenerate.</summary>
        public static string RangeText(
            IEnumerable<ResultsReflection> reflections,
            Func<ResultsReflection, NumberESD> main,
            Func<ResultsReflection, NumberESD> fallback)
        {
            // Starting at the infinities lets the first usable value set both bounds. If no value
            // qualifies, min stays +∞.
            var min = double.PositiveInfinity;
            var max = double.NegativeInfinity;

            // A null sequence is treated as empty, and null entries are skipped.
            foreach (var reflection in reflections ?? Array.Empty<ResultsReflection>())
            {
                if (reflection is null)
                {
                    continue;
                }

                // The fallback is consulted when the main value is missing, non-finite or zero.
                // NaN results when both fail, and the next check then skips the reflection.
                var value = Usable(main(reflection)) ?? Usable(fallback(reflection)) ?? double.NaN;

                if (!double.IsFinite(value))
                {
                    continue;
                }

                min = Math.Min(min, value);
                max = Math.Max(max, value);
            }

            // No reflection gave a usable value, so the label is empty.
            if (!double.IsFinite(min))
            {
                return string.Empty;
            }

            // Example: min 10 and max 10.000000001 differ by 1e-9, which is at most 1e-9 × 10, so
            // a single value is shown instead of a range.
            if (max - min <= SameValueTolerance * Math.Max(1d, Math.Abs(max)))
            {
                return ResultsNumberText.Finite(min, "G4");
            }

            // Otherwise the minimum and maximum are joined by " to ", both in G4 format.
            return ResultsNumberText.Finite(min, "G4") + " to "
                + ResultsNumberText.Finite(max, "G4");
        }

        /// <summary>
        /// Zero counts as unusable, so a zero size or strain falls through to the fallback
        /// accessor.
        /// </summary>
        private static double? Usable(NumberESD number)
            => !number.HasValue || !double.IsFinite(number.Value) || number.Value == 0
                ? (double?)null
                : number.Value;
    }

    /// <summary>Saved snapshot of a refinement's statistics and phases.</summary>
    public sealed class RefinementModelSnapshot
    {
        public string Name { get; set; } = string.Empty;
        public string WorkTitle { get; set; } = string.Empty;
        public string WorkFolder { get; set; } = string.Empty;
        public DateTime SavedAtUtc { get; set; }
        /// <summary>
        /// NaN defaults distinguish a statistic that was never set from a genuine zero.
        /// </summary>
        public double Rwp { get; set; } = double.NaN;
        public double Chi2 { get; set; } = double.NaN;
        public double RExp { get; set; } = double.NaN;
        public double Gof { get; set; } = double.NaN;
        public double Chi2Pattern { get; set; } = double.NaN;
        public double SerialRho { get; set; } = double.NaN;
        public int RestraintCount { get; set; }
        public int ParameterCount { get; set; }
        public int Points { get; set; }
        public int Reflections { get; set; }
        public string DataFingerprint { get; set; } = string.Empty;
        public List<RefinementModelPhase> Phases { get; set; } = new();

        /// <summary>
        /// FilePath, IsCurrent and DisplayName are runtime-only and are not written to or read from
        /// the saved JSON.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public string FilePath { get; set; }
        [System.Text.Json.Serialization.JsonIgnore]
        public bool IsCurrent { get; set; }
        /// <summary>
        /// Example: with WorkTitle "Run A", Name "fit1" and IsCurrent false, this gives "Run A:
        /// fit1". A current snapshot, or one with a blank title, shows just the Name.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public string DisplayName => IsCurrent || string.IsNullOrWhiteSpace(WorkTitle)
            ? Name
            : $"{WorkTitle}: {Name}";
    }

    /// <summary>
    /// Per-phase part of a snapshot, with NaN marking R values that were not recorded.
    /// </summary>
    public sealed class RefinementModelPhase
    {
        public string Label { get; set; } = string.Empty;
        public double RBragg { get; set; } = double.NaN;
        public double RF { get; set; } = double.NaN;
        public List<RefinementModelSite> Sites { get; set; } = new();
        public List<SizeDistributionRecord> SizeDistributions { get; set; } = new();
    }

    /// <summary>
    /// One site's stored bond-valence data; its numeric fields default to NaN when unset.
    /// </summary>
    public sealed class RefinementModelSite
    {
        public string Site { get; set; } = string.Empty;
        public string Ion { get; set; } = string.Empty;
        public double Nox { get; set; } = double.NaN;
        public double BondValenceSum { get; set; } = double.NaN;
        public double Deviation { get; set; } = double.NaN;
    }
}
