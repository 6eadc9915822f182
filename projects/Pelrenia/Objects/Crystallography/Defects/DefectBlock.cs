using System;
using System.Collections.Generic;

namespace Pelrenia.Objects.Crystallography.Defects;

/// <summary>
/// One atom of a block: where it sits in the perfect crystal and how the defect moved it. The
/// plastic part is the slip a line leaves behind (a lattice vector, or a layer shift); the rest
/// is elastic.
/// </summary>
public sealed record DefectAtom(
    string Element,
    DefectAtomClass Class,
    DefectVector Reference,
    DefectVector ElasticDisplacement,
    DefectVector PlasticDisplacement)
{
    public DefectVector Displacement => ElasticDisplacement + PlasticDisplacement;

    public DefectVector Position => Reference + Displacement;

    /// <summary>The local volume change tr ε at the atom, NaN where it cannot be worked out.</summary>
    public double Dilatation { get; init; } = double.NaN;
}

/// <summary>One defect of a block that holds several, with the atoms it put in or moved most.</summary>
public sealed record DefectMember(DefectKind Kind, DefectVector Center, IReadOnlyList<int> Atoms);

/// <summary>An empty void of the crystal that an interstitial can be put in.</summary>
public sealed record DefectVoidSite(string Kind, DefectVector Position);

/// <summary>A line, polygon, arrow, text or marker the block asks to be drawn, named by its role.</summary>
public sealed record DefectAnnotation(DefectAnnotationKind Kind, IReadOnlyList<DefectVector> Points, string Role, string? Text = null);

/// <summary>One step of a Burgers circuit: the atom it reaches and the same step in the perfect crystal.</summary>
public sealed record BurgersStep(int Atom, DefectVector Perfect);

/// <summary>
/// A Burgers circuit that closes around the line in the deformed crystal; the same steps in the
/// perfect crystal fail to close by <see cref="ClosureFailure"/> (F→S).
/// </summary>
public sealed record BurgersCircuit(IReadOnlyList<BurgersStep> Steps, DefectVector ClosureFailure, DefectVector LineDirection)
{
    public string Convention { get; init; } = "FS/RH";
}

/// <summary>The box a block fills, centred on its origin, as half-widths along its own axes.</summary>
public sealed record DefectDomain(DefectVector Half)
{
    public bool Contains(DefectVector p) =>
        System.Math.Abs(p.X) <= Half.X + 1e-6 && System.Math.Abs(p.Y) <= Half.Y + 1e-6 && System.Math.Abs(p.Z) <= Half.Z + 1e-6;
}

/// <summary>An atom or a void of a unit cell, at fractional coordinates.</summary>
public sealed record DefectCellSite(string Element, DefectVector Fractional)
{
    /// <summary>The free radius of a void, Å, NaN where it is not known.</summary>
    public double Radius { get; init; } = double.NaN;
}

/// <summary>The unit cell a block is built from: lattice parameters (Å, degrees), every atom of the cell and its voids.</summary>
public sealed record DefectCrystalCell(double A, double B, double C, double Alpha, double Beta, double Gamma)
{
    public IReadOnlyList<DefectCellSite> Sites { get; init; } = [];

    public IReadOnlyList<DefectCellSite> Voids { get; init; } = [];
}

/// <summary>
/// A finite block of crystal with defects, in the block's own frame: x along the glide direction
/// (or the first cell axis), y normal to the glide or fault plane, z along the line.
/// </summary>
public sealed class DefectBlock
{
    public IReadOnlyList<DefectAtom> Atoms { get; init; } = [];

    /// <summary>The nearest-neighbour bonds of the displaced atoms.</summary>
    public IReadOnlyList<(int, int)> Bonds { get; init; } = [];

    /// <summary>The nearest-neighbour bonds of the perfect crystal.</summary>
    public IReadOnlyList<(int, int)> ReferenceBonds { get; init; } = [];

    /// <summary>Bonds across an antiphase boundary between atoms that are never neighbours in the ordered crystal.</summary>
    public IReadOnlyList<(int, int)> WrongBonds { get; init; } = [];

    /// <summary>The Burgers vector in the block frame, null without a line.</summary>
    public DefectVector? Burgers { get; init; }

    /// <summary>The Burgers vector in lattice terms, such as a/2[1-10].</summary>
    public string? BurgersText { get; init; }

    /// <summary>The defect's centre: the site, the void or where the line crosses the glide plane.</summary>
    public DefectVector Core { get; init; }

    public BurgersCircuit? Circuit { get; init; }

    public DefectDomain? Domain { get; init; }

    public DefectCrystalCell? Cell { get; init; }

    /// <summary>The setting of the cell's Cartesian basis.</summary>
    public byte LatticeCode { get; init; }

    /// <summary>The block's x, y and z axes as Cartesian directions of the cell.</summary>
    public IReadOnlyList<DefectVector> Frame { get; init; } = [new(1, 0, 0), new(0, 1, 0), new(0, 0, 1)];

    /// <summary>Where the block's origin sits in the cell's Cartesian frame.</summary>
    public DefectVector Origin { get; init; }

    public IReadOnlyList<DefectMember> Members { get; init; } = [];

    public IReadOnlyList<DefectVoidSite> VoidSites { get; init; } = [];

    public double NearestNeighborDistance { get; init; }

    /// <summary>Whether the atoms are displaced at all; null leaves the answer to the kind of block.</summary>
    public bool? DisplacementField { get; init; }

    /// <summary>The stacking letters of the close-packed layers, bottom to top, for a planar fault.</summary>
    public IReadOnlyList<string> Layers { get; init; } = [];

    /// <summary>The antiphase fault vector R in lattice terms.</summary>
    public string? FaultVectorText { get; init; }

    /// <summary>The sign and size of a point defect's volume change, in Å³.</summary>
    public double RelaxationVolume { get; init; }

    public IReadOnlyList<DefectAnnotation> Annotations { get; init; } = [];

    /// <summary>
    /// A block position in the frame of member <paramref name="member"/>. The members of a block
    /// share its frame, so the position is the same.
    /// </summary>
    public DefectVector ToMember(int member, DefectVector position)
    {
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual((uint)member, (uint)Members.Count, nameof(member));
        return position;
    }
}

/// <summary>An animated mechanism: one block per frame, a caption per frame and what the engine noticed.</summary>
public sealed record DefectAnimation(IReadOnlyList<DefectBlock> Frames, IReadOnlyList<string> StepTexts, IReadOnlyList<string> Diagnostics);
