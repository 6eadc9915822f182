/*
 * Builds the crystal defects tool: it fills each service from the argument, then the shared
 * container, then a default instance where one is given. It then sets up two structure views, the
 * defective block and the perfect lattice, and creates the commands with their enable rules.
 * Reactive subscriptions split property changes into three paths: a throttled full rebuild, an
 * immediate style-only refresh, and smaller refreshes for arrows, row colours and views. The setup
 * helpers, the default preset and the remembered view choices run last, after every subscription
 * is in place.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using BaseLibrary;
using BaseLibrary.General;
using BaseLibrary.Math;
using ElmeVex;
using EvroMex;
using Brivirel.Business.Crystals.Presets;
using Brivirel.Models.Crystals;
using Brivirel.ViewModels.Results.Structure;
using Brivirel.ViewModels.Tools.Crystallography;
using Brivirel.ViewModels.Tools.Selection;
using ReactiveUI;
using SkiaSharp;
using Pelrenia.CIF;
using Pelrenia.Objects.Crystallography;
using Pelrenia.Objects.Crystallography.Defects;
using Pelrenia.Results;
using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

public sealed partial class CrystalDefectsToolViewModel : ToolViewModelBase, ICrystalSceneInteraction
{
	#region Construction

	/// <summary>
	/// Every parameter is optional; a null argument falls through to the container and then, for
	/// some services, to a new default.
	/// </summary>
	public CrystalDefectsToolViewModel(
		ICellInscriptionReader? reader = null,
		ICrystalDefectGenerator? generator = null,
		ICrystalPresetCatalog? catalog = null,
		ICrystalDefectsStatePersistenceService? persistence = null,
		IUIThreadServices? ui = null,
		IScheduler? throttleScheduler = null,
		IDialogService? dialog = null,
		ICopyTextClipboard? clipboard = null,
		CrystallographyEngineGate? engineGate = null,
		IDefectAnimationGenerator? animationGenerator = null,
		IAtomicStrain? atomicStrain = null,
		Func<DateTimeOffset>? clock = null,
		ISelectionLoadFactory? selectionLoads = null)
	{
		// Each `??` moves on only when the step before gives null, so an argument always wins over
		// the container.
		this.atomicStrain = atomicStrain
			?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<IAtomicStrain>()
			?? new AtomicStrain();
		// The reader has no default instance, so it stays null if neither the argument nor the
		// container supplies one; the dialog and clipboard below work the same way.
		this.reader = reader ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<ICellInscriptionReader>();
		// The fallback generator is built on a void analysis service taken from the container.
		this.generator = generator
			?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<ICrystalDefectGenerator>()
			?? new CrystalDefectGenerator(BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<global::Pelrenia.Objects.Crystallography.IVoidAnalysisService>());

		// This must follow the generator assignment, because the animator is resolved from
		// `this.generator` as well as the argument.
		animator = ResolveAnimator(animationGenerator, this.generator);

		this.catalog = catalog
			?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<ICrystalPresetCatalog>()
			?? new CrystalPresetCatalog();
		this.persistence = persistence
			?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<ICrystalDefectsStatePersistenceService>()
			?? new CrystalDefectsStatePersistenceService(null);
		// The UI services are required: with neither an argument nor a container entry,
		// construction stops here with ArgumentNullException.
		this.ui = ui ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<IUIThreadServices>()
			?? throw new ArgumentNullException(nameof(ui));
		this.dialog = dialog ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<IDialogService>();
		this.clipboard = clipboard ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<ICopyTextClipboard>();
		this.engineGate = engineGate ?? new CrystallographyEngineGate();
		// One scheduler serves the throttle, the default clock and the selection loads, so their
		// timing agrees.
		IScheduler waitScheduler = throttleScheduler ?? TaskPoolScheduler.Default;
		// The default clock reads the scheduler's time, so a virtual scheduler also moves the
		// clock.
		this.clock = clock ?? (() => waitScheduler.Now);

		// A watched cell waits on the scheduler the rebuilds throttle on, so a test clock drives both.
		selection = (selectionLoads
			?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<ISelectionLoadFactory>()
			?? new SelectionLoadFactory())
			.Create(waitScheduler, this.ui, ApplyWatchedPresetAsync, CancelPerfect, faults);
		// The selection loader is registered with the view model's disposables, so it is released
		// along with the other subscriptions.
		disposables.Add(selection);

		Structure = new CrystalStructureViewModel
		{
			ExportName = "Crystal Defects",
			FallbackExportFolder = () => PortablePaths.PersonalMediaFolder()
				?? PortablePaths.PersonalFolder() ?? PortablePaths.TempFolder(),
			ShowBoundaryAtoms = false,
			CompleteCoordination = false,
			IsFiniteBlock = true,
			// The block and its frames are drawn whole, as AnimationSceneInput composes animation frames:
			// with no cost limit (the view has no block size to shrink).
			MaxCost = int.MaxValue,
			ShowLabels = false,
			KeepViewChoices   = true,
			KeepUserAppearance = true
		};

		// The perfect lattice views the same scene, so the two share a camera. The defective card leads.
		PerfectStructure = new CrystalStructureViewModel(Structure.Camera)
		{
			ExportName = "Crystal Defects (perfect crystal)",
			FallbackExportFolder = () => PortablePaths.PersonalMediaFolder()
				?? PortablePaths.PersonalFolder() ?? PortablePaths.TempFolder(),
			ShowBoundaryAtoms = false,
			CompleteCoordination = false,
			IsFiniteBlock = true,
			MaxCost = int.MaxValue,
			ShowLabels = false,
			ShowOptions = false,
			KeepViewChoices = true,
			FrameLeader = Structure
		};

		// The stepping commands are enabled only while the block has circuit steps.
		var idle = this.WhenAnyValue(x => x.CircuitStepCount, steps => steps > 0);

		// Loading is enabled only while a preset is selected.
		LoadPresetCommand = ReactiveCommand.CreateFromTask(LoadSelectedPresetAsync, this.WhenAnyValue(x => x.SelectedPreset).Select(p => p != null));
		// The watch returns a subscription, which is registered so that it stops with the view
		// model.
		disposables.Add(selection.Watch(this.WhenAnyValue(x => x.SelectedPreset), IsPresetSettled, ApplyChosenPresetAsync));
		ResetCommand = ReactiveCommand.CreateFromTask(ResetAsync);
		CopyInscriptionCommand = ReactiveCommand.Create(CopyInscription);

		PreviousStepCommand = ReactiveCommand.Create(StepBack, idle);
		NextStepCommand = ReactiveCommand.Create(StepForward, idle);
		WholeCircuitCommand = ReactiveCommand.Create(WalkWholeCircuit, idle);

		// Enabled when there are no steps, in a mechanism, or when a block exists; for example, 3
		// steps with no mechanism and a null block leaves it disabled.
		LookAlongLineCommand = ReactiveCommand.Create(LookAlongLine,
			this.WhenAnyValue(x => x.CircuitStepCount, x => x.IsMechanism, x => x.Block,
				(steps, mechanism, block) => steps == 0 || mechanism || block != null));
		// Enabled only when the block carries a Burgers vector.
		LookAlongBCommand = ReactiveCommand.Create(LookAlongB,
			this.WhenAnyValue(x => x.Block, block => block?.Burgers != null));

		// These two commands have opposite conditions on ImageFocused, so exactly one of them is
		// enabled at a time.
		FocusImageCommand = ReactiveCommand.Create(FocusImage, this.WhenAnyValue(x => x.ImageFocused, focused => !focused));
		ExitImageFocusCommand = ReactiveCommand.Create(ExitImageFocus, this.WhenAnyValue(x => x.ImageFocused));

		// There is no Skip, so this runs once at subscription and again whenever the hidden count,
		// the scene or the mesh changes. Each run resets the boundary and mesh toggles and
		// refreshes the labels.
		disposables.Add(Structure.WhenAnyValue(x => x.HiddenAtomCount, x => x.Scene, x => x.IsMeshShown)
			.Subscribe(_ => { CanShowBoundaryAtoms = true; ShowBoundaryAtoms = false; HideMesh = false; RefreshLabels(); }));

		// Buffer(2, 1) pairs each value with the one before it. For example, A, A, B gives [A,A],
		// which is dropped, then [A,B], which reaches OnDefectSwitched.
		disposables.Add(this.WhenAnyValue(x => x.SelectedDefect)
			.Buffer(2, 1)
			.Where(pair => pair.Count == 2 && pair[0] != pair[1])
			.Subscribe(OnDefectSwitched));
		// With no Skip, the initial cell text is handled once at construction.
		disposables.Add(this.WhenAnyValue(x => x.CellText)
			.Subscribe(OnCellTextChanged));
		// Skip(1) drops the value WhenAnyValue emits on subscribing, so the initial block count is
		// not reapplied.
		disposables.Add(this.WhenAnyValue(x => x.BlockCells)
			.Skip(1)
			.Subscribe(ApplyBlockCells));
		// Every input that changes the model merges into one stream. Skip(1) on each input stops a
		// rebuild at construction. The throttle runs one rebuild after GenerateDelay passes with
		// no change, so three quick edits give one rebuild. Block dimensions must pass
		// IsNewBlockShape, and ApplyBlockShape runs at once for each shape that passes, ahead of
		// the throttle.
		disposables.Add(this.WhenAnyValue(x => x.CellText, x => x.BlockCells, x => x.Poisson, x => x.RadiusRatio)
			.Skip(1)
			.Select(_ => Unit.Default)
			.Merge(this.WhenAnyValue(x => x.CellsA, x => x.CellsB, x => x.CellsC)
				.Skip(1)
				.Where(IsNewBlockShape)
				.Do(ApplyBlockShape)
				.Select(_ => Unit.Default))
			.Merge(this.WhenAnyValue(x => x.SubstitutionalElement, x => x.InterstitialElement, x => x.VoidKind, x => x.RelaxVacancy)
				.Skip(1).Select(_ => Unit.Default))
			.Merge(this.WhenAnyValue(x => x.AnimationFrames)
				.Skip(1).Select(_ => Unit.Default))
			.Merge(this.WhenAnyValue(x => x.AnnihilationCaseIndex, x => x.StackingFaultEnergy, x => x.ShearModulus, x => x.SelectedFaultMetal)
				.Skip(1).Select(_ => Unit.Default))
			.Merge(this.WhenAnyValue(x => x.CoreRadiusFactor, x => x.CircuitHalfSize, x => x.SnapCore)
				.Skip(1).Select(_ => Unit.Default))
			.Merge(this.WhenAnyValue(x => x.MigrationJumps, x => x.MigrationSeed)
				.Skip(1).Select(_ => Unit.Default))
			.Merge(this.WhenAnyValue(x => x.BoundaryAngle, x => x.BoundaryDislocations, x => x.BoundarySeed)
				.Skip(1).Select(_ => Unit.Default))
			.Merge(this.WhenAnyValue(x => x.DissociationStageIndex, x => x.TwinLayers)
				.Skip(1).Select(_ => Unit.Default))
			.Throttle(GenerateDelay, waitScheduler)
			.Subscribe(_ => RebuildForCurrentDefect()));
		// Display-only settings bypass the throttle and restyle the existing scene at once,
		// without regenerating it.
		disposables.Add(this.WhenAnyValue(x => x.Highlight, x => x.ShowOnlyNear, x => x.NearDistance, x => x.ShowOnePlane)
			.Skip(1)
			.Select(_ => System.Reactive.Unit.Default)
			.Merge(this.WhenAnyValue(x => x.ColorModeIndex, x => x.PlaneOffset).Skip(1)
				.Select(_ => System.Reactive.Unit.Default))
			.Merge(this.WhenAnyValue(x => x.DisplacementPartIndex).Skip(1)
				.Select(_ => System.Reactive.Unit.Default))
			.Merge(this.WhenAnyValue(x => x.StrainComponentIndex).Skip(1)
				.Select(_ => System.Reactive.Unit.Default))
			.Subscribe(_ => { RebuildStyleOnly(); RefreshPerfectColouring(); }));
		// With no Skip, the arrows and row colour are set once at construction.
		disposables.Add(this.WhenAnyValue(x => x.ShowDistortionArrows, x => x.ColorModeIndex)
			.Subscribe(_ => RefreshArrows()));
		disposables.Add(this.WhenAnyValue(x => x.ColorModeIndex)
			.Subscribe(_ => RefreshRowColour()));
		// Switching near-only mode also asks for a full rebuild straight away, outside the
		// throttled stream.
		disposables.Add(this.WhenAnyValue(x => x.ShowOnlyNear).Skip(1)
			.Subscribe(_ => RebuildForCurrentDefect()));

		disposables.Add(this.WhenAnyValue(x => x.Exaggeration, x => x.ShowCircuit, x => x.CircuitStep, x => x.ShowClosureFailure)
			.Skip(1)
			.Subscribe(_ => RecolourRows()));
		disposables.Add(this.WhenAnyValue(x => x.ShowDistortionArrows)
			.Skip(1).Subscribe(_ => RefreshArrows()));
		disposables.Add(this.WhenAnyValue(x => x.BondArrowsIndex)
			.Skip(1).Subscribe(_ => RefreshArrows()));
		// This runs at subscription too, so the arrows start out matching the circuit state.
		disposables.Add(this.WhenAnyValue(x => x.ShowClosureFailure, x => x.ShowCircuit, x => x.CircuitStepCount)
			.Subscribe(_ => RefreshArrows()));
		disposables.Add(this.WhenAnyValue(x => x.ShowPerfectSideBySide, x => x.CanShowPerfectSideBySide, x => x.IsComparison)
			.Subscribe(_ => RefreshPerfectComparison()));
		// Each defect keeps its own live style.
		disposables.Add(Structure.WhenAnyValue(x => x.Style, x => x.ShowLabels, x => x.BallScale, x => x.IsPerspective)
			.Subscribe(_ => { if (SelectedDefect is { } d) styles[d] = St(); }));
		// Step changes update the view before the rows are recoloured.
		disposables.Add(this.WhenAnyValue(x => x.CircuitStep, x => x.CircuitStepCount)
			.Subscribe(_ => { LoadView(); RecolourRows(); }));
		// The helpers run after every subscription exists, so state they set can reach the
		// handlers above.
		CreateMechanisms();
		CreateModels();
		CreatePlacement();
		CreateEntries();
		ConfigureForDefect(SelectedDefect);
		// The default preset is applied after ConfigureForDefect has set up the current defect.
		ApplyPreset(DefaultPreset(SelectedDefect));

		// This is called only after the preset is applied, so the remembered first choices reflect
		// the state the preset leaves.
		Structure.RememberViewChoicesAsFirst();
		PerfectStructure.RememberViewChoicesAsFirst();
	}

	#endregion
}
