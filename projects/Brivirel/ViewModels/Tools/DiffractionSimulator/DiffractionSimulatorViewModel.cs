using Unit = ReactiveUI.Primitives.RxVoid;
using BaseLibrary;
using ElmeVex;
using EvroMex;
using Brivirel.Business.Crystals.Presets;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Results.Structure;
using Brivirel.ViewModels.Tools.Crystallography;
using Brivirel.ViewModels.Tools.DiffractionSimulator.Acquisition;
using ReactiveUI.Binding;
using ReactiveUI;
using Pelrenia.CIF;
using Pelrenia.Diffractometer;
using Pelrenia.SearchMatch;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Viewer3D;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

public sealed partial class DiffractionSimulatorViewModel : ToolViewModelBase, ICrystalSceneInteraction
{
    #region Acquisition

    /// <summary>The Data acquisition page for the shown pattern.</summary>
    public DataAcquisitionViewModel Acquisition { get; private set; }

    /// <summary>The Data acquisition page's own window.</summary>
    public DetachToWindowViewModel AcquisitionWindow { get; }

    [Reactive]
    public partial bool IsAcquisitionMode { get; private set; }

    /// <summary>True while the acquisition page holds the focus.</summary>
    [Reactive]
    public partial bool IsAcquisitionFocused { get; private set; }

    /// <summary>True while the Simulator tab is the shown work.</summary>
    [Reactive]
    public partial bool IsTabShown { get; private set; }

    [Reactive] public partial bool IsViewAttached { get; set; }

    internal const string AcquisitionTitle = "Data acquisition";

    public ReactiveCommand<Unit, Unit> EnterAcquisitionCommand { get; private set; }

    public ReactiveCommand<Unit, Unit> ExitAcquisitionCommand { get; private set; }

    /// <summary>
    /// Collects the failures of every command that drives the page, including the detach and
    /// bring-back commands, into one stream.
    /// </summary>
    private IObservable<Exception> AcquisitionFaults =>
        Observable.Merge(
            EnterAcquisitionCommand.ThrownExceptions,
            ExitAcquisitionCommand.ThrownExceptions,
            Acquisition.PlayCommand.ThrownExceptions,
            Acquisition.StopCommand.ThrownExceptions,
            AcquisitionWindow.DetachCommand.ThrownExceptions,
            AcquisitionWindow.BringBackCommand.ThrownExceptions);

    public override void SetShown(bool shown)
    {
        // Only records the tab state; the page's shown flag follows from it through the
        // subscription in InitializeAcquisition.
        IsTabShown = shown;
    }

    /// <summary>
    /// Open the acquisition page with the current pattern. With no pattern yet, the request is made
    /// and the pattern arrives when it is done.
    /// </summary>
    public void EnterAcquisition()
    {
        // Entering twice does nothing, so a repeated call neither re-shows the pattern nor starts
        // another request.
        if (IsAcquisitionMode)
        {
            return;
        }

        // Set before the pattern is shown or requested, so a pattern that arrives from the request
        // passes the mode check in FollowFullPatternInAcquisition and reaches the page.
        IsAcquisitionMode = true;
        // With a finished pattern at hand the page shows it at once; otherwise a full calculation
        // is requested and the page fills when that pattern arrives.
        if (lastFull is not null)
        {
            ShowAcquisition(lastFull);
        }
        else
        {
            RequestFull();
        }
    }

    /// <summary>
    /// Return to the structure. A detached page is brought back; an acquisition still running is
    /// not stopped.
    /// </summary>
    public void ExitAcquisition()
    {
        // Leaving when not in acquisition mode does nothing.
        if (!IsAcquisitionMode)
        {
            return;
        }

        // Focus moves off the page only when the page held it; focus on any other area is left
        // alone.
        if (FocusedArea == SimulatorArea.Acquisition)
        {
            FocusedArea = SimulatorArea.None;
        }

        // Brings a detached page back before the mode ends, so no window stays open for a page
        // that is no longer in use.
        AcquisitionWindow.BringBack();
        // Cleared last, so the focus and window steps above still run while the page counts as
        // being in acquisition mode.
        IsAcquisitionMode = false;
    }

    /// <summary>Uses the given acquisition page, or a new one when none is given.</summary>
    private void CreateAcquisition(DataAcquisitionViewModel acquisition)
    {
        // A null argument gives a fresh page built with the UI thread services; a given page is
        // used as it stands.
        Acquisition = acquisition ?? new DataAcquisitionViewModel(null, null, ui);
    }

    private void InitializeAcquisition()
    {
        // Enter is allowed only while not in acquisition mode, and Exit only while in it, so the
        // two commands are never both enabled.
        EnterAcquisitionCommand = ReactiveCommand.Create(EnterAcquisition,
            this.WhenAnyValue(x => x.IsAcquisitionMode).Select(on => !on));
        ExitAcquisitionCommand = ReactiveCommand.Create(ExitAcquisition,
            this.WhenAnyValue(x => x.IsAcquisitionMode));

        // Keeps the page's IsActive equal to the mode, so entering or leaving acquisition through
        // any path switches the page with it.
        disposables.Add(this.WhenAnyValue(x => x.IsAcquisitionMode).Subscribe(on => Acquisition.IsActive = on));

        // The page counts as shown when the Simulator tab is visible and its view is attached, or
        // when the page is detached into its own window, whatever the tab state.
        disposables.Add(
            this.WhenAnyValue(x => x.IsTabShown, x => x.IsViewAttached, x => x.AcquisitionWindow.IsDetached)
                .Subscribe(v => Acquisition.IsPageShown = (v.Property1 && v.Property2) || v.Property3));
    }

    /// <summary>While the page shows, a pattern that arrives (the first one, or a recalculation) is what it illustrates.</summary>
    private void FollowFullPatternInAcquisition(SimulatedPattern pattern)
    {
        // A pattern that arrives outside acquisition mode leaves the page unchanged; it is shown
        // the next time the page is entered.
        if (IsAcquisitionMode)
        {
            ShowAcquisition(pattern);
        }
    }

    /// <summary>Show a pattern on the page with the Simulator's current anode, wavelength and K-alpha2 setting.</summary>
    private void ShowAcquisition(SimulatedPattern pattern)
    {
        // The anode is carried across by its name, so the Simulator's anode value must have the
        // same name as a member of AnodeMaterial, or Enum.Parse throws.
        Acquisition.Show(pattern, Lambda1, Enum.Parse<AnodeMaterial>(Anode.ToString()), KAlpha2, SourceName);
    }

    #endregion

    /// <summary>
    /// The prose that says what the highlighted reflection's intensity rests on.
    /// </summary>
    [Reactive]
    public partial string CauseTitle { get; private set; }

    [Reactive]
    public partial ArgandDiagram Argand { get; private set; }

    /// <summary>A notice on the explanation; empty when nothing needs saying.</summary>
    [Reactive]
    public partial string CauseNotice { get; private set; }

    [Reactive] public partial bool ShowSensitivityArrows { get; set; }

    /// <summary>
    /// Starts as a completed task, so anything that awaits the current explanation run never waits
    /// when no run has started.
    /// </summary>
    internal Task CauseRun { get; private set; } = Task.CompletedTask;

    /// <summary>The vectors drawn on the structure, positioned on the selected reflection's atoms.</summary>
    internal IReadOnlyList<MeshItem> SensitivityArrows { get; private set; } = [];

    /// <summary>
    /// Arrow mesh ids count from this negative base, away from the guide ids at -2070 and the bond
    /// marks at -2080 and -2081.
    /// </summary>
    internal const int ArrowIdBase = -3000;

    /// <summary>An arrow below this fraction of the longest reads as no arrow at all.</summary>
    private const double NegligibleArrow = 1e-6;

    /// <summary>
    /// The length given to the longest arrow; shorter arrows are scaled against it.
    /// </summary>
    internal const double LongestArrow = 0.8;

    /// <summary>The reflection explanation the Simulator asks the engine for.</summary>
    private readonly IReflectionExplainer explainer;

    /// <summary>What each site position changes, for the reflection being described.</summary>
    private readonly IStructureFactorSensitivity sensitivity;

    /// <summary>The reflection <see cref="causeGradients"/> describes.</summary>
    private (int H, int K, int L, double Lambda)? causeHkl;

    /// <summary>Advances for everything the description rests on, so a late answer does not describe the wrong reflection.</summary>
    private int causeGeneration;

    /// <summary>The engine's answer, kept for the arrows the scene draws for it.</summary>
    private IReadOnlyList<SiteGradient> causeGradients;

    public ReactiveCommand<Unit, Unit> ShowPlanesCommand { get; private set; }

    /// <summary>
    /// The tooltip that says what the control does for the highlighted reflection, and why, when it
    /// cannot.
    /// </summary>
    [Reactive]
    public partial string ShowPlanesTip { get; private set; } = ShowPlanesNoReflectionTip;

    /// <summary>The control shows the planes.</summary>
    internal const string ShowPlanesEnabledTip =
        "Show the planes of this reflection in the structure.";

    /// <summary>Nothing is highlighted.</summary>
    internal const string ShowPlanesNoReflectionTip =
        "Pick a reflection in the pattern first: there is no reflection to show.";

    /// <summary>Already open.</summary>
    internal const string ShowPlanesOpenTip =
        "The planes of this reflection are already open above. Use Back to structure to close them.";

    #region Simulation

    /// <summary>
    /// The full calculation uses a finer 2θ step than the drag preview, which uses twice this step.
    /// </summary>
    public const double FullStep = 0.02;
    public const double DragStep = 0.04;
    public const double DefaultTwoThetaMin = 10.0;
    public const double DefaultTwoThetaMax = 80.0;
    public const int HighlightCount = 5;
    public const string DefaultPresetKey = "Halite";

    public static readonly TimeSpan DragSampleInterval;

    private readonly Lazy<IDiffractionSimulator> simulator;
    private readonly IStructureEditor editor;
    private readonly CrystallographyEngineGate engineGate;
    private readonly IUIThreadServices ui;
    private readonly IDiffractionSimulatorStatePersistenceService persistence;
    private readonly ICrystalPresetCatalog catalog;
    private readonly ICopyTextClipboard clipboard;
    /// <summary>
    /// Each drag request carries its session number next to the request.
    /// </summary>
    private readonly Subject<(int, SimulationRequest)> dragRequests;
    private readonly Subject<Exception> faults;
    private readonly CompositeDisposable disposables;
    private readonly Lock requestLock;
    private int generation;
    private int dragSession;
    private CancellationTokenSource running;
    private SimulatedPattern lastFull;
    private (double, double) lastFullRange;
    private StructureModel dragStart;
    private string settingsFolder;
    private readonly bool ownsSimulator;
    private bool quiet;

    /// <summary>True once the simulator is closed.</summary>
    private bool isClosed;

    #endregion

    #region Scene

    /// <summary>
    /// Guide mesh ids count from this negative base, which keeps them apart from the arrow and bond
    /// mark ids.
    /// </summary>
    internal const int GuideIdBase = -2070;
    internal const double GuideHalfLength = 0.25;
    private const double GuideProbe = 0.001;
    private static readonly Rgba GuideColor;

    private Viewer3D.Crystal.CrystalStructure shownStructure;
    private AtomDrag atomDrag;

    /// <summary>
    /// B = BPerU × U, with BPerU equal to 8π²; for example, U = 0.01 gives B ≈ 0.79.
    /// </summary>
    public const double BPerU = 78.95683520871486;

    /// <summary>The last element the sliders address.</summary>
    internal const int LastElement = 98;
    /// <summary>
    /// The largest U the sliders allow, which is a B of about 79 by BPerU.
    /// </summary>
    internal const double MaximumU = 1.0;

    private static readonly string[] LatticeNames;
    private static readonly string[] LatticeTips;

    private readonly IDialogService dialog;
    private readonly IActiveWorkInscriptionHost activeWork;
    private (int, LatticeFreedom)? latticeFreedom;
    private int[] siteFreeCounts;
    private bool sourceQuiet;

    public const string ActiveWorkTipText = "Simulate a Cell of the model of the active work, as the Pelrenia editor has it now.";
    public const string NoActiveWorkTipText = "Open a work first: there is no active work.";

    #endregion

    #region Geometry

    internal const int BondMarkId = -2080;
    internal const int DihedralMarkId = -2081;
    internal const double MinimumBondLength = 0.5;
    internal const string NotBondedNotice = "These atoms are not bonded.";
    internal const string NoMoleculeReason = "The bonded network of this atom closes through the lattice, so there is no finite molecule. The coordination polyhedron moves instead.";
    private static readonly Rgba BondMarkColor;

    /// <summary>The engine that resolves the bonded network.</summary>
    private readonly IStructureGeometry geometry;

    /// <summary>The atom waiting for a partner.</summary>
    private AtomRef? pendingAtom;

    /// <summary>The measurement being shown, when there is one.</summary>
    private SelectedBond selectedBond;

    /// <summary>The current mouse gesture on a selected bond.</summary>
    private GeometryDrag geometryDrag;

    private bool moleculeFellBack;

    #endregion

    #region Profile

    public const double DefaultMaximumCounts = 10000.0;

    /// <summary>The only model the simulator assumes.</summary>
    public const string CrystalliteShape = "Sphere";
    public const double DefaultCrystalliteSize = 50.0;
    public const double DefaultMicrostrain = 0.1;
    public const double DefaultProfileEta = 0.5;
    public const double DefaultOrientationRatio = 1.0;
    public const double DefaultFaultProbability = 0.01;

    internal const string ReflectionOrigin = "the simulation";

    /// <summary>The reflection the click highlighted: the Miller indices, and the wavelength whose geometry gave its angle.</summary>
    private (int H, int K, int L, double Lambda)? picked;

    #endregion

    #region Rigid bodies

    internal const double RigidBodyDistortionWarningRatio = 0.8;
    internal const string NoRigidCandidateTip = "Choose the Group tool and click an atom: its molecule or coordination polyhedron becomes the rigid body.";
    internal const string NotFromActiveWorkTip = "Open the structure from the active work to write it back to the model.";
    internal const string UseInModelTipText = "Replace the Cell this structure was opened from with the edited structure, rigid bodies included. Refinement markers in that Cell are not kept.";
    internal const string CellChangedNotice = "The Cell this structure was opened from changed in the active work, so nothing was written. Open the structure from the active work again and repeat the edit.";
    public const string WriteReferenceCellTipText = "Write a ReferenceCell for this rigid body: the cell its internal geometry is measured in, taken from the current cell. On, the member coordinates are written for that cell and stay as written between runs. Off, the reference is the phase cell as written, and the member coordinates are rewritten after each run. Default: off.";
    internal const string WorkNotWritableNotice = "The model could not be written: no work is open, or a run is in progress. Wait for the run to end and try again.";

    private (AtomRef Origin, IReadOnlyList<AtomRef> Group)? rigidCandidate;
    private bool rigidQuiet;
    private string rigidShownBody;
    private bool distortionTouched;

    #endregion

    #region Group

    public const double DefaultTemperature = 295.0;
    public const double DefaultExpansion = 10.0;
    public const int MaxSupercell = 4;

    internal const string NoMixedSiteReason = "No site in this structure holds two elements.";

    /// <summary>The one thing said when a structure operation throws.</summary>
    internal const string StructureFailure =
        "The structure could not be changed: the engine could not apply this operation."
        + " The structure stays as it was; reset it or choose another option.";

    private readonly IStructureSymmetry symmetry;

    /// <summary>The generation the list of subgroups belongs to.</summary>
    private int subgroupGeneration;

    /// <summary>The list from the last structure, so a refresh that changes neither the list nor its selection raises no PropertyChanged.</summary>
    private string mixedSitesKey;

    /// <summary>The temperature a working version started from, for the editor's Reset node.</summary>
    private double? resetReferenceTemperature;

    #endregion
}
