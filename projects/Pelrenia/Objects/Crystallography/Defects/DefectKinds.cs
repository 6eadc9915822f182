namespace Pelrenia.Objects.Crystallography.Defects;

/// <summary>
/// The defects a block can be built with. The point defects come first, so a kind below
/// <see cref="EdgeDislocation"/> is a point defect.
/// </summary>
public enum DefectKind
{
    Vacancy,
    SubstitutionalLarger,
    SubstitutionalSmaller,
    Interstitial,
    SelfInterstitial,
    EdgeDislocation,
    ScrewDislocation,
    TwinBoundary,
    IntrinsicStackingFault,
    ExtrinsicStackingFault,
    I1StackingFault,
    AntiphaseBoundary,
}

/// <summary>The animated mechanisms: each builds a series of blocks, one per frame.</summary>
public enum DefectAnimationKind
{
    /// <summary>An edge line glides through the block under a shear stress.</summary>
    EdgeGlide,
    /// <summary>A screw line glides through the block under a shear stress.</summary>
    ScrewGlide,
    /// <summary>The top half slides over the bottom half all at once.</summary>
    RigidSlip,
    /// <summary>Two lines of opposite sign on one glide plane meet and cancel.</summary>
    Annihilation,
    /// <summary>A perfect line splits into two Shockley partials with a fault between them.</summary>
    Dissociation,
    /// <summary>A vacancy walks by exchanging places with neighbouring atoms.</summary>
    VacancyMigration,
    /// <summary>An interstitial jumps from void to void.</summary>
    InterstitialMigration,
    /// <summary>A twin grows one {111} layer at a time by Shockley shear.</summary>
    TwinShear,
    /// <summary>Edge lines of one sign settle into a low-angle tilt wall.</summary>
    LowAngleWall,
}

/// <summary>The pair of lines that annihilate.</summary>
public enum AnnihilationCase
{
    Edge,
    Screw,
}

/// <summary>How far the Shockley partials of the dissociation go.</summary>
public enum DissociationStage
{
    /// <summary>One pair of partials with an intrinsic fault ribbon between them.</summary>
    FaultRibbon,
    /// <summary>Partials on two neighbouring planes: an extrinsic fault.</summary>
    ExtrinsicFault,
    /// <summary>One partial on each successive plane: a twin.</summary>
    Twin,
}

/// <summary>What an atom of a block is, for its colour.</summary>
public enum DefectAtomClass
{
    Host,
    SubstitutionalDefect,
    Neighbor,
    DislocationCore,
    ExtraHalfPlane,
    GrainBoundary,
    GrainBoundary2,
    LayerA,
    LayerB,
    LayerC,
    FaultedLayer,
    AntiphaseDomain,
    FcChannelSite,
}

/// <summary>How the points of an annotation are drawn.</summary>
public enum DefectAnnotationKind
{
    Lines,
    Polygon,
    Arrow,
    Text,
    Marker,
}
