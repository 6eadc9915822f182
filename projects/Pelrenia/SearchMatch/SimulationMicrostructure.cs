using System;
using System.Collections.Generic;
using Pelrenia.CIF;

namespace Pelrenia.SearchMatch
{
    /// <summary>
    /// The analysis's microstructure axes, written as simulator profile lines
    /// (<c>VoigtianSize</c>/<c>VoigtianStrain</c>/<c>MarchDollase</c>/<c>Fault</c>).
    /// </summary>
    public sealed record SimulationMicrostructure(
        double? SizeA = null, double SizeEta = 0.5,
        double? Strain = null, double StrainEta = 0.5,
        SimulationPreferredOrientation MarchDollase = null,
        SimulationFaults Faults = null)
    {
        /// <summary>The fault-axis applicability caveat for a given phase: stacking faults
        /// (alpha, beta) are defined for fcc lattices only, so a phase that is not fcc gets
        /// <see cref="FaultsNotice"/> and the axis is left out of <see cref="ProfileLines"/>.
        /// <c>null</c> means the axis is applicable.</summary>
        public static string Applicability(StructureModel model)
        {
            // Deterministic fcc check: cubic (195-230) and F-centred.
            var group = Crystallography.Symbols.SpaceGroups[model.SpaceGroupIndex];
            // ITC numbers 195 to 230 are the cubic space groups; a leading 'F' in the short
            // Hermann-Mauguin symbol marks face centring. Leading blanks are trimmed so a padded
            // symbol still matches.
            var isCubicFCentered = group.ITCNumber >= 195 && group.ITCNumber <= 230
                                   && group.ShortHM.TrimStart().StartsWith('F');
            // A null result is what lets ProfileLines emit the Fault line, so returning any text
            // here drops the axis.
            return isCubicFCentered ? null : FaultsNotice;
        }

        // Values are formatted with the invariant culture.
        public IReadOnlyList<string> ProfileLines(StructureModel model)
        {
            // Each axis is optional and is emitted only when set, so an empty microstructure
            // yields an empty list rather than null.
            var lines = new List<string>();
            // The R format keeps enough digits to round-trip the double, so the simulator reads
            // back the exact value.
            if (SizeA is { } size) lines.Add(FormattableString.Invariant($"VoigtianSize {size:R} {SizeEta:R}"));
            if (Strain is { } strain) lines.Add(FormattableString.Invariant($"VoigtianStrain {strain:R} {StrainEta:R}"));
            // Uvw is indexed 0 to 2, so it needs at least three entries or this throws; the
            // trailing 1 is written as a fixed field.
            if (MarchDollase is { } march)
                lines.Add(FormattableString.Invariant(
                    $"MarchDollase [{march.Uvw[0]} {march.Uvw[1]} {march.Uvw[2]}] {march.Tau:R} 1"));
            // Faults given for a non-fcc phase are dropped here without error; callers surface
            // FaultsNotice from Applicability instead.
            if (Faults is { } faults && Applicability(model) is null)
                lines.Add(FormattableString.Invariant($"Fault {faults.Alpha:R} {faults.Beta:R}"));
            return lines;
        }

        /// <summary>
        /// Applicability returns this same instance, so callers may compare against it to detect
        /// the fcc caveat.
        /// </summary>
        internal const string FaultsNotice = "Stacking faults (alpha, beta) apply to fcc lattices only.";
    }

    /// <summary>A preferred-orientation profile, for <see cref="SimulationMicrostructure"/>.</summary>
    public sealed record SimulationPreferredOrientation(int[] Uvw, double Tau);

    /// <summary>Intrinsic stacking faults in an fcc lattice, for
    /// <see cref="SimulationMicrostructure"/>.</summary>
    public sealed record SimulationFaults(double Alpha, double Beta);

    /// <summary>Simulation-sample noise: the maximum counts and the random seed.</summary>
    public sealed record SimulationNoise(double MaxCounts, int Seed);
}
