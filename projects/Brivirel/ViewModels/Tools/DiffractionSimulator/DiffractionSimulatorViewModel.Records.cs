using System;
using System.Collections.Generic;
using System.Numerics;
using Pelrenia.SearchMatch;
using Brivirel.Business.Crystals.Presets;
using Brivirel.ViewModels.Results.Structure;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// <summary>
/// Viewmodel of the Simulator tool (work-order §16). It owns the simulator-tool state (the
/// current section, the parameter model, the simulation checkbox) and builds the engine-backed
/// panel viewmodels over Application-owned engine state; the tool owns its navigation (§19C).
/// </summary>
public sealed partial class DiffractionSimulatorViewModel : ToolViewModelBase, ICrystalSceneInteraction
{
    /// <summary>
    /// Where the simulator's structure came from — one of the three first-class prototype sources
    /// (work-order §17C, slice 36). The datablock picker is bound straight to this value: the chosen
    /// preset is at once the identity the structure rebuilds from, the tree group's display name
    /// and the result-record provenance — the same preset behind a datablock, the work cell and
    /// the loaded experiment (§17C). An Equals-record so the picker's default list comparison
    /// picks the item that is already the set source.
    /// </summary>
    private sealed partial record SourceChoice
    {
        /// <summary>
        /// The empty source: no preset, an empty work-cell list and no third value. It is one
        /// shared instance, so record equality matches it against the picker's item.
        /// </summary>
        public static SourceChoice None { get; } = new(null, Array.Empty<SimulatorWorkCell>(), null);
    }

    /// <summary>
    /// A crystal structure being dragged to a new bond length (work-order §17C slice 32). The
    /// moving side is the subgroup that contained the dragged atom — or, with the Ctrl modifier,
    /// just the dragged atom — and the drag rigidly carries that whole group (the structure-tree
    /// "group" choice of the tree-drag slice (§17C), before the explicit/implicit bond
    /// distinction of its §17C refinement). The moving group slides along the on-screen axis
    /// joining the two atoms; it starts and ends carrying its whole subgroup, and covalent bonds
    /// the move breaks or remakes are continuously corrected to their ideal lengths
    /// (<see cref="ApplyGeometryDrag"/>).
    /// </summary>
    internal sealed record GeometryDrag(
        SimulatorTool Tool,
        global::Pelrenia.CIF.AtomRef Fixed,
        global::Pelrenia.CIF.AtomRef Moving,
        IReadOnlyList<global::Pelrenia.CIF.AtomRef> Group,
        CrystalCell Cell,
        Vector3 Normal,
        Vector3 Anchor,
        Vector3 Grab,
        Vector3 Axis,
        Vector3 Lever,
        double StartLength,
        string Notice);

    /// <summary>
    /// How two simulation settings choices describe the same crystal simulation — the
    /// microstructure constants the derivative path must rebuild, reference by reference
    /// (SimulationSettings holds them inline rather than sharing object identity, and the
    /// default record equality also weighed the preferred azimuth and distortion collections,
    /// exact-float Vector3 equality and the crystal size the derivative path never passes on).
    /// With a reference-identity comparer, refreshes rebuilt a row with equal but distinct
    /// constants and threw the memo away one by one.
    /// </summary>
    private sealed class MicrostructureComparer : System.Collections.Generic.IEqualityComparer<global::Pelrenia.SearchMatch.SimulationMicrostructure>
    {
        /// <summary>
        /// The comparer holds no state, so one shared instance serves every comparison.
        /// </summary>
        public static readonly MicrostructureComparer Instance = new();

        /// <summary>
        /// Two nulls are equal and a null never equals a non-null. Size, strain and faults are
        /// compared by value, and a March–Dollase setting matches only when both are absent or both
        /// have the same Tau and the same Uvw components in order. No other field of the
        /// microstructure takes part.
        /// </summary>
        public bool Equals(global::Pelrenia.SearchMatch.SimulationMicrostructure? x, global::Pelrenia.SearchMatch.SimulationMicrostructure? y)
            => x is null || y is null
               ? x is null && y is null
               : x.SizeA == y.SizeA && x.SizeEta == y.SizeEta
               && x.Strain == y.Strain && x.StrainEta == y.StrainEta
               && x.Faults == y.Faults
               && (x.MarchDollase is null ? y.MarchDollase is null
                   : y.MarchDollase is not null && x.MarchDollase.Tau == y.MarchDollase.Tau && x.MarchDollase.Uvw.AsSpan().SequenceEqual(y.MarchDollase.Uvw));

        /// <summary>
        /// Every instance hashes to 0, so any hash-keyed lookup with this comparer falls back to
        /// Equals on every entry; hash codes stay consistent with Equals even though only some
        /// fields are compared.
        /// </summary>
        public int GetHashCode(global::Pelrenia.SearchMatch.SimulationMicrostructure obj) => 0;
    }
}
