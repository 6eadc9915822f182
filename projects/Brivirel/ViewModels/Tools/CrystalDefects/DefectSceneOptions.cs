using Brivirel.ViewModels.Library;
using ReactiveUI;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

/// <summary>Display options for the crystal defect structure.</summary>
public sealed record DefectSceneOptions
{
    /// <summary>Relative displacement exaggeration factor.</summary>
    public double Exaggeration { get; init; } = 1;

    /// <summary>Whether to draw the half-space sweep zone highlight.</summary>
    public bool Highlight { get; init; } = true;

    /// <summary>Only show atoms near the dislocation line.</summary>
    public bool ShowOnlyNear { get; init; }

    /// <summary>Distance threshold for "show only near" (Angstroms).</summary>
    public double NearDistance { get; init; } = 2.5;

    /// <summary>Only show atoms on one side of a glide plane.</summary>
    public bool ShowOnePlane { get; init; }

    /// <summary>Offset of the single-plane cutoff from the default position.</summary>
    public int PlaneOffset { get; init; }

    /// <summary>Color coding mode for relaxed atoms.</summary>
    public DefectColorMode ColorMode { get; init; }

    /// <summary>Strain tensor component for max-strain coloring.</summary>
    public DefectStrainComponent StrainComponent { get; init; } = DefectStrainComponent.XY;

    /// <summary>Whether to show the burgers circuit overlay.</summary>
    public bool ShowCircuit { get; init; } = true;

    /// <summary>Index of the circuit step to begin from.</summary>
    public int? CircuitStep { get; init; }

    /// <summary>Whether to show the closure failure vector.</summary>
    public bool ShowClosureFailure { get; init; }

    /// <summary>Whether to show distortion arrows.</summary>
    public bool ShowDistortionArrows { get; init; }

    /// <summary>What the distortion arrows decompose.</summary>
    public DefectBondArrows BondArrows { get; init; }

    /// <summary>Which part of the solution the atoms are drawn at.</summary>
    public DefectDisplacementPart DisplacementPart { get; init; }

    /// <summary>Whether to mark the void sites of an opened circuit.</summary>
    public bool ShowVoidSites { get; init; }

    /// <summary>
    /// Holds the display box fixed while exaggerating instead of framing each step's own extent.
    /// </summary>
    public bool StableBox { get; init; }

    /// <summary>Index of the member whose displacement is shown.</summary>
    public int SelectedMember { get; init; }

    /// <summary>Slip-plane offset for one-plane tracking.</summary>
    internal double? NearGlidePlaneY { get; init; }

    /// <summary>Second slip-plane offset.</summary>
    internal double? NearGlidePlaneTopY { get; init; }
}
