/*
 * Holds the state and wiring of the diffractogram processing page, a partial view model that
 * serves as host for each processing tool: denoise, background, K-strip, peak detection, profile
 * fit and search-match. Readonly service and helper fields are fixed at construction, and the
 * tools reach them through the host interfaces. Each long-running kind of work has its own
 * cancellation source and rerun latch, and boolean observables decide when dependent controls may
 * run. The six processing steps are reached by fixed positions in one list.
 */
namespace Brivirel.ViewModels.DiffractogramProcessing;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security.Cryptography;
using System.Threading;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Brivirel.Business.COD;
using Brivirel.Business.Crystals;
using Brivirel.Business.DiffractogramProcessing;
using Brivirel.Business.Files;
using Brivirel.Models.COD;
using Brivirel.Models.DiffractogramProcessing;
using Brivirel.Models.Files;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Chart;
using Brivirel.ViewModels.Library;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using SkiaSharp;
using global::Pelrenia.CIF;
using global::Pelrenia.Objects.Crystallography;
using global::Pelrenia.Results;
using global::Pelrenia.SearchMatch;

public sealed partial class DiffractogramProcessingViewModel : ViewModelPageBase, ISearchMatchHost, IProcessingSeriesHost, IProcessingPipelineHost, IProcessingPersistenceHost, IPeakMarkersHost, IChartAxesHost, ISearchMatchModeHost, ISearchMatchSeedSource, IDenoiseToolHost, IProcessingToolHost, IBackgroundToolHost, IKStripToolHost, IPeakDetectionToolHost, IProfileFitToolHost, ISearchMatchToolHost {
    /// <summary>
    /// Services the processing steps call into; being readonly, they can only be assigned in an
    /// initializer or the constructor.
    /// </summary>
    private readonly IFilesBusiness filesBusiness;
    private readonly IGr2rTrainedDenoiseService trainedDenoiseService;
    private readonly IGr2rTrainerService trainerService;
    private readonly IBackgroundService backgroundService;
    private readonly IPeakDetectionService peakDetectionService;
    private readonly IProfileFitService profileFitService;
    private readonly ISearchMatchService searchMatchService;

    private readonly IMyCrystalsDBBusiness myCrystalsBusiness;
    private readonly ICodDbAccess codDbAccess;
    private readonly ICrystalServices crystalServices;
    private readonly PhaseStructureResolver phaseStructures;
    private readonly PhaseScaleEstimator phaseScale;
    private readonly SearchMatchDatabasePaths dbPaths;
    private readonly SearchMatchSeeds seeds;
    private readonly SearchMatchCoordinator searchMatchCoordinator;
    private readonly SearchMatchPreviewBuilder preview;

    private readonly ProcessingPersistenceService persistence;
    /// <summary>
    /// Two separate disposal groups, so persistence subscriptions and per-item subscriptions can
    /// each be disposed without tearing down the other.
    /// </summary>
    private readonly CompositeDisposable persistenceDisposables = [];
    private readonly CompositeDisposable itemSubscriptions = [];
    private bool isLoading;
    private bool isResetRevalidating;
    private int colorCounter;
    /// <summary>
    /// Denoise, search-match and inscription work each get their own token source, so cancelling
    /// one run leaves the others going.
    /// </summary>
    private CancellationTokenSource? denoiseCts;
    private CancellationTokenSource? searchMatchCts;
    private CancellationTokenSource? inscriptionCts;
    private readonly LatestWinsGate searchMatchGate = new();
    /// <summary>
    /// Each step owns its own latch instance, so a rerun marked for one step is tracked apart from
    /// every other step.
    /// </summary>
    private readonly PendingRerunLatch peakRerunLatch = new();
    private readonly PendingRerunLatch searchMatchRerunLatch = new();
    private readonly PendingRerunLatch denoiseRerunLatch = new();
    private readonly PendingRerunLatch backgroundRerunLatch = new();
    private readonly PendingRerunLatch kstripRerunLatch = new();
    private readonly IScheduler autoRunScheduler;
    /// <summary>
    /// A BehaviorSubject replays its latest value to new subscribers, so anything subscribing
    /// before a session is reported first sees false.
    /// </summary>
    private readonly BehaviorSubject<bool> gr2rSessionAvailable = new(false);

    // One shared "any heavy computation is in flight" source for the dependent
    // controls.
    private readonly IObservable<bool> isBusy;

    /// <summary>
    /// Can-run sources for commands and controls; readonly, so each is composed once and the same
    /// stream is shared by every subscriber.
    /// </summary>
    private readonly IObservable<bool> canRunIdle;

    private readonly IObservable<bool> canRunKStrip;

    private readonly IObservable<bool> canUseBaseline;

    private readonly IObservable<bool> canCopyPeakInscription;

    private readonly IObservable<bool> canRunSearch;

    /// <summary>
    /// Also starts false, so stepping is disabled for subscribers until something pushes true.
    /// </summary>
    private readonly BehaviorSubject<bool> canStepBridge = new(false);

    private readonly PeakMarkersController peaks;
    private readonly RequiredPeakMarkersController requiredPeaks = null!;
    private readonly ProcessingPipelineCoordinator pipeline;
    private readonly CustomBackgroundPointsController customBg;
    private readonly ProcessingStepTracker stepTracker;
    private readonly IChartPalette chartPalette;

    private bool restoringPersistedState;

    /// <summary>
    /// A null AppState counts as not dark, so the light colour is used until app state exists.
    /// </summary>
    private SKColor ExperimentalColor => AppState?.IsDarkTheme == true ? ColorExpDark : ColorExpLight;

    [Reactive] public partial string ChartExportStatus { get; private set; }

    /// <summary>
    /// Only the first selected file counts. For example, a selected path "data/sample.xy" gives
    /// "sample-processing", while no selection or a blank path gives "processing".
    /// </summary>
    internal string ChartExportBaseName() {
        var file = Files.FirstOrDefault(f => f.IsSelected)?.FilePath;
        return !string.IsNullOrWhiteSpace(file)
            ? Path.GetFileNameWithoutExtension(file) + "-processing"
            : "processing";
    }

    /// <summary>
    /// Reads true while the helper has not yet been created, so the instrument panel shows by
    /// default.
    /// </summary>
    public bool IsInstrumentVisible => isInstrumentVisible?.Value ?? true;

    private bool _denoiseExpanded;
    private bool _backgroundExpanded;
    private bool _kstripExpanded;
    private bool _peakDetectionExpanded;
    private bool _profileFitExpanded;
    private bool _instrumentExpanded;

    /// <summary>
    /// Each expander setter routes through SetExclusiveExpander instead of writing its backing
    /// field directly.
    /// </summary>
    public bool DenoiseExpanded { get => _denoiseExpanded; set => SetExclusiveExpander(ref _denoiseExpanded, value); }
    public bool BackgroundExpanded { get => _backgroundExpanded; set => SetExclusiveExpander(ref _backgroundExpanded, value); }
    public bool KStripExpanded { get => _kstripExpanded; set => SetExclusiveExpander(ref _kstripExpanded, value); }
    public bool PeakDetectionExpanded { get => _peakDetectionExpanded; set => SetExclusiveExpander(ref _peakDetectionExpanded, value); }
    public bool ProfileFitExpanded { get => _profileFitExpanded; set => SetExclusiveExpander(ref _profileFitExpanded, value); }
    [Reactive] public partial bool HasFiles { get; private set; }
    [Reactive] public partial bool HasDataFiles { get; private set; }
    [Reactive] public partial bool HasSelection { get; private set; }

    // Per-file script underlying the fit. Null when none is available.
    [Reactive] public partial string? SelectedFileFitScript { get; private set; }
    [Reactive] public partial bool IsBusy { get; private set; }

    /// <summary>
    /// Nullable because it is assigned after construction; IsInstrumentVisible covers the null
    /// case.
    /// </summary>
    ObservableAsPropertyHelper<bool>? isInstrumentVisible;
    [Reactive] public partial string StatusText { get; private set; }
    public bool InstrumentExpanded { get => _instrumentExpanded; set => SetExclusiveExpander(ref _instrumentExpanded, value); }
    [Reactive] public partial int LeftChartRowSpan { get; private set; }

    /// <summary>Accent tint for the model and list markers: the OS accent
    /// colour. Falls back to orange when the platform reports nothing.</summary>
    public SKColor MarkerAccentColor {
        get {
            var raw = AppState?.SystemAccentColor;
            // Four or more bytes are read as ARGB and any extra bytes are ignored; for example
            // [0xFF, 0x00, 0x78, 0xD4] gives red 0x00, green 0x78, blue 0xD4, alpha 0xFF.
            if (raw is not null && raw.Length >= 4) {
                // 0xAA,RR,GG,BB -> SKColor(r,g,b,a)
                return new SKColor(raw[1], raw[2], raw[3], raw[0]);
            }
            // Exactly three bytes are taken as RGB, and SkiaSharp's three-argument constructor
            // makes the colour fully opaque; null or shorter arrays get the fixed fallback.
            return raw is { Length: >= 3 } ? new SKColor(raw[0], raw[1], raw[2]) : new SKColor(0xFF, 0x6F, 0x00);
        }
    }

    // Forwarders: source of truth lives on the PeakDetection tool.
    public bool IsEditingPeaks => PeakDetection.IsEditingPeaks;
    /// <summary>
    /// Read live from the PeakDetection tool on each access, so no separate copy is kept here to
    /// drift out of step.
    /// </summary>
    public bool PeakHeightFromData => PeakDetection.PeakHeightFromData;

    [Reactive] public partial bool IsWritingInscription { get; private set; }
    /// <summary>
    /// Get-only, so each command has to be created in the constructor and can never be swapped
    /// afterwards.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CancelDenoiseCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelInscriptionCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetProcessingCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearDenoiseCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearBackgroundCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearKStripCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearPeaksCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearProfileFitCommand { get; }

    /// <summary>
    /// Publicly settable, so a caller can replace the writer after construction.
    /// </summary>
    public IPelreniaInscriptionWriter InscriptionWriter { get; set; }
    /// <summary>
    /// Read-only view of the private field; it stays null until something assigns modelInsertion.
    /// </summary>
    public IModelInsertionHost? ModelInsertion => modelInsertion;

    private readonly ReactiveCommand<Unit, Unit> resetProcessingCommand;
    private IModelInsertionHost? modelInsertion;
    /// <summary>
    /// The step accessors below index this list by position, so it must hold at least six entries
    /// in this order: denoise, background, K-alpha2, peaks, profile fit, search-match. A shorter
    /// list makes the later accessors fail at the index.
    /// </summary>
    public IReadOnlyList<ProcessingStepViewModel> Steps { get; }
    public ProcessingStepViewModel DenoiseStep => Steps[0];
    public ProcessingStepViewModel BackgroundStep => Steps[1];
    public ProcessingStepViewModel KAlpha2Step => Steps[2];
    public ProcessingStepViewModel PeaksStep => Steps[3];
    public ProcessingStepViewModel ProfileFitStep => Steps[4];
    /// <summary>
    /// The last fixed position; reordering Steps would silently point these accessors at the wrong
    /// step.
    /// </summary>
    public ProcessingStepViewModel SearchMatchStep => Steps[5];
}
