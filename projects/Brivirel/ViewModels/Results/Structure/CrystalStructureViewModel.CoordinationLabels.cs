/*
 * Builds the text labels and the hover overlay for the coordination view of one selected atom, and
 * turns picked atoms, bonds and polyhedra of that view into hover text. It also holds much of the
 * view model's state: backing fields and notifying properties for the drawn region, cell repeats,
 * bond length, style and export. The coordination code keeps one index convention throughout.
 * Entry 0 is the central atom and entry i + 1 is neighbor i, both in the position array passed to
 * CoordinationLabels and in the drawn structure read by UpdateHoveredAngle. Notifying setters go
 * through RaiseAndSetIfChanged, so ReactiveUI bindings see only real changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.DiffractogramProcessing;
using ReactiveUI;
using ReactiveUI;
using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure;

public partial class CrystalStructureViewModel : ViewModelPageBase, IBondDrawingTarget
{
    #region Coordination labels

    /// <summary>
    /// The position array must hold at least Neighbors.Count + 1 entries, with the center first.
    /// Ids count down from -1, so each label in one call gets its own negative id. Bond-length
    /// labels sit at the midpoint of each center–neighbor segment.
    /// </summary>
    private SceneItem[] CoordinationLabels(CoordinationSphere sphere, Vector3[] at)
    {
        List<SceneItem> labels = [];
        int id = -1;
        if (ShowBondLengths)
        {
            for (int i = 0; i < sphere.Neighbors.Count; i++)
            {
                labels.Add(new LabelItem
                {
                    Id = id--,
                    Position = (at[0] + at[i + 1]) / 2f,
                    Text = sphere.Neighbors[i].DistanceText,
                    Pickable = false,
                });
            }
        }

        // Angle labels are added only when the sphere has 15 or fewer angles, so crowded spheres
        // get bond-length labels alone.
        if (ShowBondAngles && sphere.Angles.Count <= 15)
        {
            foreach (CoordinationAngle angle in sphere.Angles)
            {
                // For a near-linear angle the two unit arm vectors almost cancel, so their sum has
                // no usable bisector direction. Such angles get no label.
                if (angle.Angle >= 179d)
                {
                    continue;
                }

                Vector3 first = at[angle.First + 1] - at[0];
                Vector3 second = at[angle.Second + 1] - at[0];
                // The sum of the two unit vectors points along the bisector of the angle at the
                // center, whatever the arm lengths.
                Vector3 direction = Vector3.Normalize(Vector3.Normalize(first) + Vector3.Normalize(second));
                // The label goes 35% of the shorter arm out along the bisector. Arms of 2.0 and
                // 2.4 put it 0.7 from the center.
                float distance = 0.35f * MathF.Min(first.Length(), second.Length());
                labels.Add(new LabelItem
                {
                    Id = id--,
                    Position = at[0] + direction * distance,
                    Text = angle.AngleText,
                    Pickable = false,
                });
            }
        }

        return [.. labels];
    }

    /// <summary>
    /// Rebuilds the overlay that marks the hovered angle, or clears it when no valid angle is
    /// hovered. It then recomposes the scenes if an overlay was shown or removed.
    /// </summary>
    private void UpdateHoveredAngle()
    {
        SceneItem[]? overlay = null;
        if (IsCoordinationMode && HoveredAngle is { } index && coordinationSphere is { } sphere && index >= 0 && index < sphere.Angles.Count)
        {
            CrystalStructure? drawn = drawnStructure;
            // The drawn structure is used only when its atom count equals the neighbors plus the
            // center. That way atom 0 is the center and atom i + 1 is neighbor i, as in
            // CoordinationLabels.
            if (drawn is not null && drawn.Atoms.Count == sphere.Neighbors.Count + 1)
            {
                // Atom coordinates are converted through the drawn cell with ToCartesian before
                // any distance is measured.
                Vector3 Position(int atom) => drawn.Cell.ToCartesian(drawn.Atoms[atom].X, drawn.Atoms[atom].Y, drawn.Atoms[atom].Z);

                CoordinationAngle angle = sphere.Angles[index];
                Vector3 center = Position(0);
                Vector3 first = Position(angle.First + 1);
                Vector3 second = Position(angle.Second + 1);
                // The arc radius is 30% of the shorter arm, just inside the 35% where
                // CoordinationLabels places the angle text. Arms of 2.0 and 2.4 give a radius of
                // 0.6.
                float radius = 0.3f * MathF.Min(Vector3.Distance(first, center), Vector3.Distance(second, center));
                overlay = ThemeLabels(MeasureShapes.Angle(first, center, second, radius, measureLineColor, angle.AngleText, 24, 1.5f, 5f));
            }
        }

        // Recompose when an overlay is added, replaced or removed. When both the old and the new
        // overlay are null, the scene is left alone.
        bool changed = overlay != null || coordinationOverlay != null;
        coordinationOverlay = overlay;
        if (changed)
        {
            ComposeScenes();
        }
    }

    /// <summary>
    /// Atom index 0 is the center, and atom indices 1 to Neighbors.Count map to neighbor index - 1.
    /// A bond index maps to the neighbor directly. Out-of-range indices and other kinds fall
    /// through to an empty string.
    /// </summary>
    private string DescribeCoordinationItem(CrystalItemInfo info, CoordinationSphere sphere)
    {
        switch (info.Kind)
        {
            case CrystalItemKind.Atom:
                if (info.AtomIndex == 0)
                {
                    return AtomText(sphere.CenterAtom) + DisplacementText(sphere.CenterAtom);
                }

                if (info.AtomIndex > 0 && info.AtomIndex <= sphere.Neighbors.Count)
                {
                    CoordinationNeighbor neighbor = sphere.Neighbors[info.AtomIndex - 1];
                    return AtomText(neighbor.Atom) + "\nDistance from " + sphere.CenterLabel + ": " + neighbor.DistanceText + DisplacementText(neighbor.Atom);
                }

                break;
            case CrystalItemKind.Bond:
                if (info.BondIndex >= 0 && info.BondIndex < sphere.Neighbors.Count)
                {
                    CoordinationNeighbor bonded = sphere.Neighbors[info.BondIndex];
                    return $"{sphere.CenterLabel}-{bonded.Label}  {bonded.DistanceText}";
                }

                break;
            case CrystalItemKind.Polyhedron:
                // Invariant culture keeps the text the same in every locale. CN is the neighbor
                // count, for example 6 for an octahedral site.
                return string.Create(CultureInfo.InvariantCulture, $"Coordination polyhedron of {sphere.CenterLabel} (CN {sphere.Neighbors.Count})");
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns text only in thermal style, and only when the describer implements
    /// ICrystalDisplacementDescriber and gives non-empty text. The result starts with a newline so
    /// it follows the atom text on its own line.
    /// </summary>
    private string DisplacementText(int atom)
    {
        if (!IsThermalStyle)
        {
            return string.Empty;
        }

        string? text = (describer as ICrystalDisplacementDescriber)?.DescribeDisplacement(atom, UVersion);
        return string.IsNullOrEmpty(text) ? string.Empty : "\n" + text;
    }

    #endregion

    /// <summary>
    /// Init-only, so this can only be chosen when the view model is created.
    /// </summary>
    public bool RetainSceneWhenHidden { get; init; }

    public bool RetainOptionsTab { get; init; }

    #region Animation

    private double animationSpeed = 1d;
    private string animationFrameText = string.Empty;
    private string animationTimeText = string.Empty;
    private string playButtonText = "Play";
    private string loopModeTip = "What the animation does at its last frame: start again, stop, or play back to the first frame.";
    private Task animationTask = Task.CompletedTask;

    #endregion

    private readonly StructureAppearanceController appearance = new();

    private readonly List<int> selection = [];

    #region What is drawn

    private CrystalAppearance baseAppearance = CrystalAppearance.Default;

    public bool PersistAppearance { get; init; } = true;

    public bool CanChooseExtent { get; init; } = true;

    #endregion

    #region Buttons for atoms and bonds

    private IReadOnlyList<int> bondChoiceRows = Array.Empty<int>();

    private string bondChoiceSite = string.Empty;


    private bool showPolyhedra = true;
    private bool showUnitCell = true;
    private double labelFontSize = 12d;

    private string noBondsOnSiteText = "No bonds on this site";
    private string noBondsOnElementText = "No bonds on this element";

    private IReadOnlyList<AppearanceRowOption> atomRowChoices = Array.Empty<AppearanceRowOption>();
    private IReadOnlyList<AppearanceRowOption> bondRowChoices = Array.Empty<AppearanceRowOption>();

    private readonly Subject<Unit> bondDrawingChanged = new();

    private readonly Subject<IReadOnlyList<int>> selectedBondRows = new();

    private IReadOnlyList<int> publishedBondRows = Array.Empty<int>();

    public bool CanShowCoordinationInHost { get; init; } = true;

    #endregion

    #region Selected atom

    private string selectionText = string.Empty;
    private bool showCoordinationBonds = true;
    private bool showCoordinationAngles = true;
    private IReadOnlyList<CoordinationBondRow> coordinationBonds = Array.Empty<CoordinationBondRow>();
    private IReadOnlyList<CoordinationAngleRow> coordinationAngles = Array.Empty<CoordinationAngleRow>();
    private string coordinationUnavailableReason = "Select one atom to show its coordination.";

    #endregion

    private readonly CrystalSceneBuilder builder = new();

    #region Polyhedra

    private int maxCoordinationNumber = 99;
    private double polyhedronScale = 1d;
    private string polyhedronSiteText = string.Empty;
    private IReadOnlyList<PolyhedronSiteOption> polyhedronSites = Array.Empty<PolyhedronSiteOption>();
    private double polyhedronOpacity = 0.35;
    private bool showPolyhedronEdges = true;

    #endregion

    #region Legend

    private string structureTitle = string.Empty;
    private string structureSummary = string.Empty;
    private IReadOnlyList<ElementLegendEntry> elementLegend = Array.Empty<ElementLegendEntry>();
    private string elementLegendSource = string.Empty;

    #endregion

    public Camera Camera { get; } = new();

    public string ExportName { get; set; } = "Structure";

    /// <summary>
    /// File exports go through this delegate. By default it writes the bytes to the path with
    /// File.WriteAllBytesAsync.
    /// </summary>
    private Func<string, byte[], Task> writeFile = (path, bytes) => File.WriteAllBytesAsync(path, bytes);

    private bool framesSequenceIsNew = true;
    private string exportFolder = string.Empty;
    private IReadOnlyList<string> exportedFiles = Array.Empty<string>();

    /// <summary>
    /// Taken from the default cell color of a fresh CrystalSceneOptions. UpdateHoveredAngle draws
    /// the hovered angle in this color.
    /// </summary>
    private Rgba measureLineColor = new CrystalSceneOptions().CellColor;

    #region Measurements

    private string measurementText = string.Empty;
    private IReadOnlyList<MeasurementAtomRow> measurementAtoms = Array.Empty<MeasurementAtomRow>();
    private string measurementSummary = string.Empty;

    #endregion

    private int exportWidth = 3000;
    private int exportHeight = 3000;

    private Task sceneTask = Task.CompletedTask;
    private readonly LatestWinsGate sceneGate = new();
    private SceneRequest lastApplied = new(1, 1, 1, false, 6d);
    private long maxSceneItems = 4000000L;

    #region Displacement animation

    private bool thermalSequenceIsNew = true;
    private double thermalAmplitude = 1d;
    private string thermalUnavailableReason = "No displacement parameters: the atoms of this structure have no U or B. Add them to the sites to animate the thermal motion.";
    private string thermalFramesUnavailableReason = "No displacement parameters: the atoms of this structure have no U or B. Add them to the sites to animate the thermal motion.";

    #endregion

    private string drawingStatus = "Drawing the structure";
    private string drawingErrorText = string.Empty;

    /// <summary>
    /// Uses the view model's own Camera, so FollowsCamera stays false.
    /// </summary>
    public CrystalStructureViewModel()
        : base(null, null, null, null)
    {
    }

    /// <summary>
    /// Replaces the own camera with one passed in by the caller and marks the view model as
    /// following it. A null camera throws ArgumentNullException.
    /// </summary>
    public CrystalStructureViewModel(Camera sharedCamera)
        : base(null, null, null, null)
    {
        ArgumentNullException.ThrowIfNull(sharedCamera);
        Camera = sharedCamera;
        FollowsCamera = true;
    }

    public bool FollowsCamera { get; }

    public bool ShowOptions
    {
        get;
        // Bound views are notified only when the new value differs from the stored one.
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = true;

    /// <summary>Which options tab is open, bound to the tab strip.</summary>
    public int OptionsTabIndex
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public CrystalStyle Style
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    #region What is drawn

    public int RepeatA
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = 1;

    public int RepeatB
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = 1;

    public int RepeatC
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = 1;

    public bool ShowBoundaryAtoms
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = true;

    public bool CompleteCoordination
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = true;

    public bool IsSphere
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public double SphereRadius
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = 6;

    public double SphereCenterX
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = 0.5;

    public double SphereCenterY
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = 0.5;

    public double SphereCenterZ
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = 0.5;

    public bool CanCenterOnSelection
    {
        get;
        private set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public string CenterOnSelectionTip
    {
        get;
        // Tells nullable analysis that the backing field is set once this setter has run.
        [MemberNotNull("field")]
        private set => this.RaiseAndSetIfChanged(ref field, value);
    } = "Select an atom in the view to put the center on it";

    public bool IsFiniteBlock { get; init; }

    /// <summary>
    /// The sphere region applies only when the structure is not a finite block. A finite block
    /// draws the cells set by its defect parameters even if IsSphere is true.
    /// </summary>
    public bool IsSphereRegion => IsSphere && !IsFiniteBlock;

    public bool CanChooseRegion => !IsFiniteBlock;

    /// <summary>
    /// Null unless the structure is a finite block.
    /// </summary>
    public string? RegionReason => IsFiniteBlock
        ? "The block is finite: the cells along a, b and c in the defect parameters set what is drawn."
        : null;

    /// <summary>
    /// Which region is drawn: 0 cells, 1 sphere. Bound to the region buttons.
    /// </summary>
    public int ClipIndex
    {
        // Reading gives 1 only for an effective sphere region. Writing 1 sets IsSphere and any
        // other value clears it, so 0 and 2 both choose cells.
        get => IsSphereRegion ? 1 : 0;
        set => IsSphere = value == 1;
    }

    /// <summary>
    /// Null unless the sphere region is in effect.
    /// </summary>
    public string? CellsOnlyReason => IsSphereRegion
        ? "Only for the unit cell: the sphere draws every atom within the radius."
        : null;
    #endregion

    #region Coordination

    public bool IsAutomaticBondLength
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = true;

    /// <summary>
    /// The limit the slider sets: only used while <see cref="IsAutomaticBondLength"/> is off.
    /// </summary>
    public double BondLengthLimit
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = 2.5;

    /// <summary>
    /// The longest bond drawn, or null when <see cref="IsAutomaticBondLength"/> is set.
    /// </summary>
    public double? MaxBondLength
    {
        // A manual limit is clamped to 0.5–3.5 Å, and a non-finite limit reads as 2.5. A limit of
        // 4 reads as 3.5, and NaN reads as 2.5.
        get => IsAutomaticBondLength ? null : double.IsFinite(BondLengthLimit) ? Math.Clamp(BondLengthLimit, 0.5, 3.5) : 2.5;
        set
        {
            // A finite value is clamped before it is stored. A non-finite, non-null value leaves
            // BondLengthLimit as it was but still turns automatic off.
            if (value is { } length && double.IsFinite(length))
            {
                BondLengthLimit = Math.Clamp(length, 0.5, 3.5);
            }

            // Null turns automatic bonds on; any non-null value turns them off.
            IsAutomaticBondLength = value is null;
        }
    }

    /// <summary>
    /// Two decimals in invariant culture, so a limit of 2.5 shows as 2.50.
    /// </summary>
    public string BondLengthText => MaxBondLength is { } length ? length.ToString("F2", CultureInfo.InvariantCulture) : "Automatic";

    public string BondLengthSliderTip => IsAutomaticBondLength ? "Automatic bonds is on: clear it to choose the longest bond drawn." : "Longest bond drawn, from 0.5 to 3.5 Å. Default 2.5 Å.";

    public bool ShowLabels
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = true;

    public double BallScale
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = 0.4;

    public bool IsPerspective
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    /// Perspective when IsPerspective is set, orthographic otherwise.
    /// </summary>
    public ProjectionKind Projection => IsPerspective ? ProjectionKind.Perspective : ProjectionKind.Orthographic;

    /// <summary>
    /// Ball size applies only to the ball-and-stick and space-filling styles.
    /// </summary>
    public bool IsBallScaleEnabled => Style is CrystalStyle.BallAndStick or CrystalStyle.SpaceFilling;
    #endregion
}
