using Pelrenia.Objects.Crystallography.Defects;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

/// <summary>Source-generated JSON metadata for the persisted defect state.</summary>
[JsonSerializable(typeof(CrystalDefectsState))]
[JsonSourceGenerationOptions(
    WriteIndented = true,
    UseStringEnumConverter = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
)]
internal sealed partial class CrystalDefectsStateJsonContext : JsonSerializerContext { }

/// <summary>Persisted point-defect calculator state.</summary>
public record CrystalDefectsState {
    /// <summary>State version for migrations.</summary>
    public int? Version { get; init; }

    /// <summary>Defect entries of the working table.</summary>
    public List<CrystalDefectsEntryState> Defects { get; init; }

    /// <summary>Selected defect index in the table.</summary>
    public int? SelectedDefectIndex { get; init; }

    /// <summary>Defect preset.</summary>
    public DefectKind? Kind { get; init; }

    /// <summary>Displacement-field mechanism of the geometry preview.</summary>
    public DefectAnimationKind? Mechanism { get; init; }

    /// <summary>Precomputed dynamics frame count.</summary>
    public int? AnimationFrames { get; init; }

    /// <summary>Shadow-lattice annihilation treatment.</summary>
    public AnnihilationCase? AnnihilationCase { get; init; }

    /// <summary>Fault metal name.</summary>
    public string FaultMetal { get; init; }

    /// <summary>Stacking-fault energy per area.</summary>
    public double? StackingFaultEnergy { get; init; }

    /// <summary>Shear modulus.</summary>
    public double? ShearModulus { get; init; }

    /// <summary>Dissociation stage.</summary>
    public DissociationStage? DissociationStage { get; init; }

    /// <summary>Twin-column atomic layers.</summary>
    public int? TwinLayers { get; init; }

    /// <summary>Vacancy-migration path jumps.</summary>
    public int? MigrationJumps { get; init; }

    /// <summary>Vacancy-migration distortion seed.</summary>
    public int? MigrationSeed { get; init; }

    /// <summary>Grain-boundary misorientation angle.</summary>
    public double? BoundaryAngle { get; init; }

    /// <summary>Grain-boundary dislocation count.</summary>
    public int? BoundaryDislocations { get; init; }

    /// <summary>Grain-boundary core seed.</summary>
    public int? BoundarySeed { get; init; }

    /// <summary>Whether the comparison perfect lattice is built.</summary>
    public bool? Comparison { get; init; }

    /// <summary>Editable cells text.</summary>
    public string CellText { get; init; }

    /// <summary>Working preset key for dirty-state comparison.</summary>
    public string PresetKey { get; init; }

    /// <summary>Working-text dirty flag.</summary>
    public bool? IsEdited { get; init; }

    /// <summary>Grid atom half-size.</summary>
    public int? BlockCells { get; init; }

    /// <summary>Entered grid atoms.</summary>
    public CrystalDefectsCellsState Cells { get; init; }

    /// <summary>Poisson ratio.</summary>
    public double? Poisson { get; init; }

    /// <summary>Impurity/host radius ratio.</summary>
    public double? RadiusRatio { get; init; }

    /// <summary>Substitutional element symbol.</summary>
    public string SubstitutionalElement { get; init; }

    /// <summary>Interstitial element symbol.</summary>
    public string InterstitialElement { get; init; }

    /// <summary>Void kind name.</summary>
    public string VoidKind { get; init; }

    /// <summary>Relax the vacancy.</summary>
    public bool? RelaxVacancy { get; init; }

    /// <summary>Manual site position.</summary>
    public double[] SitePosition { get; init; }

    /// <summary>Manual void site position.</summary>
    public double[] VoidSitePosition { get; init; }

    /// <summary>Manual core position.</summary>
    public double[] CorePosition { get; init; }

    /// <summary>Snap the core to a node.</summary>
    public bool? SnapCore { get; init; }

    /// <summary>Core-radius factor.</summary>
    public double? CoreRadiusFactor { get; init; }

    /// <summary>Circuit half-size.</summary>
    public int? CircuitHalfSize { get; init; }

    /// <summary>Distortion exaggeration.</summary>
    public double? Exaggeration { get; init; }

    /// <summary>Whether to highlight displaced atoms.</summary>
    public bool? Highlight { get; init; }

    /// <summary>Whether to show only atoms near the defect.</summary>
    public bool? ShowOnlyNear { get; init; }

    /// <summary>Near-region radius.</summary>
    public double? NearDistance { get; init; }

    /// <summary>Whether to show only atoms in one plane.</summary>
    public bool? ShowOnePlane { get; init; }

    /// <summary>Plane distance from origin.</summary>
    public int? PlaneOffset { get; init; }

    /// <summary>Core-spread colour mode.</summary>
    public DefectColorMode? ColorMode { get; init; }

    /// <summary>Whether to show the Burgers circuit.</summary>
    public bool? ShowCircuit { get; init; }

    /// <summary>Whether to show distortion arrows.</summary>
    public bool? ShowDistortionArrows { get; init; }

    /// <summary>Which part of the displacement field is drawn as arrows.</summary>
    public DefectDisplacementPart? DisplacementPart { get; init; }

    /// <summary>Which bond stretches the arrows are drawn for.</summary>
    public DefectBondArrows? BondArrows { get; init; }

    /// <summary>Which strain component the arrows follow.</summary>
    public DefectStrainComponent? StrainComponent { get; init; }

    /// <summary>Whether to show the defect-free lattice next to the defect.</summary>
    public bool? ShowPerfectSideBySide { get; init; }

    /// <summary>Whether to show name labels.</summary>
    public bool? ShowLabels { get; init; }

    /// <summary>Ball scale.</summary>
    public double? BallScale { get; init; }

    /// <summary>Perspective or orthographic projection.</summary>
    public bool? IsPerspective { get; init; }
}
