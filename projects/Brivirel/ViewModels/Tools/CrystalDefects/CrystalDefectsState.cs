using Pelrenia.Objects.Crystallography.Defects;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

/// <summary>
/// Snapshot of the crystal-defect input surface.
/// </summary>
/// <remarks>
/// Every field is nullable so a partially populated snapshot (an older document, or
/// one a test hand-builds) still rehydrates: an absent value leaves the control at
/// its default.
/// </remarks>
public sealed record CrystalDefectsState
{
  /// <summary>
  /// The version number the serializer writes and the only one it consumes.
  /// </summary>
  public const int CurrentVersion = 4;

  // // // // // // // // // // // // // // // // // // // // // // // // // // //

  /// <summary>
  /// Schema version of the document, or <see langword="null"/> when absent.
  /// </summary>
  public required int? Version { get; init; }

  /// <summary>
  /// The ordered defect editor entries; empty when none were typed.
  /// </summary>
  public required System.Collections.Generic.List<CrystalDefectsEntryState> Defects { get; init; }

  /// <summary>
  /// Index of the entry the editor was showing, or <see langword="null"/> when none.
  /// </summary>
  public int? SelectedDefectIndex { get; init; }

  /// <summary>
  /// Defect kind, or null when absent.
  /// </summary>
  public DefectKind? Kind { get; init; }

  /// <summary>
  /// Animation mechanism index, or <see langword="null"/> when there is no mechanism animation.
  /// </summary>
  public DefectAnimationKind? Mechanism { get; init; }

  /// <summary>
  /// Number of animation frames.
  /// </summary>
  public int? AnimationFrames { get; init; }

  /// <summary>
  /// Annihilation case index, or <see langword="null"/> when there is no annihilation animation.
  /// </summary>
  public AnnihilationCase? AnnihilationCase { get; init; }

  // // // // // // // // // // // // // // // // // // // // // // // // // // //

  /// <summary>
  /// Stacking-fault metal name, or <see langword="null"/> when absent.
  /// </summary>
  public string? FaultMetal { get; init; }

  /// <summary>
  /// Metal stacking-fault energy in mJ/m^2, or <see langword="null"/> when absent.
  /// </summary>
  public double? StackingFaultEnergy { get; init; }

  /// <summary>
  /// Shear modulus in GPa, or <see langword="null"/> when absent.
  /// </summary>
  public double? ShearModulus { get; init; }

  /// <summary>
  /// Partial-dislocation formation stage, or <see langword="null"/> when not an extended defect.
  /// </summary>
  public DissociationStage? DissociationStage { get; init; }

  // // // // // // // // // // // // // // // // // // // // // // // // // // //

  /// <summary>
  /// Number of (111) twin layers, or <see langword="null"/> when no twin animation was present.
  /// </summary>
  public int? TwinLayers { get; init; }

  /// <summary>
  /// Vacancy-migration jump count, or <see langword="null"/> when no migration animation was present.
  /// </summary>
  public int? MigrationJumps { get; init; }

  /// <summary>
  /// Vacancy-migration random seed, or <see langword="null"/> when absent.
  /// </summary>
  public int? MigrationSeed { get; init; }

  // // // // // // // // // // // // // // // // // // // // // // // // // // //

  /// <summary>
  /// Boundary misorientation angle in degrees, or <see langword="null"/> when no boundary animation was present.
  /// </summary>
  public double? BoundaryAngle { get; init; }

  /// <summary>
  /// Number of discrete dislocations composing the boundary, or <see langword="null"/> when absent.
  /// </summary>
  public int? BoundaryDislocations { get; init; }

  /// <summary>
  /// Boundary-builder random seed, or <see langword="null"/> when absent.
  /// </summary>
  public int? BoundarySeed { get; init; }

  /// <summary>
  /// Boundary type, or <see langword="null"/> when there is no boundary animation
  /// (<see langword="false"/> = tilt, <see langword="true"/> = twist).
  /// </summary>
  public bool? Comparison { get; init; }

  // // // // // // // // // // // // // // // // // // // // // // // // // // //

  /// <summary>
  /// The structural a, b, c, α, β, γ cell text the defects were generated on, or
  /// <see langword="null"/> when no defect-generation tab had been run.
  /// </summary>
  public string? CellText { get; init; }

  /// <summary>
  /// Identifier of the active crystal-structure preset, or
  /// <see langword="null"/> when the active structure is not a named preset.
  /// </summary>
  public string? PresetKey { get; init; }

  /// <summary>
  /// <see langword="true"/> when the parameter cells had been edited since they were last built,
  /// or <see langword="null"/> when absent.
  /// </summary>
  public bool? IsEdited { get; init; }

  /// <summary>
  /// Volume-control block edge; 0 which means Auto, or <see langword="null"/> when absent.
  /// </summary>
  public int? BlockCells { get; init; }

  /// <summary>
  /// The defect-generation cell fields, or <see langword="null"/> when absent.
  /// </summary>
  public CrystalDefectsCellsState? Cells { get; init; }

  // // // // // // // // // // // // // // // // // // // // // // // // // // //

  /// <summary>
  /// Elastic Poisson ratio, or <see langword="null"/> when absent.
  /// </summary>
  public double? Poisson { get; init; }

  /// <summary>
  /// Radius ratio, or <see langword="null"/> when absent.
  /// </summary>
  public double? RadiusRatio { get; init; }

  /// <summary>
  /// Substitutional-atom element, or <see langword="null"/> when absent.
  /// </summary>
  public string? SubstitutionalElement { get; init; }

  /// <summary>
  /// Interstitial-atom element, or <see langword="null"/> when absent.
  /// </summary>
  public string? InterstitialElement { get; init; }

  /// <summary>
  /// Void kind (Cavity/Planar), or <see langword="null"/> when absent.
  /// </summary>
  public string? VoidKind { get; init; }

  /// <summary>
  /// Relax vacancy neighbours after remove, or <see langword="null"/> when absent.
  /// </summary>
  public bool? RelaxVacancy { get; init; }

  // // // // // // // // // // // // // // // // // // // // // // // // // // //

  /// <summary>
  /// Chosen site [u,v,w] (vacancy/interstitial/substitution), or <see langword="null"/> when absent.
  /// </summary>
  public double[]? SitePosition { get; init; }

  /// <summary>
  /// Void centre (Edit) or void B centre (Planar void slider), or <see langword="null"/> when absent.
  /// </summary>
  public double[]? VoidSitePosition { get; init; }

  /// <summary>
  /// Edge-dislocation / SFT core line origin, or <see langword="null"/> when absent.
  /// </summary>
  public double[]? CorePosition { get; init; }

  /// <summary>
  /// Snap selected sites to nearest atomic positions, or <see langword="null"/> when absent.
  /// </summary>
  public bool? SnapCore { get; init; }

  /// <summary>
  /// Core radius factor r0=factor*a0, or <see langword="null"/> when absent.
  /// </summary>
  public double? CoreRadiusFactor { get; init; }

  /// <summary>
  /// Core circuit half span, or <see langword="null"/> when absent.
  /// </summary>
  public int? CircuitHalfSize { get; init; }

  // // // // // // // // // // // // // // // // // // // // // // // // // // //

  /// <summary>
  /// Displacement exaggeration factor, or <see langword="null"/> when absent.
  /// </summary>
  public double? Exaggeration { get; init; }

  /// <summary>
  /// Highlight mode on/off, or <see langword="null"/> when absent.
  /// </summary>
  public bool? Highlight { get; init; }

  /// <summary>
  /// Show only atoms near the defect, or <see langword="null"/> when absent.
  /// </summary>
  public bool? ShowOnlyNear { get; init; }

  /// <summary>
  /// Only-near radius in Å, or <see langword="null"/> when absent.
  /// </summary>
  public double? NearDistance { get; init; }

  /// <summary>
  /// Single (111) plane mode on/off, or <see langword="null"/> when absent.
  /// </summary>
  public bool? ShowOnePlane { get; init; }

  /// <summary>
  /// One-plane slab offset, or <see langword="null"/> when absent.
  /// </summary>
  public int? PlaneOffset { get; init; }

  /// <summary>
  /// Colour-by mode, or <see langword="null"/> when absent.
  /// </summary>
  public DefectColorMode? ColorMode { get; init; }

  /// <summary>
  /// Show Burgers circuit on/off, or <see langword="null"/> when absent.
  /// </summary>
  public bool? ShowCircuit { get; init; }

  /// <summary>
  /// Show displacement arrows on/off, or <see langword="null"/> when absent.
  /// </summary>
  public bool? ShowDistortionArrows { get; init; }

  /// <summary>
  /// Displacement part (Total/Edge/Elastic/Inelastic), or <see langword="null"/> when absent.
  /// </summary>
  public DefectDisplacementPart? DisplacementPart { get; init; }

  /// <summary>
  /// Bond-distortion arrows mode (None/Vacancy/Interstitial), or <see langword="null"/> when absent.
  /// </summary>
  public DefectBondArrows? BondArrows { get; init; }

  /// <summary>
  /// Local strain component to visualise, or <see langword="null"/> when absent.
  /// </summary>
  public DefectStrainComponent? StrainComponent { get; init; }

  /// <summary>
  /// Show the reference perfect-lattice pane on/off, or <see langword="null"/> when absent.
  /// </summary>
  public bool? ShowPerfectSideBySide { get; init; }

  /// <summary>
  /// Show per-atom atom labels on/off, or <see langword="null"/> when absent.
  /// </summary>
  public bool? ShowLabels { get; init; }

  /// <summary>
  /// Atom-sphere scale fraction, or <see langword="null"/> when absent.
  /// </summary>
  public double? BallScale { get; init; }

  /// <summary>
  /// View projection mode (true = Perspective, false = Orthographic), or <see langword="null"/> when absent.
  /// </summary>
  public bool? IsPerspective { get; init; }
}
