using Unit = ReactiveUI.Primitives.RxVoid;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using ElmeVex;
using EvroMex;
using ReactiveUI;
using ReactiveUI;
using Pelrenia.Diffractometer;
using Pelrenia.Diffractometer.Inscription;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Tools.Diffractometer.ActiveWork;
using Brivirel.ViewModels.Tools.Diffractometer.Charts;
using Brivirel.ViewModels.Tools.Diffractometer.Figure;
using Brivirel.ViewModels.Tools.Diffractometer.Library;
using Brivirel.ViewModels.Tools.Diffractometer.Options;
using Brivirel.ViewModels.Tools.Diffractometer.Scene;

namespace Brivirel.ViewModels.Tools.Diffractometer;

/// <summary>
/// The Diffractometer workspace: the option groups that describe the instrument, the schematic drawn
/// from them, the results and charts of the current point and scan, and the texts the scan exports.
/// Options are validated on every change, the scan is recalculated in the background and the options
/// are saved to the settings folder.
/// </summary>
public sealed partial class DiffractometerToolViewModel : ToolViewModelBase
{
    /// <summary>
    /// The Geometry field a point the library refuses is reported against.
    /// </summary>
    internal const string PointField = "TwoThetaDeg";

    private readonly IDiffractometerCalculator calculator;
    private readonly IUIThreadServices ui;
    private readonly IScheduler animationScheduler;
    private readonly ICopyTextClipboard? clipboard;
    private readonly IFpaExportTextService fpaExport;
    private readonly IInscriptionTextService inscriptionText;
    private readonly IDiffractometerStatePersistenceService persistence;
    private readonly IDialogService? dialog;
    private readonly IReadOnlyDictionary<OptionGroup, OptionsGroupViewModelBase> groups;
    private readonly CompositeDisposable disposables = new();
    private readonly SerialDisposable animation = new();
    private readonly Subject<Unit> scanDirty = new();
    private readonly Subject<Unit> saveDirty = new();
    private readonly Subject<Exception> faults = new();
    private readonly Subject<OptionGroup> groupRequested = new();
    private string? settingsFolder;
    private string? fpaInscriptionText;
    private int generation;
    private int animationRun;
    private bool isApplying;
    private bool isLoading;
    private bool isSavePending;
    private bool isClosed;

    public DiffractometerToolViewModel(
        IDiffractometerCalculator? calculator = null,
        IUIThreadServices? ui = null,
        IScheduler? throttleScheduler = null,
        IWavelengthTable? wavelengthTable = null,
        IScheduler? animationScheduler = null,
        ICopyTextClipboard? clipboard = null,
        IFpaExportTextService? fpaExport = null,
        IDiffractometerStatePersistenceService? persistence = null,
        IInscriptionTextService? inscriptionText = null,
        IDiffractometerLibraryService? library = null,
        IDialogService? dialog = null,
        IActiveWorkInscriptionHost? activeWork = null,
        IFpaInscriptionMergeService? inscriptionMerge = null,
        IAnalyticProfileFitter? analyticFitter = null)
    {
        this.calculator = calculator
                          ?? Locator.ConstantContainer.Resolve<IDiffractometerCalculator>()
                          ?? new DiffractometerCalculator();
        // The UI thread service is the one dependency with no built-in fallback. Construction
        // fails when neither the argument nor the container supplies it.
        this.ui = ui ?? Locator.ConstantContainer.Resolve<IUIThreadServices>()
                     ?? throw new ArgumentNullException(nameof(ui));
        // Without schedulers given, the animation and the throttles run on the task pool. Their
        // callbacks are marshalled to the UI thread.
        this.animationScheduler = animationScheduler ?? TaskPoolScheduler.Default;
        this.clipboard = clipboard ?? Locator.ConstantContainer.Resolve<ICopyTextClipboard>();
        this.fpaExport = fpaExport
                         ?? Locator.ConstantContainer.Resolve<IFpaExportTextService>()
                         ?? new FpaExportTextService();
        this.persistence = persistence
                           ?? Locator.ConstantContainer.Resolve<IDiffractometerStatePersistenceService>()
                           ?? new DiffractometerStatePersistenceService();
        this.dialog = dialog ?? Locator.ConstantContainer.Resolve<IDialogService>();
        var throttleScheduler1 = throttleScheduler ?? TaskPoolScheduler.Default;
        var wavelengthTable1 = wavelengthTable ?? new RadiationListWavelengthTable();
        this.inscriptionText = inscriptionText
                               ?? Locator.ConstantContainer.Resolve<IInscriptionTextService>()
                               ?? new InscriptionTextService(wavelengthTable1);

        Goniometer = new GoniometerOptionsViewModel();
        Source = new SourceOptionsViewModel(this.calculator, wavelengthTable1);
        IncidentOptics = new IncidentOpticsOptionsViewModel(this.calculator);
        Sample = new SampleOptionsViewModel(this.calculator);
        DiffractedOptics = new DiffractedOpticsOptionsViewModel(this.calculator);
        Detector = new DetectorOptionsViewModel();
        Scan = new ScanOptionsViewModel();
        groups = new Dictionary<OptionGroup, OptionsGroupViewModelBase>
        {
            [OptionGroup.Geometry] = Goniometer,
            [OptionGroup.Source] = Source,
            [OptionGroup.IncidentOptics] = IncidentOptics,
            [OptionGroup.Sample] = Sample,
            [OptionGroup.DiffractedOptics] = DiffractedOptics,
            [OptionGroup.Detector] = Detector,
            [OptionGroup.ScanRange] = Scan
        };
        Schematic = new SchematicOptionsViewModel();

        TwoThetaSlider = new AngleSliderViewModel();
        OmegaSlider = new AngleSliderViewModel();
        Results = new DiffractometerResultsViewModel();
        Charts = new DiffractometerChartsViewModel();
        Library = new DiffractometerLibraryViewModel(
            library ?? Locator.ConstantContainer.Resolve<IDiffractometerLibraryService>()
            ?? new DiffractometerLibraryService(),
            () => ToState(),
            state => Apply(state),
            dialog,
            this.ui,
            throttleScheduler1);
        AnalyticProfile = new AnalyticProfileViewModel(
            () => analyticFitter
                  ?? Locator.ConstantContainer.Resolve<IAnalyticProfileFitter>()
                  ?? new AnalyticProfileFitter(),
            this.ui,
            () => CurrentScan is { } current && fpaInscriptionText is { } fpa
                ? (current.Setup, AnalyticSignature(current.Setup, fpa))
                : null);
        ActiveWork = new DiffractometerActiveWorkViewModel(
            activeWork,
            inscriptionMerge ?? Locator.ConstantContainer.Resolve<IFpaInscriptionMergeService>()
            ?? new FpaInscriptionMergeService(wavelengthTable1),
            () => CurrentScan?.Setup,
            this.WhenAnyValue(x => x.InscriptionText, x => x.AnalyticProfile.Mode,
                (text, mode) => text.Length > 0 && mode == InscriptionMode.Fpa),
            dialog,
            () => ToState(),
            state => Apply(state),
            this.ui,
            throttleScheduler1);
        Figure = new DiffractometerFigureViewModel(view => view switch
        {
            FigureView.Axial => AxialScene,
            FigureView.DetectorFront => DetectorFrontScene,
            _ => EquatorialScene
        }, dialog);

        Goniometer.IsExpanded = true;

        ResetCommand = ReactiveCommand.Create(Reset);
        ConfirmResetCommand = ReactiveCommand.CreateFromTask(ConfirmResetAsync);
        SelectElementCommand = ReactiveCommand.Create<string>(SelectElement);
        DragDetectorCommand = ReactiveCommand.Create<double>(DragDetector);
        DragSourceCommand = ReactiveCommand.Create<double>(DragSource);
        ToggleAnimationCommand = ReactiveCommand.Create(ToggleAnimation);
        CopyResultsCommand = ReactiveCommand.CreateFromTask(CopyResultsAsync);
        CopyInscriptionCommand = ReactiveCommand.CreateFromTask(CopyInscriptionAsync, this.WhenAnyValue(
            x => x.InscriptionText, x => x.AnalyticProfile.Mode, x => x.AnalyticProfile.State,
            (text, mode, state) => text.Length > 0
                                   && (mode == InscriptionMode.Fpa || state == AnalyticProfileState.Fitted)));

        InitializeViews();

        disposables.Add(Observable.Merge(groups.Values.Select(group => group.SetupChanged))
                                  .Subscribe(_ => OnSetupChanged()));
        disposables.Add(AnalyticProfile.Changed.Subscribe(_ => ComposeInscriptionText()));
        // Skip(1) drops the value WhenAnyValue emits on subscribe. The constructor already
        // refreshes the point itself below.
        disposables.Add(Goniometer.WhenAnyValue(x => x.TwoThetaDeg)
                                  .Skip(1)
                                  .Subscribe(_ => OnPointChanged()));
        disposables.Add(Schematic.DrawingChanged.Subscribe(_ => OnSchematicChanged()));
        disposables.Add(this.WhenAnyValue(
                x => x.Library.Brand, x => x.Library.Model, x => x.Library.Tag,
                x => x.ActiveWork.ExperimentalNames, x => x.ActiveWork.SelectedExperimentalIndex,
                x => x.Figure.ExportScale,
                HeaderSummaryText)
            .Subscribe(text => HeaderSummary = text));
        // Skip(1) drops the value emitted on subscribe, so building the tool does not mark the
        // options for saving.
        disposables.Add(Schematic.WhenAnyValue(x => x.IsHeaderExpanded)
                                 .Skip(1)
                                 .Subscribe(_ => OnHeaderExpandedChanged()));
        disposables.Add(TwoThetaSlider.UserChanges.Subscribe(SetTwoThetaByHand));
        disposables.Add(OmegaSlider.UserChanges.Subscribe(SetFixedOmegaByHand));
        // A burst of option changes within 150 ms starts a single scan. The throttle fires on the
        // pool scheduler, so the start is posted back to the UI thread.
        disposables.Add(scanDirty.Throttle(RecalculationDelay, throttleScheduler1)
               .Subscribe(_ => this.ui.RunOnUIThreadAsync(StartScanCalculation)));
        // Saves are throttled more loosely than the scan: 700 ms of quiet before writing.
        disposables.Add(saveDirty.Throttle(SaveDelay, throttleScheduler1)
               .Subscribe(_ => SaveTask = SavePendingAsync()));
        disposables.Add(animation);

        // The initial point goes through RefreshPointCore directly, without RefreshPoint's catch,
        // so a failure here escapes the constructor instead of going to Faults.
        PublishSliders();
        RefreshPointCore();
        // The first scan starts without waiting for the throttle.
        StartScanCalculation();
        Library.SettleOptions();
    }

    public override string Title => "Diffractometer";

    public override void SetShown(bool shown)
    {
        // After Closing, shown changes no longer reach the active work.
        if (!isClosed)
            ActiveWork.SetShown(shown);
    }

    public override IObservable<Exception> Faults => Observable.Merge(
        ResetCommand.ThrownExceptions,
        ConfirmResetCommand.ThrownExceptions,
        SelectElementCommand.ThrownExceptions,
        DragDetectorCommand.ThrownExceptions,
        DragSourceCommand.ThrownExceptions,
        ToggleAnimationCommand.ThrownExceptions,
        CopyResultsCommand.ThrownExceptions,
        CopyInscriptionCommand.ThrownExceptions,
        Library.Faults,
        ActiveWork.Faults,
        Figure.Faults,
        AnalyticProfile.Faults,
        ViewFaults,
        faults);

    // ---- options ----

    public GoniometerOptionsViewModel Goniometer { get; }
    public SourceOptionsViewModel Source { get; }
    public IncidentOpticsOptionsViewModel IncidentOptics { get; }
    public SampleOptionsViewModel Sample { get; }
    public DiffractedOpticsOptionsViewModel DiffractedOptics { get; }
    public DetectorOptionsViewModel Detector { get; }
    public ScanOptionsViewModel Scan { get; }
    public SchematicOptionsViewModel Schematic { get; }

    /// <summary>The 2θ the diffractometer is evaluated at, within the scan range.</summary>
    public AngleSliderViewModel TwoThetaSlider { get; }

    /// <summary>
    /// The fixed incidence the geometry is set at, from 0.01° up to the ceiling the current 2θ allows.
    /// </summary>
    public AngleSliderViewModel OmegaSlider { get; }
    public DiffractometerResultsViewModel Results { get; }
    // The charts live in their own view model; this tool forwards the point and the scan to it.
    public DiffractometerChartsViewModel Charts { get; }
    public DiffractometerLibraryViewModel Library { get; }
    public DiffractometerActiveWorkViewModel ActiveWork { get; }
    public DiffractometerFigureViewModel Figure { get; }

    /// <summary>
    /// The analytic-profile feature: the fit the analytic blocks of the inscription are written from.
    /// </summary>
    public AnalyticProfileViewModel AnalyticProfile { get; }

    [Reactive] public partial bool IsAnimating { get; private set; }
    [Reactive] public partial PointSnapshot? CurrentPoint { get; private set; }
    [Reactive] public partial DiffractometerScene? EquatorialScene { get; private set; } = DiffractometerScene.Empty;
    [Reactive] public partial DiffractometerScene? AxialScene { get; private set; } = DiffractometerScene.Empty;

    /// <summary>Whether the detector has a face — area or image plate — and so a further elevation of the schematic.</summary>
    [Reactive] public partial bool HasAreaDetector { get; private set; }

    [Reactive] public partial DiffractometerScene? DetectorFrontScene { get; private set; } = DiffractometerScene.Empty;
    [Reactive] public partial ScanSnapshot? CurrentScan { get; private set; }

    /// <summary>Every current issue that names no option group.</summary>
    [Reactive] public partial IReadOnlyList<GroupIssue> GeneralIssues { get; private set; } =
        new List<GroupIssue>();

    [Reactive] public partial bool HasErrors { get; private set; }
    [Reactive] public partial bool IsCalculating { get; private set; }
    [Reactive] public partial string FpaText { get; private set; } = string.Empty;
    [Reactive] public partial string InscriptionText { get; private set; } = string.Empty;

    /// <summary>Restores every option to its default.</summary>
    public ReactiveCommand<Unit, Unit> ResetCommand { get; }

    /// <summary>The Reset menu item: asks once, and only the confirmation runs the reset.</summary>
    public ReactiveCommand<Unit, Unit> ConfirmResetCommand { get; }

    /// <summary>
    /// The diffractometer's identity in the tool's own head: brand, model and tag of the library
    /// entry, the chosen Experimental and the figure's export scale.
    /// </summary>
    [Reactive] public partial string HeaderSummary { get; private set; } = string.Empty;

    /// <summary>
    /// What <see cref="HeaderSummary"/> reads, pure so the composition is verified without an
    /// instrument: a field the entry leaves blank drops out, and nothing chosen reads as such.
    /// </summary>
    internal static string HeaderSummaryText(string brand, string model, string tag,
        IReadOnlyList<string> experimentals, int selected, double scale)
    {
        // Blank parts drop out. For example, brands " B ", "" and "T" give "B T", and all-blank
        // parts read "No library entry".
        var catalogue = string.Join(" ", new[] { brand, model, tag }
            .Select(part => part.Trim()).Where(part => part.Length > 0));
        var catalog = catalogue.Length == 0 ? "No library entry" : catalogue;
        // An index outside the list, such as -1 for no selection, reads "no Experimental chosen".
        var experimental = selected >= 0 && selected < experimentals.Count
            ? experimentals[selected].Trim()
            : "no Experimental chosen";
        // The scale shows at most three decimals in invariant culture. For example, 1.5 gives
        // "figure scale 1.5" and 0.12345 gives "0.123".
        return $"{catalog}, {experimental}, figure scale {scale.ToString("0.###", CultureInfo.InvariantCulture)}";
    }

    /// <summary>A click on anything drawn in the schematic, carrying its key: the panel that owns the element opens.</summary>
    public ReactiveCommand<string, Unit> SelectElementCommand { get; }

    /// <summary>The detector-arm drag: an elevation that becomes the 2θ of the point.</summary>
    public ReactiveCommand<double, Unit> DragDetectorCommand { get; }

    /// <summary>The source-arm drag: an elevation that becomes the fixed incidence, or the 2θ of a symmetric geometry.</summary>
    public ReactiveCommand<double, Unit> DragSourceCommand { get; }

    public ReactiveCommand<Unit, Unit> ToggleAnimationCommand { get; }
    public ReactiveCommand<Unit, Unit> CopyResultsCommand { get; }
    public ReactiveCommand<Unit, Unit> CopyInscriptionCommand { get; }

    /// <summary>A group the schematic asks the workspace to show; the window observes it to navigate there.</summary>
    public IObservable<OptionGroup> GroupRequested => groupRequested.AsObservable();

    /// <summary>The most recent background calculation. Observable to tests and the composer.</summary>
    internal Task CalculationTask { get; private set; } = Task.CompletedTask;

    /// <summary>The most recent save. Observable to tests and the composer.</summary>
    internal Task SaveTask { get; private set; } = Task.CompletedTask;

    // ---- services the views use ----

    public DiffractometerOptionsState ToState() => new()
    {
        Goniometer = Goniometer.ToState(),
        Source = Source.ToState(),
        IncidentOptics = IncidentOptics.ToState(),
        Sample = Sample.ToState(),
        DiffractedOptics = DiffractedOptics.ToState(),
        Detector = Detector.ToState(),
        Scan = Scan.ToState(),
        Schematic = Schematic.ToState()
    };

    public void Apply(DiffractometerOptionsState state)
    {
        ArgumentNullException.ThrowIfNull(state);
        // A running animation would keep writing 2θ over the state being applied, so it is stopped
        // first.
        StopAnimation();
        // The groups raise SetupChanged while being applied. The flag mutes all of those, and one
        // OnSetupChanged after the loop validates and recalculates the whole new state once.
        isApplying = true;
        try
        {
            Goniometer.Apply(state.Goniometer);
            Source.Apply(state.Source);
            IncidentOptics.Apply(state.IncidentOptics);
            Sample.Apply(state.Sample);
            DiffractedOptics.Apply(state.DiffractedOptics);
            Detector.Apply(state.Detector);
            Scan.Apply(state.Scan);
            Schematic.Apply(state.Schematic);
        }
        finally
        {
            isApplying = false;
        }

        OnSetupChanged();
        // With errors RefreshPoint keeps the last good CurrentPoint. The scenes are redrawn from
        // that point anyway, so new schematic options still show.
        if (HasErrors) RefreshScenes();
    }

    /// <summary>
    /// Loads the stored state when the settings folder changes. A stored value that cannot be applied
    /// is reported as a fault.
    /// </summary>
    public override void SetSettingsFolder(string? folder)
    {
        var folder1 = string.IsNullOrWhiteSpace(folder) ? null : folder;
        // A blank or whitespace folder counts as no folder. Setting the same folder again, or any
        // folder after closing, does nothing.
        if (isClosed || string.Equals(folder1, settingsFolder, StringComparison.Ordinal))
            return;
        // A change still waiting for the throttle is written to the old folder before the folder
        // switches. Otherwise it would be saved into the new one, or lost.
        SavePendingNow();
        settingsFolder = folder1;
        // With no folder nothing is loaded, and MarkForSave ignores every later change until a
        // folder is set.
        if (folder1 is null)
            return;
        try
        {
            var state = persistence.Load(folder1);
            // A stored state equal to the current one is not applied. Applying it would run
            // OnSetupChanged and start a recalculation for no change.
            if (state == ToState()) return; // Nothing to apply; no spurious dirty bit.
            // While loading, MarkForSave does nothing, so a state just read from disk is not
            // written straight back.
            isLoading = true;
            Apply(state);
            // The library is settled only after a state was actually applied. On a fault it is
            // skipped, and isLoading is still cleared in finally.
            Library.SettleOptions();
        }
        catch (Exception ex)
        {
            faults.OnNext(ex);
        }
        finally
        {
            isLoading = false;
        }
    }

    /// <summary>The folder the shipped Diffractometers live under; the library owns the reading.</summary>
    public override void SetDiffractometersFolder(string? folder)
    {
        if (!isClosed)
            Library.SetLibraryFolder(folder);
    }

    public override void Closing()
    {
        // A second Closing call saves nothing. The teardown after it still runs again.
        if (!isClosed)
            SavePendingNow();
        isClosed = true;
        BringViewsBack();
        AnalyticProfile.Cancel();
        Library.Close();
        ActiveWork.SetShown(false);
        animationRun++;
        disposables.Dispose();
        // Bumped after everything else is torn down: any RunScanAsync still in flight now holds a
        // stale ticket, and PublishScan discards its result.
        Interlocked.Increment(ref generation); // any background calculation after this is ignored
    }

    // ---- commands ----

    private void Reset()
    {
        Apply(new DiffractometerOptionsState());
        Charts.ShowRawFractions = false;
        Library.SettleOptions();
    }

    /// <summary>
    /// The confirmation the Reset menu item asks for. Without a dialog service nothing happens rather
    /// than resetting unasked.
    /// </summary>
    public const string ConfirmResetMessage =
        "Reset geometry? Every option of the diffractometer, the drawing options of the figure and the chart "
        + "display go back to their defaults. The library, the active work and the figure export are not changed.";

    /// <summary>The menu item's two answers.</summary>
    public static IReadOnlyList<string> ConfirmResetButtons { get; } =
    [
        "Reset geometry",
        "Keep"
    ];

    private async Task ConfirmResetAsync()
    {
        // Without a dialog service the command returns without resetting.
        if (dialog is null) return;
        // Only an explicit true resets. A dismissed dialog (null) or "Keep" leaves the options
        // untouched.
        if (await dialog.ConfirmDialog(ConfirmResetMessage, ConfirmResetButtons.ToArray()) == true)
            Reset();
    }

    private void OnHeaderExpandedChanged()
    {
        if (isApplying || isClosed) return;
        MarkForSave();
    }

    private void OnSetupChanged()
    {
        if (isApplying || isClosed) return;
        PublishSliders();
        RefreshPoint();
        scanDirty.OnNext(Unit.Default);
        MarkForSave();
    }

    private void OnPointChanged()
    {
        if (isApplying || isClosed) return;
        PublishSliders();
        RefreshPoint();
        MarkForSave();
    }

    private void MarkForSave()
    {
        if (isLoading || settingsFolder is null) return;
        isSavePending = true;
        saveDirty.OnNext(Unit.Default);
    }

    /// <summary>Reads back what a pending save carries, still on the UI thread.</summary>
    private (string Folder, DiffractometerOptionsState State)? TakePendingSave()
    {
        // The flag is cleared and the state read on the UI thread in one step. A change arriving
        // after this sets the flag again and gets its own save.
        if (!isSavePending || settingsFolder is null) return null;
        isSavePending = false;
        return (settingsFolder, ToState());
    }

    private async Task SavePendingAsync()
    {
        try
        {
            // Only the capture runs on the UI thread. The Save itself continues on the pool thread
            // because of ConfigureAwait(false).
            var pending = await ui.RunOnUIThreadAsync(TakePendingSave).ConfigureAwait(false);
            if (pending is { } item)
                persistence.Save(item.Folder, item.State);
        }
        catch (Exception ex)
        {
            faults.OnNext(ex);
        }
    }

    /// <summary>Close cannot wait for the throttle; the last change still reaches the disk.</summary>
    private void SavePendingNow()
    {
        // Runs synchronously on the caller's thread, so it never waits on the throttle scheduler.
        if (TakePendingSave() is not (var folder, var state))
            return;
        try
        {
            persistence.Save(folder, state);
        }
        catch (Exception ex)
        {
            faults.OnNext(ex);
        }
    }

    /// <summary>
    /// Both sliders re-read their ranges from the new setup, while every parameter keeps the value it had.
    /// </summary>
    private void PublishSliders()
    {
        TwoThetaSlider.Publish(Scan.StartDeg, Scan.EndDeg, Goniometer.TwoThetaDeg);
        // The ω slider runs from 0.01° to the ceiling the current 2θ allows. It is republished on
        // every point change, because that ceiling moves with 2θ.
        OmegaSlider.Publish(0.01, ArmDragMath.OmegaCeilingDeg(Goniometer.TwoThetaDeg), Goniometer.FixedOmegaDeg);
    }

    private void SetTwoThetaByHand(double twoThetaDeg)
    {
        if (isClosed) return;
        // A hand-set angle wins over the animation, so the animation stops before the value is
        // written.
        StopAnimation();
        Goniometer.TwoThetaDeg = ArmDragMath.Snap(twoThetaDeg);
    }

    private void SetFixedOmegaByHand(double omegaDeg)
    {
        if (isClosed) return;
        StopAnimation();
        Goniometer.FixedOmegaDeg = ArmDragMath.Snap(omegaDeg);
    }

    // ---- animation ----

    /// <summary>
    /// Turns a drag of the detector arm into 2θ: at the fixed incidence when the geometry has one,
    /// symmetric otherwise. A drag that reaches no valid 2θ changes nothing.
    /// </summary>
    private void DragDetector(double elevationDeg)
    {
        if (Goniometer.UsesFixedOmega)
        {
            // The drag maps to 2θ within the scan range. A null result means no valid 2θ, and the
            // point is left as it is.
            var twoTheta = ArmDragMath.FixedOmegaTwoTheta(elevationDeg, Goniometer.FixedOmegaDeg, Scan.StartDeg, Scan.EndDeg);
            if (twoTheta is double settled)
                SetTwoThetaByHand(settled);
        }
        else if (ArmDragMath.SymmetricTwoTheta(elevationDeg, Scan.StartDeg, Scan.EndDeg) is double settled)
        {
            SetTwoThetaByHand(settled);
        }
    }

    private void DragSource(double elevationDeg)
    {
        if (Goniometer.UsesFixedOmega)
        {
            // In a fixed-ω geometry, dragging the source arm moves ω within the ceiling of the
            // current 2θ, never 2θ itself.
            if (ArmDragMath.FixedOmega(elevationDeg, ArmDragMath.OmegaCeilingDeg(Goniometer.TwoThetaDeg)) is double settled)
                SetFixedOmegaByHand(settled);
        }
        else if (ArmDragMath.SymmetricTwoTheta(elevationDeg, Scan.StartDeg, Scan.EndDeg) is double settled)
        {
            SetTwoThetaByHand(settled);
        }
    }

    private void ToggleAnimation()
    {
        if (IsAnimating) { StopAnimation(); return; }
        var startDeg = Scan.StartDeg;
        var endDeg = Scan.EndDeg;
        if (isClosed || !ArmDragMath.IsRange(startDeg, endDeg)) return;
        // Reserved before the subscription can deliver anything: a zero-delay scheduler emits an
        // already-elapsed animation inside Subscribe.
        var run = ++animationRun;
        var began = animationScheduler.Now;
        IsAnimating = true;
        // The animation always starts from the scan start, whatever 2θ was set before.
        Goniometer.TwoThetaDeg = startDeg;
        animation.Disposable = Observable
            .Interval(AnimationFrame, animationScheduler)
            .Subscribe(_ =>
            {
                // Progress comes from the scheduler clock, not from counting ticks, so late or
                // dropped frames do not slow the sweep.
                var elapsed = animationScheduler.Now - began;
                ui.RunOnUIThreadAsync(() => AdvanceAnimation(run, startDeg, endDeg, elapsed));
            });
    }

    private void AdvanceAnimation(int run, double startDeg, double endDeg, TimeSpan elapsed)
    {
        // Ticks are marshalled to the UI thread asynchronously, so some can arrive after a stop or
        // a newer run. The run number filters them out.
        if (run != animationRun || !IsAnimating || isClosed) return; // tick from a dead run
        // Fraction of the 10 s sweep. For example, 2.5 s elapsed gives 0.25, and with a scan of
        // 10° to 90° the target is 10 + 0.25 × 80 = 30°.
        var fraction = elapsed / AnimationDuration;
        if (fraction >= 1d)
        {
            StopAnimation();
            Goniometer.TwoThetaDeg = endDeg; // land on the endpoint exactly
            return;
        }

        // Snapping can round a little past either end of the range, so the result is clamped back
        // into [start, end].
        Goniometer.TwoThetaDeg = Math.Clamp(
            ArmDragMath.Snap(startDeg + fraction * (endDeg - startDeg)), startDeg, endDeg);
    }

    private void StopAnimation()
    {
        // Incrementing the run invalidates ticks already queued on the UI thread. Disposing the
        // subscription only stops new ones.
        animationRun++;
        animation.Disposable = null;
        // IsAnimating is assigned only when it changes, so stopping an idle animation raises no
        // property change.
        if (IsAnimating) IsAnimating = false;
    }

    // ---- recalculation ----

    private void OnSchematicChanged()
    {
        if (isApplying || isClosed) return;
        RefreshScenes();
        MarkForSave();
    }

    private void RefreshScenes()
    {
        var snapshot = CurrentPoint;
        if (snapshot is null) return;
        try
        {
            var request = new SceneRequest(snapshot.Setup, snapshot.Point, Schematic.ToSceneOptions());
            var equatorial = DiffractometerSceneBuilder.BuildEquatorial(request);
            var axial = DiffractometerSceneBuilder.BuildAxial(request);
            EquatorialScene = equatorial;
            AxialScene = axial;
        }
        catch (Exception ex)
        {
            faults.OnNext(ex);
        }

        RefreshDetectorFront(snapshot);
    }

    /// <summary>
    /// The third view: the face a plate reads the beam through, with every reflection of the scan on it.
    /// None for a counter or a scanning detector.
    /// </summary>
    private void RefreshDetectorFront(PointSnapshot snapshot)
    {
        var hasArea = DetectorFrontDataBuilder.HasAreaDetector(snapshot.Setup);
        if (HasAreaDetector != hasArea) HasAreaDetector = hasArea;
        if (!hasArea)
        {
            // The scene is cleared only when one is present, to avoid a needless property change.
            if (DetectorFrontScene is not null) DetectorFrontScene = null;
            return;
        }

        // The face is drawn from the scan's own data; until the scan for this detector has produced
        // it, nothing is drawn.
        if (CurrentScan?.Front is not { } data || CurrentScan.Setup.Detector != snapshot.Setup.Detector)
            return;

        try
        {
            var request = new SceneRequest(snapshot.Setup, snapshot.Point, Schematic.ToSceneOptions());
            var ring = DetectorFrontDataBuilder.Ring(calculator, snapshot.Setup, snapshot.Point.TwoThetaDeg);
            DetectorFrontScene = DiffractometerSceneBuilder.BuildDetectorFront(request, data, ring);
        }
        catch (Exception ex)
        {
            faults.OnNext(ex);
        }
    }

    private void RefreshResults(DiffractometerSetup setup, DiffractometerPointResult point)
    {
        // A failure to build the rows is reported and never throws into the point calculation.
        try
        {
            Results.Update(DiffractometerResultsBuilder.Rows(point, PlanFrames(setup)));
        }
        catch (Exception ex)
        {
            faults.OnNext(ex);
        }
    }

    /// <summary>
    /// The frame scan planned for a flat area detector, at a 0.1° interval. Any other detector plans
    /// no frames.
    /// </summary>
    private FrameScanResult? PlanFrames(DiffractometerSetup setup)
    {
        // Only a flat area detector plans frames, at a fixed 0.1° interval. A failed plan is
        // reported and the rows are built without frames.
        if (setup.Detector is not FlatAreaDetector) return null;
        try
        {
            return calculator.PlanFrameScan(setup, 0.1);
        }
        catch (Exception ex)
        {
            faults.OnNext(ex);
            return null;
        }
    }

    private void RefreshChartsPoint(PointSnapshot snapshot)
    {
        try
        {
            Charts.ShowPoint(snapshot);
        }
        catch (Exception ex)
        {
            faults.OnNext(ex);
        }
    }

    private void RefreshChartsScan(ScanSnapshot scan)
    {
        try
        {
            Charts.ShowScan(scan);
        }
        catch (Exception ex)
        {
            faults.OnNext(ex);
        }
    }

    /// <summary>Copies the results grid as tab-separated text.</summary>
    private Task CopyResultsAsync() => clipboard is null
        ? Task.CompletedTask
        : clipboard.CopyToClipBoard(DiffractometerResultsBuilder.TabSeparated(Results.Rows));

    private Task CopyInscriptionAsync() =>
        clipboard is null ? Task.CompletedTask : clipboard.CopyToClipBoard(InscriptionText);

    private void RefreshFpaText(ScanSnapshot scan)
    {
        try
        {
            FpaText = fpaExport.Write(scan.Fpa);
        }
        catch (Exception ex)
        {
            faults.OnNext(ex);
        }
    }

    private void RefreshInscriptionText(ScanSnapshot scan)
    {
        try
        {
            fpaInscriptionText = inscriptionText.Write(scan.Setup);
        }
        catch (Exception ex)
        {
            faults.OnNext(ex);
            return;
        }

        // Reached only when Write returned. The fit is keyed to this text together with the
        // bandwidth, so a changed signature can invalidate a standing fit before the text is
        // composed.
        AnalyticProfile.OnSetupPublished(AnalyticSignature(scan.Setup, fpaInscriptionText!));
        ComposeInscriptionText();
    }

    /// <summary>
    /// What an analytic fit is keyed by: the instrument's own text and the emission bandwidth behind
    /// it, so a change of either invalidates a fit.
    /// </summary>
    internal static string AnalyticSignature(DiffractometerSetup setup, string fpaText) =>
        fpaText + '\n' + (global::Pelrenia.Diffractometer.Inscription.ReferenceSimulationBuilder
                              .EmissionBandwidth(setup) is { } width
            ? width.ToString("R", CultureInfo.InvariantCulture)
            : string.Empty);

    /// <summary>
    /// The text the figure exports: the instrument as the FPA reads it in the default profile mode,
    /// otherwise its analytic blocks from the fit, and without a fit the instrument plainly with the
    /// no-fit comment where the curve would be written.
    /// </summary>
    private void ComposeInscriptionText()
    {
        // Nothing is composed until a scan has produced its instrument text. Fit changes arriving
        // before that are ignored.
        if (CurrentScan is not { } current || fpaInscriptionText is null) return;
        try
        {
            InscriptionText = AnalyticProfile.Mode == InscriptionMode.Fpa
                ? fpaInscriptionText
                : AnalyticProfile.State == AnalyticProfileState.Fitted
                  && AnalyticProfile.Fit is { Values: { } values }
                    ? inscriptionText.WriteAnalytic(current.Setup, values)
                    : inscriptionText.WriteInstrument(current.Setup, AnalyticNotFittedComment);
        }
        catch (Exception ex)
        {
            faults.OnNext(ex);
        }
    }

    /// <summary>What the curve area says in place of the curve while no fit stands.</summary>
    internal const string AnalyticNotFittedComment =
        "Analytic profile not fitted for this setup: press Fit.";

    // ---- scene element actions ----

    /// <summary>Finds the element in whichever scene holds it and opens the panel that owns it.</summary>
    private void SelectElement(string key)
    {
        if (string.IsNullOrEmpty(key)) return;
        // The equatorial scene is searched first, then the axial, then the detector face. The
        // first match wins.
        var primitive = PrimitiveOf(EquatorialScene, key)
                        ?? PrimitiveOf(AxialScene, key)
                        ?? PrimitiveOf(DetectorFrontScene, key);
        // A key no scene carries, or one whose group owns no panel, does nothing.
        if (primitive is null || !groups.TryGetValue(primitive.Group, out var group)) return;
        group.IsExpanded = true;
        groupRequested.OnNext(primitive.Group);
    }

    /// <summary>
    /// The first primitive of the scene that carries the key, if any.
    /// </summary>
    private static ScenePrimitive? PrimitiveOf(DiffractometerScene? scene, string key) =>
        scene?.Primitives.FirstOrDefault(primitive => primitive.Key == key);

    // ---- calculation ----

    private void RefreshPoint()
    {
        try { RefreshPointCore(); }
        catch (Exception ex) { faults.OnNext(ex); }
    }

    private void RefreshPointCore()
    {
        var state = ToState();
        var setup = DiffractometerSetupBuilder.Build(state);
        // Only error-level issues stop the point calculation. Warnings are published with the
        // rest.
        var issues = calculator.Validate(setup).Select(GroupIssue.From).ToList();
        if (!issues.Exists(issue => issue.IsError))
        {
            try
            {
                var point = calculator.CalculateAt(setup, state.Goniometer.TwoThetaDeg);
                var snapshot = new PointSnapshot(setup, point);
                CurrentPoint = snapshot;
                RefreshScenes();
                RefreshResults(setup, point);
                RefreshChartsPoint(snapshot);
            }
            catch (ArgumentException ex)
            {
                // A point the library refuses with an ArgumentException becomes an error on the
                // Geometry 2θ field. CurrentPoint keeps the previous snapshot.
                issues.Add(new GroupIssue(OptionGroup.Geometry, PointField, LibraryMessage(ex),
                    ValidationSeverity.Error));
            }
        }
        PublishIssues(issues);
    }

    /// <summary>
    /// Every current issue goes where it belongs: into the panel that owns it and, when it names no
    /// group of one, into the workspace list.
    /// </summary>
    private void PublishIssues(List<GroupIssue> issues)
    {
        foreach (var (group, panel) in groups)
            panel.SetIssues(issues.FindAll(issue => issue.Group == group));
        // Issues whose group has no panel in the dictionary go to the workspace list, so no issue
        // is dropped.
        var general = issues.FindAll(issue => !groups.ContainsKey(issue.Group));
        // The list is replaced only when its contents change, so identical validations raise no
        // notification.
        if (!GeneralIssues.SequenceEqual(general)) GeneralIssues = general;
        HasErrors = issues.Exists(issue => issue.IsError);
    }

    /// <summary>A boundary the library draws, said in plain words.</summary>
    internal static string LibraryMessage(ArgumentException exception)
    {
        ArgumentNullException.ThrowIfNull(exception);
        var message = exception.Message;
        var parameter = exception.ParamName;
        if (parameter is not { Length: > 0 })
            return message;
        // ArgumentException appends its own parameter caption after the message
        // (“ (Parameter 'Y')”), which is stripped.
        var suffix = $" (Parameter '{parameter}')";
        // For example, "Out of range. (Parameter 'x')" with ParamName "x" becomes "Out of range.".
        // A message without the exact suffix is returned whole.
        return message.EndsWith(suffix, StringComparison.Ordinal)
            ? message[..^suffix.Length]
            : message;
    }

    private void StartScanCalculation()
    {
        if (isClosed) return;
        var setup = DiffractometerSetupBuilder.Build(ToState());
        // Each scan takes a fresh ticket from the shared generation counter. Only the result
        // carrying the latest ticket is published, so a slow run started before a later change can
        // never overwrite the newer one.
        var ticket = Interlocked.Increment(ref generation);
        IsCalculating = true;
        CalculationTask = RunScanAsync(setup, ticket);
    }

    private async Task RunScanAsync(DiffractometerSetup setup, int ticket)
    {
        ScanSnapshot? scan = null;
        try
        {
            scan = await Task.Run(() => CalculateScan(setup)).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            faults.OnNext(ex); // outside the UI turn: must remain observable to anyone watching the tool
        }

        // Published even when the scan failed or was refused (scan null), because only PublishScan
        // clears IsCalculating. Without this the busy flag would stay set.
        await ui.RunOnUIThreadAsync(() => PublishScan(ticket, scan)).ConfigureAwait(false);
    }

    private ScanSnapshot? CalculateScan(DiffractometerSetup setup)
    {
        // Validated again on the worker: a throttled scan may start from options with errors. That
        // scan yields null instead of calculating, and the previous CurrentScan stays.
        if (calculator.Validate(setup).Any(issue => issue.Severity == ValidationSeverity.Error))
            return null;
        return new ScanSnapshot(setup,
            // Capped once here, on the worker, to the range the charts show.
            calculator.CalculateScan(ChartScanRange.Cap(setup)),
            calculator.BuildFpaExport(setup),
            CalculateDetectorFront(setup));
    }

    /// <summary>
    /// The data of the face the plate reads the beam through, with every reflection of the scan on it.
    /// Read on the worker with the rest of the scan, null for a counter or a scanning detector.
    /// </summary>
    private DetectorFrontData? CalculateDetectorFront(DiffractometerSetup setup)
    {
        if (!DetectorFrontDataBuilder.HasAreaDetector(setup)) return null;
        try
        {
            return DetectorFrontDataBuilder.Build(calculator, setup);
        }
        catch (Exception ex)
        {
            faults.OnNext(ex); // a failed picture never takes the scan, the tables or the export with it
            return null;
        }
    }

    private void PublishScan(int ticket, ScanSnapshot? scan)
    {
        // Compare-and-publish: results from abandoned work cannot land on the UI.
        if (ticket != Volatile.Read(in generation)) return;
        if (scan is not null)
        {
            CurrentScan = scan;
            RefreshChartsScan(scan);
            RefreshFpaText(scan);
            RefreshInscriptionText(scan);
            // Redrawn after CurrentScan is set, because the face is drawn from the new scan's
            // detector data.
            if (CurrentPoint is { } point) RefreshDetectorFront(point); // the face reads the scan's own data
        }

        IsCalculating = false;
    }

    // ---- views ----

    /// <summary>The canvas detached to a second window; viewmodel so the transition is testable without a view.</summary>
    public DetachToWindowViewModel SchematicWindow { get; } = new();

    /// <summary>The charts detached to a second window.</summary>
    public DetachToWindowViewModel ChartsWindow { get; } = new();

    [Reactive] public partial DiffractometerArea FocusedArea { get; private set; } =
        DiffractometerArea.None;
    [Reactive] public partial bool IsSchematicFocused { get; private set; }
    [Reactive] public partial bool IsChartsFocused { get; private set; }

    /// <summary>
    /// Which layout the schematic shows, and from it which planes are drawn.
    /// </summary>
    [Reactive] public partial SchematicLayout ShownLayout { get; private set; } = SchematicLayout.Both;

    [Reactive] public partial bool ShowsEquatorialPlane { get; private set; } = true;
    [Reactive] public partial bool ShowsAxialPlane { get; private set; } = true;
    [Reactive] public partial bool ShowsDetectorFacePlane { get; private set; }

    /// <summary>
    /// The schematic's layout as an index, for a selector bound without a converter. An index that
    /// names no layout is ignored.
    /// </summary>
    public int SchematicLayoutIndex
    {
        get => (int)ShownLayout;
        set
        {
            // Any int casts to the enum, so negative and undefined values are rejected before the
            // layout changes.
            var candidate = (SchematicLayout)value;
            if (value >= 0 && Enum.IsDefined(candidate))
                Schematic.Layout = candidate;
        }
    }

    /// <summary>
    /// Whether the schematic draws the incidence angle ω. Not drawn when the sample has no surface,
    /// as with a capillary.
    /// </summary>
    [Reactive] public partial bool IsOmegaAngleDrawn { get; private set; }

    /// <summary>
    /// The ω switch's hover text, published together with whether the angle is drawn.
    /// </summary>
    [Reactive] public partial string OmegaAngleTip { get; private set; } = string.Empty;

    public ReactiveCommand<DiffractometerArea, Unit> FocusCommand { get; private set; } = null!;
    public ReactiveCommand<Unit, Unit> ExitFocusCommand { get; private set; } = null!;

    private IObservable<Exception> ViewFaults => Observable.Merge(
        FocusCommand.ThrownExceptions,
        ExitFocusCommand.ThrownExceptions,
        SchematicWindow.DetachCommand.ThrownExceptions,
        SchematicWindow.BringBackCommand.ThrownExceptions,
        ChartsWindow.DetachCommand.ThrownExceptions,
        ChartsWindow.BringBackCommand.ThrownExceptions);

    public void Focus(DiffractometerArea area)
    {
        // A detached area has no slot in the workspace to fill, so it is not focused.
        if (area != DiffractometerArea.None && WindowOf(area) is { IsDetached: true })
            return;
        FocusedArea = area;
    }

    public void ExitFocus() => FocusedArea = DiffractometerArea.None;

    private DetachToWindowViewModel? WindowOf(DiffractometerArea area) => area switch
    {
        DiffractometerArea.Schematic => SchematicWindow,
        DiffractometerArea.Charts => ChartsWindow,
        _ => null
    };

    private void InitializeViews()
    {
        FocusCommand = ReactiveCommand.Create<DiffractometerArea>(Focus);
        ExitFocusCommand = ReactiveCommand.Create(ExitFocus,
            this.WhenAnyValue(x => x.FocusedArea).Select(area => area != DiffractometerArea.None));

        disposables.Add(this.WhenAnyValue(x => x.FocusedArea)
            .Subscribe(area =>
            {
                IsSchematicFocused = area == DiffractometerArea.Schematic;
                IsChartsFocused = area == DiffractometerArea.Charts;
            }));

        // Detaching the focused panel lifts the focus, since its slot in the workspace is empty.
        foreach (var area in new[] { DiffractometerArea.Schematic, DiffractometerArea.Charts })
            disposables.Add(WindowOf(area)!.WhenAnyValue(x => x.IsDetached)
                .Where(detached => detached && FocusedArea == area)
                .Subscribe(_ => FocusedArea = DiffractometerArea.None));

        disposables.Add(Schematic.WhenAnyValue(x => x.Layout)
            .CombineLatest(this.WhenAnyValue(x => x.HasAreaDetector), SchematicOptionsViewModel.Shown)
            .Subscribe(ShowLayout));

        disposables.Add(Goniometer.WhenAnyValue(x => x.Mode)
            .Select(SchematicOptionsViewModel.DrawsOmega)
            .Subscribe(drawn =>
            {
                IsOmegaAngleDrawn = drawn;
                OmegaAngleTip = OmegaAngleTipFor(drawn);
            }));
    }

    /// <summary>The hover text for the drawn and undrawn readings.</summary>
    private static string OmegaAngleTipFor(bool drawn) => drawn
        ? "Show the incidence angle ω, from the sample surface to the incident beam, in the equatorial plane. Default: on."
        : "The capillary has no surface, so this geometry has no incidence angle ω to show.";

    private void ShowLayout(SchematicLayout shown)
    {
        ShownLayout = shown;
        ShowsEquatorialPlane = shown is SchematicLayout.Both or SchematicLayout.Equatorial;
        ShowsAxialPlane = shown is SchematicLayout.Both or SchematicLayout.Axial;
        // The detector face plane shows only with an area detector, in the default or the face
        // layout.
        ShowsDetectorFacePlane = HasAreaDetector
                                 && shown is SchematicLayout.Both or SchematicLayout.DetectorFace;
        // The index is derived from ShownLayout, so its change is raised by hand.
        this.RaisePropertyChanged(nameof(SchematicLayoutIndex));
    }

    /// <summary>
    /// A closing tool puts the detached panels back and lifts the focus.
    /// </summary>
    private void BringViewsBack()
    {
        // Focus is lifted before the panels return, so no panel comes back already focused.
        FocusedArea = DiffractometerArea.None;
        SchematicWindow.BringBack();
        ChartsWindow.BringBack();
    }

    // ---- constants ----

    internal static readonly TimeSpan RecalculationDelay = TimeSpan.FromMilliseconds(150);
    internal static readonly TimeSpan SaveDelay = TimeSpan.FromMilliseconds(700);

    // ~30 fps.
    internal static readonly TimeSpan AnimationFrame = TimeSpan.FromMilliseconds(33);
    internal static readonly TimeSpan AnimationDuration = TimeSpan.FromSeconds(10);
}
