using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using BaseLibrary.Numbers;
using BaseLibrary.Text;
using DynamicData;
using Brivirel.Models.Results;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Results.Reflection;
using Brivirel.ViewModels.Results.Structure;
using ReactiveUI;
using Unit = ReactiveUI.Primitives.RxVoid;

namespace Brivirel.ViewModels.Results;


/// <summary>
/// ViewModel for results of one phase after refinement (e.g. cell parameters, rietveld chart, anisotropic structures, etc.)
/// </summary>
public partial class ResultsPhaseViewModel : ResultsViewModelBase<global::Pelrenia.Results.ResultsPhase>
{
	public ReflectionExplorerViewModel ReflectionExplorerVM { get; } = new ReflectionExplorerViewModel();

	/// <summary>
	/// Systematic part of the uncertainty, passed on to the reflection explorer.
	/// </summary>
	public double? USystematic { get; set; }

	internal ResultsImageStageViewModel? Stage { get; set; }
	public ResultsImageStageViewModel? ImageStage => Stage;

	public ResultsPhaseGeneralViewModel ResultsGeneralVM
	{
		// The slots 0 to 4 are filled by SetInitialValues; TotalViewModels must stay 5 to match
		// them.
		get { return viewmodels[0] as ResultsPhaseGeneralViewModel; }
		private set { viewmodels[0] = value; }
	}


	public ResultsReflectionViewModel ResultsReflectionVM
	{
		get { return viewmodels[1] as ResultsReflectionViewModel; }
		private set { viewmodels[1] = value; }
	}

	public ResultsMicrostructureViewModel ResultsMicrostructureVM
	{
		get { return viewmodels[2] as ResultsMicrostructureViewModel; }
		private set { viewmodels[2] = value; }
	}

	public ResultsBondsViewModel ResultsBondsVM
	{
		get { return viewmodels[3] as ResultsBondsViewModel; }
		private set { viewmodels[3] = value; }
	}

	public CrystalStructureViewModel ResultsStructureVM
	{
		get { return viewmodels[4] as CrystalStructureViewModel; }
		private set { viewmodels[4] = value; }
	}

	[Reactive] public partial bool HasStructure { get; private set; }
	protected override byte TotalViewModels
	{
		get
		{
			return 5;
		}
	}

	public string Label => Results == null ? string.Empty : Results.Label;
	[Reactive] public partial int SelectedIndexTab { get; set; }

	public List<Results3DImageViewModel> Results3DImageVM { get; } = new List<Results3DImageViewModel>();

	private Subject<bool> changeHas3DImage = new Subject<bool>();
	private ObservableAsPropertyHelper<bool> has3DImage;
	public bool Has3DImage => has3DImage.Value;

	[Reactive] public partial Results3DImageViewModel? Results3DImageVMSelected { get; set; }


	public List<ResultsChartViewModel> ResultsChartVM { get; } = new List<ResultsChartViewModel>();
	[Reactive] public partial bool HasChart { get; private set; }
	[Reactive] public partial ResultsChartViewModel? ResultsChartVMSelected { get; set; }

	/// <summary>
	/// Hook for an external provider to attach the shared size distribution sources
	/// to the charts it creates.
	/// </summary>
	internal SizeDistributionSourceProvider? SizeSources { get; set; }

	/// <summary> External provider for creating chart view model </summary>
	internal Func<ResultsChartViewModel> CreateChart
	{
		get
		{
			return createChart;
		}
	}
	Func<ResultsChartViewModel> createChart = () => new ResultsChartViewModel(null, null, null);

	/// <summary>
	/// External provider for creating image view model
	/// </summary>
	internal Func<Results3DImageViewModel> CreateImage { get; set; } = () => new Results3DImageViewModel(null, null);


	[Reactive] public partial Results3DImageViewModel? ImageOnPage { get; private set; }
	[Reactive] public partial bool IsSelectedImageElsewhere { get; private set; }
	[Reactive] public partial string? SelectedImageLocationText { get; private set; }
	public ReactiveCommand<Unit, Unit> BringBackSelectedCommand { get; }


	public ResultsPhaseViewModel()
	{
		changeHas3DImage
			.ObserveOn(RxSchedulers.MainThreadScheduler)
			.ToProperty(this, x => x.Has3DImage, out has3DImage);

		Observable.Switch(this.WhenAnyValue(x => x.Results3DImageVMSelected)
			.Select(img => img is not null ? img.WhenAnyValue(i => i.Host).Select(h => (img, h)) : Observable.Return((img: (Results3DImageViewModel?)null, h: ImageHost.Page))))
			.Subscribe(s =>
			{
				SelectedImageLocationText = s.h switch
				{
					ImageHost.FocusA or ImageHost.FocusB => "This image is shown in focus mode.",
					ImageHost.Window => "This image is open in a separate window.",
					_ => string.Empty,
				};
				// FocusA, FocusB and Window all count as elsewhere; only Page puts the image on the
				// page.
				IsSelectedImageElsewhere = s.img is not null && s.h != ImageHost.Page;
				ImageOnPage = s.h == ImageHost.Page ? s.img : null;
			});

		BringBackSelectedCommand = TrackCommand(ReactiveCommand.Create(() =>
		{
			Results3DImageViewModel? img = Results3DImageVMSelected;
			if (img is null || Stage is null) return;
			if (img.Host == ImageHost.Window) Stage.BringBack(img);
			else if (img.Host != ImageHost.Page) Stage.ExitFocus(); // off the stage (focus / window+focus): back to its home
		}, this.WhenAnyValue(x=>x.IsSelectedImageElsewhere)));

		CreateStructureFocus();

		// View planes from the reflection grid: opens the explorer with the one reflection selected
		RUIDisposables.Add(ResultsReflectionVM.ShowPlanesRequested.Subscribe(r => OpenReflection(new[] { r }, r)));
	}


	/// <summary>
	/// Opens the reflection explorer with the <paramref name="overlapping"/> reflections and <paramref name="selected"/>
	/// current, from this phase's crystal cell.
	/// </summary>
	public void OpenReflection(IReadOnlyList<global::Pelrenia.Results.ResultsReflection> overlapping, global::Pelrenia.Results.ResultsReflection selected)
	{
		ArgumentNullException.ThrowIfNull(overlapping);
		ArgumentNullException.ThrowIfNull(selected);

		// Plain guards: a structure, a cell and a usable wavelength.
		if (!HasStructure || Results?.Cell is not { } cell || !double.IsFinite(selected.Radiation) || selected.Radiation <= 0) return;

		var choices = new List<ReflectionChoice>();
		int current = 0;
		foreach (global::Pelrenia.Results.ResultsReflection r in overlapping)
		{
			ReflectionChoice? c = ToChoice(r);
			if (c is null) continue;
			// The index is taken before Add, so it points at the selected entry among the kept
			// choices, skipping reflections without indices; if the selected one is skipped, the
			// first choice is current.
			if (ReferenceEquals(r, selected)) current = choices.Count;
			choices.Add(c); // the order given
		}
		// Nothing to show when no overlapping reflection has full h, k, l indices.
		if (choices.Count == 0) return;

		// The planes view starts from this phase's structure
		ReflectionExplorerVM.StartPlanesFrom(ResultsStructureVM);
		ReflectionExplorerVM.Show(new ReflectionExplorerInput(cell, selected.Radiation, choices, current, USystematic, 2));
		// Tab 7 is the reflection explorer tab, which AfterSetResult resets when the structure is
		// gone.
		SelectedIndexTab = 7;
	}

	private ReflectionChoice? ToChoice(global::Pelrenia.Results.ResultsReflection r)
	{
		// All three Miller indices are needed to place a reflection.
		if (r.H is not { } h || r.K is not { } k || r.L is not { } l) return null; // no indices
		return new ReflectionChoice(Label, h, k, l, NumberESDOrNull(r.D), NumberESDOrNull(r.TwoTheta), NumberESDOrNull(r.F), NumberESDOrNull(r.IRelative), "the fit");
	}

	/// <summary>A finite value of the estimate, or null.</summary>
	internal static double? NumberESDOrNull(NumberESD? n) => n is { } e && e.HasValue && double.IsFinite(e.Value) ? e.Value : null;

	protected override void SetInitialValues()
	{
		ResultsGeneralVM = new ResultsPhaseGeneralViewModel();
		ResultsReflectionVM = new ResultsReflectionViewModel();
		ResultsMicrostructureVM = new ResultsMicrostructureViewModel();
		ResultsBondsVM = new ResultsBondsViewModel();
		ResultsStructureVM = new CrystalStructureViewModel();
		// The bonds view draws into the structure view, so both must exist before this assignment.
		ResultsBondsVM.DrawingTarget = ResultsStructureVM;
	}


	protected override void ClearResults()
	{
		CloseImages();
		CloseCharts();
	}

	private void CloseCharts()
	{
		foreach (var chartVM in ResultsChartVM)
		{
			chartVM.IsClosing();
		}
		ResultsChartVM.Clear();
	}

	/// <summary>
	/// Mode key per object: equal occurrences of the same image type share one entry (so "+/- 3D" switches both).
	/// </summary>
	internal static string ImageModeKey(IReadOnlyList<global::Pelrenia.Results.Results3DData> images, int index)
	{
		string? label = images[index]?.Label;
		// Counts earlier entries with the same label, so for labels A, B, A the keys are "A#1",
		// "B#1", "A#2"; a null label gives "#1", "#2" and so on.
		int occurrence = 1 + images.Take(index).Count(d => d?.Label == label);
		return $"{label}#{occurrence}";
	}

	// Subscriptions to the 3D-mode, axes-frame and parameters state of the current images
	private CompositeDisposable imageSubscriptions = new CompositeDisposable();
	// Per mode key, the state survives reloads of the file
	private readonly Dictionary<string, bool> imageModes = new Dictionary<string, bool>();
	private readonly Dictionary<string, bool> imageFrames = new Dictionary<string, bool>();

	private void CloseImages()
	{
		// Disposing first stops the mode, frame and parameter handlers before the images are
		// closed, so closing writes no state into the dictionaries.
		imageSubscriptions.Dispose();
		imageSubscriptions = new CompositeDisposable();
		// The stage gets an empty list before the images close, so it holds none of them.
		Stage?.SetPageImages(this, Array.Empty<Results3DImageViewModel>());

		foreach (var imageVM in Results3DImageVM)
		{
			imageVM.IsClosing();
		}
		// The dictionaries are not cleared, so mode and frame settings outlast this.
		Results3DImageVM.Clear(); // clears the list but does not dispose it

	}

	public override void IsClosing()
	{
		CloseImages();
		CloseCharts();
		ReflectionExplorerVM.PlanesStructure.IsClosing();
		// Detached windows are brought back before the base closes, so none stays open after the
		// phase.
		ReflectionExplorerVM.ViewsWindow.BringBack();
		StructureWindow.BringBack();
		base.IsClosing();
	}

	internal override void ChangeTheme(bool isDark)
	{
		ResultsGeneralVM?.ChangeTheme(isDark);
	}


	protected override void AfterSetResult()
	{
		ResultsGeneralVM.SetAnalysis(Analysis);
		ResultsReflectionVM.SetAnalysis(Analysis);
		ResultsMicrostructureVM.SetAnalysis(Analysis);
		ResultsBondsVM.SetAnalysis(Analysis);

		ResultsGeneralVM.SetResults(Results);
		ResultsReflectionVM.SetResults(Results);
		ResultsMicrostructureVM.SetResults(Results);
		ResultsBondsVM.SetResults(Results);

		// Tabs 2 to 6 are microstructure, bonds, structure, 3D images and charts; a selected tab
		// that has lost its content falls back to the general tab.
		if (ResultsMicrostructureVM.Microstructures.Count == 0 && SelectedIndexTab == 2)
		{
			SelectedIndexTab = 0;
		}

		if (ResultsBondsVM.BondDistances.Count == 0 && SelectedIndexTab == 3)
		{
			SelectedIndexTab = 0;
		}

		ResultsStructureInput? input = ResultsStructureAdapter.FromCell(Results?.Cell);

		// The export name and the appearance are keyed by the phase label
		ResultsStructureVM.ExportName = $"Structure {Label}";
		ResultsStructureVM.AppearanceKey = Label;
		ReflectionExplorerVM.PlanesStructure.AppearanceKey = ReflectionExplorerViewModel.PlanesAppearanceKey(Label);
		// A null input clears the structure, and HasStructure below follows it.
		ResultsStructureVM.SetStructure(input?.Structure, input?.Describer, input?.Displacements, input?.Polyhedra, input?.BondCandidates, input?.Coordination);
		HasStructure = input is not null;
		if (!HasStructure && SelectedIndexTab == 4)
		{
			SelectedIndexTab = 0;
		}

		// The explorer holds reflections of the earlier results, so it is cleared on every new
		// result.
		ReflectionExplorerVM.Clear();
		if (!HasStructure && SelectedIndexTab == 7) SelectedIndexTab = 0;

		CloseImages();
		for (int index = 0; index < (Results?.Data3D?.Count ?? 0); index++)
		{
			var imageVM = CreateImage();
			imageVM.SetPool(Pool);
			imageVM.SetCell(Results.Cell);

			// The same image type shares the mode – and its setting survives reloading the file

			string modeKey = ImageModeKey(Results.Data3D, index);
			// A stored true re-enters both-side before SetResults, so the restored 3D mode applies
			// to the new data; keys never seen start flat.
			bool wasBothSide = imageModes.TryGetValue(modeKey, out bool wasOn) && wasOn;
			if (wasBothSide) imageVM.EnterBothSide();
			imageVM.SetResults(Results.Data3D[index]);
			imageVM.Is3DMode = wasBothSide;
			// Skip(1) drops the initial value, so only user changes are remembered per mode key
			// and outlive CloseImages.
			imageSubscriptions.Add(imageVM.WhenAnyValue(x => x.Is3DMode).Skip(1).Subscribe(on => imageModes[modeKey] = on));
			// The axes frame defaults to shown; only a stored false hides it after a reload.
			imageVM.ShowAxesFrame = !imageFrames.TryGetValue(modeKey, out var frameOn) || frameOn;
			imageSubscriptions.Add(imageVM.WhenAnyValue(x => x.ShowAxesFrame).Skip(1).Subscribe(on => imageFrames[modeKey] = on));

			Results3DImageVM.Add(imageVM);
		}

		// Every image's stage context is the phase holding it and its list; without a stage there is none
		foreach (var imageVM in Results3DImageVM)
		{
			// Runs after all images are added, so each context sees the full list.
			imageVM.SetStageContext(Stage == null ? null : new ImageStageContext(Stage, this, Label, Results3DImageVM));
		}
		Stage?.SetPageImages(this, Results3DImageVM);

		// Opening or closing the parameters of one image does the same for the others
		foreach (var imageVM in Results3DImageVM)
		{
			imageSubscriptions.Add(imageVM.WhenAnyValue(x => x.IsParametersOpen).Skip(1).Subscribe(open =>
			{
				// The inequality check stops the sync from echoing: setting an image to the value
				// it already has raises no change, so the loop ends after one pass.
				foreach (var other in Results3DImageVM) if (other.IsParametersOpen != open) other.IsParametersOpen = open;
			}));
		}

		if (Results3DImageVM.Count == 0 && SelectedIndexTab == 5)
		{
			SelectedIndexTab = 0;
		}

		changeHas3DImage.OnNext(Results3DImageVM.Count > 0);

		// The label is kept before the charts are rebuilt, so the same chart is selected again
		// when it still exists; otherwise the first one, or null with no charts.
		string? selectedChartLabel = ResultsChartVMSelected?.Label;
		// Cleared before CloseCharts so the selection never refers to a closed chart.
		ResultsChartVMSelected = null;
		CloseCharts();
		for (int index = 0; index < (Results?.DataChart?.Count ?? 0); index++)
		{
			var chartVM = CreateChart();
			chartVM.PhaseLabel = Label;
			// Occurrence among chart objects of the same type in this phase
			chartVM.Occurrence = 1 + Results.DataChart.Take(index).Count(c => c?.Label == Results.DataChart[index].Label);
			// The shared size comparison sources for this chart
			if (SizeSources is { } sources)
			{
				var phase = Results;
				// Copies of the loop values, so the deferred call uses this chart's phase and
				// index rather than later ones.
				int chartIndex = index;
				chartVM.ComparisonSources = () => sources.For(phase, chartIndex);
			}
			chartVM.SetPool(Pool);
			chartVM.SetResults(Results.DataChart[index]);

			ResultsChartVM.Add(chartVM);
		}
		ResultsChartVMSelected = ResultsChartVM.FirstOrDefault(c => c.Label == selectedChartLabel) ?? ResultsChartVM.FirstOrDefault();

		HasChart = ResultsChartVM.Count > 0;

		if (!HasChart && SelectedIndexTab == 6)
		{
			SelectedIndexTab = 0;
		}
	}

	protected override async Task AfterSetPool()
	{
		for (int i = 0; i < Results3DImageVM.Count; i++)
		{
			// Awaited one by one so pool changes run in order.
			await Results3DImageVM[i].SetPool(Pool);
		}

		foreach (var chartVM in ResultsChartVM)
		{
			await chartVM.SetPool(Pool);
		}

		await ReflectionExplorerVM.PlanesStructure.SetPool(Pool);
	}


	#region structure focus

	public DetachToWindowViewModel StructureWindow { get; } = new DetachToWindowViewModel();
	[Reactive] public partial bool StructureFocused { get; set; }

	public ReactiveCommand<Unit, Unit> FocusStructureCommand { get; private set; }
	public ReactiveCommand<Unit, Unit> ExitStructureFocusCommand { get; private set; }

	private void CreateStructureFocus()
	{
		// Focus is only possible while the structure is not detached; detaching ends the focus
		FocusStructureCommand = TrackCommand(ReactiveCommand.Create(() =>
		{
			// Checked again in the body, as the window may have detached after the command was
			// enabled.
			if (!StructureWindow.IsDetached) StructureFocused = true;
		}, this.WhenAnyValue(x => x.StructureFocused, x => x.StructureWindow.IsDetached, (focused, detached) => !focused && !detached)));
		ExitStructureFocusCommand = TrackCommand(ReactiveCommand.Create(() => { StructureFocused = false; }, this.WhenAnyValue(x => x.StructureFocused)));

		// Detaching while focused ends the focus, so the structure is never focused and detached
		// at once.
		RUIDisposables.Add(StructureWindow.WhenAnyValue(x => x.IsDetached).Where(detached => detached && StructureFocused)
			.Subscribe(_ => StructureFocused = false));
	}

	#endregion
}
