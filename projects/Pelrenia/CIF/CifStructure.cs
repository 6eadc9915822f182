using System.Collections.Generic;
using Pelrenia.Math;
using Pelrenia.Math.Nodes;
using Pelrenia.Objects.Crystallography;
using Pelrenia.Results;

namespace Pelrenia.CIF;

/// <summary>
/// Reference to the atom or site actually stored in the structure.
/// Ta/Tb/Tc are the lattice translation indices.
/// </summary>
public readonly record struct AtomRef(int Site, int Image, int Ta, int Tb, int Tc)
{
    /// <summary>
    /// Returns a copy with only the translation indices offset; Site and Image stay as they are.
    /// Shifting by (1, 0, -2) from (0, 0, 0) gives (1, 0, -2).
    /// </summary>
    public AtomRef Shift(int da, int db, int dc) => this with
    {
        Ta = Ta + da,
        Tb = Tb + db,
        Tc = Tc + dc
    };
}

public sealed record StructureBond(AtomRef A, AtomRef B, double Length);

public sealed record StructureFragment(
    IReadOnlyList<AtomRef> Atoms,
    FragmentClosure Closure);

public sealed record StructureRigidMember(
    int Site,
    string Symmetry);

/// <summary>
/// Rotation, Shift and Distortion are plain arrays, so record equality compares them by reference,
/// not by contents. ReferenceCell is null when no reference cell is given.
/// </summary>
public sealed record StructureRigidBody(
    string Name,
    int OriginSite,
    IReadOnlyList<StructureRigidMember> Members,
    double[] Rotation,
    double[] Shift,
    double[] Distortion,
    double[]? ReferenceCell = null);
