/*
 * Backs a page listing the user's own crystal library, held in a local database file under
 * AppState's MyCrystals folder. The user can filter, sort, add, import, delete and edit entries,
 * and turn selected crystals into Pelrenia text for the clipboard or for a model insertion host.
 * Searches go through ExecuteSearchAsync, which builds a query from the Searcher, counts the
 * matches and swaps a new VirtualCrystalCollection into Crystals. Deletes, imports and saves write
 * through the two business objects and then re-query with the last query. Selection changes pass
 * through a reactive stream that saves the crystal shown in the right panel before showing the
 * next one, and a lock guards every read and write of that panel.
 */
using BaseLibrary;
using BaseLibrary.Collections;
using DynamicData;
using Brivirel.Business.Crystals;
using Brivirel.Business.Files;
using Brivirel.Business.Library;
using Brivirel.Models.COD;
using Brivirel.Models.Crystals;
using Brivirel.Models.ToXML;
using Pelrenia.CIF;
using Pelrenia.Objects;
using Pelrenia.Objects.Crystallography;
using Pelrenia.Results;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Crystals;
using CrystalToShow = Brivirel.ViewModels.Crystals.CrystalToShow; // the view-model crystal (ITrackedCrystal), not Brivirel.Models.Crystals.CrystalToShow
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI;
using Brivirel.Models.Basic;
using System.Collections.Generic;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace Brivirel.ViewModels.Library;

public partial class LibraryMyCrystalsViewModel : ViewModelPageBase, ICrystalCifBatchImporter, ICifToCrystalDatabase
{
    #region PRIVATE FIELDS

    private readonly ILibraryMyCrystalsBusiness _libraryMyCrystalsBusiness;
    private readonly IMyCrystalsDBBusiness _myCrystalsDBBusiness;
    private readonly ICrystalServices _crystalServices;
    private readonly IPelreniaTextServices _pelreniaTextServices;
    private readonly IUIThreadServices _uiThreadServices;
    private readonly IModelInsertionHost _modelInsertion;
    /// <summary>
    /// One Progress instance is handed to both business objects, so all their reports end in
    /// DBNotifier; Progress&lt;T&gt; captures the synchronization context current at construction
    /// and posts callbacks to it.
    /// </summary>
    private Progress<DBCrystalProgressArgument> _dbNotifier;
    /// <summary>
    /// Records whether the last built query had any filter; ReplaceCollection reads it so that an
    /// empty result from a filtered search does not mark the library as empty.
    /// </summary>
    private bool _lastQueryFiltered = false;
    /// <summary>
    /// The collection currently bound to Crystals, kept apart so ReplaceCollection can dispose it
    /// after the new one is in place.
    /// </summary>
    private VirtualCrystalCollection? _currentCollection;
    /// <summary>
    /// Carries selections pushed from code rather than from the grid, such as the entry made by
    /// AddManually; they reach the right panel only while the stored properties flag is on.
    /// </summary>
    private Subject<IReadOnlyList<CrystalToShow>?> changeSelectedCrystals;
    /// <summary>
    /// Both ReadRigthPanel and WriteRigthPanel take the write lock, so every access to RightPanel
    /// is exclusive.
    /// </summary>
    private ReaderWriterLockSlim? readerWriterLockRightPanel;
    private Subject<bool> ChangeIsRightPainelLoading;
    private ObservableAsPropertyHelper<bool> isRightPainelLoading;
    private Subject<bool> ChangeIsDataGridlLoading;
    private ObservableAsPropertyHelper<bool> isDataGridlLoading;
    /// <summary>
    /// Marks that an initial load has been started, so ViewAppeared loads only when AfterSetPool
    /// has not already done so.
    /// </summary>
    private bool gotFromDB;
    /// <summary>
    /// The query from the last rebuild; sort changes and re-queries after a mutation reuse it, so
    /// they keep the filters of the last search even if the filter fields were edited since.
    /// </summary>
    private CodQuery? _lastQuery;

    /// <summary>
    /// Stays null until AppState and its FolderMyCrystals are set; LoadDatabasesAsync and
    /// ExecuteSearchAsync return at once while it is null.
    /// </summary>
    private string? dbFileCrystalsPath => AppState?.FolderMyCrystals is null ? null : Path.Combine(AppState.FolderMyCrystals, "MyCrystals.db");

    #endregion PRIVATE FIELDS

    #region PUBLIC FIELDS

    /// <summary>
    /// Replaced as a whole by each search rather than edited in place.
    /// </summary>
    [Reactive] public partial VirtualCrystalCollection? Crystals { get; private set; }

    /// <summary>
    /// The match count of the current collection, or 0 while no collection is bound, for example
    /// during a loading search.
    /// </summary>
    [Reactive] private partial long ResultCount { set; get; } = 0;

    /// <summary>
    /// Starts true; after each swap it is true only when an unfiltered search returned zero rows.
    /// </summary>
    [Reactive] public partial bool IsEmpty { get; private set; } = true;

    /// <summary>
    /// Typed view over the base's ToXMLBase; the getter yields null if the base holds a state
    /// object of another type.
    /// </summary>
    protected LibraryMyCrystalToXML? ToXML
    {
        get => ToXMLBase as LibraryMyCrystalToXML;
        set => ToXMLBase = value;
    }

    [Reactive] public partial bool IsPropertiesShow { get; set; } = false;

    /// <summary>
    /// Drives which commands can run and what the right panel shows.
    /// </summary>
    [Reactive] public partial IReadOnlyList<CrystalToShow>? SelectedCrystals { set; get; }

    /// <summary>
    /// Each new value is forwarded to the view on the main thread through InteractionInvoke with
    /// the code 'S'.
    /// </summary>
    [Reactive] public partial int ToSelectCrystalIndex { get; set; }

    public CrystallographicSearcherViewModel Searcher { get; } = new();

    public CrystalSortColumn[] SortColumns { get; } = [CrystalSortColumn.Id, CrystalSortColumn.Name];

    [Reactive] public partial CrystalSortColumn SelectedSortColumn { set; get; } = CrystalSortColumn.Id;

    /// <summary>
    /// Together with SelectedSortColumn, a change re-runs the last query without the loading
    /// indicator.
    /// </summary>
    [Reactive] public partial bool SortDescending { set; get; } = true;

    public bool IsRightPainelLoading => isRightPainelLoading.Value;
    public bool IsDataGridlLoading => isDataGridlLoading.Value;

    [Reactive] public partial ViewModelBase? RightPanel { private set; get; }

    public ReactiveCommand<Unit, Unit> AddCommand { get; }

    public ReactiveCommand<Unit, Unit> DeleteCommand { get; }

    public ReactiveCommand<Unit, Unit> ImportCommand { get; }

    public ReactiveCommand<Unit, Unit> ReloadCommand { get; }

    public ReactiveCommand<Unit, Unit> PelreniaTextCommand { get; }

    /// <summary>
    /// A static instance shared by every view model of this type; PelreniaText and AddPhaseToModel
    /// use it, while BuildReflectionsText uses the injected _pelreniaTextServices.
    /// </summary>
    protected static readonly PelreniaTextServices pelreniaTextServices = new PelreniaTextServices();

    public ReactiveCommand<Unit, Unit> PelreniaTextRefelctionsCommand { get; }

    public ReactiveCommand<Unit, Unit> AddPhaseToModelCommand { get; }

    public ReactiveCommand<Unit, Unit> AddReflectionsToModelCommand { get; }

    /// <summary>
    /// Both tips are replaced by the blocked reason while insertion is unavailable and return to
    /// these texts when the reason is null.
    /// </summary>
    [Reactive] public partial string AddPhaseToModelTip { private set; get; } = "Add these crystals to the model as phases.";

    [Reactive] public partial string AddReflectionsToModelTip { private set; get; } = "Add the reflection list of this crystal to the model as a phase.";

    public ReactiveCommand<Unit, Unit> ClearFiltersCommand { get; }

    public ReactiveCommand<Unit, Unit> SearchCommand { get; }

    #endregion PUBLIC FIELDS

    #region CONSTRUCTOR

    /// <summary>
    /// Each dependency comes from the argument, else from the locator, else an
    /// ArgumentNullException is thrown; modelInsertion alone has no fallback and may stay null,
    /// since every use resolves it again through ModelInsertionHostAccess.Resolve.
    /// </summary>
    public LibraryMyCrystalsViewModel(
        ILibraryMyCrystalsBusiness? libraryMyCrystalsBusiness = null,
        IMyCrystalsDBBusiness? myCrystalsDBBusiness = null,
        ICrystalServices? crystalServices = null,
        IPelreniaTextServices? pelreniaTextServices = null,
        IUIThreadServices? uiThreadServices = null,
        IModelInsertionHost? modelInsertion = null,
        ElmeVex.IDialogService? dialog = null)
        : base(dialog: dialog)
    {
        _libraryMyCrystalsBusiness = libraryMyCrystalsBusiness
            ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<ILibraryMyCrystalsBusiness>()
            ?? throw new ArgumentNullException(nameof(libraryMyCrystalsBusiness));
        _myCrystalsDBBusiness = myCrystalsDBBusiness
            ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<IMyCrystalsDBBusiness>()
            ?? throw new ArgumentNullException(nameof(myCrystalsDBBusiness));
        _crystalServices = crystalServices
            ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<ICrystalServices>()
            ?? throw new ArgumentNullException(nameof(crystalServices));
        _pelreniaTextServices = pelreniaTextServices
            ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<IPelreniaTextServices>()
            ?? throw new ArgumentNullException(nameof(pelreniaTextServices));
        _uiThreadServices = uiThreadServices
            ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<IUIThreadServices>()
            ?? throw new ArgumentNullException(nameof(uiThreadServices));
        // The null-forgiving operator only silences the compiler; a null host is allowed here and
        // handled where the host is resolved.
        _modelInsertion = modelInsertion!;

        // Progress from both business objects (reading, adding, warnings) arrives through
        // DBNotifier.
        _dbNotifier = new Progress<DBCrystalProgressArgument>(DBNotifier);
        _libraryMyCrystalsBusiness.SetProgressNotification(_dbNotifier);
        _myCrystalsDBBusiness.SetProgressNotification(_dbNotifier);

        // hasSelection is true for any non-empty selection and hasOne for exactly one, so delete,
        // text and phase commands need a selection while the two reflection commands need a single
        // crystal.
        IObservable<bool> hasSelection = this.WhenAnyValue(x => x.SelectedCrystals).Select(x => x is { Count: > 0 });
        IObservable<bool> hasOne = this.WhenAnyValue(x => x.SelectedCrystals).Select(x => x is { Count: 1 });
        // The host is passed as a lambda so that it is resolved when the availability is checked,
        // not once at construction.
        IObservable<bool> insertionAvailable = ModelInsertionHostAccess.CanInsert(
            () => ModelInsertionHostAccess.Resolve(_modelInsertion));

        AddCommand = TrackCommand(ReactiveCommand.Create(AddManually));
        DeleteCommand = TrackCommand(ReactiveCommand.CreateFromTask(DeleteCrystals, hasSelection));
        ImportCommand = TrackCommand(ReactiveCommand.CreateFromTask(ImportCrystals));
        ReloadCommand = TrackCommand(ReactiveCommand.Create(LoadCrystalsFromDBToShow));
        PelreniaTextCommand = TrackCommand(ReactiveCommand.CreateFromTask(PelreniaText, hasSelection));
        PelreniaTextRefelctionsCommand = TrackCommand(ReactiveCommand.CreateFromTask(PelreniaTextReflections, hasOne));
        // Phase insertion needs a selection and an available host at once; CombineLatest yields
        // nothing until both streams have produced a value.
        AddPhaseToModelCommand = TrackCommand(ReactiveCommand.CreateFromTask(AddPhaseToModel,
            hasSelection.CombineLatest(insertionAvailable, (selected, insert) => selected && insert)));
        AddReflectionsToModelCommand = TrackCommand(ReactiveCommand.CreateFromTask(AddReflectionsToModel,
            hasOne.CombineLatest(insertionAvailable, (one, insert) => one && insert)));
        // Unlike the other commands, this one is not wrapped in TrackCommand.
        ClearFiltersCommand = ReactiveCommand.Create(Searcher.Clear);
        // Called with its defaults, the search shows the loading flag and rebuilds the query from
        // the current filters.
        SearchCommand = TrackCommand(ReactiveCommand.CreateFromTask(() => ExecuteSearchAsync()));
        // The searcher's own request (Enter in a filter) runs the same search.
        Searcher.SearchRequested += () => SearchCommand.ExecuteIfPossible();

        // While insertion is blocked the tips say why.
        IObservable<string> blocked = ModelInsertionHostAccess.BlockedReason(
            () => ModelInsertionHostAccess.Resolve(_modelInsertion));
        // A null reason means insertion is allowed, so the default tips come back.
        RUIDisposables.Add(blocked.Subscribe(reason =>
        {
            AddPhaseToModelTip = reason ?? "Add these crystals to the model as phases.";
            AddReflectionsToModelTip = reason ?? "Add the reflection list of this crystal to the model as a phase.";
        }));
    }

    /// <summary>
    /// The Searcher starts with "Any" as its only database until LoadDatabasesAsync fills in the
    /// real list.
    /// </summary>
    protected override void SetInitialValues()
    {
        // SetInitialValues and ReactiveCreate run from the base constructor, so what they use is
        // made here, before the constructor body.
        changeSelectedCrystals = new Subject<IReadOnlyList<CrystalToShow>?>();
        ChangeIsRightPainelLoading = new Subject<bool>();
        ChangeIsDataGridlLoading = new Subject<bool>();
        readerWriterLockRightPanel = new ReaderWriterLockSlim();
        // ToXML must exist before UpdatePropertiesAfterLoadXML and ReactiveCreate read it through
        // the null-forgiving operator.
        ToXML = new LibraryMyCrystalToXML();
        Searcher.SetAvailableDatabases(["Any"], "Any");
    }

    protected override void UpdatePropertiesAfterLoadXML()
    {
        // Restores the properties toggle from the loaded page state.
        IsPropertiesShow = ToXML!.IsPropertiesShow;
    }

    protected override void ReactiveCreate()
    {
        // Skip(1) drops the value emitted on subscription, so only later changes are written back
        // and the initial false cannot overwrite a loaded true.
        this.WhenAnyValue(x => x.IsPropertiesShow).Skip(1).Subscribe(x =>
        {
            ToXML!.IsPropertiesShow = x;
        });
        // The loading flags exist before the panel stream starts: its first value arrives on subscription and reads them.
        ChangeIsDataGridlLoading.ObserveOn(RxSchedulers.MainThreadScheduler)
           .ToProperty(this, nameof(IsDataGridlLoading), out isDataGridlLoading);
        // Both flags are marshalled to the main thread because the subjects are fed from async
        // code that may resume elsewhere.
        ChangeIsRightPainelLoading.ObserveOn(RxSchedulers.MainThreadScheduler)
          .ToProperty(this, nameof(IsRightPainelLoading), out isRightPainelLoading);
        // The first source yields the selection while properties are shown and null otherwise,
        // which closes the panel; the second adds selections pushed by code, filtered on the
        // stored flag rather than the property.
        var showSelected = Observable.Merge(
            this.WhenAnyValue(x => x.SelectedCrystals, x => x.IsPropertiesShow).Select(x => x.Property2 ? x.Property1 : null),
            changeSelectedCrystals.Where(_ => ToXML!.IsPropertiesShow));
        // Each value from the merged stream is handed to ChangeRigthPanel, which saves the
        // previous crystal before showing the new one.
        RUIDisposables.Add(SubscribeAsyncConcat(showSelected, ChangeRigthPanel));
        RUIDisposables.Add(this.WhenAnyValue(x => x.ToSelectCrystalIndex).ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(x =>
            InteractionInvoke?.Invoke('S', x)));

        // re-query live when the sort changes
        this.WhenAnyValue(x => x.SelectedSortColumn, x => x.SortDescending).Skip(1)
            .Subscribe(sort => _ = ExecuteSearchAsync(false, false));
    }

    protected override async Task AfterSetPool()
    {
        // The path must reach the business object before the first search, since every query runs
        // against that file.
        _myCrystalsDBBusiness.SetDBFilePath(dbFileCrystalsPath);
        gotFromDB = true;

        // LoadCrystalsFromDBToShow is async void, so AfterSetPool returns before the databases and
        // the first page are loaded.
        LoadCrystalsFromDBToShow();
    }

    public override void ViewAppeared()
    {
        // Covers a view shown without AfterSetPool having run; if the DB path is still null at
        // that point, the load returns without doing anything.
        if (!gotFromDB)
        {
            gotFromDB = true;
            LoadCrystalsFromDBToShow();
        }
    }

    #endregion CONSTRUCTOR

    #region EVENTS

    protected override async Task ThemeChanged()
    {
        // Only an open properties panel follows the theme; with no panel nothing changes.
        var tempLibraryMyCrystalsPropertiesViewModel = ReadRigthPanel();
        if (tempLibraryMyCrystalsPropertiesViewModel is not null)
            tempLibraryMyCrystalsPropertiesViewModel.Theme = AppState!.IsDarkTheme;
    }

    public override void IsClosing()
    {
        try
        {
            // Pending edits of the crystal in the right panel are saved before closing.
            var crystalToSave = GetCrystalToShowFromRigthPainel(ReadRigthPanel());
            // Task.Run moves the save onto the thread pool before blocking on it, so its awaits do
            // not need the calling thread's context in order to resume.
            Task.Run(() => SaveDBCrystalFromPropertiers(crystalToSave)).GetAwaiter().GetResult();
        }
        catch (Exception e)
        {
            SendException(e, null, null, false);
        }
        // Runs after the save and before the base close.
        _myCrystalsDBBusiness.WaitTaskAccess();
        base.IsClosing();
    }
    #endregion EVENTS

    #region PUBLIC METHODS

    /// <summary>
    /// Lets the view push the grid selection into SelectedCrystals, which starts command
    /// re-evaluation and the right-panel stream.
    /// </summary>
    public void SetSelectedEntry(IReadOnlyList<CrystalToShow>? value)
    {
        SelectedCrystals = value;
    }

    /// <summary>
    /// The database list is loaded before the search so the filter choices are ready; as async
    /// void, it relies on both callees catching their own exceptions.
    /// </summary>
    private async void LoadCrystalsFromDBToShow()
    {
        await LoadDatabasesAsync();
        await ExecuteSearchAsync();
    }

    /// <summary>
    /// Builds the filter list as "Any" followed by the non-blank names in sorted order, so ["b",
    /// "", "a"] becomes ["Any", "a", "b"]; success clears the unavailable flag so that a later
    /// outage is reported again.
    /// </summary>
    private async Task LoadDatabasesAsync()
    {
        if (dbFileCrystalsPath is null) return;
        try
        {
            var all = await _myCrystalsDBBusiness.GetDatabases();
            List<string> databases = ["Any"];
            if (all is not null)
                databases.AddRange(all.Where(d => !string.IsNullOrWhiteSpace(d)).OrderBy(d => d));
            await _uiThreadServices.RunOnUIThreadAsync(() => Searcher.SetAvailableDatabases(databases, "Any"));
            _dbUnavailableNotified = false;
        }
        catch (DbEnvironmentException ex)
        {
            NotifyDbUnavailable(ex);
        }
        catch (Exception ex)
        {
            await SendException(ex);
        }
    }

    /// <summary>
    /// Shows the unavailable warning once per outage; the flag is cleared by the next successful
    /// database load or search.
    /// </summary>
    private void NotifyDbUnavailable(DbEnvironmentException ex)
    {
        if (_dbUnavailableNotified) return;
        _dbUnavailableNotified = true;
        AddNotification(GOSMessageType.Warning, ex.UserMessage);
    }

    /// <summary>
    /// A search started while another runs returns at once; it is not queued.
    /// </summary>
    private bool _isSearching;
    private bool _dbUnavailableNotified;

    /// <summary>
    /// Sort changes and mutations call this with showLoading false, so the grid keeps its rows
    /// until the new collection is ready; rebuildQuery false reuses _lastQuery and its filtered
    /// flag.
    /// </summary>
    private async Task ExecuteSearchAsync(bool showLoading = true, bool rebuildQuery = true)
    {
        if (dbFileCrystalsPath is null || _isSearching) return;
        _isSearching = true;
        try
        {
            if (showLoading)
            {
                ChangeIsDataGridlLoading.OnNext(true);
                // The grid is emptied before counting, so the old rows are not shown while the new
                // query runs.
                await _uiThreadServices.RunOnUIThreadAsync(() => ReplaceCollection(null));
            }
            if (rebuildQuery)
            {
                _lastQuery = Searcher.BuildQuery();
                _lastQueryFiltered = Searcher.HasAnyFilter;
            }
            // Query and sort are copied into locals so that the collection is built with the
            // values read at the start, even if the user changes the sort while the count runs.
            var query = _lastQuery!;
            var sort = SelectedSortColumn;
            var descending = SortDescending;
            // The count runs on the thread pool, and the total is passed to the new collection
            // along with the business object, query and sort.
            var total = await Task.Run(() => _myCrystalsDBBusiness.SearchCountAsync(query));
            var newCol = new VirtualCrystalCollection(_myCrystalsDBBusiness, query, sort, descending,
                _uiThreadServices, _crystalServices, total);
            await _uiThreadServices.RunOnUIThreadAsync(() => ReplaceCollection(newCol));

            _dbUnavailableNotified = false;
        }
        catch (DbEnvironmentException ex)
        {
            NotifyDbUnavailable(ex);
        }
        catch (Exception ex)
        {
            await SendException(ex);
        }
        finally
        {
            _isSearching = false;
            // The loading flag is cleared only when this call set it, and the _isSearching guard
            // is released even after a failure.
            if (showLoading)
                ChangeIsDataGridlLoading.OnNext(false);
        }
    }

    /// <summary>
    /// The new collection is assigned before the old one is disposed, so Crystals never refers to a
    /// disposed collection. Example: an unfiltered search with 0 rows sets IsEmpty true, a filtered
    /// one with 0 rows sets it false, and null during loading also sets it false.
    /// </summary>
    private void ReplaceCollection(VirtualCrystalCollection? newCol)
    {
        var old = _currentCollection;
        _currentCollection = newCol;
        Crystals = newCol;
        ResultCount = newCol?.Count ?? 0;
        IsEmpty = newCol is not null && newCol.Count == 0 && !_lastQueryFiltered;
        old?.Dispose();
    }

    /// <summary>
    /// Keeps the current filters and sort and shows no loading flag, so the grid is refreshed in
    /// place after a delete or save.
    /// </summary>
    private void RequeryAfterMutation() => _ = ExecuteSearchAsync(showLoading: false, rebuildQuery: false);

    /// <summary>
    /// Completes the given crystal information from the CIF file, then saves everything queued; any
    /// failure is reported rather than thrown, as async void cannot pass it on.
    /// </summary>
    public async void AddCifToDatabase(DBCrystal crystalInfo, string cifFilePath)
    {
        try
        {
            await _libraryMyCrystalsBusiness.CompleteCrystalToAddDb(crystalInfo, cifFilePath);
            await SendDBCrystalToSave();
        }
        catch (Exception e)
        {
            await SendException(e);
        }
    }

    /// <summary>
    /// Maps the operation to a notification type: 1 for reading, add and update, 2 for warning, 3
    /// for error and 0 for anything else. Messages are always drained, but those of an Update are
    /// dropped; alerts raise type 1 to 2, so an alert during an Add shows as a warning while an
    /// error alert stays 3.
    /// </summary>
    private void DBNotifier(DBCrystalProgressArgument arg)
    {
        byte upType = 0;
        switch (arg.Operation)
        {
            case DBCrystalProgressArgument.DBOperations.Reading:
            case DBCrystalProgressArgument.DBOperations.Add:
            case DBCrystalProgressArgument.DBOperations.Update:
                upType = 1;
                break;

            case DBCrystalProgressArgument.DBOperations.Warning:
                upType = 2;
                break;

            case DBCrystalProgressArgument.DBOperations.Error:
                upType = 3;
                break;
        }
        // A null queue makes the lifted comparison false, so the loop is skipped.
        while (arg.Messages?.Count > 0)
        {
            if (arg.Operation != DBCrystalProgressArgument.DBOperations.Update)
                AddNotification(upType, arg.Messages.Dequeue());
            else
                arg.Messages.Dequeue();
        }
        while (arg.Alerts?.Count > 0)
            AddNotification((byte)(upType == 1 ? 2 : upType), arg.Alerts.Dequeue());
    }
    public void AddManually()
    {
        // The entry from the business object is cast to the view-model CrystalToShow; any other
        // type throws InvalidCastException.
        var crystal = (CrystalToShow)_myCrystalsDBBusiness.AddManually();
        // Properties are switched on before the push, because the changeSelectedCrystals stream
        // only passes values while that flag is on.
        IsPropertiesShow = true;
        changeSelectedCrystals.OnNext(new List<CrystalToShow> { crystal }.AsReadOnly());
    }

    /// <summary>
    /// One crystal gets the singular wording; any other count is written in, so 3 gives "Delete 3
    /// crystals".
    /// </summary>
    internal static (string Message, string Title) CrystalDeleteText(int count) => count == 1
        ? ("Delete 1 crystal from My crystals? It cannot be restored.", "Delete crystal")
        : ($"Delete {count} crystals from My crystals? They cannot be restored.", $"Delete {count} crystals");

    public async Task DeleteCrystals()
    {
        // The command is already disabled without a selection; this guards direct calls.
        if (SelectedCrystals is null || SelectedCrystals.Count == 0) return;
        bool? answer = null;
        try
        {
            var (Message, Title) = CrystalDeleteText(SelectedCrystals.Count);
            // "Keep" is the label of the refusing button; a dialog that fails leaves answer null,
            // which counts as no.
            answer = await NamedConfirmDialog(Message, Title, "Keep");
        }
        catch (Exception e)
        {
            await SendException(e);
        }
        if (answer != true)
            return;

        try
        {
            ChangeIsDataGridlLoading.OnNext(true);
            // IDs are collected from the current selection in order; entries not yet stored carry
            // whatever id they hold.
            int[] ids = new int[SelectedCrystals.Count];
            for (int i = 0; i < SelectedCrystals.Count; i++)
                ids[i] = SelectedCrystals[i].DBCrystalId;
            if (_myCrystalsDBBusiness is not null)
                await _myCrystalsDBBusiness.DeleteDBCrystal(ids);
        }
        finally
        {
            // The flag is cleared even if the delete throws; the exception then passes to the
            // command and the re-query is skipped.
            ChangeIsDataGridlLoading.OnNext(false);
        }
        RequeryAfterMutation();
    }

    public async Task ImportCrystals()
    {
        string[]? temp = null;
        var userExceptionMessage = "The crystals were not imported. Try again";
        try
        {
            // Offers a CIF filter and an all-files filter, starting in the last folder opened.
            temp = await OpenFilesDialog(
                [
                    new Tuple<List<string>, string>(["CIF"], "Crystallographic Information File"),
                    new Tuple<List<string>, string>(["*"], "All files")
                ],
                AppState?.LastFolderOpened, null);
        }
        catch (Exception e)
        {
            await SendException(e, null, userExceptionMessage);
        }

        // A cancelled or failed picker leaves null or no paths, and nothing is done.
        if (temp is null || temp == null || temp?.Length == 0) return;

        try
        {
            ChangeIsDataGridlLoading.OnNext(true);
            foreach (var p in temp)
            {
                try
                {
                    // The first file that fails is reported and ends the import before the save
                    // step runs; the finally block still clears the loading flag.
                    await _libraryMyCrystalsBusiness.CompleteCrystalToAddDb(p);
                }
                catch (Exception e)
                {
                    await SendException(e, null, userExceptionMessage);
                    return;
                }
            }
            try
            {
                // Saves with add-or-update semantics and then re-queries.
                await SendDBCrystalToSave();
            }
            catch (Exception e)
            {
                await SendException(e, null, userExceptionMessage);
            }
        }
        finally
        {
            ChangeIsDataGridlLoading.OnNext(false);
        }
    }

    /// <summary>
    /// Load and save a batch of CIF files. Unlike <see cref="ImportCrystals"/>, this never opens a
    /// file picker: the paths are already known.
    /// Each file is read first, with no DB write, and the whole batch is then added by a single
    /// <see cref="SendDBCrystalToSave"/> at the end.
    /// Only the crystals that are not already in My Crystals are added; the ones skipped are reported.
    /// </summary>
    public async Task ImportFromCifFilesAsync(IReadOnlyList<string> cifPaths)
    {
        // An empty batch returns without touching the loading flag.
        if (cifPaths.Count == 0) return;

        try
        {
            ChangeIsDataGridlLoading.OnNext(true);

            foreach (var path in cifPaths)
            {
                try
                {
                    await _libraryMyCrystalsBusiness.CompleteCrystalToAddDb(path);
                }
                catch { /* one bad file should not stop the batch */ }
            }

            // addOnly keeps existing entries untouched; with two skipped entries named A and B the
            // warning reads "2 crystals were already in My Crystals and were not updated: A, B".
            var outcome = await SendDBCrystalToSave(addOnly: true);
            if (outcome.Skipped > 0)
            {
                var names = string.Join(", ", outcome.SkippedNames);
                AddNotification(GOSMessageType.Warning, outcome.Skipped == 1
                    ? "1 crystal was already in My Crystals and was not updated: " + names
                    : $"{outcome.Skipped} crystals were already in My Crystals and were not updated: {names}");
            }
        }
        finally
        {
            ChangeIsDataGridlLoading.OnNext(false);
        }
    }

    /// <summary>
    /// Saves the crystals waiting to be saved (added only when <c>addOnly</c>, otherwise added or
    /// updated), reports any DB failure via SendException and re-queries the list when <c>requery</c>.
    /// </summary>
    private async Task<CrystalsSaveOutcome> SendDBCrystalToSave(bool addOnly = false, bool requery = true)
    {
        // Draining empties the business object's queue, so each queued crystal is sent once; an
        // empty queue returns Empty without re-querying.
        var tempList = _libraryMyCrystalsBusiness.DrainCrystalsToSave();
        if (tempList.Length == 0)
            return CrystalsSaveOutcome.Empty;

        var outcome = CrystalsSaveOutcome.Empty;
        var userExceptionMessage = "The crystals were not saved. Try again.";
        // A single entry goes through the per-item overloads, and a null entry is skipped; in
        // update mode the outcome stays Empty.
        if (tempList.Length == 1)
        {
            var t = tempList[0];
            if (t is not null)
            {
                try
                {
                    if (addOnly)
                        outcome = await _myCrystalsDBBusiness.AddIfNotExistsToDB(t.Item1, t.Item2, t.Item3);
                    else
                        await _myCrystalsDBBusiness.AddOrUpdateToDB(t.Item1, t.Item2, t.Item3);
                }
                catch (Exception e)
                {
                    await SendException(e, null, userExceptionMessage);
                }
            }
        }
        else if (tempList.Length > 1)
        {
            // Entries are reduced with GetOnlyDistinct keyed on the crystal, then split into three
            // arrays (crystal, path, notifier) that share one order.
            var distinct = tempList.GetOnlyDistinct(x => x.Item1).ToArray();
            var crystals = distinct.Select(x => x.Item1).ToArray();
            var paths = distinct.Select(x => x.Item2).ToArray();
            var notifiers = distinct.Select(x => x.Item3).ToArray();
            try
            {
                if (addOnly)
                    outcome = await _myCrystalsDBBusiness.AddIfNotExistsToDB(crystals, paths, notifiers);
                else
                    await _myCrystalsDBBusiness.AddOrUpdateToDB(crystals, paths, notifiers);
            }
            catch (Exception e)
            {
                await SendException(e, null, userExceptionMessage);
            }
        }
        // The re-query runs whether or not the save succeeded, since failures were already
        // reported above.
        if (requery)
            RequeryAfterMutation();
        return outcome;
    }

    /// <summary>
    /// Every selected crystal is loaded first; each that fails adds a line to one combined warning,
    /// and each that loads is appended to the text, with the first selected crystal flagged as the
    /// start.
    /// </summary>
    private async Task PelreniaText()
    {
        if (SelectedCrystals is null || SelectedCrystals.Count == 0)
            return;
        // A local copy keeps the loop on the list as it was when the command began.
        var selectedCrystalsLocal = SelectedCrystals;
        var cellSin = string.Empty;
        var errorMessage = string.Empty;
        foreach (var crystal in selectedCrystalsLocal)
        {
            var error = await VerifyAndLoadCrystalographicInf(crystal);
            if (!error.Success)
                errorMessage += error.Message is null ? string.Empty : error.Message + "\r\n";
            else
                cellSin = CrystalPelreniaTextBuilder.Append(cellSin,
                    crystal.GetDBCrystal()!, selectedCrystalsLocal.First() == crystal, pelreniaTextServices);
        }
        if (!string.IsNullOrWhiteSpace(errorMessage))
            AddNotification(GOSMessageType.Warning, errorMessage);
        try
        {
            await CopyToClipBoard(cellSin);
        }
        catch (Exception ex)
        {
            await SendException(ex, null, "The Pelrenia inscription could not be copied to the clipboard. Try again");
            return;
        }
        // With more than one crystal the wording is "Cell objects were", otherwise "Cell object
        // was".
        AddNotification(GOSMessageType.Success, $"The Pelrenia inscription for Cell object{(selectedCrystalsLocal.Count > 1 ? "s" : string.Empty)} {(selectedCrystalsLocal.Count > 1 ? "were" : "was")} copied to the clipboard");
    }

    /// <summary>
    /// Runs in four steps, load, options dialog, build and copy; a cancelled or dismissed dialog
    /// (not true) stops before any text is built.
    /// </summary>
    private async Task PelreniaTextReflections()
    {
        if (SelectedCrystals is null || SelectedCrystals.Count != 1)
            return;
        var selectedCrystalLocal = SelectedCrystals[0];
        var dbcrystal = await LoadReflectionsCrystal(selectedCrystalLocal);
        if (dbcrystal is null)
            return;

        var vm = NewReflectionsOptions(dbcrystal);

        bool? confirm = await FromViewModelDialog(vm, "Choose the options to generate the model", ["Generate", "Cancel"], null);
        if (confirm != true) return;

        // When there is no text, type and message come from the first check that failed.
        var (pelreniaText, type, message) = BuildReflectionsText(dbcrystal, vm);

        if (pelreniaText is null)
        {
            if (message is not null)
                AddNotification(type, message);
            return;
        }

        await CopyToClipBoard(pelreniaText);
        AddNotification(GOSMessageType.Success, "The Pelrenia inscription of the reflection list has been copied to the clipboard");
    }

    /// <summary>
    /// Loads the crystal of a selected entry complete and validates it has reflections
    /// (or cell, so the reflections can be computed). Notifies and returns null when not.
    /// </summary>
    private async Task<DBCrystal?> LoadReflectionsCrystal(CrystalToShow selectedCrystalLocal)
    {
        // Loads the missing parts of the crystal; a failed load is shown through
        // AddNotifierFromResult with false, and null is returned.
        var result = await VerifyAndLoadCrystalographicInf(selectedCrystalLocal);
        if (!result.Success)
        {
            AddNotifierFromResult(result, false);
            return null;
        }
        var dbcrystal = selectedCrystalLocal.GetDBCrystal();
        if (dbcrystal is null)
        {
            AddNotification(GOSMessageType.Warning, "The crystallographic information can not be recovered from database entry: " + (selectedCrystalLocal.MineralName ?? selectedCrystalLocal.ChemicalName ?? selectedCrystalLocal.ChemicalFormula ?? ""));
            return null;
        }
        // A crystal passes if it has stored reflections or enough cell information for CreateCell
        // to compute them.
        if (dbcrystal is null || (selectedCrystalLocal.Reflections.Count == 0 && !_crystalServices.HasCellInfo(dbcrystal.DBCrystallographic)))
        {
            AddNotification(GOSMessageType.Warning, "The crystallographic information does not have reflections");
            return null;
        }
        return dbcrystal;
    }

    /// <summary>
    /// Options panel for the reflection list: the atoms switch (initial atoms) only applies
    /// when the crystal has atoms; the other fields keep the view model's defaults.
    /// </summary>
    private static FlyoutReflectionsToPelreniaViewModel NewReflectionsOptions(DBCrystal dbcrystal)
    {
        var vm = new FlyoutReflectionsToPelreniaViewModel();
        // Both a null atom list and an empty one count as having no atoms.
        vm.SetHasAtoms(dbcrystal.DBCrystallographic.DBAtoms is not null && dbcrystal.DBCrystallographic.DBAtoms.Count > 0);
        return vm;
    }

    /// <summary>
    /// Builds the reflection-list Pelrenia text from a loaded crystal and the panel options.
    /// Returns the text, or a notification (type, message) explaining why there is none.
    /// </summary>
    private (string? Text, byte Type, string? Message) BuildReflectionsText(DBCrystal dbcrystal, FlyoutReflectionsToPelreniaViewModel vm)
    {
        // Invalid options return type 3 with a message; for example dMin 2 with dMax 1, or dMax
        // 1200, is rejected, while dMin 0 passes.
        var pelreniaText = string.Empty;
        if (vm.DMin > vm.DMax || vm.DMin < 0 || vm.DMax < 0 || vm.DMax > 1000)
            return (null, 3, "Invalid values for dMin and dMax. dMin must be more than zero and less than dMax. dMax must be more than dMin and less than 1000");
        if (vm.F2Threshold < 0)
            return (null, 3, "Invalid value for F2 threshold. Must be more than zero");
        if (vm.StandardIntensity < 0)
            return (null, 3, "Invalid value for standard intensity. Must be more than zero");

        var message = "Not have complete crystallographic information";

        // A crystal without crystallographic data returns type 0 with no message, so callers show
        // nothing.
        if (dbcrystal is null || dbcrystal.DBCrystallographic is null)
            return (null, 0, null);

        var phaseres = new ResultsPhase();
        // The cell is built for the dMin to dMax range; when no cell results, the returned text
        // explains why, falling back to the generic message.
        var paswResult = _crystalServices.CreateCell(dbcrystal, out Cell? cell, ref phaseres, vm.DMin, vm.DMax, true);
        if (cell is null)
            return (null, 3, paswResult ?? message);
        if (cell.Reflections.Count == 0)
            return (null, 3, message);
        // Reflections are sorted by descending D, largest spacing first; NaN is passed as the
        // intensity when F2 is used as intensity, and the HKL form is chosen when SelectedType is
        // "ReflectionHKL".
        var reflections = _crystalServices.ReflectionListToPelrenia(
            cell.Reflections.Select(x => x.Value).OrderByDescending(x => x.D).ToList(), vm.Wavelength, vm.F2Threshold,
            vm.UseF2AsIntensity ? double.NaN : vm.StandardIntensity,
            vm.SelectedType is string type && type == "ReflectionHKL");
        // The text begins with the phase line indented one tab; in HKL mode the first cell line
        // follows at level 2 with the reflections at level 3, otherwise the reflections sit at
        // level 2.
        pelreniaText += "\tPhase \"" + dbcrystal.GetCrystalName() + "\"" + "\r\n";
        if (vm.SelectedType is string t && t == "ReflectionHKL")
            pelreniaText += _pelreniaTextServices.ChangeIndentation(CifMethods.WriteCellSinFirstLine(dbcrystal.DBCrystallographic), 2) + "\r\n";
        pelreniaText += _pelreniaTextServices.ChangeIndentation(reflections, (vm.SelectedType is string t1 && t1 == "ReflectionHKL") ? 3 : 2);
        return (pelreniaText, 0, null);
    }

    /// <summary>
    /// Places a phase that carries this crystal's Pelrenia definition into the model,
    /// one phase per selected crystal.
    /// </summary>
    private async Task AddPhaseToModel()
    {
        // The host is resolved on each run, so with no host the command does nothing even if it
        // was enabled.
        var host = ModelInsertionHostAccess.Resolve(_modelInsertion);
        if (SelectedCrystals is null || SelectedCrystals.Count == 0 || host is null)
            return;
        var toInsert = SelectedCrystals;
        var phases = new List<PhaseFragment>();
        var errorMessage = string.Empty;
        // Crystals that fail to load are gathered into one warning; the others are inserted
        // together in a single request, and nothing is inserted when none load.
        foreach (var crystal in toInsert)
        {
            var error = await VerifyAndLoadCrystalographicInf(crystal);
            var dbcrystal = error.Success ? crystal.GetDBCrystal() : null;
            if (dbcrystal is null)
                errorMessage += error.Message is null ? string.Empty : error.Message + "\r\n";
            else
                phases.Add(new PhaseFragment(dbcrystal.GetCrystalName(),
                    CrystalPelreniaTextBuilder.Append(string.Empty, dbcrystal, true, pelreniaTextServices)));
        }
        if (!string.IsNullOrWhiteSpace(errorMessage))
            AddNotification(GOSMessageType.Warning, errorMessage);
        if (phases.Count > 0)
            await host.InsertAsync(ModelInsertionRequest.ForPhases(phases));
    }

    /// <summary>
    /// Places one crystal's reflection list into the model as a phase. The options are
    /// asked through the preview panel (the preview shows the list and the options change it).
    /// </summary>
    private async Task AddReflectionsToModel()
    {
        var host = ModelInsertionHostAccess.Resolve(_modelInsertion);
        if (SelectedCrystals is null || SelectedCrystals.Count != 1 || host is null)
            return;
        var dbcrystal = await LoadReflectionsCrystal(SelectedCrystals[0]);
        if (dbcrystal is null)
            return;

        // The text is first built with the default options, only to check that the crystal yields
        // a list before the preview opens.
        var vm = NewReflectionsOptions(dbcrystal);
        var (pelreniaText, type, message) = BuildReflectionsText(dbcrystal, vm);

        if (pelreniaText is null)
        {
            if (message is not null)
                AddNotification(type, message);
            return;
        }

        // Rebuilds from the options view model's current values each time it is called, so changes
        // made in the preview panel reach the inserted phase; invalid options give a null request.
        ModelInsertionRequest? BuildRequest() => BuildReflectionsText(dbcrystal, vm).Text is { } text
            ? ModelInsertionRequest.ForPhases([new PhaseFragment(
                dbcrystal.GetCrystalName(), text)])
            : null;

        // The same builder provides both the initial request and the refresh callback the preview
        // panel uses.
        await host.InsertAsync(
            BuildRequest(),
            new ModelInsertionPreviewOptions(vm,
                () => Task.FromResult(BuildRequest())));
    }

    /// <summary>
    /// Loads the whole crystal when none is cached, or only its crystallographic part when the
    /// crystal is cached without it; entries with an id of 0 or less fail without a database call.
    /// </summary>
    private async Task<BaseLibrary.GOSResult> VerifyAndLoadCrystalographicInf(CrystalToShow crystal)
    {
        string? resultError = null;
        var temp = crystal.GetDBCrystal();
        if (temp is null || temp.DBCrystallographic is null)
        {
            if (crystal.DBCrystalId <= 0)
                return new BaseLibrary.GOSResult(false, "The entry is not in database");
            var userExceptionMessage = "The crystallographic information can not be recovered from database entry: " + (crystal.MineralName ?? crystal.ChemicalName ?? crystal.ChemicalFormula ?? "");
            if (temp is null)
            {
                try
                {
                    temp = await _myCrystalsDBBusiness.GetIncludingCrystallographic(crystal.DBCrystalId);
                }
                catch (Exception e)
                {
                    // Load errors are reported here and turned into a failed result by the null
                    // check below.
                    await SendException(e, null, userExceptionMessage, false);
                }
            }
            else
            {
                try
                {
                    temp.DBCrystallographic = await _myCrystalsDBBusiness.GetCrystallographic(crystal.DBCrystalId);
                }
                catch (Exception e)
                {
                    await SendException(e, null, userExceptionMessage, false);
                }
            }
            if (temp is null || temp.DBCrystallographic is null)
                return new BaseLibrary.GOSResult(false, "The crystallographic information can not be recovered from database entry");
            // The loaded data is attached to the entry, so later calls find it cached and skip the
            // database.
            var dbcrystal = crystal.GetDBCrystal();
            if (dbcrystal is null)
                crystal.SetDBCrystal(temp);
            else
                dbcrystal.DBCrystallographic = temp.DBCrystallographic;
        }

        if (temp is null)
            resultError = "The crystallographic information can not be recovered from database entry: " + (crystal.MineralName ?? crystal.ChemicalName ?? crystal.ChemicalFormula ?? "");

        return new BaseLibrary.GOSResult(resultError is null, resultError);
    }

    /// <summary>
    /// Saves the crystal shown so far before switching; any selection other than exactly one
    /// non-null crystal closes the panel.
    /// </summary>
    private async Task ChangeRigthPanel(IReadOnlyList<CrystalToShow>? selectedCrystals)
    {
        //update information in database
        var previousCrystalShow = ReadRigthPanel();
        var previousCrystal = GetCrystalToShowFromRigthPainel(previousCrystalShow);
        if (selectedCrystals is null || selectedCrystals.Count != 1 || selectedCrystals[0] is null)
        {
            await SaveDBCrystalFromPropertiers(previousCrystal);
            WriteRigthPanel(null);
            previousCrystalShow?.IsClosing();
            // False is sent only when the flag is currently on.
            if (IsRightPainelLoading)
                ChangeIsRightPainelLoading.OnNext(false);
            return;
        }

        try
        {
            ChangeIsRightPainelLoading.OnNext(true);

            var selectedCrystalsLocal = selectedCrystals[0];

            // The same object, or the same stored id, keeps the current panel; the return still
            // passes through the finally block, which clears the loading flag.
            if (previousCrystal == selectedCrystalsLocal || (selectedCrystalsLocal.DBCrystalId > 0 && selectedCrystalsLocal.DBCrystalId == previousCrystal?.DBCrystalId))
                return;

            await SaveDBCrystalFromPropertiers(previousCrystal);

            var newId = selectedCrystalsLocal.DBCrystalId;

            DBCrystal? dbcrystal = selectedCrystalsLocal.GetDBCrystal();

            // Stored entries that are incomplete for display are loaded in full; entries with no
            // id keep the data they have, or get a new DBCrystal below.
            if (newId > 0 && !dbcrystal.IsCompleteToShow())
            {
                try
                {
                    dbcrystal = await _myCrystalsDBBusiness.GetDBCrystalComplete(selectedCrystalsLocal.DBCrystalId);
                }
                catch (Exception e)
                {
                    await SendException(e, null, "The crystallographic information can not be recovered from data base");
                    return;
                }
            }

            //show selected crystals
            if (selectedCrystals is null || selectedCrystals.Count != 1)
            {
                WriteRigthPanel(null);
                previousCrystalShow?.IsClosing();
                return;
            }
            dbcrystal ??= new DBCrystal();
            selectedCrystalsLocal.SetDBCrystal(dbcrystal);
            // The panel gets a save callback with requery false, so saving edits from the panel
            // does not rebuild the grid.
            WriteRigthPanel(new LibraryMyCrystalsPropertiesViewModel(selectedCrystalsLocal, c => SaveDBCrystalFromPropertiers(c, false))
            { Theme = this.AppState!.IsDarkTheme });

            // The old panel is closed only after the new one is installed.
            previousCrystalShow?.IsClosing();
            selectedCrystalsLocal.VerifyValidations();
        }
        finally
        {
            ChangeIsRightPainelLoading.OnNext(false);
        }
    }

    private CrystalToShow? GetCrystalToShowFromRigthPainel(ViewModelBase? rigthPanel)
    {
        if (rigthPanel is null) return null;
        // Any panel type other than the properties view model yields null.
        if (rigthPanel is not LibraryMyCrystalsPropertiesViewModel entries)
            return null;
        return entries.Crystal;
    }

    /// <summary>
    /// Saves only a changed crystal that can be saved; the work is done on a deep clone, so
    /// completing it does not touch the object bound to the panel.
    /// </summary>
    private async Task SaveDBCrystalFromPropertiers(CrystalToShow? crystalToShow, bool requery = true)
    {
        if (crystalToShow is null)
            return;

        if (!crystalToShow.IsChanged || !crystalToShow.CanSave)
            return;
        var crystal = crystalToShow.GetDBCrystal()?.DeepClone();

        //just to release the object
        var tempLibrary = ReadRigthPanel();

        if (crystal is null)
            return;

        try
        {
            // A completion error is reported, and the save is then attempted only if the crystal
            // was queued.
            await _libraryMyCrystalsBusiness.CompleteCrystalToAddDb(crystal);
        }
        catch (Exception e)
        {
            await SendException(e);
        }

        if (_libraryMyCrystalsBusiness.ContainsCrystalToSave(crystal))
        {
            try
            {
                // Computed values filled in during completion are copied back to the live crystal
                // after the save, so the panel shows them.
                await SendDBCrystalToSave(false, requery);

                //copy what was saved during complete to the DBCrystal on the panel
                if (crystalToShow.GetDBCrystal() is { } live) DBCrystalsMethods.ApplySavedComputedValues(live, crystal);
            }
            catch (Exception e)
            {
                await SendException(e);
            }
        }
    }

    private LibraryMyCrystalsPropertiesViewModel? ReadRigthPanel()
    {
        // The write lock is taken even for reading; ReaderWriterLockSlim without recursion throws
        // LockRecursionException if the same thread enters it again while holding it.
        readerWriterLockRightPanel!.EnterWriteLock();
        try
        {
            return RightPanel as LibraryMyCrystalsPropertiesViewModel;
        }
        finally
        {
            readerWriterLockRightPanel.ExitWriteLock();
        }
    }

    private void WriteRigthPanel(LibraryMyCrystalsPropertiesViewModel? value)
    {
        // RightPanel is set inside the lock, so its change notification runs while the lock is
        // held.
        readerWriterLockRightPanel!.EnterWriteLock();
        try
        {
            RightPanel = value;
        }
        finally
        {
            readerWriterLockRightPanel.ExitWriteLock();
        }
    }

    #endregion PUBLIC METHODS
}
