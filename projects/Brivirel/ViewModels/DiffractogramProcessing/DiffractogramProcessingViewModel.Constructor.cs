/*
 * Builds the diffractogram processing page and connects all of its parts. Each service comes from
 * the constructor argument, then the constant container, then a default instance; a few come from
 * TryResolve only, and a missing files service throws. The tool view models and controllers are
 * created next and mostly get this view model as their host. Reactive gates built from
 * HasSelection, IsBusy and the Curves presence flags enable the commands. The handlers rebuild the
 * chart series, refit the Y axis and mark persisted state dirty. Construction order matters,
 * because later objects take earlier ones as arguments, and some callbacks read fields that are
 * assigned further down.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using SolteLin;
using ElmeVex;
using EvroMex;
using Brivirel.Business.Crystals;
using global::Pelrenia.Analysis;
using Brivirel.Business.COD;
using Brivirel.Business.DiffractogramProcessing;
using Brivirel.Business.Files;
using Brivirel.Models.DiffractogramProcessing;
using Brivirel.Models.Basic;
using Brivirel.Models.Files;
using Brivirel.Models.COD;
using global::Pelrenia.CIF;
using global::Pelrenia.SearchMatch;
using Brivirel.ViewModels.Chart;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using ReactiveUI;
using ReactiveUI;
using BaseLibrary.Collections;
using global::Pelrenia.Objects.Crystallography;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Library;
using ReactiveUI.Binding;

namespace Brivirel.ViewModels.DiffractogramProcessing;

public sealed partial class DiffractogramProcessingViewModel : ViewModelPageBase, ISearchMatchHost, IProcessingSeriesHost, IProcessingPipelineHost, IProcessingPersistenceHost, IPeakMarkersHost, IChartAxesHost, ISearchMatchModeHost, ISearchMatchSeedSource, IDenoiseToolHost, IProcessingToolHost, IBackgroundToolHost, IKStripToolHost, IPeakDetectionToolHost, IProfileFitToolHost, ISearchMatchToolHost {
    /// <summary>
    /// Collection of loaded data files; it is passed by reference to PeakMarkers and to
    /// persistence, so both see the same instances.
    /// </summary>
    public ObservableCollection<DiffractogramProcessingFileViewModel> Files { get; } = new();

    public ChartFocusViewModel ChartFocus { get; } = new();
    /// <summary>
    /// Assigned first in the constructor, because many later gates and handlers read its Has…Series
    /// flags.
    /// </summary>
    public ChartSeriesViewModel Curves { get; }
    public ChartAxesViewModel Axes { get; }
    public DenoiseToolViewModel Denoise { get; }
    public BackgroundToolViewModel Background { get; }
    public KStripToolViewModel KStrip { get; }
    public PeakDetectionToolViewModel PeakDetection { get; }
    public ProfileFitToolViewModel ProfileFit { get; }
    public SearchMatchToolViewModel SearchMatch { get; }

    public SearchMatchModeViewModel SearchMatchMode { get; }
    public InstrumentalToolViewModel Instrument { get; }
    public ApplyToModelViewModel ApplyInstrument { get; }
    public PeakMarkersViewModel PeakMarkers { get; }
    public CustomBackgroundPointsViewModel BackgroundPoints { get; }

    /// <summary>
    /// Exports the main chart curves; PreviewChartExport exports the search-match preview curves
    /// under a suffixed name.
    /// </summary>
    public ChartExportViewModel ChartExport { get; }
    public ChartExportViewModel PreviewChartExport { get; }

    public DiffractogramProcessingViewModel(
        IFilesBusiness? filesBusiness = null,
        IDiffractogramDenoiseService? denoiseService = null,
        IGr2rTrainedDenoiseService? trainedDenoiseService = null,
        IGr2rTrainerService? trainerService = null,
        IBackgroundService? backgroundService = null,
        IKAlpha2StripService? kstripService = null,
        IPeakDetectionService? peakDetectionService = null,
        IProfileFitService? profileFitService = null,
        ISearchMatchService? searchMatchService = null,
        IDiffractogramProcessingStateStore? stateStore = null,
        IMyCrystalsDBBusiness? myCrystalsBusiness = null,
        ICodDbAccess? codDbAccess = null,
        ICrystalServices? crystalServices = null,
        IDialogService? dialog = null,
        IGOSNotification? notification = null,
        IExceptionServices? exceptionServices = null,
        ICopyTextClipboard? textClipboard = null,
        IScheduler? autoRunScheduler = null,
        TimeProvider? timeProvider = null,
        IChartPalette? chartPalette = null)
        : base(dialog, notification, exceptionServices, textClipboard)
    {
        // The has-peaks callback checks PeakDetection for null because that property is only
        // assigned further down. A call made before then is dropped instead of throwing.
        Curves = new ChartSeriesViewModel(has =>
        {
            if (PeakDetection is not null)
                PeakDetection.HasPeaks = has;
        });
        // With no injected scheduler, automatic runs use the task pool; a scheduler passed in
        // replaces it.
        this.autoRunScheduler = autoRunScheduler ?? TaskPoolScheduler.Default;
        this.chartPalette = chartPalette
            ?? TryResolve<IChartPalette>();
        // The only service without a default instance: if neither the argument nor the container
        // supplies one, construction fails with ArgumentNullException.
        this.filesBusiness = filesBusiness
            ?? Locator.ConstantContainer.Resolve<IFilesBusiness>()
            ?? throw new ArgumentNullException(nameof(filesBusiness));
        // Kept in a local instead of a field; it is only handed to the pipeline coordinator below.
        // The same is true of kstrip and store.
        var denoise = denoiseService
            ?? Locator.ConstantContainer.Resolve<IDiffractogramDenoiseService>()
            ?? new DiffractogramDenoiseService();
        this.trainedDenoiseService = trainedDenoiseService
            ?? Locator.ConstantContainer.Resolve<IGr2rTrainedDenoiseService>()
            ?? new Gr2rTrainedDenoiseService();
        this.trainerService = trainerService
            ?? Locator.ConstantContainer.Resolve<IGr2rTrainerService>()
            ?? new Gr2rTrainerService();
        this.backgroundService = backgroundService
            ?? Locator.ConstantContainer.Resolve<IBackgroundService>()
            ?? new BackgroundService();
        var kstrip = kstripService
            ?? Locator.ConstantContainer.Resolve<IKAlpha2StripService>()
            ?? new KAlpha2StripService();
        this.peakDetectionService = peakDetectionService
            ?? Locator.ConstantContainer.Resolve<IPeakDetectionService>()
            ?? new PeakDetectionService();
        this.profileFitService = profileFitService
            ?? Locator.ConstantContainer.Resolve<IProfileFitService>()
            ?? new ProfileFitService();
        this.searchMatchService = searchMatchService
            ?? Locator.ConstantContainer.Resolve<ISearchMatchService>()
            ?? new SearchMatchService();
        var store = stateStore
            ?? Locator.ConstantContainer.Resolve<IDiffractogramProcessingStateStore>()
            ?? new DiffractogramProcessingStateStore();
        // There is no default instance here; whatever TryResolve returns is stored, and it is
        // passed as is to the search-match helpers below.
        this.myCrystalsBusiness = myCrystalsBusiness
            ?? TryResolve<IMyCrystalsDBBusiness>();
        this.codDbAccess = codDbAccess
            ?? TryResolve<ICodDbAccess>();
        this.crystalServices = crystalServices
            ?? TryResolve<ICrystalServices>();
        // AppState is passed as a lambda, so the paths read its current value when they run, not
        // the value at construction.
        dbPaths = new SearchMatchDatabasePaths(
            this.codDbAccess, this.myCrystalsBusiness, () => AppState);
        // Receives dbPaths.EnsureCod as a delegate, so phase structures are resolved through the
        // same COD path handling as search match.
        phaseStructures = new PhaseStructureResolver(
            this.myCrystalsBusiness, this.codDbAccess, dbPaths.EnsureCod);
        phaseScale = new PhaseScaleEstimator(this.profileFitService, this.crystalServices);
        seeds = new SearchMatchSeeds(this.peakDetectionService, this.profileFitService, this);
        preview = new SearchMatchPreviewBuilder(this.profileFitService, seeds);
        SearchMatchMode = new SearchMatchModeViewModel(
            this.myCrystalsBusiness, this.codDbAccess, dbPaths.EnsureCod,
            uiThreadServices, this, () => ModelInsertionHostAccess.Resolve(ModelInsertion));
        Axes = new ChartAxesViewModel(this);
        // Curves are pulled from Curves.Series lazily at export time, and the folder is read from
        // ActiveWorkFolder on each export.
        ChartExport = new ChartExportViewModel(
            ChartExportBaseName,
            () => ChartCurveExtractor.From(Curves.Series),
            () => ActiveWorkFolder,
            dialog);
        // Reuses the main base name with a suffix, e.g. a base of "sample" gives
        // "sample-search-match-preview", and extracts Curves.PreviewSeries instead of Series.
        PreviewChartExport = new ChartExportViewModel(
            () => ChartExportBaseName() + "-search-match-preview",
            () => ChartCurveExtractor.From(Curves.PreviewSeries),
            () => ActiveWorkFolder,
            dialog);
        // Both exporters feed one shared status. Empty or null statuses are filtered out so that
        // one exporter clearing its status does not blank the last message from the other.
        RUIDisposables.Add(ChartExport.WhenAnyValue(x => x.Status)
            .Merge(PreviewChartExport.WhenAnyValue(x => x.Status))
            .Where(status => !string.IsNullOrEmpty(status))
            .Subscribe(status => { ChartExportStatus = status; }));
        Instrument = new InstrumentalToolViewModel();
        // Stored once and reused as the busy gate for ApplyInstrument and CancelDenoiseCommand.
        isBusy = this.WhenAnyValue(x => x.IsBusy);
        // The status text is "Select a data file first." while nothing is selected; otherwise it
        // is the instrument's InscriptionWarning.
        ApplyInstrument = new ApplyToModelViewModel(
            ApplyInstrumentToModelAsync,
            this.WhenAnyValue(x => x.HasSelection, x => x.Instrument.InscriptionWarning,
                (selected, warning) => !selected ? "Select a data file first." : warning),
            isBusy,
            "Use these instrument options (radiation, monochromator, slit, geometry and sample) in the Experimental of the selected data file in the model. The rest of the model stays as it is.",
            () => ModelInsertionHostAccess.Resolve(ModelInsertion));
        // Any instrument option change resets the apply action, so its state always reflects the
        // current options.
        Instrument.Changed.Subscribe(_ => ApplyInstrument.Reset());
        // Shared gate for the idle tools: true only with a selected file and no running work.
        canRunIdle = this.WhenAnyValue(
            x => x.HasSelection, x => x.IsBusy,
            (hasSelection, busy) => hasSelection && !busy);
        // Kα2 stripping also requires a non-monochromatic instrument, matching the panel collapse
        // for monochromatic mode further down.
        canRunKStrip = this.WhenAnyValue(
            x => x.HasSelection, x => x.IsBusy, x => x.Instrument.IsMonochromatic,
            (hasSelection, busy, mono) => hasSelection && !busy && !mono);
        Denoise = new DenoiseToolViewModel(this, this.trainedDenoiseService.IsAvailable);
        canUseBaseline = this.WhenAnyValue(
            x => x.Curves.HasBackgroundSeries, x => x.IsBusy,
            (has, busy) => has && !busy);
        Background = new BackgroundToolViewModel(this, this.textClipboard,
            () => ModelInsertionHostAccess.Resolve(ModelInsertion));
        // The controller reports whether custom points exist back into Background.HasCustomPoints
        // through the callback.
        customBg = new CustomBackgroundPointsController(Background.CustomPoints,
            has => Background.HasCustomPoints = has,
            this.backgroundService);
        // The callback uses persistence, which is only assigned further down, so it must not fire
        // before construction reaches that assignment.
        BackgroundPoints = new CustomBackgroundPointsViewModel(customBg, () =>
        {
            RebuildSeries();
            Axes.ApplyAutoYZoom();
            persistence.MarkSettingsDirty();
        });
        KStrip = new KStripToolViewModel(this);
        // Copying a peak inscription needs an existing peaks series and an idle page.
        canCopyPeakInscription = this.WhenAnyValue(
            x => x.Curves.HasPeaksSeries, x => x.IsBusy,
            (has, busy) => has && !busy);
        // Local factory for each step's stop command. It wraps CancelDenoise under the step's gate
        // and registers it through TrackCommand.
        ReactiveCommand<Unit, Unit> PipelineStop(IObservable<bool> can) =>
            TrackCommand(ReactiveCommand.Create(CancelDenoise, can));
        PeakDetection = new PeakDetectionToolViewModel(this,
            () => ModelInsertionHostAccess.Resolve(ModelInsertion));
        // Peak markers read the detected peak list and get each file's input curve through
        // GetInputCurveForFile.
        peaks = new PeakMarkersController(PeakDetection.PeakList, GetInputCurveForFile);
        requiredPeaks = new RequiredPeakMarkersController();
        PeakMarkers = new PeakMarkersViewModel(peaks, Curves, Files, this);
        ProfileFit = new ProfileFitToolViewModel(this, this.textClipboard,
            () => ModelInsertionHostAccess.Resolve(ModelInsertion));
        // The steps are listed in pipeline order. Five of them stop through CancelDenoise; only
        // Search match has its own cancel, CancelSearchMatchProcessing.
        Steps = new[]
        {
            new ProcessingStepViewModel(ProcessingStepKind.Denoise, "Denoise", PipelineStop),
            new ProcessingStepViewModel(ProcessingStepKind.Background, "Background", PipelineStop),
            new ProcessingStepViewModel(ProcessingStepKind.KAlpha2, "Kα2 elimination", PipelineStop),
            new ProcessingStepViewModel(ProcessingStepKind.Peaks, "Peak detection", PipelineStop),
            new ProcessingStepViewModel(ProcessingStepKind.ProfileFit, "Profile fit", PipelineStop),
            new ProcessingStepViewModel(ProcessingStepKind.SearchMatch, "Search match",
                can => TrackCommand(ReactiveCommand.Create(CancelSearchMatchProcessing, can))),
        };
        // Defaults to the system clock; the UI-thread check is a delegate, so it is evaluated on
        // each call.
        stepTracker = new ProcessingStepTracker(
            timeProvider ?? TimeProvider.System,
            Steps,
            () => uiThreadServices.IsOnUIThread);
        // Receives every service and tool view model plus the step tracker, so runs, settings and
        // step status all meet in one coordinator.
        pipeline = new ProcessingPipelineCoordinator(denoise, this.trainedDenoiseService,
            this.backgroundService, kstrip, this.peakDetectionService, this.profileFitService,
            Denoise, Background, KStrip, PeakDetection, ProfileFit, Instrument, this, stepTracker);
        // Custom mode needs only a non-blank script, while normal mode needs a selection and a
        // peaks series; both require an idle page. Example: custom mode, script "x", no selection,
        // not busy gives true.
        persistenceDisposables.Add(this.WhenAnyValue(x => x.HasSelection)
            .CombineLatest(
                this.WhenAnyValue(x => x.IsBusy),
                this.WhenAnyValue(x => x.Curves.HasPeaksSeries),
                this.WhenAnyValue(x => x.ProfileFit.IsCustomMode),
                this.WhenAnyValue(x => x.ProfileFit.CustomScript),
                (hasSelection, busy, hasPeaks, isCustom, customScript) =>
                    !busy && (isCustom
                        ? !string.IsNullOrWhiteSpace(customScript)
                        : hasSelection && hasPeaks))
            .Subscribe(canStepBridge));
        // Search match becomes possible once either a profile-fit series or a peaks series exists.
        this.WhenAnyValue(x => x.Curves.HasProfileFitSeries, x => x.Curves.HasPeaksSeries,
                (pf, pk) => pf || pk)
            .Subscribe(can => SearchMatchMode.CanSearchMatch = can);
        canRunSearch = this.WhenAnyValue(
            x => x.SearchMatchMode.CanSearchMatch, x => x.IsBusy,
            (can, busy) => can && !busy);
        // The peak wavelength of the search-match tool follows Instrument.Lambda1 from here on.
        SearchMatch = new SearchMatchToolViewModel(this);
        this.WhenAnyValue(x => x.Instrument.Lambda1).Subscribe(l => SearchMatch.PeakLambda = l);
        SearchMatch.RequiredPeaksChanged += (_, _) => RebuildSeries();
        searchMatchCoordinator = new SearchMatchCoordinator(this.profileFitService,
            this.searchMatchService, phaseStructures, phaseScale, dbPaths, this.myCrystalsBusiness,
            seeds, preview, Instrument, SearchMatch,
            uiThreadServices, this);
        // Built late because it takes nearly every tool, controller and collection created above.
        persistence = new ProcessingPersistenceService(
            store, Instrument, Denoise, Background, KStrip, PeakDetection, ProfileFit,
            SearchMatch, Curves, Axes, SearchMatchMode, Files, peaks, customBg,
            uiThreadServices, this);

        // Any user change to the page dirties the persisted state.
        this.WhenAnyValue(x => x.RightPanelWidth).Skip(1)
            .Subscribe(_ => persistence.MarkSettingsDirty());
        // Any change to the chosen phases enables model writing only when at least one phase
        // remains. It also clears the applied flag, since the model no longer matches, and marks
        // the results dirty.
        SearchMatch.Chosen.CollectionChanged += (_, _) =>
        {
            SearchMatchMode.CanWriteInscription = SearchMatch.Chosen.Count > 0;
            SearchMatchMode.IsApplied = false;
            persistence.MarkResultsDirty();
        };

        // Losing the ability to search match forces the page out of search-match mode.
        this.WhenAnyValue(x => x.SearchMatchMode.CanSearchMatch)
            .Where(c => !c)
            .Subscribe(_ => SearchMatchMode.IsSearchMatchMode = false);

        // The instrument panel is hidden only when search-match mode is on and the inscription is
        // ready; every other combination shows it.
        isInstrumentVisible = this
            .WhenAnyValue(x => x.SearchMatchMode.IsSearchMatchMode, x => x.Instrument.IsInscriptionReady,
                (mode, ready) => !mode || !ready)
            .ToProperty(this, x => x.IsInstrumentVisible);

        // Skip(1) ignores the initial value, so the layout is only touched on a real mode switch.
        this.WhenAnyValue(x => x.SearchMatchMode.IsSearchMatchMode).Skip(1)
            .Subscribe(mode =>
            {
                // In search-match mode the left chart takes one row, leaving room for the preview;
                // otherwise it spans two.
                LeftChartRowSpan = mode ? 1 : 2;
                Axes.ApplySearchMatchLayout(mode);
                RebuildSeries();
                if (mode)
                {
                    Axes.ApplySharedXRange();
                    // Phases restored from saved state are recomputed once on the first entry. The
                    // flag is cleared so that later entries copy peaks instead.
                    if (persistence.HasRestoredChosenPhases && SearchMatch.Chosen.Count > 0)
                    {
                        persistence.HasRestoredChosenPhases = false;
                        RecomputeSearchMatchRoundsAsync(true);
                    }
                    else
                    {
                        searchMatchCoordinator.CopyPeaksAsync();
                    }
                }
                else
                {
                    // Leaving the mode drops any zoom, and then both charts refit their Y ranges.
                    Axes.ResetZoom();
                }
                Axes.ApplyAutoYZoom();
                Axes.ApplyPreviewAutoYZoom();
            });
        // The preview follows the selected candidate only inside search-match mode; outside it
        // null is passed.
        this.WhenAnyValue(x => x.SearchMatch.SelectedCandidate, x => x.SearchMatchMode.IsSearchMatchMode,
                (phase, mode) => (phase, mode))
            .Subscribe(t => searchMatchCoordinator.UpdatePreviewAsync(t.Item2 ? t.Item1 : null));
        // Skip(1) keeps the initial selection from opening the entry card; later non-null
        // selections open it only if an entry card exists.
        this.WhenAnyValue(x => x.SearchMatch.SelectedCandidate)
            .Skip(1)
            .Where(p => p is not null && SearchMatchMode.EntryCard is not null)
            .Subscribe(p => OnEntryCardRequested(p!));
        this.WhenAnyValue(x => x.SearchMatch.SelectedChosen)
            .Skip(1)
            .Where(p => p is not null && SearchMatchMode.EntryCard is not null)
            .Subscribe(p => OnEntryCardRequested(p!));
        // Changes to the fit settings trigger a recompute only in search-match mode with at least
        // one chosen phase.
        this.WhenAnyValue(
                x => x.SearchMatch.SelectedFitMode,
                x => x.SearchMatch.RefineProfile,
                x => x.SearchMatch.RefineLatticeParameters,
                x => x.SearchMatch.RefineUiso)
            .Skip(1)
            .Where(_ => SearchMatchMode.IsSearchMatchMode && SearchMatch.Chosen.Count > 0)
            .Subscribe(_ => RequestSearchMatchParameterRecompute());
        // Throttled for 600 ms, so a burst of threshold edits gives one recompute for the last
        // value. It applies only to the two threshold-based fit modes.
        this.WhenAnyValue(x => x.SearchMatch.StructureFactorThreshold)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(600), TaskPoolScheduler.Default)
            .Where(_ => SearchMatchMode.IsSearchMatchMode && SearchMatch.Chosen.Count > 0
                        && SearchMatch.SelectedFitMode?.Mode is SearchMatchFitMode.RietveldThresholdPeaks or SearchMatchFitMode.ProfileFitOnlyScale)
            .Subscribe(_ => uiThreadServices.RunOnUIThreadAsync(RequestSearchMatchParameterRecompute));
        CancelDenoiseCommand = ReactiveCommand.Create(CancelDenoise, isBusy);
        // Cancels the running inscription if a token source exists; it is enabled only while an
        // inscription is being written.
        CancelInscriptionCommand = ReactiveCommand.Create(
            () => { inscriptionCts?.Cancel(); }, this.WhenAnyValue(x => x.IsWritingInscription));
        var canClear = this.WhenAnyValue(x => x.HasFiles, x => x.IsBusy,
            (has, busy) => has && !busy);
        // A stage can be cleared only with a selection, an idle page and existing output for that
        // stage.
        IObservable<bool> ClearGate(IObservable<bool> stageExists) =>
            this.WhenAnyValue(x => x.HasSelection, x => x.IsBusy,
                    (sel, busy) => sel && !busy)
                .CombineLatest(stageExists, (idle, exists) => idle && exists);
        ResetProcessingCommand = ReactiveCommand.CreateFromTask(
            ResetAllProcessingAsync, canClear);
        ClearDenoiseCommand = TrackCommand(ReactiveCommand.CreateFromTask(
            () => ClearStageAsync(ProcessingStage.Denoise),
            ClearGate(this.WhenAnyValue(x => x.Curves.HasDenoisedSeries))));
        // Background can also be cleared when only a Chebyshev or custom function text is set,
        // even without a background series.
        ClearBackgroundCommand = TrackCommand(ReactiveCommand.CreateFromTask(
            () => ClearStageAsync(ProcessingStage.Background),
            ClearGate(this.WhenAnyValue(x => x.Curves.HasBackgroundSeries,
                x => x.Background.ChebyshevFunction,
                x => x.Background.CustomFunctionText,
                (has, cheb, custom) => has || !string.IsNullOrWhiteSpace(cheb)
                                       || !string.IsNullOrWhiteSpace(custom)))));
        ClearKStripCommand = TrackCommand(ReactiveCommand.CreateFromTask(
            () => ClearStageAsync(ProcessingStage.KStrip),
            ClearGate(this.WhenAnyValue(x => x.Curves.HasKStrippedSeries))));
        ClearPeaksCommand = TrackCommand(ReactiveCommand.CreateFromTask(
            () => ClearStageAsync(ProcessingStage.Peaks),
            ClearGate(this.WhenAnyValue(x => x.Curves.HasPeaksSeries))));
        // Profile fit counts as present when there is a fit series or fit results.
        ClearProfileFitCommand = TrackCommand(ReactiveCommand.CreateFromTask(
            () => ClearStageAsync(ProcessingStage.ProfileFit),
            ClearGate(this.WhenAnyValue(x => x.Curves.HasProfileFitSeries,
                x => x.ProfileFit.HasResults, (has, results) => has || results))));
        // Called after Steps, the pipeline and the commands exist, since the step wiring relies on
        // them.
        WireProcessingSteps();

        // Subscribing to ThrownExceptions keeps ReactiveUI from sending command failures to its
        // default handler. The empty catch stops an error inside SendException from escaping the
        // subscription.
        SearchMatchMode.WritePelreniaInscriptionCommand.ThrownExceptions
            .Subscribe(ex =>
            {
                try { SendException(ex, "Write model", "Unable to write the model.", true); }
                catch { }
            });
        SearchMatchMode.ToggleModeCommand.ThrownExceptions
            .Subscribe(ex =>
            {
                try { SendException(ex, "Search Match", "Unable to enter the Search Match mode.", true); }
                catch { }
            });
        SearchMatchMode.ApplyToModelCommand.ThrownExceptions
            .Subscribe(ex =>
            {
                try { SendException(ex, "Apply to model", "Unable to apply the chosen phases to the model.", true); }
                catch { }
            });
        // The five apply-to-model commands share one error title and message.
        foreach (var applyCommand in new[]
        {
            ApplyInstrument, Background.ApplyBackgroundFile, Background.ApplyChebyshev,
            Background.ApplyCustomFunction, PeakDetection.ApplyPeaks,
        })
        {
            applyCommand.Command.ThrownExceptions
                .Subscribe(ex =>
                {
                    try { SendException(ex, "Apply to model", "Unable to apply the result to the model.", true); }
                    catch { }
                });
        }

        // Entering the monochromatic instrument mode collapses the Kα2 elimination panel.
        this.WhenAnyValue(x => x.Instrument.IsMonochromatic)
            .Where(m => m).Subscribe(_ => KStripExpanded = false);

        // Expanders are pure presentation: the file's curves and markers rebuild
        // for the new view, with no processing of their own in these handlers.
        this.WhenAnyValue(x => x.DenoiseExpanded, x => x.BackgroundExpanded,
                x => x.KStripExpanded, x => x.PeakDetectionExpanded, x => x.ProfileFitExpanded)
            .Skip(1)
            .Subscribe(_ =>
            {
                RebuildSeries();
                Axes.ApplyAutoYZoom();
                persistence.MarkSettingsDirty();
            });
        // After a monochromatic switch the chart is rebuilt only while peak detection is expanded;
        // the backing field is read directly.
        this.WhenAnyValue(x => x.Instrument.IsMonochromatic).Skip(1)
            .Subscribe(_ =>
            {
                if (_peakDetectionExpanded)
                {
                    RebuildSeries();
                    Axes.ApplyAutoYZoom();
                }
            });

        // Auto Y zoom is switched on and applied once. The subscription below skips this initial
        // value and reacts only to later toggles.
        Axes.IsYZoomAuto = true;
        Axes.ApplyAutoYZoom();
        this.WhenAnyValue(x => x.Axes.IsYZoomAuto)
            .Skip(1)
            .Subscribe(_ => { Axes.ApplyAutoYZoom(); persistence.MarkSettingsDirty(); });

        // Hiding or showing a curve rebuilds the series, refits Y and marks the settings dirty.
        Curves.VisibilityChanged.Subscribe(_ =>
        {
            RebuildSeries();
            Axes.ApplyAutoYZoom();
            persistence.MarkSettingsDirty();
        });

        WireCustomBackgroundAndAutoRun();
        // The page follows file list changes from here on; UpdateHasDataFiles sets the initial
        // state, because the event only covers later changes.
        this.filesBusiness.FilesChanged += OnFilesChanged;
        UpdateHasDataFiles();
    }
}
