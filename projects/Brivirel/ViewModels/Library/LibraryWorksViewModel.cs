/*
 * Keeps the Library page's tree and tile list in step with the cache of Projects, Experiments and
 * Works held by the work business object, and runs the commands that add, open, copy, move,
 * delete, rename, import and export those entries. Navigation goes through UpdateWorksToShow,
 * which records history, emits the parent filter and the selected entry on subjects, and those
 * subjects feed ObservableAsPropertyHelpers that publish the bindable properties. A DynamicData
 * pipeline filters the cache by parent and by search words, wraps each entry in a TileViewModel
 * and binds the title-sorted result to TilesToShow. The constructor's wiring reads obsSearchText,
 * obsIsTitleSelectedChanged and obsIsReady, which only ReactiveCreate assigns, so those must be
 * set before it runs. Batches from the library event watcher are applied to the cache, or trigger
 * a full reload, and the watcher is paused while the Library loads.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using BaseLibrary;
using BaseLibrary.Collections;
using BaseLibrary.DependencyInjection;
using DynamicData;
using DynamicData.Binding;
using SolteLin;
using ElmeVex;
using Brivirel.Business.Files;
using Brivirel.Business.Library;
using Brivirel.Models.HubWorks;
using Brivirel.Models.ToXML;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Crystals;
using Brivirel.ViewModels.Works;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Workspace;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid

namespace Brivirel.ViewModels.Library;

public partial class LibraryWorksViewModel : LibraryViewModelBase, IWorkTreeSync, ITileCommandHost
{
    #region Fields

    /// <summary>
    /// Used to read import file sizes and to write the marker file that flags an unclean session.
    /// </summary>
    protected IFileServices _fileServices;

    /// <summary>
    /// Holds SourceEnties, the cache keyed by CodeID from which the tree, the tiles, search, export
    /// and every lookup here are built; it also loads the Library and applies library events.
    /// </summary>
    private ILibraryWorkBusiness _workBusiness;

    /// <summary>
    /// Imports and exports Works as archives; ReleaseImportTask is called after each imported file,
    /// whatever the outcome.
    /// </summary>
    private ILibraryWorkExportBusiness _exportBusiness;

    /// <summary>
    /// Wraps Notifier and is handed to the work business in the constructor, so progress it reports
    /// comes back here as notifications; Progress&lt;T&gt; posts to the synchronization context
    /// captured when it was made.
    /// </summary>
    private readonly IProgress<GOSNotification> notifier;

    /// <summary>
    /// Awaited by Reload after the selection is cleared; the full reload itself happens outside
    /// this class.
    /// </summary>
    private Func<Task> _loadAllLibrary;

    private readonly ObservableCollection<RadiationInfo> Radiations;

    private readonly ObservableCollection<DiffractometerInfo> Diffractometers;

    /// <summary>
    /// Filled by SortAndBind at the end of the constructor's pipeline, sorted ascending by title.
    /// </summary>
    private readonly ReadOnlyObservableCollection<TileViewModel> _tilesToShow;

    /// <summary>
    /// Asked to confirm before the active Work is switched, closed, moved or deleted while a run is
    /// in progress; a null gate lets those go ahead.
    /// </summary>
    private readonly IWorkSwitchGate workSwitchGate;

    /// <summary>
    /// Counts a Work's files for the delete prompt and moves deleted folders to the trash; when
    /// null, RemoveFromDisk deletes instead.
    /// </summary>
    private readonly ILibraryTrash libraryTrash;

    /// <summary>
    /// Source of library event batches; GetLibrary pauses it for the load and CleanWorksToShow
    /// pauses it before clearing the cache.
    /// </summary>
    private readonly ILibraryEventWatcher libraryEventWatcher;

    /// <summary>
    /// Set by GetLibrary for the load and by CleanWorksToShow, and reset only in GetLibrary's
    /// finally block; while set, ApplyLibraryEventBatch drops every batch.
    /// </summary>
    private bool isLoadingLibrary;

    private readonly IFolderLauncher folderLauncher;

    /// <summary>
    /// The entry last passed to UpdateWorksToShow, with null meaning the Library home; it is what
    /// history pushes, Back and Up work from, separately from EntrySelected.
    /// </summary>
    private WorkInfoBase? shownEntry;

    /// <summary>
    /// While true, UpdateWorksToShow moves shownEntry without pushing the previous one; GoBack and
    /// ReloadTilesInView set it around their own navigation and clear it in a finally block.
    /// </summary>
    private bool skipHistoryPush;

    private readonly ReactiveCommand<WorkInfoBase, Unit> selectEntryCommand;

    /// <summary>
    /// These three stay null until ReactiveCreate assigns them from WhenAnyValue.
    /// </summary>
    private IObservable<string?> obsSearchText = null!;

    private IObservable<bool> obsIsTitleSelectedChanged = null!;

    private IObservable<bool> obsIsReady = null!;

    /// <summary>
    /// Each pair below is a Subject that code writes to and a helper that ReactiveCreate replaces
    /// through ToProperty; until then the helper's Default gives the type's default value.
    /// </summary>
    private Subject<ProjectInfo> ChangePathProject = new();
    private ObservableAsPropertyHelper<ProjectInfo> pathProject = ObservableAsPropertyHelper<ProjectInfo>.Default();
    private Subject<ExperimentInfo> ChangePathExperiment = new();
    private ObservableAsPropertyHelper<ExperimentInfo> pathExperiment = ObservableAsPropertyHelper<ExperimentInfo>.Default();
    private Subject<WorkInfo> ChangePathWork = new();
    private ObservableAsPropertyHelper<WorkInfo> pathWork = ObservableAsPropertyHelper<WorkInfo>.Default();
    private Subject<bool> ChangeIsProjectSelected = new();
    private ObservableAsPropertyHelper<bool> isProjectSelected = ObservableAsPropertyHelper<bool>.Default();
    private Subject<bool> ChangeIsExperimentSelected = new();
    private ObservableAsPropertyHelper<bool> isExperimentSelected = ObservableAsPropertyHelper<bool>.Default();
    private Subject<bool> ChangeIsWorkSelected = new();
    private ObservableAsPropertyHelper<bool> isWorkSelected = ObservableAsPropertyHelper<bool>.Default();
    private Subject<object> ChangeEntrySelected = new();
    private ObservableAsPropertyHelper<object> entrySelected = ObservableAsPropertyHelper<object>.Default();
    /// <summary>
    /// Carries the entry whose children the tile list shows; it has no property of its own and
    /// feeds the parent filter built in the constructor.
    /// </summary>
    private Subject<object> ChangeParent = new();
    private Subject<bool> ChangeIsSearchBusy = new();
    private ObservableAsPropertyHelper<bool> isSearchBusy = ObservableAsPropertyHelper<bool>.Default();
    private Subject<bool> ChangeIsSelectedReady = new();
    private ObservableAsPropertyHelper<bool> isSelectedReady = ObservableAsPropertyHelper<bool>.Default();
    private Subject<bool> ChangeIsReady = new();
    private ObservableAsPropertyHelper<bool> isReady = ObservableAsPropertyHelper<bool>.Default();
    private Subject<TilePropertiesViewModel?> ChangePropertiesToShow = new();
    private ObservableAsPropertyHelper<TilePropertiesViewModel?> propertiesToShow = ObservableAsPropertyHelper<TilePropertiesViewModel?>.Default();
    /// <summary>
    /// Has no helper: ReactiveCreate copies each value into WorkActive and, in a second
    /// subscription, into the Pool.
    /// </summary>
    private Subject<WorkInfo?> ChangeWorkActive = new();
    private Subject<string?> ChangeWorkActiveTitle = new();
    private ObservableAsPropertyHelper<string?> workActiveTitle = ObservableAsPropertyHelper<string?>.Default();
    private Subject<string?> ChangeWorkActiveParents = new();
    private ObservableAsPropertyHelper<string?> workActiveParents = ObservableAsPropertyHelper<string?>.Default();
    private Subject<ConfirmWorkToImportViewModel?> ChangeConfirmImport = new();
    private ObservableAsPropertyHelper<ConfirmWorkToImportViewModel?> confirmImport = ObservableAsPropertyHelper<ConfirmWorkToImportViewModel>.Default();

    /// <summary>
    /// Back history of shown entries; RefreshNavigation and GoBack check it against EntryExists so
    /// entries no longer in the cache are passed over.
    /// </summary>
    private readonly LibraryNavigationHistory<WorkInfoBase> navigationHistory = new();
    /// <summary>
    /// Both start false, so Back and Up are disabled until RefreshNavigation first publishes.
    /// </summary>
    private readonly BehaviorSubject<bool> canGoBack = new(false);
    private readonly BehaviorSubject<bool> canGoUp = new(false);

    #endregion Fields

    /// <summary>
    /// Typed view over ToXMLBase; SetInitialValues stores a LibraryWorksToXML, and the as-cast
    /// yields null if anything else is stored there.
    /// </summary>
    protected LibraryWorksToXML ToXML
    {
        get { return (ToXMLBase as LibraryWorksToXML)!; }
        set { ToXMLBase = value; }
    }

    #region ReactiveProperties

    /// <summary>
    /// Persisted through ToXML: UpdatePropertiesAfterLoadXML loads it, and ReactiveCreate writes
    /// each later change back.
    /// </summary>
    [Reactive] public partial bool IsPropertiesShow { get; set; } = false;

    #endregion ReactiveProperties

    #region Properties

    /// <summary>
    /// FolderLibrary is the folder the event watcher targets; FolderWorks is where GetLibrary loads
    /// from and new Projects are created; FileNotClosed is the marker file's path.
    /// </summary>
    private string? FolderLibrary
    {
        get { return AppState?.FolderLibrary; }
    }

    private string? FolderWorks
    {
        get { return AppState?.FolderWorks; }
    }

    private string? FileNotClosed
    {
        get { return AppState?.FileNotClosed; }
    }

    public ReadOnlyObservableCollection<TileViewModel> TilesToShow
    {
        get { return _tilesToShow; }
    }

    public ProjectInfo? PathProject
    {
        get { return pathProject.Value; }
    }

    public ExperimentInfo? PathExperiment
    {
        get { return pathExperiment.Value; }
    }

    public WorkInfo? PathWork
    {
        get { return pathWork.Value; }
    }

    public bool IsWorkSelected
    {
        get { return isWorkSelected.Value; }
    }

    /// <summary>
    /// The last value emitted on ChangeEntrySelected; null stands for the Library home.
    /// </summary>
    public object? EntrySelected
    {
        get { return entrySelected.Value; }
    }

    /// <summary>
    /// Typed object but treated as a TileViewModel; ReactiveCreate turns each later non-null change
    /// into navigation to the tile's entry unless UpdateWorksToShow is the one setting it.
    /// </summary>
    [Reactive] public partial object? TileSelected { get; set; }

    /// <summary>
    /// Drives the tile search, the tree filter and the parent filter, each throttled by 250 ms on
    /// the task pool.
    /// </summary>
    [Reactive] public partial string? SearchText { get; set; } = null!;

    /// <summary>
    /// Not observed: SearchFilter reads it each time the filter runs, and the file search is tried
    /// only for entries whose own text does not match.
    /// </summary>
    [Reactive] public partial bool SearchInFile { get; set; } = false;

    public bool IsSearchBusy
    {
        get { return isSearchBusy.Value; }
    }

    public bool IsSelectedReady
    {
        get { return isSelectedReady.Value; }
    }

    public bool IsReady
    {
        get { return isReady.Value; }
    }

    public TilePropertiesViewModel? PropertiesToShow
    {
        get { return propertiesToShow.Value; }
    }

    /// <summary>
    /// A toggle whose value carries no meaning; ChangeTitleActiveNotifier flips it so the Add,
    /// Open, Copy and Move conditions that test the title are evaluated again after a rename.
    /// </summary>
    [Reactive] private partial bool isTitleSelectedChanged { get; set; }

    /// <summary>
    /// Written only by the subscription on ChangeWorkActive.
    /// </summary>
    [Reactive] public partial WorkInfo? WorkActive { get; private set; }

    /// <summary>
    /// IsLibraryEmpty and IsExperimentEmpty are computed together in UpdateEmptyStates.
    /// </summary>
    [Reactive] public partial bool IsLibraryEmpty { get; private set; }

    [Reactive] public partial bool IsExperimentEmpty { get; private set; }

    public ConfirmWorkToImportViewModel? ConfirmImport
    {
        get { return confirmImport.Value; }
    }

    /// <summary>
    /// These start values are the same texts RefreshNavigation sets when Back, Up and Home have
    /// nowhere to go.
    /// </summary>
    [Reactive] public partial string? BackToolTip { get; private set; } = "Nothing to go back to: no other entry was shown yet";

    [Reactive] public partial string? UpToolTip { get; private set; } = "Already at the top of the Library";

    [Reactive] public partial string? HomeToolTip { get; private set; } = "Already at the top of the Library";

    [Reactive] public partial string? AddToolTip { get; private set; } = "New work";

    /// <summary>
    /// A Project gives the Experiment text, an Experiment gives the Work-in-experiment text, and a
    /// Work, null or any other object gives the plain "New work".
    /// </summary>
    internal static string AddTipFor(object? entry)
    {
        return entry is ProjectInfo ? "New experiment in this project"
            : entry is ExperimentInfo ? "New work in this experiment"
            : "New work";
    }
    #endregion Properties

    #region Commands

    /// <summary>
    /// Home selects null, the Library home, and is enabled while a non-null entry is selected.
    /// </summary>
    public ReactiveCommand<Unit, Unit> HomeCommand { get; }

    public ReactiveCommand<Unit, Unit> BackCommand { get; }

    public ReactiveCommand<Unit, Unit> UpCommand { get; }

    public ReactiveCommand<Unit, Unit> SearchCancelCommand { get; }

    public ReactiveCommand<Unit, Unit> AddCommand { get; }

    public ReactiveCommand<Unit, Unit> NewWorkCommand { get; }

    public ReactiveCommand<Unit, Unit> OpenCommand { get; }

    public ReactiveCommand<Unit, Unit> DeleteCommand { get; }

    public ReactiveCommand<Unit, Unit> ReloadCommand { get; }

    public ReactiveCommand<Unit, Unit> CopyCommand { get; }

    public ReactiveCommand<Unit, Unit> MoveCommand { get; }

    public ReactiveCommand<Unit, Unit> ImportCommand { get; }

    public ReactiveCommand<Unit, Unit> ExportCommand { get; }

    public ReactiveCommand<Unit, Unit> CloseWorkCommand { get; }

    /// <summary>
    /// The parameter "tree" opens the selected tree node's editor; any other string opens the
    /// selected tile's editor.
    /// </summary>
    public ReactiveCommand<string, Unit> BeginRenameCommand { get; }

    public ReactiveCommand<Unit, Unit> OpenFolderCommand { get; }

    #endregion Commands

    #region Constructor

    /// <summary>
    /// Replaced in the constructor by a controller that has the UI thread services and routes its
    /// title edits to Rename.
    /// </summary>
    public LibraryTreeController Tree { get; } = new(null!, null);

    /// <summary>
    /// A sentinel compared by reference in the parent filter: a parent equal to it lets every entry
    /// through.
    /// </summary>
    private WorkInfoBase toReloadAll = new();

    /// <summary>
    /// Each service parameter is optional: a null falls back to Locator.ConstantContainer, and the
    /// file, export, work and UI thread services throw ArgumentNullException when neither source
    /// gives one.
    /// </summary>
    public LibraryWorksViewModel(ObservableCollection<RadiationInfo> radiations,
        ObservableCollection<DiffractometerInfo> diffractometers,
        Func<Task> loadAllLibrary,
        IPoolCodeID? poolCodeID = null,
        ILibraryWorkBusiness? libraryWorkBusiness = null,
        ILibraryWorkExportBusiness? libraryWorkExportBusiness = null,
        BaseLibrary.IFileServices? fileServices = null,
        IUIThreadServices? uiThreadServices = null,
        IDialogService? dialog = null,
        IGOSNotification? notification = null,
        BaseLibrary.IExceptionServices? exceptionServices = null,
        EvroMex.ICopyTextClipboard? textClipboard = null,
        IWorkSwitchGate? workSwitchGate = null,
        ILibraryTrash? libraryTrash = null,
        ILibraryEventWatcher? libraryEventWatcher = null,
        IFolderLauncher? folderLauncher = null)
        : base(poolCodeID, dialog, notification, exceptionServices, textClipboard)
    {
        this.folderLauncher = folderLauncher ?? Locator.ConstantContainer.Resolve<IFolderLauncher>();
        this.libraryEventWatcher = libraryEventWatcher ?? Locator.ConstantContainer.Resolve<ILibraryEventWatcher>();
        this.libraryTrash = libraryTrash ?? Locator.ConstantContainer.Resolve<ILibraryTrash>();
        this.workSwitchGate = workSwitchGate ?? Locator.ConstantContainer.Resolve<IWorkSwitchGate>();

        _fileServices = fileServices ??
                        Locator.ConstantContainer.Resolve<BaseLibrary.IFileServices>() ??
                        throw new ArgumentNullException(nameof(fileServices));

        _exportBusiness = libraryWorkExportBusiness ??
                          Locator.ConstantContainer.Resolve<ILibraryWorkExportBusiness>() ??
                          throw new ArgumentNullException(nameof(libraryWorkExportBusiness));

        _workBusiness = libraryWorkBusiness ??
                        Locator.ConstantContainer.Resolve<ILibraryWorkBusiness>() ??
                        throw new ArgumentNullException(nameof(libraryWorkBusiness));

        this.uiThreadServices = uiThreadServices ??
                                Locator.ConstantContainer.Resolve<IUIThreadServices>() ??
                                throw new ArgumentNullException(nameof(uiThreadServices));
        // Built after uiThreadServices is resolved; tree renames go through Rename, so an empty
        // title is refused with the same notification as a tile rename.
        Tree = new LibraryTreeController(this.uiThreadServices, (entry, title) => Rename(entry, title));
        notifier = new Progress<GOSNotification>(Notifier);

        _workBusiness.SetProgressNotification(notifier);

        _loadAllLibrary = loadAllLibrary;
        Radiations = radiations;
        Diffractometers = diffractometers;

        #region HomeCommand

        // Based on the subject, so Home has no enabling value until a selection is first emitted.
        IObservable<bool> obsItemSelectedIsNotNull = ChangeEntrySelected.Select(x => x is not null);

        HomeCommand = ReactiveCommand.Create(() =>
        {
            ChangeSelectedEntryByCode(null);
        }, obsItemSelectedIsNotNull);

        #endregion HomeCommand

        #region BackCommand / UpCommand

        // DistinctUntilChanged stops RefreshNavigation's repeated publishes of the same value from
        // re-signalling the commands.
        BackCommand = TrackCommand(ReactiveCommand.Create(GoBack, canGoBack.DistinctUntilChanged()));
        UpCommand = TrackCommand(ReactiveCommand.Create(GoUp, canGoUp.DistinctUntilChanged()));

        #endregion BackCommand / UpCommand

        #region SearchClearCommand

        // Clear is offered only while the search text has non-blank content.
        IObservable<bool> obsCanSearchClear =
            obsSearchText.Select(x => !string.IsNullOrWhiteSpace(x));

        SearchCancelCommand = ReactiveCommand.Create(() =>
        {
            SearchText = string.Empty;
        }, obsCanSearchClear);

        #endregion SearchClearCommand

        #region AddCommand / NewWorkCommand

        // CombineLatest waits for all four sources, and ChangeEntrySelected emits only on
        // navigation, so Add stays disabled until the first selection. Example: ready true, search
        // "", selected Project titled "P1" gives true; a selected Work with a blank title gives
        // false; null gives true because it is not a WorkInfoBase. The title-toggle value is
        // ignored and only re-runs the check.
        IObservable<bool> obsCanAdd =
            Observable.CombineLatest(ChangeEntrySelected, obsIsTitleSelectedChanged,
                obsSearchText, obsIsReady, (entry, tiles, search, ready) =>
                    ready && string.IsNullOrWhiteSpace(search) &&
                    (entry is not WorkInfoBase ww || !string.IsNullOrWhiteSpace(ww.Title)));
        AddCommand = TrackCommand(ReactiveCommand.CreateFromTask(AddWorkBaseAsync, obsCanAdd));
        // New work needs only a loaded Library; the dialog chooses where the Work goes.
        NewWorkCommand = TrackCommand(ReactiveCommand.CreateFromTask(async () => { await NewWorkAsync(); }, obsIsReady));

        #endregion AddCommand / NewWorkCommand

        #region OpenCommand

        // Open needs a titled Work that is not already the active one; WorkActive is part of the
        // combination so the button turns off once the Work opens.
        IObservable<bool> obsCanOpen =
            Observable.CombineLatest(ChangeEntrySelected, this.WhenAnyValue(x => x.WorkActive), obsIsTitleSelectedChanged, obsIsReady,
                (entry, active, tiles, ready) =>
                {
                    return ready && entry is WorkInfo work && !string.IsNullOrWhiteSpace(work.Title) &&
                        entry != active;
                });
        // EntrySelected is read when the command runs, not when the condition was computed.
        OpenCommand = TrackCommand(ReactiveCommand.CreateFromTask(() =>
            {
                return EntrySelected is WorkInfo work ? OpenWorkAsync(work) : Task.CompletedTask;
            }, obsCanOpen)
        );

        #endregion OpenCommand

        #region Delete

        // Delete is allowed at any level, Projects included, once an entry is selected and the
        // Library is ready.
        IObservable<bool> obsCanDelete =
            Observable.CombineLatest(ChangeEntrySelected, obsIsReady, (entry, ready) => entry is not null && ready);
        DeleteCommand = TrackCommand(ReactiveCommand.CreateFromTask(() => DeleteWorkBase(null), obsCanDelete));

        #endregion Delete

        #region ReloadCommand

        IObservable<bool> obsCanReload = obsIsReady.Select(x => x);
        // Reload has no can-execute condition, so it runs even while a load is in progress.
        ReloadCommand = TrackCommand(ReactiveCommand.CreateFromTask(Reload));

        #endregion ReloadCommand

        #region Copy

        // Copy accepts any titled entry, Project, Experiment or Work.
        IObservable<bool> obsCanCopy =
            Observable.CombineLatest(ChangeEntrySelected, obsIsTitleSelectedChanged, obsIsReady,
                (entry, tiles, ready) => ready && entry is not null &&
                                         !string.IsNullOrWhiteSpace((entry as WorkInfoBase)!.Title));
        CopyCommand = TrackCommand(ReactiveCommand.CreateFromTask(() => CopyWorkBase(null), obsCanCopy));

        #endregion Copy

        #region Move

        // Projects are excluded because CanMoveTo refuses them; only Experiments and Works have
        // somewhere to go.
        IObservable<bool> obsCanMove =
            Observable.CombineLatest(ChangeEntrySelected, obsIsTitleSelectedChanged, obsIsReady,
                (entry, tiles, ready) => ready && entry is not null && entry is not ProjectInfo &&
                               !string.IsNullOrWhiteSpace((entry as WorkInfoBase)!.Title));
        MoveCommand = TrackCommand(ReactiveCommand.CreateFromTask(() => MoveWork(null), obsCanMove));

        #endregion Move

        #region Rename (presentation — in-place editors)

        BeginRenameCommand = TrackCommand(ReactiveCommand.Create<string>(where => BeginRename(where == "tree")));

        #endregion Rename

        #region Open folder (presentation — hand-off to the OS)

        // The or-pattern binds inside the is-test, so this reads ready && (entry is ExperimentInfo
        // or WorkInfo).
        IObservable<bool> obsCanOpenFolder =
            Observable.CombineLatest(ChangeEntrySelected, obsIsReady,
                (entry, ready) => ready && entry is ExperimentInfo or WorkInfo);
        OpenFolderCommand = TrackCommand(ReactiveCommand.Create(() => OpenFolder(EntrySelected), obsCanOpenFolder));

        #endregion Open folder

        #region Import

        IObservable<bool> obsCanImport = obsIsReady.Select(x => x);
        // Import and Export need only a loaded Library; the entries involved are chosen when they
        // run.
        ImportCommand = TrackCommand(ReactiveCommand.CreateFromTask(() => ImportWorkBase(null), obsCanImport));

        #endregion Import

        #region Export

        IObservable<bool> obsCanExport = obsIsReady.Select(x => x);
        ExportCommand = TrackCommand(ReactiveCommand.CreateFromTask(() => ExportWorkBase(null), obsCanExport));

        #endregion Export

        #region CloseWorkCommand

        // Based on the subject rather than WorkActive, so Close has no enabling value until a Work
        // was first activated or closed.
        IObservable<bool> obCanCloseWork = ChangeWorkActive.Select(x => x is not null);
        // Closing the active Work is the user's way of quitting a run that is waiting at a step,
        // so when a run is in progress the close is confirmed first rather than silently killing it.
        CloseWorkCommand = ReactiveCommand.CreateFromTask(CloseWorkActiveGatedAsync, obCanCloseWork);

        #endregion CloseWorkCommand

        selectEntryCommand = ReactiveCommand.Create<WorkInfoBase>(ChangeSelectedEntryByCode);

        // Search words for the tiles: throttled 250 ms, repeated text dropped, upper-cased and
        // split on spaces without empty parts. Example: " cu  oxide" gives ["CU", "OXIDE"]. Only a
        // null text gives a null array, whose filter passes every entry.
        IObservable<Func<WorkInfoBase, bool>> obsSearch =
            ReactiveUI.Primitives.LinqExtensions.Throttle(obsSearchText,
                TimeSpan.FromMilliseconds(250), RxSchedulers.TaskpoolScheduler)
                .DistinctUntilChanged()
                .Select(x => x?.ToUpper().Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Select(SearchFilter);


        // Each change set from the cache reaches the tree on the UI thread, and the empty flags
        // are recomputed after it.
        RUIDisposables.Add(_workBusiness.SourceEnties.Connect()
            .Subscribe(changes => this.uiThreadServices.RunOnUIThreadAsync(() =>
            {
                Tree.Apply(changes);
                UpdateEmptyStates();
            })));

        // Batches are applied on the UI thread, where the tree and cache are also changed.
        if (this.libraryEventWatcher is not null)
        {
            RUIDisposables.Add(this.libraryEventWatcher.Batches
                .Subscribe(batch => this.uiThreadServices.RunOnUIThreadAsync(() => ApplyLibraryEventBatch(batch))));
        }

        // The tree gets the matching cache entries when there is at least one word, and null
        // otherwise.
        RUIDisposables.Add(ReactiveUI.Primitives.LinqExtensions.Throttle(obsSearchText,TimeSpan.FromMilliseconds(250), RxSchedulers.TaskpoolScheduler)
            .DistinctUntilChanged()
            .Select(x => x?.ToUpper().Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .Select(words => words is { Length: > 0 }
                ? _workBusiness.SourceEnties.Items.Where(SearchFilter(words)).ToList()
                : null)
            .Subscribe(matches => this.uiThreadServices.RunOnUIThreadAsync(() => Tree.SetFilter(matches))));

        RUIDisposables.Add(
            this.WhenAnyValue(x => x.WorkActive)
                .Subscribe(Tree.MarkActive));

        // The empty flags depend on readiness, the selection and the search text, so any of the
        // three re-runs them.
        RUIDisposables.Add(
            this.WhenAnyValue(x => x.IsReady, x => x.EntrySelected, x => x.SearchText)
                .Subscribe(_ => UpdateEmptyStates()));

        // Rebuilds the parent filter on an explicit parent change and on each throttled search
        // change, using EntrySelected then. Non-blank search text passes everything and leaves
        // matching to the search filter; a non-Work parent, null included, passes its own
        // children; a Work passes its siblings. Example: selecting Work W in Experiment E lists
        // E's children, the same tiles as selecting E.
        IObservable<Func<WorkInfoBase, bool>> obsParams =
            Observable.Merge(ChangeParent, ReactiveUI.Primitives.LinqExtensions.Throttle(obsSearchText,TimeSpan.FromMilliseconds(250), RxSchedulers.TaskpoolScheduler)
                    .Select(x => EntrySelected))
                .ObserveOn(RxSchedulers.TaskpoolScheduler)
                .Select(x => x as WorkInfoBase)
                .Select(parent => new Func<WorkInfoBase, bool>(entry =>
                    !string.IsNullOrWhiteSpace(SearchText) ||
                    parent == toReloadAll ||
                    ((parent is not WorkInfo) && entry.GetParent() == parent ||
                     (parent is WorkInfo && entry.GetParent() == parent.GetParent()))
                ));

        // The tile pipeline: parent filter, then search filter, then a TileViewModel per entry,
        // then to the main thread, sorted by title and bound to TilesToShow; DisposeMany disposes
        // tiles as they leave.
        _workBusiness.SourceEnties
            .Connect()
            .RefCount()
            .ObserveOn(RxSchedulers.TaskpoolScheduler)
            .Transform(x =>
            {
                // While the Library is not ready, an incoming Project sets IsSelectedReady false
                // and an incoming Experiment or Work sets it true; entries pass through unchanged.
                if (!IsReady)
                {
                    if (x is ProjectInfo && IsSelectedReady) ChangeIsSelectedReady.OnNext(false);
                    else if (x is not ProjectInfo && !IsSelectedReady) ChangeIsSelectedReady.OnNext(true);
                }

                return x;
            })
            .Filter(obsParams)
            .Filter(obsSearch)
            .Transform(x => new TileViewModel(x, this))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .SortAndBind(out _tilesToShow, SortExpressionComparer<TileViewModel>.Ascending(t => t.WorkInfoBase.Title)
            )
            .DisposeMany()
            .Subscribe();
    }

    /// <summary>
    /// Example: ready with an empty cache makes IsLibraryEmpty true and therefore IsExperimentEmpty
    /// false; a selected Experiment with no children and no search text makes IsExperimentEmpty
    /// true.
    /// </summary>
    private void UpdateEmptyStates()
    {
        IsLibraryEmpty = IsReady && _workBusiness.SourceEnties.Count == 0;
        // The selected Experiment shows no Work.
        IsExperimentEmpty = !IsLibraryEmpty && string.IsNullOrWhiteSpace(this.SearchText) &&
                           EntrySelected is ExperimentInfo selected && (selected.Children?.Count ?? 0) == 0;
    }
    /// <summary>
    /// A fresh LibraryWorksToXML holds the persisted settings, and the search starts empty rather
    /// than null.
    /// </summary>
    protected override void SetInitialValues()
    {
        ToXML = new LibraryWorksToXML();

        SearchText = string.Empty;
    }

    protected override void UpdatePropertiesAfterLoadXML()
    {
        IsPropertiesShow = ToXML.IsPropertiesShow;
    }

    protected override void ReactiveCreate()
    {
        // Skip(1) drops the value WhenAnyValue emits on subscription, so only later changes are
        // written into ToXML.
        this.WhenAnyValue(x => x.IsPropertiesShow)
            .Skip(1)
            .Subscribe(x =>
            {
                ToXML.IsPropertiesShow = x;
            });

        obsSearchText = this.WhenAnyValue(x => x.SearchText);
        obsIsTitleSelectedChanged = this.WhenAnyValueUnsafe(x => x.isTitleSelectedChanged);
        obsIsReady = this.WhenAnyValue(x => x.IsReady);

        // User tile clicks: Skip(1) drops the first value, WhereNotNull ignores clearing, and the
        // worksToShowChanging check drops selections UpdateWorksToShow makes itself, which would
        // otherwise navigate again. Before navigating, IsSelectedReady follows the entry's
        // IsReady.
        var obsWorkToProperties =
            this.WhenAnyValue(x => x.TileSelected).Skip(1).WhereNotNull()
                .Select(x => (x as TileViewModel)?.WorkInfoBase)
                .Where(x => !worksToShowChanging)
                .Do(x =>
                {
                    if (x is not null) ChangeIsSelectedReady.OnNext(x.IsReady); 
                    else if (IsReady && !IsSelectedReady) ChangeIsSelectedReady.OnNext(true);
                });


        // Each selected entry is passed to OnTileWorkSelectedAsync, which navigates to it.
        RUIDisposables.Add(SubscribeAsyncConcat(obsWorkToProperties, OnTileWorkSelectedAsync));

        // Decides when the properties pane must change: hidden with a pane open closes it; shown
        // with an entry and no pane, or with a pane for another entry, builds one; shown with no
        // entry closes it; an entry with a blank title always gets a pane. The current pane's
        // IsClosing runs before the replacement is published.
        var obsTileToPropertiesView = ChangeEntrySelected
            .CombineLatest(this.WhenAnyValue(x => x.IsPropertiesShow))
            .ObserveOn(RxSchedulers.TaskpoolScheduler)
            .Where(x => (!x.Item2 && this.PropertiesToShow is not null) ||
                        (x.Item2 &&
                         ((x.Item1 is not null && this.PropertiesToShow is null) ||
                          (x.Item1 is not null && this.PropertiesToShow is not null &&
                           this.PropertiesToShow.WorkInfoBase != x.Item1) ||
                          (x.Item1 is null && this.PropertiesToShow is not null))) ||
                        (x.Item1 is not null &&
                         string.IsNullOrWhiteSpace((x.Item1 as WorkInfoBase)!.Title)))
            .Do(_ => this.PropertiesToShow?.IsClosing())
            .Select(x =>
            {
                // A pane is built when panes are shown and an entry is selected, or when the
                // entry's title is blank; every other case publishes null and removes the pane.
                if (x is { Item2: true, Item1: not null } ||
                    x is { Item1: not null } && string.IsNullOrWhiteSpace((x.Item1 as WorkInfoBase)!.Title))
                {
                    // The entry's counts, size and date are read again from its folder, which may
                    // have changed since they were (a new work's data files arrive after it is made).
                    (x.Item1 as WorkInfoBase)!.UpdateChildrenInfos();
                    return new TilePropertiesViewModel(x.Item1 as WorkInfoBase, ChangeTitleActiveNotifier);
                }

                return null;
            })
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(x => ChangePropertiesToShow.OnNext(x));

        // The Add tooltip follows every selection, including null.
        ChangeEntrySelected.Subscribe(x => AddToolTip = AddTipFor(x));

        // Exactly one of the three flags is true for a Project, Experiment or Work, and all three
        // are false for null; other object types emit nothing.
        ChangeEntrySelected
            .Subscribe(x =>
            {
                if (x is null)
                {
                    ChangeIsProjectSelected.OnNext(false);
                    ChangeIsExperimentSelected.OnNext(false);
                    ChangeIsWorkSelected.OnNext(false);
                }
                else if (x is ProjectInfo)
                {
                    ChangeIsProjectSelected.OnNext(true);
                    ChangeIsExperimentSelected.OnNext(false);
                    ChangeIsWorkSelected.OnNext(false);
                }
                else if (x is ExperimentInfo)
                {
                    ChangeIsProjectSelected.OnNext(false);
                    ChangeIsExperimentSelected.OnNext(true);
                    ChangeIsWorkSelected.OnNext(false);
                }
                else if (x is WorkInfo)
                {
                    ChangeIsProjectSelected.OnNext(false);
                    ChangeIsExperimentSelected.OnNext(false);
                    ChangeIsWorkSelected.OnNext(true);
                }
            });

        // Skip(1) drops the initial value, so a later switch to ready forces IsSelectedReady on if
        // a load left it off.
        obsIsReady.Skip(1).Subscribe(x =>
        {
            if (x && !IsSelectedReady)
            {
                ChangeIsSelectedReady.OnNext(true);
            }
        });

        // Unlike the other helpers here, no ObserveOn is placed before ToProperty.
        ChangeEntrySelected.ToProperty(this, nameof(EntrySelected),
            out entrySelected);

        ChangeIsSearchBusy.ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, nameof(IsSearchBusy),
            out isSearchBusy);

        ChangeIsSelectedReady.ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, nameof(IsSelectedReady),
            out isSelectedReady);

        ChangeIsReady.ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, nameof(IsReady),
            out isReady);

        ChangePropertiesToShow.ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, nameof(PropertiesToShow),
                out propertiesToShow);

        ChangeWorkActive.Subscribe(x => WorkActive = x);

        // The title and the parent path are mirrored into the Pool when one is set, as well as
        // exposed here.
        ChangeWorkActiveTitle.ObserveOn(RxSchedulers.MainThreadScheduler).Do(x =>
        {
            if (Pool is not null) Pool.WorkActiveTitle = x;
        })
            .ToProperty(this, "WorkActiveTitle",
                out workActiveTitle);

        ChangeWorkActiveParents.ObserveOn(RxSchedulers.MainThreadScheduler).Do(x =>
        {
            if (Pool is not null) Pool.WorkActiveParents = x;
        })
            .ToProperty(this, "WorkActiveParents",
            out workActiveParents);

        // Tells the Pool which folder is active and refreshes its title and path. While
        // WorkActiveChanged is closing the Work because of a change reported through the Pool,
        // this is skipped, so SetWorkActive is not called back with null.
        ChangeWorkActive.Where(x => Pool is not null)
            .Where(x => !isOtherFolderChanging)
            .Subscribe(x =>
            {
                Pool!.SetWorkActive(x?.GetFolder(), null);
                ChangeWorkActiveTitle.OnNext(x?.Title);
                ChangeWorkActiveParents.OnNext(x?.GetAllTreeParent());
            });

        ChangeConfirmImport.ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, nameof(ConfirmImport),
                out confirmImport);

        ChangePathProject.ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, nameof(PathProject),
            out pathProject);

        ChangePathExperiment.ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, nameof(PathExperiment),
            out pathExperiment);

        ChangePathWork.ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, nameof(PathWork),
                out pathWork);

        ChangeIsProjectSelected.ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, "IsProjectSelected",
            out isProjectSelected);

        ChangeIsExperimentSelected.ObserveOn(RxSchedulers.MainThreadScheduler).ToProperty(this,
            "IsExperimentSelected",
            out isExperimentSelected);

        ChangeIsWorkSelected.ObserveOn(RxSchedulers.MainThreadScheduler).ToProperty(this,
            nameof(IsWorkSelected),
            out isWorkSelected);
    }

    /// <summary>
    /// A marker file left from a previous session makes the load verify backups; otherwise an empty
    /// marker is written, which IsClosing deletes on a normal exit.
    /// </summary>
    protected override async Task AfterSetPool()
    {
        // The file still present means the previous session ended unclean, so the load verifies the backups.
        if (File.Exists(FileNotClosed))
        {
            _workBusiness.VerifyBak = true;
        }
        else
        {
            _fileServices.Text.WriteTXT(FileNotClosed, "");
        }

        try
        {
            // A failure here is reported and does not stop the rest of the setup.
            _exportBusiness.SetInitialObjects(PoolCodeID, null!);
        }
        catch (Exception ex)
        {
            await SendException(ex);
        }
    }

    #endregion Constructor

    #region Methods

    /// <summary>
    /// The pane shown is made again when the page comes back: its entry's files may have changed
    /// meanwhile (a new work's data files arrive after its pane was made).
    /// </summary>
    public override void ViewAppeared()
    {
        base.ViewAppeared();
        // Only an open pane is remade; with none, nothing happens.
        if (PropertiesToShow?.WorkInfoBase is { } shown)
            RemakePropertiesToShow(shown);
    }

    /// <summary>
    /// PropertiesToShow must not be null; the old pane is closed before the counts are re-read and
    /// the new pane replaces it.
    /// </summary>
    private void RemakePropertiesToShow(WorkInfoBase shown)
    {
        PropertiesToShow!.IsClosing();
        shown.UpdateChildrenInfos();
        ChangePropertiesToShow.OnNext(new TilePropertiesViewModel(shown, ChangeTitleActiveNotifier));
    }

    public override void IsClosing()
    {
        base.IsClosing();

        if (PropertiesToShow != null)
        {
            PropertiesToShow.IsClosing();
        }

        // Removing the marker tells the next start that this session ended normally; a failure to
        // delete is reported, not thrown.
        if (File.Exists(FileNotClosed))
        {
            try
            {
                File.Delete(FileNotClosed);
            }
            catch (Exception ex)
            {
                this.SendException(ex);
            }
        }
    }

    /// <summary>
    /// Set only while WorkActiveChanged closes the active Work, guarding against re-entry and
    /// skipping the Pool update in ReactiveCreate.
    /// </summary>
    private bool isOtherFolderChanging;

    protected override async Task WorkActiveChanged(string? folderWorkActive)
    {
        if (isOtherFolderChanging) return;

        // The active Work is closed when the reported folder is non-blank and IsOutsideLibrary
        // returns true for it against FolderWorks.
        bool isInLibrary = WorkFolderScope.IsOutsideLibrary(FolderWorks, folderWorkActive);

        if (!string.IsNullOrWhiteSpace(folderWorkActive) && isInLibrary)
        {
            isOtherFolderChanging = true;
            CloseWorkActive();
            isOtherFolderChanging = false;
        }
    }

    /// <summary>
    /// True while UpdateWorksToShow runs, so the tile selections it makes are not taken as user
    /// clicks.
    /// </summary>
    private bool worksToShowChanging = false;

    /// <summary>
    /// Programmatic navigation; unlike SelectEntry it goes on even when the entry is already shown.
    /// </summary>
    private void ChangeSelectedEntryByCode(WorkInfoBase? info)
    {
        UpdateWorksToShow(info);
    }

    /// <summary>
    /// Navigates to the given entry.
    /// </summary>
    public void SelectEntry(WorkInfoBase? entry)
    {
        if (entry == EntrySelected) return;   // already shown — no-op, no history push
        UpdateWorksToShow(entry);
    }

    /// <summary>Emits the full Work list whenever the library is ready and its contents change.</summary>
    public IObservable<IReadOnlyList<WorkInfo>> WorksChanges =>
        _workBusiness is not null
            ? this.WhenAnyValue(x => x.IsReady)
                .CombineLatest(
                    _workBusiness.SourceEnties.Connect().ToCollection().StartWith(Array.Empty<WorkInfoBase>()),
                    (ready, all) => ready
                        ? (IReadOnlyList<WorkInfo>)all.OfType<WorkInfo>().ToList()
                        : null)
            : Observable.Return((IReadOnlyList<WorkInfo>)null!);

    public async Task OpenWorkAsync(WorkInfo work)
    {
        // A Work without a title or CodeID is not opened.
        if (string.IsNullOrWhiteSpace(work.Title) || string.IsNullOrWhiteSpace(work.CodeID)) return;
        // Switching to a different Work while a run is in progress is asked for first;
        // re-selecting the current Work never asks, and "no" leaves everything as it was.
        if (work != WorkActive && workSwitchGate is not null &&
            AppState?.IsPelreniaRunning is true)
        {
            bool proceed;
            try
            {
                proceed = await workSwitchGate.ConfirmWorkSwitchWhileRunningAsync();
            }
            catch (Exception ex)
            {
                await SendException(ex);
                proceed = false;
            }

            if (!proceed) return;
        }
        // Navigation happens before activation, so the Work's tile is selected when it becomes
        // active; re-opening the active Work only navigates.
        if (EntrySelected != work) UpdateWorksToShow(work);
        if (work != WorkActive)
            ChangeWorkActive.OnNext(work);
    }

    /// <summary>
    /// Opens the Work whose CodeID equals <paramref name="code"/>.
    /// </summary>
    public async Task<bool> OpenWorkByCodeAsync(string code)
    {
        // Lookup goes by CodeID, the cache key. False is returned for a blank or unknown code or a
        // non-Work entry; true means OpenWorkAsync ran, even if the user then declined the switch.
        if (string.IsNullOrWhiteSpace(code) || _workBusiness is null) return false;
        if (_workBusiness.SourceEnties.Lookup(code) is not { HasValue: true } found ||
            found.Value is not WorkInfo work)
            return false;
        await OpenWorkAsync(work);
        return true;
    }

    /// <summary>
    /// Shows the selected entry again, so the rows shown for it are rebuilt.
    /// </summary>
    public void ReloadTilesInView()
    {
        // Example: with Experiment E shown, this navigates to null and back to E; with the home
        // shown, it goes to the first cache entry and back to null. An empty cache makes both
        // steps null.
        var current = EntrySelected as WorkInfoBase;
        // The transient away-and-back adds no history entries.
        skipHistoryPush = true;
        try
        {
            ChangeSelectedEntryByCode(current is not null ? null : _workBusiness.SourceEnties.Items.FirstOrDefault());
            ChangeSelectedEntryByCode(current);
        }
        finally
        {
            skipHistoryPush = false;
        }
    }

    public async Task GetLibrary()
    {
        // IsReady is false for the whole load, disabling the commands that need it, and turns true
        // again in finally even after a failure.
        ChangeIsReady.OnNext(false);

        // Watching is paused before the load touches disk, so the load's own writes are not
        // taken as foreign events.
        bool watching = PrepareLibraryWatchBeforeLoad();
        isLoadingLibrary = true;
        try
        {
            await _workBusiness.GetLibrary(FolderWorks);
        }
        catch (Exception ex)
        {
            await SendException(ex, notifyUser: true);
        }
        finally
        {
            isLoadingLibrary = false;
            ChangeIsReady.OnNext(true);
            // Watching resumes only after the load returned.
            if (watching) libraryEventWatcher!.Resume();
        }
    }

    /// <summary>
    /// Ensures the watcher targets this Library folder and is paused for the load window.
    /// Returns false when there is no watcher or no folder.
    /// </summary>
    private bool PrepareLibraryWatchBeforeLoad()
    {
        // Start is called when the watcher targets another folder, compared without case;
        // otherwise it is only paused. SeekToEnd skips anything already written. Any failure is
        // reported and returns false, so GetLibrary does not call Resume.
        if (libraryEventWatcher is null) return false;
        try
        {
            string? folder = FolderLibrary;
            if (string.IsNullOrWhiteSpace(folder))
            {
                libraryEventWatcher.Stop();
                return false;
            }
            if (!string.Equals(libraryEventWatcher.LibraryFolder, folder, StringComparison.OrdinalIgnoreCase)) libraryEventWatcher.Start(folder, true);
            else libraryEventWatcher.Pause();
            // Changes written before the watch started are never delivered as foreign events.
            libraryEventWatcher.SeekToEnd();
            return true;
        }
        catch (Exception ex)
        {
            SendException(ex);
            return false;
        }
    }

    /// <summary>
    /// Only with library data and outside a load, applies the events to the in-memory model;
    /// a batch that cannot be applied falls back to a full reload.
    /// </summary>
    private void ApplyLibraryEventBatch(LibraryEventBatch batch)
    {
        // Batches are dropped during a load, when empty, or without a works folder to apply them
        // against.
        if (isLoadingLibrary || batch.IsEmpty) return;
        string? folderWorks = FolderWorks;
        if (string.IsNullOrWhiteSpace(folderWorks)) return;

        // The loop stops at the first event that asks for a reload, and an exception while
        // applying also turns into a reload.
        bool needsReload = batch.ReloadRequired;
        try
        {
            foreach (LibraryEvent libraryEvent in batch.Events)
            {
                if (needsReload) break;
                needsReload = _workBusiness.ApplyLibraryEvent(libraryEvent, folderWorks) ==
                              LibraryEventOutcome.ReloadRequired;
            }
        }
        catch (Exception ex)
        {
            SendException(ex);
            needsReload = true;
        }

        // The reload runs without being awaited; AgentEvents receives the batch either right away,
        // when it applied, or after that reload.
        if (needsReload) _ = ReloadFromLibraryEventsAsync(batch.Events);
        else agentEvents.OnNext(batch.Events);
    }

    /// <summary>
    /// A failed reload is reported, and the events are still passed on afterwards.
    /// </summary>
    private async Task ReloadFromLibraryEventsAsync(IReadOnlyList<LibraryEvent> events)
    {
        try { await Reload(); }
        catch (Exception ex) { await SendException(ex); }
        // The events are passed on only after the reload.
        agentEvents.OnNext(events);
    }

    private readonly Subject<IReadOnlyList<LibraryEvent>> agentEvents = new();

    /// <summary>The library event batches, emitted once applied or once the reload they caused is done.</summary>
    public IObservable<IReadOnlyList<LibraryEvent>> AgentEvents => agentEvents;

    /// <summary>
    /// Hands the folder of an Experiment or Work to the operating system's own file manager;
    /// a folder that cannot be opened is reported.
    /// </summary>
    internal void OpenFolder(object? entry)
    {
        // The first test restricts to Experiments and Works; the second gives a WorkInfoBase-typed
        // variable for the folder and title.
        if (entry is not (ExperimentInfo or WorkInfo) || entry is not WorkInfoBase info) return;

        // A missing launcher or a false result from it both lead to the error notification.
        if (folderLauncher?.TryOpenFolder(info.GetFolder()) == true) return;

        string kind = info is WorkInfo ? "work" : "experiment";
        AddNotification(GOSMessageType.Error,
            $"The folder of the {kind} \"{info.Title}\" could not be opened. It may have been moved or " +
            $"deleted outside Brivirel. Reload the Library and try again.");
    }

    private void Notifier(GOSNotification notification)
    {
        // Only messages with text and an Operation from Success to Pending in the enum's order are
        // shown; others are dropped.
        if (string.IsNullOrWhiteSpace(notification.Message) || notification.Operation < GOSMessageType.Success ||
            notification.Operation > GOSMessageType.Pending) return;
        if (notification.Object is not null &&
            notification.Object is Exception ex)
        {
            // A GOSException that can continue is logged without notifying the user through
            // SendException; any other exception notifies. The message is added as a notification
            // in both cases.
            bool canContinue = (ex as GOSException)?.CanContinue ?? false;
            this.SendException(ex, userMessage: notification.Message, notifyUser: !canContinue);
        }


        AddNotification(notification.Operation, notification.Message);
    }

    /// <summary>
    /// Whether <paramref name="item"/> may be moved onto <paramref name="target"/>: a Work into an
    /// Experiment or an Experiment into a Project, that is not already its parent and is not the
    /// entry itself or a descendant.
    /// </summary>
    public bool CanMoveTo(WorkInfoBase? item, WorkInfoBase? target)
    {
        if (item is null || target is null || item is ProjectInfo || string.IsNullOrWhiteSpace(item.Title)) return false;
        // Example: moving Experiment E into its own Project P is refused because P is already its
        // parent; a Work dropped on a Project fails the last test.
        if (item.IsOrIsDescendent(target) || ReferenceEquals(item.GetParent(), target)) return false;
        return (item is WorkInfo && target is ExperimentInfo) || (item is ExperimentInfo && target is ProjectInfo);
    }

    /// <summary>
    /// Tile selection and programmatic navigation share UpdateWorksToShow, so clicks also record
    /// history.
    /// </summary>
    private Task OnTileWorkSelectedAsync(WorkInfoBase? entry)
    {
        UpdateWorksToShow(entry);
        return Task.CompletedTask;
    }

    /// <summary>
    /// A failing tile command is reported through SendException instead of escaping unobserved.
    /// </summary>
    private void RouteTileCommandError(Exception ex)
    {
        // SendException is not awaited here, so the tile command that failed is not held up by the
        // reporting.
        SendException(ex);
    }

    #region ITileCommandHost

    /// <summary>
    /// Tile commands reuse the toolbar methods with the tile's entry passed in, in place of the
    /// current selection.
    /// </summary>
    Task ITileCommandHost.CopyAsync(WorkInfoBase? work) => CopyWorkBase(work);
    Task ITileCommandHost.DeleteAsync(WorkInfoBase? work) => DeleteWorkBase(work);
    Task ITileCommandHost.MoveAsync(WorkInfoBase? work) => MoveWork(work);
    Task ITileCommandHost.ExportAsync(WorkInfoBase? work) => ExportWorkBase(work);
    void ITileCommandHost.ReportCommandError(Exception ex) => RouteTileCommandError(ex);
    IObservable<WorkInfo?> ITileCommandHost.ActiveWorkChanges => this.WhenAnyValue(x => x.WorkActive);

    bool ITileCommandHost.Rename(WorkInfoBase work, string title) => Rename(work, title);
    void ITileCommandHost.Describe(WorkInfoBase work, string description) => Describe(work, description);
    #endregion ITileCommandHost

    /// <summary>Renames <paramref name="entry"/>; an empty name is refused with a notification.</summary>
    public bool Rename(WorkInfoBase entry, string title)
    {
        ArgumentNullException.ThrowIfNull(entry);
        var result = LibraryEntryRename.Title(entry, title);
        // Renamed refreshes the title-dependent state; Empty notifies and refuses; any other
        // result returns true without a notification.
        switch (result)
        {
            case LibraryRenameResult.Renamed:
                ChangeTitleActiveNotifier();
                return true;
            case LibraryRenameResult.Empty:
                AddNotification(GOSMessageType.Error, LibraryEntryRename.EmptyNameMessage(entry));
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// Shows the Library's title editor: the selected tree node's editor, or the inline editor
    /// of the selected tile.
    /// </summary>
    public void BeginRename(bool inTree)
    {
        // Entries with a blank title get no editor, in the tree or on a tile.
        if (inTree)
        {
            if (EntrySelected is WorkInfoBase info && !string.IsNullOrWhiteSpace(info.Title))
                Tree.NodeOf(info)?.TitleEdit.Begin(info.Title);
            return;
        }

        if (TileSelected is TileViewModel tile && !string.IsNullOrWhiteSpace(tile.WorkInfoBase.Title))
            tile.TitleEdit.Begin(tile.WorkInfoBase.Title);
    }

    /// <summary>Changes the description of <paramref name="entry"/>.</summary>
    public void Describe(WorkInfoBase entry, string description)
    {
        ArgumentNullException.ThrowIfNull(entry);
        LibraryEntryRename.Description(entry, description);
    }

    /// <summary>
    /// Moves <paramref name="item"/> under <paramref name="target"/> when <see cref="CanMoveTo"/> allows it.
    /// </summary>
    public async Task<bool> MoveToAsync(WorkInfoBase? item, WorkInfoBase? target)
    {
        // CanMoveTo is checked first so MoveEntryAsync never sees a null item or target.
        if (!CanMoveTo(item, target)) return false;
        return await MoveEntryAsync(item!, target!);
    }

    private async Task<bool> MoveEntryAsync(WorkInfoBase workInfo, WorkInfoBase moveTo)
    {
        // A run in progress inside the moved subtree gets the same switch confirmation as closing
        // the active Work; a cancel leaves the entry untouched.
        if (!await ConfirmActiveWorkSwitchForMutationAsync(workInfo))
            return false;
        // If the moved entry's tile is selected, the tile is cleared and the parent of the shown
        // entry becomes the entry to show afterwards.
        var current = EntrySelected as WorkInfoBase;
        var tileToShow = TileSelected as TileViewModel;
        if (tileToShow is not null && tileToShow.WorkInfoBase == workInfo)
        {
            TileSelected = null;
            current = current!.GetParent();
        }

        // The active Work is closed when it is the moved entry or inside it.
        if (WorkActive is not null && (WorkActive == workInfo || workInfo.IsDescendent(WorkActive)))
            ChangeWorkActive.OnNext(null);

        // The move happens on disk and in the entry model; the result is reported whether or not
        // it succeeded.
        GOSResult result = workInfo.MoveTo(moveTo);
        AddNotifierFromResult(result, false);

        if (result.Success)
        {
            // Refresh makes the cache's filters run again for the moved entry, so it leaves its
            // old parent's tile list and joins the new one.
            _workBusiness.SourceEnties.Refresh(workInfo);
            // A pane showing the moved entry, or an entry inside it, is made again, so its
            // Location names the new place.
            if (PropertiesToShow?.WorkInfoBase is { } shown && workInfo.IsOrIsDescendent(shown))
                RemakePropertiesToShow(shown);
        }

        // The selection is set again on success and failure, so the path and tiles match the tree.
        ChangeSelectedEntryByCode(current);
        return result.Success;
    }

    /// <summary>
    /// Shows <paramref name="entry"/>: selects its tile, updates the path and the selection, and
    /// records the previously shown entry for back navigation.
    /// </summary>
    private void UpdateWorksToShow(WorkInfoBase? entry)
    {
        var existingTile = TileSelected as TileViewModel;
        _ = existingTile?.WorkInfoBase;

        // History records an entry only when the shown entry changes by reference, so re-showing
        // the same entry pushes nothing.
        if (ReferenceEquals(entry, shownEntry) == false)
        {
            if (!skipHistoryPush)
                navigationHistory.Push(shownEntry);
            shownEntry = entry;
        }

        worksToShowChanging = true;

        try
        {
            // A Work's tile can be selected directly only when no search is active and its tile is
            // already in the list.
            bool doExists = string.IsNullOrEmpty(this.SearchText) &&
                            entry is WorkInfo && TilesToShow.Any(ts => ts.WorkInfoBase == entry);

            // The previous tile is cleared first, so choosing the same tile again below counts as
            // a change.
            if (string.IsNullOrEmpty(this.SearchText) &&
                TilesToShow.Contains(existingTile))
                TileSelected = null;

            // A new parent is emitted for home, Projects and Experiments, and for a Work only when
            // its Experiment is not already shown. Example: with Experiment E selected, showing
            // its Work W keeps E's tiles; showing a Work from another Experiment changes them.
            // With a search active, the parent filter is left as it is.
            if (string.IsNullOrEmpty(this.SearchText) &&
                ((entry is null && EntrySelected is not null) ||
                 entry is not WorkInfo ||
                 (entry is WorkInfo && !ReferenceEquals(EntrySelected, entry.GetParent()))))
            {
                ChangeParent.OnNext(entry);
            }

            if (doExists)
            {
                TileSelected = TilesToShow.First(ts => ts.WorkInfoBase == entry);
            }

            // The path goes out before the selection, and is posted to the UI thread rather than
            // applied inline.
            UpdatePathWorks(entry);
            this.ChangeEntrySelected.OnNext(entry);

            // A tile still selected for some other Work is cleared, so the tile and the selection
            // do not disagree.
            if (TileSelected is not null &&
                TileSelected is TileViewModel t
                && TilesToShow.Contains(t) &&
                t.WorkInfoBase is WorkInfo wi
                && wi != entry)
            {
                TileSelected = null;
            }
        }
        finally
        {
            // Runs even on an exception, so tile clicks are observed again and the Back and Up
            // states stay current.
            worksToShowChanging = false;
            RefreshNavigation();
        }
    }

    /// <summary>
    /// The library membership snapshot for lookups: every entry of the cache.
    /// </summary>
    private Func<WorkInfoBase, bool> EntryExists()
    {
        // A snapshot of the cache compared by reference; null counts as existing, so the Library
        // home stays a valid Back target.
        var known = new HashSet<WorkInfoBase>(
            _workBusiness?.SourceEnties.Items ?? Array.Empty<WorkInfoBase>(),
            ReferenceEqualityComparer.Instance);
        return entry => entry is null || known.Contains(entry);
    }

    /// <summary>
    /// The entry one level up in the library tree; null for Projects, which are the top level.
    /// </summary>
    private static WorkInfoBase? UpTarget(WorkInfoBase entry) =>
        entry is ProjectInfo ? null : entry.GetParent();

    /// <summary>
    /// Publishes the navigation availability and the button tooltips.
    /// </summary>
    private void RefreshNavigation()
    {
        bool canBack = navigationHistory.CanGoBack(shownEntry, EntryExists());
        // Up and Home are enabled whenever something other than the home is shown.
        bool canUp = shownEntry is not null;

        canGoBack.OnNext(canBack);
        canGoUp.OnNext(canUp);

        BackToolTip = canBack
            ? "Back to the previous entry (mouse back button)"
            : "Nothing to go back to: no other entry was shown yet";
        UpToolTip = canUp
            ? "Up one level (Backspace)"
            : "Already at the top of the Library";
        HomeToolTip = canUp
            ? "Library home: all projects"
            : "Already at the top of the Library";
    }

    /// <summary>
    /// Navigates to the most recent still-existing entry shown before. Does nothing when there is
    /// nothing to go back to.
    /// </summary>
    private void GoBack()
    {
        // When no earlier entry still exists, the navigation state is published again so Back
        // turns off.
        if (!navigationHistory.TryBack(shownEntry, EntryExists(), out var target))
        {
            RefreshNavigation();
            return;
        }

        // Going back moves to the target without pushing, so repeated Back walks further back.
        skipHistoryPush = true;
        try { ChangeSelectedEntryByCode(target); }
        finally { skipHistoryPush = false; }
    }

    /// <summary>Navigates up one tree level: a Work to its experiment, an experiment to its
    /// project, a project to the Library home.</summary>
    private void GoUp()
    {
        // Up navigates normally and pushes history, so Back returns to the entry Up left.
        var current = shownEntry;
        if (current is not null)
            ChangeSelectedEntryByCode(UpTarget(current));
    }

    /// <summary>
    /// Posted to the UI thread without waiting, so the path properties may update after this method
    /// returns.
    /// </summary>
    private void UpdatePathWorks(WorkInfoBase? entry)
    {
        // The path is emitted on the UI thread.
        uiThreadServices.RunOnUIThreadAsync(() =>
        {
            if (entry == null)
            {
                ChangePathProject.OnNext(null);
                ChangePathExperiment.OnNext(null);
                ChangePathWork.OnNext(null);
            }
            else if (entry is ProjectInfo)
            {
                // Emitting null first makes the property change even when the same entry is shown
                // again, because the helper publishes only changed values;
                // ChangeTitleActiveNotifier relies on this after a rename.
                if (entry == PathProject) ChangePathProject.OnNext(null);
                ChangePathProject.OnNext(entry as ProjectInfo);
                ChangePathExperiment.OnNext(null);
                ChangePathWork.OnNext(null);
            }
            else if (entry is ExperimentInfo)
            {
                ChangePathProject.OnNext(entry.GetParent() as ProjectInfo);
                if (entry == PathExperiment) ChangePathExperiment.OnNext(null);
                ChangePathExperiment.OnNext(entry as ExperimentInfo);
                ChangePathWork.OnNext(null);
            }
            else
            {
                // A Work's Project is its grandparent, and the Work is expected to have a parent
                // here.
                ChangePathProject.OnNext(entry.GetParent()!.GetParent() as ProjectInfo);
                ChangePathExperiment.OnNext(entry.GetParent() as ExperimentInfo);
                if (entry == PathWork) ChangePathWork.OnNext(null);
                ChangePathWork.OnNext(entry as WorkInfo);
            }
        });
    }

    private async Task AddWorkBaseAsync()
    {
        // Plus adds into the selected Project (creating an Experiment) or the selected Experiment
        // (creating a Work); otherwise it opens the new-Work dialog.
        if (EntrySelected is not (ProjectInfo or ExperimentInfo))
        {
            await NewWorkAsync();
            return;
        }

        // The cast holds because only a Project or Experiment gets this far.
        var parent = (WorkInfoBase)EntrySelected!;
        bool isExperiment = parent is ProjectInfo;
        string noun = isExperiment ? "experiment" : "work";

        // The suggested title must not collide with a sibling.
        string defaultTitle = NewWorkPlanResolver.UniqueTitle(
            isExperiment ? "Default experiment" : "New work",
            parent.Children.Select(x => x.Title));

        string? result = await NamedOneEntryDialog(
            $"Name of the new {noun} in \"{parent.Title}\"",
            defaultTitle, $"New {noun} name", $"Create {noun}");

        // A cancelled or blank answer creates nothing.
        if (string.IsNullOrWhiteSpace(result)) return;
        WorkInfoBase created;
        try
        {
            // A typed title that collides with a sibling gets a numbered title.
            result = NewWorkPlanResolver.UniqueTitle(result.Trim(),
                parent.Children.Select(x => x.Title));
            created = isExperiment
                ? AddTitledEntry(new ExperimentInfo(PoolCodeID), parent, result)
                : AddTitledEntry(new WorkInfo(PoolCodeID), parent, result);
        }
        catch (Exception ex)
        {
            await SendException(ex, userMessage:
                $"The {noun} could not be created. Check that the Library folder is available, then try again.",
                notifyUser: true);
            return;
        }

        // The new entry is shown, which records the parent in history.
        ChangeSelectedEntryByCode(created);
    }

    /// <summary>Fires after a new Work was created and opened from the new-Work dialog, with the
    /// chosen external files.</summary>
    public IObservable<NewWorkResult> WorkCreated => workCreated;

    /// <summary>
    /// Emits only when the new Work actually became the active one.
    /// </summary>
    private readonly Subject<NewWorkResult> workCreated = new();

    /// <summary>The created Work and the files chosen for it.</summary>
    public sealed record NewWorkResult(WorkInfo Work, IReadOnlyList<string> Files);

    /// <summary>
    /// Creates a new Work from the new-Work dialog — in an existing Experiment, or in a new
    /// Experiment or Project — and opens it. Returns null when cancelled or nothing was created.
    /// </summary>
    public async Task<WorkInfo?> NewWorkAsync()
    {
        // The dialog offers every Project in the cache as a place for the Work, and starts from
        // the current selection.
        List<ProjectInfo> projects = _workBusiness.SourceEnties.Items
            .OfType<ProjectInfo>().ToList();

        var dialogViewModel = new NewWorkDialogViewModel(projects, EntrySelected as WorkInfoBase,
            ChooseNewWorkFilesAsync);

        bool? answer;
        try
        {
            answer = await FromViewModelDialog(dialogViewModel, "New work",
                new[] { "Create work", "Cancel" });
        }
        catch (Exception ex)
        {
            await SendException(ex,
                userMessage: "The New work window could not be opened. Try again.", notifyUser: true);
            return null;
        }

        // Any answer other than true, including null, is treated as cancel.
        if (answer != true) return null;

        WorkInfo work;
        try
        {
            work = CreateFromPlan(dialogViewModel.BuildPlan());
        }
        catch (Exception ex)
        {
            await SendException(ex,
                userMessage: "The work could not be created. Check that the Library folder is available, then try again.",
                notifyUser: true);
            return null;
        }

        // OpenWorkAsync may stop at the run-in-progress prompt; WorkActive is checked next to see
        // whether it went ahead.
        await OpenWorkAsync(work);

        var files = (dialogViewModel.Files ?? new ObservableCollection<string>()).ToArray();
        // Files chosen for a Work that was not opened are not linked; when there are any, the user
        // is told to open the Work and add them.
        if (ReferenceEquals(WorkActive, work))
        {
            workCreated.OnNext(new NewWorkResult(work, files));
        }
        else if (files.Length > 0)
            // A Work not switched to, because a run is in progress, gets no file link.
            AddNotification(GOSMessageType.Error,
                $"\"{work.Title}\" was created but not opened, because a run is in progress. Open it to add the data files.");

        // The created Work is returned even when it was not opened.
        return work;
    }

    /// <summary>Opens the file picker for the new-Work dialog's add-files choice.</summary>
    private async Task<string[]?> ChooseNewWorkFilesAsync()
    {
        // A failure is reported and gives null, which the dialog gets in place of a file list.
        try
        {
            return await OpenFilesDialog(new[]
            {
                    Tuple.Create(new List<string> { "XYE", "XY", "X_Y", "DAT" }, "Data file"),
                    Tuple.Create(new List<string> { "CIF" }, "Crystallographic Information File"),
                    Tuple.Create(new List<string> { "*" }, "All files")
                }, AppState?.LastFolderOpened ?? string.Empty, null);
        }
        catch (Exception ex)
        {
            await SendException(ex,
                userMessage: "The file chooser could not be opened. Drag the files to the window instead.",
                notifyUser: true);
            return null;
        }
    }

    private WorkInfo CreateFromPlan(NewWorkPlan plan)
    {
        // Missing levels are made top-down, so each new entry already has its parent; only a
        // Project gets FolderWorks and no parent.
        var project = plan.Project
            ?? AddTitledEntry(new ProjectInfo(FolderWorks, PoolCodeID), null, plan.NewProjectTitle);
        var experiment = plan.Experiment
            ?? AddTitledEntry(new ExperimentInfo(PoolCodeID), project, plan.NewExperimentTitle);
        return AddTitledEntry(new WorkInfo(PoolCodeID), experiment, plan.WorkTitle);
    }

    /// <summary>
    /// Adds an entry under its parent (none for a Project) and to the cache, gives it its title
    /// and writes its properties.
    /// </summary>
    private T AddTitledEntry<T>(T entry, WorkInfoBase? parent, string title) where T : WorkInfoBase
    {
        parent?.Children.Add(entry);
        // The new entry is marked Ready before it gets its title.
        entry.IsReady = true;
        // The title is set after the entry is under its parent. VerifyTitle and WriteProperty run
        // next, so they see the final title and parent.
        entry.Title = title;
        entry.VerifyTitle();
        entry.WriteProperty();
        // The entry joins the cache last: its first title gives it the CodeID the cache is keyed
        // by, and an entry cached under its former code was missed by later refreshes (a moved
        // entry stayed at its old place in the tree).
        _workBusiness.SourceEnties.AddOrUpdate(entry);
        return entry;
    }

    /// <summary>The switch gate for changing an entry that holds the active Work: while a run is in
    /// progress only a confirmed switch proceeds; without a gate it proceeds.</summary>
    private async Task<bool> ConfirmActiveWorkSwitchForMutationAsync(WorkInfoBase? target)
    {
        // Returns true without asking unless the target is or contains the active Work, a run is
        // in progress and a gate exists; an exception while asking counts as a cancel.
        if (target is null || WorkActive is null ||
            !target.IsOrIsDescendent(WorkActive) ||
            AppState?.IsPelreniaRunning is not true || workSwitchGate is null)
            return true;
        try
        {
            return await workSwitchGate.ConfirmWorkSwitchWhileRunningAsync();
        }
        catch (Exception ex)
        {
            await SendException(ex);
            return false;
        }
    }

    private async Task DeleteWorkBase(object? workTo)
    {
        // An explicit entry is used when given; otherwise the selection, and with neither nothing
        // happens.
        if (EntrySelected is null && workTo is null) return;
        var workInfo = workTo is not null ? (WorkInfoBase)workTo : (WorkInfoBase)EntrySelected!;
        if (workInfo is null) return;

        // The prompt names what is deleted and where it goes.
        var kind = TrashKindOf(workInfo);
        // Only Works get a file count for the prompt, and only when a trash exists; otherwise it
        // is zero.
        int openFiles = kind == LibraryTrashKind.Work && libraryTrash is not null
            ? libraryTrash.CountFiles(workInfo.GetFolder()) : 0;
        string message = LibraryTrashText.ForEntry(kind, workInfo.Title, workInfo.CountExperiments,
            workInfo.CountWorks, openFiles);

        bool? result = default;
        try
        {
            result = await NamedConfirmDialog(message,
                LibraryTrashText.DeleteButton(kind), "Keep");
        }
        catch (Exception ex)
        {
            await SendException(ex,
                userMessage: $"The {LibraryTrashText.Noun(kind)} could not be deleted. Try again.",
                notifyUser: true);
            return;
        }

        // Anything other than a confirmed answer keeps the entry.
        if (result != true) return;

        // Deleting the entry that holds the active Work confirms the switch first.
        if (!await ConfirmActiveWorkSwitchForMutationAsync(workInfo))
            return;

        DoDeleteWorkBase(workInfo, toTrash: true);
    }

    /// <summary>The library trash kind of an entity.</summary>
    private static LibraryTrashKind TrashKindOf(WorkInfoBase workInfo) =>
        workInfo is ProjectInfo ? LibraryTrashKind.Project :
        workInfo is ExperimentInfo ? LibraryTrashKind.Experiment : LibraryTrashKind.Work;

    /// <summary>Removes an entity from disk: into the Library trash when asked and possible,
    /// otherwise deleted.</summary>
    private BaseLibrary.GOSResult RemoveFromDisk(WorkInfoBase workInfo, bool toTrash)
    {
        // A permanent delete is used when the trash is not asked for, there is no trash, or the
        // entry has no title.
        if (!toTrash || libraryTrash is null || string.IsNullOrWhiteSpace(workInfo.Title))
            return workInfo.Delete();

        // A failed move to the trash is returned unchanged, and the entry stays attached to the
        // Library.
        var result = libraryTrash.MoveFolderToTrash(workInfo.GetFolder(), TrashKindOf(workInfo), workInfo.Title);
        if (!result.Success) return result;

        workInfo.DetachFromLibrary();
        return result;
    }

    private void DoDeleteWorkBase(WorkInfoBase workInfo, bool toTrash = false)
    {
        // The parent is read before removal, as the place to show afterwards.
        var current = workInfo.GetParent();
        if (EntrySelected is not null &&
            workInfo.IsOrIsDescendent(EntrySelected as WorkInfoBase))
        {
            ChangeSelectedEntryByCode(current);
        }

        if (WorkActive is not null && workInfo.IsOrIsDescendent(WorkActive))
        {
            CloseWorkActive();
        }

        // Navigation and closing the active Work both happen before the disk changes, so neither
        // points at a removed folder.
        GOSResult result = RemoveFromDisk(workInfo, toTrash);

        // Failures with an exception are reported with the exception flag set to true; other
        // failures with it false.
        if (!result.Success)
        {
            if (result.Exception is not null)
            {
                string message = result.Message;
                // When the exception names a particular file sync client, a hint about that client
                // is appended to the message.
                if (result.Exception.Message.Contains("OneDrive"))
                {
                    message +=
                        $"\r\nSome versions of OneDrive could have problems to delete folders. Try update it. " +
                        "See https://learn.microsoft.com/en-us/answers/questions/2084726/access-denied-trying-to-delete-local-folders-sync";
                    result = new GOSResult(result.Success, result.Exception, message, result.Option);
                }

                AddNotifierFromResult(result, true);
            }
            else
                AddNotifierFromResult(result, false);
        }
        else
        {
            // On success the entry and its descendants leave the cache, which updates the tree and
            // tiles.
            _workBusiness.RemoveAndChildren(workInfo);

            if (string.IsNullOrWhiteSpace(SearchText) &&
                EntrySelected == workInfo)
                ChangeSelectedEntryByCode(current);
        }
    }

    /// <summary>
    /// Copies the selected entry (or <paramref name="workTo"/>) and adds the copy and its children
    /// to the Library. There is no confirm step: copying is additive and reversible.
    /// </summary>
    private async Task CopyWorkBase(object? workTo)
    {
        // The explicit entry wins over the selection; with neither, or with one that is not a
        // WorkInfoBase, nothing is copied.
        if (EntrySelected is null && workTo is null) return;
        var workInfo = workTo is not null ? workTo as WorkInfoBase : EntrySelected as WorkInfoBase;

        if (workInfo is null) return;

        WorkInfoBase? infoNew = null;
        try
        {
            // Errors gathered during the copy are taken from the shared queue and reported one by
            // one.
            infoNew = await workInfo.CopyAsync();

            while (WorkInfoMethods.Exceptions?.Count > 0)
            {
                Exception ex = WorkInfoMethods.Exceptions.Dequeue();
                await SendException(ex, userMessage: (workInfo is ProjectInfo ? "Project" :
                    (workInfo is ExperimentInfo ? "Experiment" : "Work")) +
                    " copy operation could not be completed. Try again.", notifyUser: true);
            }
        }
        catch (BaseLibrary.GOSException ex)
        {
            await SendException(ex, userMessage:
                (workInfo is ProjectInfo ? "Project" :
                        (workInfo is ExperimentInfo ? "Experiment" : "Work")) +
                " copy operation could not be completed. Try again.", notifyUser: true);
            // A GOSException that can continue still lets the partial copy join the Library below;
            // any other exception abandons it.
            if (!ex.CanContinue) return;
        }
        catch (Exception ex)
        {
            await SendException(ex, userMessage:
                (workInfo is ProjectInfo ? "Project" :
                        (workInfo is ExperimentInfo ? "Experiment" : "Work")) +
                " copy operation could not be completed. Try again.", notifyUser: true);
            return;
        }

        if (infoNew is null) return;

        // The copy, its children and their children join the cache. Example: copying a Project
        // adds the Project, its Experiments and their Works; deeper levels are not added here.
        _workBusiness.SourceEnties.AddOrUpdate(infoNew);
        for (int i = 0; i < infoNew.Children?.Count; i++)
        {
            _workBusiness.SourceEnties.AddOrUpdate(infoNew.Children[i]);
            for (int j = 0; j < infoNew.Children[i].Children?.Count; j++)
                _workBusiness.SourceEnties.AddOrUpdate(infoNew.Children[i].Children[j]);
        }
    }

    /// <summary>
    /// Reloads the Library.
    /// </summary>
    public Task ReloadAsync()
    {
        return Reload();
    }

    private async Task Reload()
    {
        // The selection is cleared before the reload, so nothing shown points at an entry the
        // reload replaces.
        ChangeSelectedEntryByCode(null);
        await _loadAllLibrary.Invoke();
    }

    private async Task MoveWork(object? workTo)
    {
        if (EntrySelected is null && workTo is null) return;
        var workInfo = workTo is not null ? (WorkInfoBase)workTo : (WorkInfoBase)EntrySelected!;
        // Projects cannot be moved, so they end here.
        if (workInfo is null || workInfo is ProjectInfo) return;

        object? result = null;

        try
        {
            // The interaction gets the entry to move and the places it may go to (Experiments for a
            // Work, Projects for an Experiment) ordered by title. It returns the chosen target or null.
            result = await InteractionInvoke('1', new object[]
            {
                workInfo,
                _workBusiness.SourceEnties.Items.Where(x => CanMoveTo(workInfo, x)).OrderBy(x => x.Title)
            });
        }
        catch (Exception ex)
        {
            await SendException(ex, userMessage:
                (workInfo is ProjectInfo ? "Project" :
                        (workInfo is ExperimentInfo ? "Experiment" : "Work")) +
                " move operation could not be completed. Try again.", notifyUser: true);
        }

        // A dialog failure, a cancel or any result that is not a WorkInfoBase leaves the entry
        // where it is.
        if (result is null || result is not WorkInfoBase ||
            (workInfo is WorkInfo && result is null) ||
            (workInfo is ExperimentInfo && result is null)) return;

        // The move goes through MoveEntryAsync, so the run-in-progress prompt and the selection
        // handling apply as for a drag.
        await MoveEntryAsync(workInfo, (WorkInfoBase)result);
    }

    /// <summary>
    /// Imports Works from the chosen files; entries already in the Library are imported only
    /// after the user confirms.
    /// </summary>
    private async Task ImportWorkBase(string[]? filesToImport)
    {
        // Without files to import, the user is asked for them.
        if (filesToImport is null || filesToImport.Length == 0)
        {
            // A failure is reported, and filesToImport stays empty or null.
            try
            {
                filesToImport = await OpenFilesDialog([
                    Tuple.Create(new List<string> { "zip" }, "Compressed file"),
                    Tuple.Create(new List<string> { "*" }, "All files")
                ], AppState!.LastFolderOpened!, null);
            }
            catch (Exception ex)
            {
                await SendException(ex,
                    userMessage: "The files could not be loaded. Try again.", notifyUser: true);
            }
        }

        // Null covers a cancelled or failed dialog.
        if (filesToImport is null) return;

        for (int i = 0; i < filesToImport.Length; i++)
        {
            // Large files get a notification before the import starts.
            if (_fileServices.File.FileSize(filesToImport[i])
                > 500000)
            {
                AddNotification(GOSMessageType.Pending,
                    $"Importing Works from the file \"{Path.GetFileName(filesToImport[i])}\"...");
            }

            List<WorkInfoBase>? imported = null;
            try
            {
                List<SelectWorkToImportModel>? sameInLibrary = null;

                string userExceptionMessage =
                    $"The Import operation from the file \"{filesToImport[i]}\" could not be completed. Try again.";

                GOSResult result = default;
                try
                {
                    (sameInLibrary, imported, result) = await _exportBusiness.ImportWorkEntry(filesToImport[i]);
                }
                catch (Exception ex)
                {
                    await SendException(ex, userMessage: userExceptionMessage, notifyUser: true);
                    continue;
                }

                // The first pass's result is reported before any confirmation for entries already
                // in the Library.
                AddNotifierFromResult(result, true);

                if (sameInLibrary is { Count: > 0 })
                {
                    // Entries already in the Library are shown for confirmation.
                    var confirmImport = new ConfirmWorkToImportViewModel(sameInLibrary, AppState!.IsDarkTheme);
                    // Publishing the view model shows the confirmation, and WaitResult returns
                    // when the user answers.
                    ChangeConfirmImport.OnNext(confirmImport);

                    bool confirm = false;
                    try
                    {
                        confirm = await confirmImport.WaitResult();
                    }
                    catch (Exception ex)
                    {
                        await SendException(ex, userMessage: userExceptionMessage, notifyUser: true);
                        continue;
                    }

                    // Setting null hides the confirmation again.
                    ChangeConfirmImport.OnNext(null);

                    if (confirm)
                    {
                        List<WorkInfoBase>? importedTemp = null;
                        GOSResult resultSame = default;
                        try
                        {
                            (importedTemp, resultSame) = await _exportBusiness.ConfirmImportWork(sameInLibrary);
                        }
                        catch (Exception ex)
                        {
                            await SendException(ex, userMessage: userExceptionMessage, notifyUser: true);
                            continue;
                        }

                        if (importedTemp is { Count: > 0 })
                        {
                            // Confirmed entries are added to the ones imported in the first pass,
                            // so both join the cache together.
                            imported ??= new List<WorkInfoBase>();
                            imported.AddRange(importedTemp);
                        }

                        AddNotifierFromResult(resultSame, true);
                    }
                }
            }
            finally
            {
                // This file's import state is released before the next file is imported.
                _exportBusiness.ReleaseImportTask();
            }

            // A file that ended in an exception reaches continue and skips this step, so none of
            // its entries join the cache.
            if (imported is not null)
            {
                _workBusiness.SourceEnties.AddOrUpdate(imported);
            }
        }
    }

    private async Task ExportWorkBase(object? workTo)
    {
        // An explicit entry wins over the selection; with neither, every Project in the cache is
        // exported.
        var work = workTo is not null ? (WorkInfoBase)workTo : (WorkInfoBase?)EntrySelected;
        WorkInfoBase[]? worksTo = work is not null ? new[] { work } : null;
        worksTo ??= _workBusiness.SourceEnties.Items.Where(x => x is ProjectInfo).ToArray();
        var countWorks = 0;
        // The export is measured in Works; targets with none are refused with a message before a
        // file is asked for.
        worksTo.Foreach(x => countWorks += x.CountWorks);

        if (countWorks == 0)
        {
            try
            {
                await OkDialog(
                    "Nothing was exported: the selected entries have no works. Select a work or a project with works and export again.");
            }
            catch (Exception ex)
            {
                await SendException(ex);
            }

            return;
        }

        // Example: a selected entry titled "Alpha" suggests "Alpha Exported.zip"; exporting the
        // whole Library suggests "myWorkLibrary Exported.zip".
        string fileName = $"{((work != null ? work.Title : "myWorkLibrary"))} Exported.zip";
        string? pathToSave = null;
        string userExceptionMessage = "The work files could not be exported. Try again";

        try
        {
            pathToSave = await SaveFileDialog([
                Tuple.Create(new List<string> { "zip" }, "Compressed file"),
                Tuple.Create(new List<string> { "*" }, "All files")
            ], AppState!.LastFolderOpened!, fileName);
        }
        catch (Exception ex)
        {
            await SendException(ex,
                userMessage: userExceptionMessage, notifyUser: true);
        }

        if (string.IsNullOrEmpty(pathToSave)) return;

        // Only more than ten Works get a pending notification.
        if (countWorks > 10)
        {
            AddNotification(GOSMessageType.Pending,
                $"Exporting {countWorks} Works...");
        }

        GOSResult result = default;
        try
        {
            result = await _exportBusiness.ExportWorkEntries(worksTo, pathToSave);
        }
        catch (Exception ex)
        {
            await SendException(ex, userMessage: userExceptionMessage, notifyUser: true);
            return;
        }

        // Example: one Work gives "The Work has been successfully exported…"; 12 Works give "The
        // 12 Works has been…". A failure adds the result's message when it has one.
        AddNotification(result.Success ? GOSMessageType.Success : GOSMessageType.Error,
            !result.Success
                ? $"An error was found when trying to export works to the file \"{Path.GetFileName(pathToSave)}\"" +
                  (result.Message.IsNotNullOrEmpty() ? $" Details: {result.Message}" : "")
                : $"The {(countWorks == 1 ? "Work" : $"{countWorks} Works")} has been successfully exported to the file \"{Path.GetFileName(pathToSave)}\"");
    }

    /// <summary>
    /// The file name SearchFilter looks inside when SearchInFile is on.
    /// </summary>
    private static string PelreniaFileName = "Workfile.sin";

    /// <summary>
    /// Closes the active Work, confirming the switch first while a run is still in progress.
    /// </summary>
    private async Task CloseWorkActiveGatedAsync()
    {
        // Without a gate or a run in progress the Work closes at once; a declined or failed prompt
        // leaves it open.
        if (workSwitchGate is not null && AppState?.IsPelreniaRunning is true)
        {
            bool proceed;
            try
            {
                proceed = await workSwitchGate.ConfirmWorkSwitchWhileRunningAsync();
            }
            catch (Exception ex)
            {
                await SendException(ex);
                proceed = false;
            }

            if (!proceed)
                return;
        }
        CloseWorkActive();
    }

    /// <summary>
    /// Showing the active Work moves the view to its parent; otherwise its selected tile is cleared
    /// when it has a parent. Either way WorkActive becomes null last.
    /// </summary>
    private void CloseWorkActive()
    {
        // When the active Work itself is shown, navigate to its parent.
        if (EntrySelected is not null &&
            EntrySelected is WorkInfoBase baseclass &&
            baseclass == WorkActive)
        {
            var parentBase = baseclass.GetParent();
            ChangeSelectedEntryByCode(parentBase);
        }
        // Otherwise, when the active Work's tile is selected, clear the selection.
        else if (TileSelected is TileViewModel wiViewModel &&
                 wiViewModel.WorkInfoBase == WorkActive &&
                 wiViewModel.WorkInfoBase.GetParent() is not null)
            TileSelected = null;

        // This goes through the ReactiveCreate subscription, so the Pool is told too, unless
        // WorkActiveChanged is the caller.
        ChangeWorkActive.OnNext(null);
    }

    public void ClosePathToShowSelected()
    {
        // Navigates to the Library home, which records the entry that was shown.
        ChangeSelectedEntryByCode(null);
    }

    public void CleanWorksToShow()
    {
        // The watcher is paused while the whole Library is cleared.
        isLoadingLibrary = true;
        // The loading flag stays set after this, so batches are dropped until GetLibrary resets
        // it; a failed pause is reported and the clear still happens.
        try
        {
            libraryEventWatcher?.Pause();
        }
        catch (Exception ex)
        {
            SendException(ex);
        }

        // Each Project's children are released before the cache is emptied.
        _workBusiness.SourceEnties.Items.Where(x => x is ProjectInfo).Foreach(x => x.KillAllChildren());
        _workBusiness.SourceEnties.Clear();
    }

    public void DeleteEntry(WorkInfoBase entry)
    {
        // Deletes with no prompt and no run-in-progress check, and removes the folder instead of
        // moving it to the trash.
        DoDeleteWorkBase(entry, false);
    }

    /// <summary>
    /// Adds or updates <paramref name="entry"/> and every descendant in the library cache.
    /// </summary>
    public void IncludeOrUpdateEntryAndChildren(WorkInfoBase entry)
    {
        // Depth-first: each entry is added before its children, at any depth.
        _workBusiness.SourceEnties.AddOrUpdate(entry);
        for (int i = 0; i < entry.Children?.Count; i++)
            IncludeOrUpdateEntryAndChildren(entry.Children[i]);
    }

    private void ChangeTitleActiveNotifier()
    {
        // The toggle flips on the UI thread so the title-dependent command conditions are computed
        // again.
        try
        {
            uiThreadServices.RunOnUIThreadAsync(() => { isTitleSelectedChanged = !isTitleSelectedChanged; });
        }
        catch (Exception ex)
        {
            SendException(ex, notifyUser: true);
        }

        // A rename can change the active Work's title or one of its parents, so both are published
        // again.
        if (WorkActive is not null)
        {
            ChangeWorkActiveTitle.OnNext(WorkActive.Title);
            ChangeWorkActiveParents.OnNext(WorkActive.GetAllTreeParent());
        }

        if (EntrySelected is not null)
        {
            // Re-sending the path lets breadcrumbs pick up a renamed entry; UpdatePathWorks emits
            // null first for an unchanged entry.
            UpdatePathWorks(EntrySelected as WorkInfoBase);
        }
    }

    /// <summary>
    /// The search filter for the given words: an entry matches its own text or, when searching in
    /// files, its Pelrenia work file.
    /// </summary>
    private Func<WorkInfoBase, bool> SearchFilter(string[]? text)
    {
        // Example: with ["CU"], an entry matches when SearchWork finds it, or, with SearchInFile
        // on, when its work file matches. A null array matches everything.
        return entry => text == null || _workBusiness.SearchWork(entry, text) ||
                        SearchInFile && _workBusiness.SearchWorkInFile(entry, PelreniaFileName, text);
    }

    #endregion Methods
}
