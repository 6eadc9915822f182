/*
 * Declares the constants, user-facing texts and instance state of the crystal defects tool view
 * model. This covers timing limits for generation, previews and animation, tooltip and notice
 * strings, the option lists offered for coloring, arrows and displacement parts, and the fields
 * that hold the current block, its defect entries, appearance, placement, drag and animation
 * state. Injected services sit in readonly fields alongside per-block result caches and the
 * disposables the instance owns. The static lists are built once, when the type is first
 * initialized, from the defect catalog and the stacking fault materials.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;
using Brivirel.Business.Crystals.Defects;
using Brivirel.Business.Crystals.Presets;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.DiffractogramProcessing;
using Brivirel.ViewModels.Results.Structure;
using Brivirel.ViewModels.Tools.Crystallography;
using Brivirel.ViewModels.Tools.Selection;
using Pelrenia.CIF;
using Pelrenia.Objects.Crystallography.Defects;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

/// <summary>
/// Builds a crystal block with defects, shows it in 3D and animates the defect mechanisms.
/// </summary>
public sealed partial class CrystalDefectsToolViewModel : ToolViewModelBase, ICrystalSceneInteraction
{
    public const DefectKind DefaultKind = DefectKind.Vacancy;

    public static readonly TimeSpan GenerateDelay = TimeSpan.FromMilliseconds(300);

    public const string LastValidBlockNotice = "Showing the last valid block. Correct the Cell block to build the defect again.";

    public const string MeasuredStrainUnavailableText = "Perfect crystal on both sides: the measured strain is zero everywhere.";

    public const string AlongBurgersPointText = "No Burgers vector for point defects.";

    public const string AlongBurgersRigidSlipText = "Rigid slip has no dislocation core.";

    public const string AlongBurgersTwinText = "The twin grows by whole layers: there is no dislocation line to measure along b.";

    public const string ShearStressUnavailableText = "Shear stress is not available for shear twinning: the twin is a reoriented lattice, not a strained one.";

    public const string DisplacementPartText = "The part of the displacement shown by the arrows and by the color by |u|: the total, the elastic part (the strain of the lattice) or the plastic part (the slip the defect leaves behind: b behind a dislocation line, the shift of the layers in a twin). Available with the distortion arrows or the color by displacement. Default: elastic.";

    public const string DisplacementPartMeasuredText = "The measured strain colors are fitted to the real positions of the atoms, so they do not split the displacement into parts. Turn on the distortion arrows or color by displacement |u| to choose the part.";

    public const double MaxExaggeration = 10d;

    private readonly ICellInscriptionReader reader;
    private readonly ICrystalDefectGenerator generator;
    private readonly ICrystalPresetCatalog catalog;
    private readonly ICrystalDefectsStatePersistenceService persistence;
    private readonly BaseLibrary.IUIThreadServices ui;
    private readonly ElmeVex.IDialogService dialog;
    private readonly EvroMex.ICopyTextClipboard clipboard;
    private readonly CrystallographyEngineGate engineGate;
    private readonly IAtomicStrain atomicStrain;
    /// <summary>
    /// Shear stress values are attached to the DefectBlock they were computed for. A
    /// ConditionalWeakTable does not keep its key alive, so an entry goes away with its block, and
    /// a newly generated block never finds a stale entry.
    /// </summary>
    private readonly ConditionalWeakTable<DefectBlock, double[]> shearStress = new();
    /// <summary>
    /// Strain measurements are cached per block in the same way as the shear stress values, so a
    /// result lives only as long as the block it describes.
    /// </summary>
    private readonly ConditionalWeakTable<DefectBlock, AtomicStrainResult> measures = new();
    /// <summary>
    /// Exceptions are pushed into this Rx subject and reach whoever subscribes. Being readonly, the
    /// same stream serves the whole lifetime of the instance.
    /// </summary>
    private readonly Subject<Exception> faults = new();
    /// <summary>
    /// Subscriptions and other owned resources are collected here so that one Dispose releases all
    /// of them. Once it is disposed, a CompositeDisposable disposes any item added afterwards at
    /// once.
    /// </summary>
    private readonly CompositeDisposable disposables = new();
    private readonly ISelectionLoad selection;
    private CrystalPreset settledPreset;
    private int generation;
    private CrystalDefectsToolViewModel.GenerationRequest lastStarted;
    /// <summary>
    /// Time is read through this delegate rather than from the system clock, so the time source is
    /// whatever was supplied at construction.
    /// </summary>
    private readonly Func<DateTimeOffset> clock;
    private DefectRequest blockRequest;
    private DefectAppearance appearance;
    private string loadedText;
    private string settingsFolder;
    private IAppState appState;
    private bool configuring;
    private bool isClosed;
    private bool settingCells;
    private bool cellsExplicit;
    private bool viewChoiceMade;
    private bool settingViewDefault;
    private IReadOnlyList<ColorLegendEntry> arrowLegend;
    private CrystalDefectItem selectedDefect;
    private IReadOnlyList<CrystalPreset> presets;
    private string presetName;
    private string cellText;
    private int cellsA;
    private int cellsB;
    private int cellsC;
    private int cubeCells;

    /// <summary>
    /// The tips below state the range "from 1 to 60" as literal text. Changing this limit means
    /// editing CellsATip, CellsBTip and CellsCTip by hand.
    /// </summary>
    public const int MaxCellsPerAxis = 60;

    /// <summary>
    /// The leading space lets this note be appended directly after another sentence. The same
    /// sentence is also copied literally into the four cell tips below, so editing it here does not
    /// change them.
    /// </summary>
    public const string CellsLegacyNote = " Until you change a count, a defect without counts of its own opens in the earlier cube, whose side is that many lattice parameters a.";

    public const string CellsBlockTip = "Unit cells of the crystal in the block along a, b and c, in total. Until you change a count, a defect without counts of its own opens in the earlier cube, whose side is that many lattice parameters a. Default: depends on the defect.";

    public const string CellsATip = "Cells along a: unit cells of the crystal in the block along a, from 1 to 60. Until you change a count, a defect without counts of its own opens in the earlier cube, whose side is that many lattice parameters a. Default: depends on the defect.";

    public const string CellsBTip = "Cells along b: unit cells of the crystal in the block along b, from 1 to 60. Until you change a count, a defect without counts of its own opens in the earlier cube, whose side is that many lattice parameters a. Default: depends on the defect.";

    public const string CellsCTip = "Cells along c: unit cells of the crystal in the block along c, from 1 to 60. Until you change a count, a defect without counts of its own opens in the earlier cube, whose side is that many lattice parameters a. Default: depends on the defect.";

    private double exaggeration;
    private double arrowScale;
    private string colorMode;
    private string strainComponent;
    private string bondArrows;
    private bool showArrows;
    private double markerSize;
    private bool showCircuit;
    private int coreCells;
    private string displacementPart;
    private double coreRadius;
    private int defectCount;
    private bool showCore;
    private bool showPlane;
    private string kindDescription;
    private IReadOnlyList<ColorLegendEntry> measureLegend;
    private string sourceText;
    private string descriptorText;
    private string sourceLabel;

    /// <summary>
    /// Order is significant to any code that indexes this array: "Reset" is at index 0 and "Cancel"
    /// at index 1.
    /// </summary>
    internal static readonly string[] ResetButtons = ["Reset", "Cancel"];

    public const string AddDefectToolTipText = "Adds a vacancy near the centre of the block. Select it in the list to change its kind or to place it.";

    public const string AddDefectAloneToolTipText = "Twins, stacking faults, antiphase boundaries and the animated mechanisms stay alone in the block.";

    public const string RemoveDefectToolTipText = "Removes the selected defect from the block.";

    public const string RemoveDefectUnavailableToolTipText = "The block keeps at least one defect.";

    /// <summary>
    /// Seven fixed unit steps: the four along the axes first, then three diagonals, in this order.
    /// </summary>
    private static readonly (double, double)[] AddOffsets = [(1, 0), (-1, 0), (0, 1), (0, -1), (1, 1), (-1, -1), (1, -1)];
    /// <summary>
    /// Filtered once, at type initialization, from CrystalDefectCatalog.ScreenModels through
    /// IsCombinable. The spread copies the matches into a new list, so it holds the catalog as it
    /// stood at that moment.
    /// </summary>
    private static readonly IReadOnlyList<CrystalDefectItem> CombinableItems = [.. CrystalDefectCatalog.ScreenModels.Where(IsCombinable)];
    private readonly List<CrystalDefectsToolViewModel.DefectEntry> entries = new();
    private int selectedEntry;
    private bool syncingEntries;
    private IReadOnlyList<string> entryNames;
    private string selectedEntryName;
    private string entryDescription;
    private IReadOnlyList<CrystalDefectItem> defectChoices;
    private bool swappingChoices;

    /// <summary>How many frames a freshly picked mechanism is built with.</summary>
    public const int DefaultAnimationFrames = 48;

    /// <summary>
    /// At 80 ms a frame, the default 48 frames span 48 × 80 = 3840 ms, about 3.8 s.
    /// </summary>
    public static readonly TimeSpan AnimationFrameDuration = TimeSpan.FromMilliseconds(80);

    /// <summary>
    /// At 600 ms, this hold is the length of 7.5 frames of 80 ms.
    /// </summary>
    public static readonly TimeSpan AnimationEndsHold = TimeSpan.FromMilliseconds(600);

    /// <summary>Shown over the deformed scene while the engine builds the frames.</summary>
    public const string BuildingAnimationText = "Building the animation frames";

    public const string AnimationFailedText = "The animation could not be built: the engine stopped with an error, which was reported. " +
        "Try again, or choose a smaller block or fewer frames.";

    internal const int AtomFrameWeight = 4;

    private readonly IDefectAnimationGenerator animator;
    private readonly LatestWinsGate composeGate = new();
    /// <summary>
    /// Held as a field so a running animation build can be cancelled from elsewhere through its
    /// token. A new source is needed for each run, because a cancelled source cannot be reset.
    /// </summary>
    private CancellationTokenSource animationCts;
    private DefectAnimation animation;
    private bool pendingMechanismView;
    private DefectAnimation comparison;
    private bool animationAlongGlidePlane;

    public const string DeformedCaption = "Deformed crystal";

    public const string PerfectCaption = "Perfect crystal";

    private string leftCaption;
    private string rightCaption;
    private int frameIndex;
    private string frameCaption;
    private bool frameOnNextBlock;
    private CrystalDefectsToolViewModel.StartedRequest shownRequest;

    /// <summary>
    /// This string serves both as the key and as the display name of the last entry in
    /// FaultMetalChoices. That keeps it distinct from the keys taken from StackingFaultMaterials
    /// only as long as no material uses the same key.
    /// </summary>
    public const string CustomFaultMetal = "Custom";

    /// <summary>
    /// One choice per entry of StackingFaultMaterials.All, keyed by its Key and shown by its Name,
    /// in that order, followed by the custom choice last. It is built once, when the type is
    /// initialized.
    /// </summary>
    private static readonly IReadOnlyList<FaultMetalChoice> FaultMetalChoices =
        [.. StackingFaultMaterials.All.Select(m => new FaultMetalChoice(m.Key, m.Name)), new FaultMetalChoice(CustomFaultMetal, CustomFaultMetal)];

    // The backing fields of the hand-written properties (notices, focus, placement, circuit and core settings).
    private string exaggerationNotice, notice;
    /// <summary>
    /// These nullable strings are null until set, which keeps "no hint" distinct from an empty one.
    /// </summary>
    private string? placeToolTip, alongBurgersUnavailableReason, dragHint;
    private bool imageFocused, allAtomsHidden, canShowAlongBurgers, snapCore, isPlacing, canPlace, hasPlacement, isStaticDislocation, isStaticEdge;
    private double coreRadiusFactor;
    private int circuitHalfSize, circuitHalfSizeMaximum;

    private bool applyingFaultMetal;
    private int faultHeight;
    private FaultMetalChoice selectedFaultMetal;
    private double faultWidth;
    private double faultShift;

    public const int DefaultMigrationJumps = 6;

    public const int DefaultMigrationSeed = 1;

    private int migrationJumps;
    private int migrationSeed;

    public const int DefaultBoundarySeed = 1;

    private double boundarySeed;
    private int faultedBefore;
    private int faultedAfter;
    private string faultNotice;
    private bool faultNoticeVisible;
    private bool faultValid;

    /// <summary>The hint shown over the place button while it is available.</summary>
    public const string PlaceToolTipText = "Click an atom to put the defect on its site. For the interstitial, click a void marker.";

    /// <summary>The hint shown over the place button while it is unavailable.</summary>
    public const string PlaceUnavailableToolTipText = "Placing by click is for point defects only: the vacancy, the substitutionals, the interstitial and the dumbbell.";

    public const double DefaultCoreRadiusFactor = 1d;

    public const int DefaultCircuitHalfSize = 3;

    /// <summary>
    /// Nullable, so the absence of a site, void site or core position stays distinct from every
    /// coordinate value, including the origin.
    /// </summary>
    private DefectVector? sitePosition;
    private DefectVector? voidSitePosition;
    private DefectVector? corePosition;

    /// <summary>
    /// A 100 ms spacing allows at most ten previews in a second.
    /// </summary>
    public static readonly TimeSpan MinPreviewInterval = TimeSpan.FromMilliseconds(100);

    /// <summary>
    /// A 500 ms limit is five times MinPreviewInterval.
    /// </summary>
    public static readonly TimeSpan MaxPreviewGeneration = TimeSpan.FromMilliseconds(500);

    private bool dragging;
    private DefectVector? dragTarget;
    private DefectVector? dragPreview;
    private DateTimeOffset dragStart;
    /// <summary>
    /// Null until the first refresh time is stored, so there is no earlier refresh to measure from.
    /// </summary>
    private DateTimeOffset? lastDragRefresh;
    private int previewTicket;
    private bool previewStarted;
    private bool previewShown;
    /// <summary>
    /// Null until a duration has been recorded, which keeps "not yet measured" distinct from a zero
    /// duration.
    /// </summary>
    private TimeSpan? lastGenerationDuration;
    private string statusText;
    private double progress;
    private int atomsCount;
    private int bondsCount;
    private bool generating;
    private CrystalPreset selectedPreset;
    private bool showAxes;
    private bool showCell;
    private bool showBonds;
    private bool showMarkers;
    private bool showCoreMarker;
    private bool showCircuitMarker;
    private bool showGlidePlane;
    private bool animating;
    private bool buildingAnimation;
    private int frameCount;
    private bool placing;
    private bool canAddDefect;
    private int entryCount;
    private int selectedEntryIndex;
    private int frameNumber;
    private string animationStatus;
    private int stepCount;
    private int currentStep;
    private bool isDefectOpen;
    private bool isInscriptionsOpen;
    private bool isAppearanceOpen;
    private bool isDiffractionOpen;
    private DefectBlock generatedBlock;
    private string blockText;
    private string subtitle;
    private bool hasError;
    private bool showingLastValid;
    private int warningCount;
    private bool canUndo;
    private bool canRedo;
    private bool isDirty;
    private bool projectSavePending;
    private bool infiniteFaults;
    private int atomsShown;
    private bool sfacesExists;
    private bool hasMeasure;
    private int measuredCount;
    private bool showStrain;
    private bool showShearStress;
    private bool showDiffraction;
    private bool diffractionAvailable;
    private bool isTwin;
    private string errorText;
    private string noticeText;
    private bool showNotice;
    private bool canReset;
    private bool canExport;
    private bool isDislocation;
    private bool isPoint;

    /// <summary>
    /// Eight entries. An index or text comparison against this list depends on its order: "Class"
    /// is first and "Strain component" is last.
    /// </summary>
    public static IReadOnlyList<string> ColorModeOptions { get; } = ["Class", "Element", "Displacement |u|", "Dilatation", "Shear stress", "Volumetric strain", "Von Mises strain", "Strain component"];

    /// <summary>
    /// Enum.GetNames returns the member names of DefectStrainComponent in the order of their
    /// underlying values. Renaming or reordering enum members therefore changes the options shown.
    /// </summary>
    public static IReadOnlyList<string> StrainComponentOptions { get; } = Enum.GetNames<DefectStrainComponent>();

    /// <summary>
    /// Three choices, with "None" first at index 0.
    /// </summary>
    public static IReadOnlyList<string> BondArrowsOptions { get; } = ["None", "Bond length change", "Along b"];

    /// <summary>
    /// The list holds these three entries, while DisplacementPartText states in literal text that
    /// the default is elastic. The two must be kept in step by hand.
    /// </summary>
    public static IReadOnlyList<string> DisplacementPartOptions { get; } = ["Total", "Elastic", "Plastic"];
}
