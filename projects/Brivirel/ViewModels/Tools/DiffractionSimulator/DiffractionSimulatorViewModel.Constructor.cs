/*
 * Builds the diffraction simulator view model. The static constructor fills the shared lists and
 * colours once, and the instance constructor resolves each dependency, creates the child view
 * models and commands, and sets the opening values. A dependency passed in wins; otherwise the
 * container is asked, then a default instance is built, and most defaults are built on the same
 * structure editor. The opening values are assigned while quiet is true. The Initialize steps then
 * wire each area of the tool, and last, sampled drag requests each start a run.
 */
using Unit = ReactiveUI.Primitives.RxVoid;
using BaseLibrary;
using ElmeVex;
using EvroMex;
using Brivirel.Business.Crystals.Presets;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Results.Reflection;
using Brivirel.ViewModels.Results.Structure;
using Brivirel.ViewModels.Tools.Crystallography;
using ReactiveUI;
using Pelrenia.CIF;
using Pelrenia.SearchMatch;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Viewer3D;
using static Pelrenia.Basic.RadiationList;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

public sealed partial class DiffractionSimulatorViewModel
{
    static DiffractionSimulatorViewModel()
    {
        // A drag asks for at most one fast pattern in this interval; the last position wins.
        DragSampleInterval = TimeSpan.FromMilliseconds(50);
        GuideColor = new Rgba(0x20, 0x90, 0xFF, 0xC0);
        BondMarkColor = new Rgba(0xFF, 0xC8, 0x00);
        // LatticeNames and LatticeTips are parallel lists: index i of each describes the same cell
        // parameter, in the order a, b, c, α, β, γ.
        LatticeNames = ["a (Å)", "b (Å)", "c (Å)", "α (°)", "β (°)", "γ (°)"];
        LatticeTips = ["The cell edge a, in ångström.", "The cell edge b, in ångström.", "The cell edge c, in ångström.",
            "The angle α between b and c, in degrees.", "The angle β between a and c, in degrees.", "The angle γ between a and b, in degrees."];
        // Keeps the elements with Z from 1 through LastElement inclusive, ordered by Z, so the
        // list follows the periodic order whatever order ElementTable.All uses.
        Elements = [.. ElementTable.All.Where(e => e.Z >= 1 && e.Z <= LastElement).OrderBy(e => e.Z).Select(e => e.Symbol)];
        // Enum.GetValues returns the members sorted by their underlying values, which fixes the
        // order shown in the tool and group pickers.
        GeometryTools = Enum.GetValues<SimulatorTool>();
        GroupTargets = Enum.GetValues<SimulatorGroupTarget>();
    }

    /// <summary>
    /// Dependencies that are not supplied come from the container, then from a default instance; the UI thread
    /// service has no default. A simulator not supplied is made here, on first use, and disposed on closing.
    /// </summary>
    public DiffractionSimulatorViewModel(
        IDiffractionSimulator? simulator = null,
        IStructureEditor? editor = null,
        CrystallographyEngineGate? engineGate = null,
        IUIThreadServices? ui = null,
        IDiffractionSimulatorStatePersistenceService? persistence = null,
        ICrystalPresetCatalog? catalog = null,
        ICopyTextClipboard? clipboard = null,
        IDialogService? dialog = null,
        IActiveWorkInscriptionHost? activeWork = null,
        IStructureGeometry? geometry = null,
        IStructureSymmetry? symmetry = null,
        IReflectionExplainer? explainer = null,
        IStructureFactorSensitivity? sensitivity = null,
        Acquisition.DataAcquisitionViewModel? acquisition = null)
    {
        var container = BaseLibrary.DependencyInjection.Locator.ConstantContainer;
        // The editor is resolved first because the default simulator, geometry, symmetry and
        // sensitivity are all built on this same instance.
        this.editor = editor ?? container.Resolve<IStructureEditor>() ?? new StructureEditor();
        IStructureEditor shared = this.editor;
        // Records whether this instance made the simulator, which decides whether it is disposed
        // on closing.
        ownsSimulator = simulator is null;
        // Lazy delays building the default engine until first access; a supplied simulator is
        // wrapped as an already-created value.
        this.simulator = simulator is null ? new Lazy<IDiffractionSimulator>(() => new global::Pelrenia.SearchMatch.DiffractionSimulator(shared)) : new Lazy<IDiffractionSimulator>(simulator);
        this.engineGate = engineGate ?? new CrystallographyEngineGate();
        // No default exists here, so a missing argument plus an empty container throws
        // ArgumentNullException naming ui.
        this.ui = ui ?? container.Resolve<IUIThreadServices>() ?? throw new ArgumentNullException(nameof(ui));
        this.persistence = persistence ?? container.Resolve<IDiffractionSimulatorStatePersistenceService>() ?? new DiffractionSimulatorStatePersistenceService();
        this.catalog = catalog ?? container.Resolve<ICrystalPresetCatalog>() ?? new CrystalPresetCatalog();
        // Clipboard and dialog have no fallback instance, so they hold whatever the container
        // returns.
        this.clipboard = clipboard ?? container.Resolve<ICopyTextClipboard>();
        this.dialog = dialog ?? container.Resolve<IDialogService>();
        // Active work comes only from the argument; it is never looked up in the container.
        this.activeWork = activeWork;
        this.geometry = geometry ?? container.Resolve<IStructureGeometry>() ?? new StructureGeometry(shared);
        this.symmetry = symmetry ?? container.Resolve<IStructureSymmetry>() ?? new StructureSymmetry(shared);
        this.explainer = explainer ?? container.Resolve<IReflectionExplainer>() ?? new ReflectionExplainer();
        this.sensitivity = sensitivity ?? container.Resolve<IStructureFactorSensitivity>() ?? new StructureFactorSensitivity(shared);

        // These are created before the child view models and Initialize steps, which may use them.
        dragRequests = new();
        faults = new();
        disposables = [];
        requestLock = new();

        Chart = new SimulatorChartViewModel();
        Sites = [];
        Presets = this.catalog.ToolListing;
        // Setting Interaction to this routes scene interactions from the structure view back to
        // this class.
        Structure = new CrystalStructureViewModel { ExportName = Title, Interaction = this };
        ReflectionExplorer = new ReflectionExplorerViewModel();
        StructureWindow = new DetachToWindowViewModel();
        PatternWindow = new DetachToWindowViewModel();
        ArgandWindow = new DetachToWindowViewModel();
        AcquisitionWindow = new DetachToWindowViewModel();
        CreateAcquisition(acquisition);

        // The values a session opens with; a saved state replaces them in SetSettingsFolder.
        quiet = true;
        Anode = AnodeTube.Cu;
        KAlpha2 = true;
        // Lambda1 is derived from Anode and KAlpha2, so both must be set before this line.
        Lambda1 = SimulationRadiation.FromAnode(Anode, KAlpha2).Lambda1;
        (TwoThetaMin, TwoThetaMax) = (DefaultTwoThetaMin, DefaultTwoThetaMax);
        ShowDifference = true;
        ApplyMicrostructureState(null);
        MaximumCounts = DefaultMaximumCounts;
        NoiseSeed = 1;
        // The chained assignment starts the reference and current temperatures at the same default
        // value.
        ReferenceTemperature = Temperature = DefaultTemperature;
        Expansion = DefaultExpansion;
        (SupercellA, SupercellB, SupercellC) = (1, 1, 1);
        RigidBodyNames = [];
        ActiveWorkTip = activeWork is null ? NoActiveWorkTipText : ActiveWorkTipText;
        quiet = false;

        ResetCommand = ReactiveCommand.Create(Reset);
        CopyHighlightsCommand = ReactiveCommand.CreateFromTask(CopyHighlightsAsync);
        OpenCifCommand = ReactiveCommand.CreateFromTask(OpenCifAsync);
        // Observable.Return emits HasActiveWork once, so the command's enabled state is fixed at
        // construction.
        LoadFromActiveWorkCommand = ReactiveCommand.CreateFromTask(LoadFromActiveWorkAsync, Observable.Return(HasActiveWork));
        ClosePlanesCommand = ReactiveCommand.Create(ClosePlanes);

        // The Initialize steps run only after the opening values and commands exist, because they
        // may read both.
        InitializeInstrument();
        InitializeMicrostructure();
        InitializeEditing();
        InitializeStructure();
        InitializeGeometry();
        InitializeRigidBody();
        InitializeCause();
        InitializeViews();
        InitializeAcquisition();

        // A drag's fast patterns are sampled, so a quick gesture asks the engine for the latest position only.
        disposables.Add(dragRequests.Sample(DragSampleInterval)
            .Subscribe(r => _ = RunAsync(r.Item2, r.Item1)));
    }
}
