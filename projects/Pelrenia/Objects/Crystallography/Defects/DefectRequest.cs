using System.Collections.Generic;

namespace Pelrenia.Objects.Crystallography.Defects;

/// <summary>Unit cells of a block along a, b and c.</summary>
public sealed record DefectCellCounts(int A, int B, int C);

/// <summary>
/// What block to build: the defect, the size of the block and the defect's own parameters.
/// Positions are in the block's own frame, in ångström.
/// </summary>
public sealed record DefectRequest(DefectKind Kind)
{
    /// <summary>Half the side of the cube block, in unit cells, when <see cref="Cells"/> is not given.</summary>
    public int BlockCells { get; init; } = 3;

    /// <summary>Unit cells of the block along each axis, or null for the cube of <see cref="BlockCells"/>.</summary>
    public DefectCellCounts? Cells { get; init; }

    /// <summary>Poisson's ratio of the isotropic displacement fields.</summary>
    public double Poisson { get; init; } = 0.3;

    /// <summary>The solute radius over the host radius, or null for the kind's default.</summary>
    public double? RadiusRatio { get; init; }

    public string? SubstitutionalElement { get; init; }

    public string? InterstitialElement { get; init; }

    /// <summary>The radius of the interstitial atom, or null for <see cref="CrystalDefectGenerator.InterstitialRadii"/>.</summary>
    public double? InterstitialRadius { get; init; }

    /// <summary>The void kind the interstitial sits in: octahedral, tetrahedral or cubic.</summary>
    public string? VoidKind { get; init; }

    /// <summary>Whether the neighbours of a vacancy relax toward it.</summary>
    public bool RelaxVacancy { get; init; }

    /// <summary>Whether the neighbours of a point defect are displaced at all.</summary>
    public bool RelaxNeighbours { get; init; } = true;

    /// <summary>The site a point defect is put on, or null for the centre.</summary>
    public DefectVector? Site { get; init; }

    /// <summary>The void an interstitial is put in, or null for the one nearest the centre.</summary>
    public DefectVector? VoidSite { get; init; }

    /// <summary>Where a dislocation line crosses the glide plane, or null for the centre.</summary>
    public DefectVector? CorePosition { get; init; }

    /// <summary>Whether the core moves to the nearest channel between atom columns.</summary>
    public bool SnapCore { get; init; } = true;

    /// <summary>The radius of the core region in nearest-neighbour distances, or null for one.</summary>
    public double? CoreRadiusFactor { get; init; }

    /// <summary>Half the side of the Burgers circuit, in lattice steps.</summary>
    public int CircuitHalfSize { get; init; } = 3;

    /// <summary>Several defects in one block, or null for this one alone.</summary>
    public IReadOnlyList<DefectRequest>? Defects { get; init; }

    /// <summary>The index in <see cref="Defects"/> of the defect the block is sized for.</summary>
    public int PrimaryDefect { get; init; }
}

/// <summary>What animation to build: the mechanism, the block it plays in and its own parameters.</summary>
public sealed record DefectAnimationRequest(DefectAnimationKind Model, DefectRequest Request)
{
    public int Frames { get; init; } = 48;

    /// <summary>The most atoms times frames the animation may hold; fewer frames are built above it.</summary>
    public long MaxAtomFrames { get; init; } = 1_000_000;

    public AnnihilationCase Case { get; init; }

    /// <summary>Stacking fault energy, mJ/m².</summary>
    public double StackingFaultEnergy { get; init; } = 45;

    /// <summary>Shear modulus, GPa.</summary>
    public double ShearModulus { get; init; } = 48;

    /// <summary>The lattice parameter of the chosen material, Å, or null for the cell's own.</summary>
    public double? MaterialLattice { get; init; }

    public int Jumps { get; init; } = 6;

    public int Seed { get; init; } = 1;

    public double BoundaryAngleDegrees { get; init; } = 10;

    public int Dislocations { get; init; } = 5;

    public DissociationStage Stage { get; init; }

    public int TwinLayers { get; init; } = 3;

    /// <summary>Whether the block's faces are free, so a line that leaves the block leaves a step.</summary>
    public bool FreeSurfaces { get; init; } = true;

    /// <summary>Whether a moving line stops only in the channels between atom columns.</summary>
    public bool PeierlsValleys { get; init; } = true;
}
