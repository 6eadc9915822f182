/*
 * Drives a page that searches a local COD database file, keeps that file downloaded and current,
 * and turns selected entries into CIF-based actions. SetDbFilePath passes the paths to the
 * database access and the database service. RefreshAvailability then loads the local version, the
 * entry count and the update state, and runs a first search. Each search turns the searcher's
 * filters into a CodQuery, counts the matches off the UI thread and swaps in a
 * VirtualCodCollection as Results. Events from the database service are marshalled to the UI
 * thread and copied into bindable properties, and those properties gate the commands. The CIF
 * commands share one cancellation source and the IsImporting flag through BeginCifOperation and
 * EndCifOperation, and get their CIF text through FetchSelectedCifsAsync.
 */
namespace Brivirel.ViewModels.Library
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
    using System.Reactive.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Brivirel.Business.COD;
    using Brivirel.Business.Library;
    using Brivirel.Models.Basic;
    using Brivirel.Models.COD;
    using Brivirel.Models.ToXML;
    using Brivirel.ViewModels.Base;
    using global::Pelrenia.CIF;
    using global::Pelrenia.Objects;
    using global::Pelrenia.SearchMatch;
    using global::Pelrenia.SearchMatch.Contracts;
    using ElmeVex;
    using EvroMex;
    using ReactiveUI;
    using ReactiveUI;

    /// <summary>
    /// Dialogs, clipboard copies, notifications and exception reporting go through the members
    /// reached with base., such as SaveFileDialog, CopyToClipBoard, AddNotification and
    /// SendException.
    /// </summary>
    public class LibraryCodViewModel : ViewModelPageBase
    {
        /// <summary>
        /// Direct access to the local database file: availability checks, counts and searches; it
        /// is also handed to every VirtualCodCollection this class builds.
        /// </summary>
        private readonly ICodDbAccess _codDb;
        private readonly BaseLibrary.IUIThreadServices _uiThread;
        private readonly ICodVersionChecker _versionChecker;
        private readonly IConnectivityService _connectivity;
        /// <summary>
        /// Owns the download and update state; this class mirrors its State, Remote, Progress,
        /// Status and LastError into bindable properties.
        /// </summary>
        private readonly ICodDatabaseService _codDatabase;

        /// <summary>
        /// Maps a database path to its last write time, or null; it defaults to FileDateOrNull and
        /// feeds only the installed-database text.
        /// </summary>
        private readonly Func<string, DateTime?> _fileDate;

        /// <summary>
        /// Kept so that ExecuteStartDownload can configure the service later, and so that
        /// OpenDataBaseFolderCommand knows which folder to open.
        /// </summary>
        private string? _dbFilePath;
        private string? _localVersionPath;
        /// <summary>
        /// Folder for the temporary CIF files written during import; when null, the system temp
        /// path is used.
        /// </summary>
        private string? _tempFolder;

        /// <summary>
        /// IsDownloading as seen by the previous ApplyCodDatabaseDownload call, so a change from
        /// true to false can be detected as the end of a download.
        /// </summary>
        private bool _wasDownloading;
        /// <summary>
        /// The download error already reported; it is compared by reference, so the same exception
        /// object is sent only once.
        /// </summary>
        private Exception? _reportedDownloadError;
        /// <summary>
        /// Starts empty rather than null, so every Count check works before the list first reports
        /// a selection.
        /// </summary>
        private IReadOnlyList<CodEntry> _selectedEntries = Array.Empty<CodEntry>();
        /// <summary>
        /// Stays null until SetImportTarget is called; until then, the import command returns
        /// without doing anything.
        /// </summary>
        private ICrystalCifBatchImporter? _importTarget;

        // Fonte de CIFs do COD injetada (opcional).
        private readonly ICodCifSource? _cifSource;
        /// <summary>
        /// Optional; every use passes it through ModelInsertionHostAccess.Resolve instead of
        /// reading it directly.
        /// </summary>
        private readonly IModelInsertionHost? _modelInsertion;
        // Fonte propria, criada sob demanda quando nenhuma outra esta disponivel.
        private CodCifSource? _ownedCifSource;
        /// <summary>
        /// Source for the CIF operation now running; CancelCifOperationCommand and IsClosing cancel
        /// it, and EndCifOperation clears it.
        /// </summary>
        private CancellationTokenSource? _cifCts;

        /// <summary>
        /// The collection shown now, held apart from Results so ReplaceCollection can dispose it
        /// after the swap.
        /// </summary>
        private VirtualCodCollection? _currentCollection;

        private readonly ReactiveCommand<Unit, Unit> _startUpdateCommand;

        /// <summary>
        /// Holds the search filters; its HasAnyFilter gates SearchCommand, and its SearchRequested
        /// event triggers a search.
        /// </summary>
        public CrystallographicSearcherViewModel Searcher { get; }

        // ── ReactiveUI commands ─────────────────────────────────────

        public ReactiveCommand<Unit, Unit> SearchCommand { get; }
        public ReactiveCommand<Unit, Unit> ClearCommand { get; }
        public ReactiveCommand<Unit, Unit> DownloadDbCommand { get; }
        public ReactiveCommand<Unit, Unit> UpdateCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelDownloadCommand { get; }
        public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
        public ReactiveCommand<Unit, Unit> ImportToCrystalsCommand { get; }
        public ReactiveCommand<Unit, Unit> CopyPelreniaTextCommand { get; }
        public ReactiveCommand<Unit, Unit> AddPhaseToModelCommand { get; }
        /// <summary>
        /// Tooltip text produced by the subscription built in the constructor; it explains why
        /// adding phases is blocked, or what it will do.
        /// </summary>
        public string AddPhaseToModelTip
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        } = string.Empty;
        public ReactiveCommand<Unit, Unit> DownloadCifCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelCifOperationCommand { get; }
        public ReactiveCommand<Unit, Unit> OpenDataBaseFolderCommand { get; }
        // ── ReactiveUI properties ───────────────────────────────────

        public bool IsDatabaseAvailable
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }

        public bool IsDownloading
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }

        public double DownloadProgress
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }

        public string DownloadStatus
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        } = string.Empty;

        public bool IsSearching
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }

        /// <summary>
        /// Number of rows in the whole database, filled by LoadEntryCountAsync; ResultCount holds
        /// the number of matches for the current query.
        /// </summary>
        public long TotalEntries
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }

        /// <summary>
        /// True for either a correction or an incremental update; it gates both update commands.
        /// </summary>
        public bool IsUpdateAvailable
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }

        /// <summary>
        /// True only while CheckForUpdateAsync awaits the service's refresh; the status text shows
        /// this state.
        /// </summary>
        public bool IsCheckingVersion
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }

        /// <summary>Summary of the remote version offered.</summary>
        private string UpdateInfo
        {
            get; set => this.RaiseAndSetIfChanged(ref field, value);
        } = string.Empty;

        public bool IsIncrementalAvailable
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }

        public bool IsCorrectionAvailable
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }

        public bool IsOffline
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }

        public string UpdateNotes
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        } = string.Empty;

        public string LocalDatabaseVersion
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        } = string.Empty;

        public string InstalledDatabaseText
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        } = string.Empty;

        public string UpdateStateText
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        } = string.Empty;

        public int SelectedCount
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }

        /// <summary>
        /// True from BeginCifOperation to EndCifOperation; it disables the CIF commands and enables
        /// CancelCifOperationCommand.
        /// </summary>
        public bool IsImporting
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }

        public string ImportStatus
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        } = string.Empty;

        /// <summary>
        /// Defaults to true, so without a connectivity service the online checks on the CIF
        /// commands never block.
        /// </summary>
        public bool IsInternetAvailable
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        } = true;

        public VirtualCodCollection? Results
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }

        /// <summary>
        /// Count of the current collection, or 0 when no collection is shown.
        /// </summary>
        public long ResultCount
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }

        public CodEntry? SelectedEntry
        {
            get => field;
            set => this.RaiseAndSetIfChanged(ref field, value);
        }

        // The single selected row with all the fields (so that the
        // database details shown in the search mode can be copied).
        public CodEntry? DetailEntry
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }

        // Detail card for the selected entry (type COD). Built when a
        // single entry is selected.
        public CrystalInfoCardViewModel? DetailCard
        {
            get => field;
            private set => this.RaiseAndSetIfChanged(ref field, value);
        }

        // ── Constructor ───────────────────────────────────────────

        public LibraryCodViewModel(
            ICodDbAccess codDb,
            BaseLibrary.IUIThreadServices uiThread,
            ICodVersionChecker versionChecker,
            IConnectivityService? connectivity = null,
            IDialogService? dialog = null,
            ICodDatabaseService? codDatabase = null,
            Func<string, DateTime?>? fileDate = null,
            ICopyTextClipboard? textClipboard = null,
            ICodCifSource? cifSource = null,
            IModelInsertionHost? modelInsertion = null)
            : base(dialog: dialog, textClipboard: textClipboard)
        {
            _cifSource = cifSource;
            _modelInsertion = modelInsertion;
            // Only codDb, uiThread and versionChecker are required; each optional dependency has a
            // fallback or is checked for null where it is used.
            _codDb = codDb ?? throw new ArgumentNullException(nameof(codDb));
            _fileDate = fileDate ?? FileDateOrNull;
            _uiThread = uiThread ?? throw new ArgumentNullException(nameof(uiThread));
            _versionChecker = versionChecker ?? throw new ArgumentNullException(nameof(versionChecker));
            _connectivity = connectivity;

            // Resolution order: the injected service first, then the one the container yields,
            // then a new CodDatabaseService built on this database access, this version checker
            // and an HTTP source.
            _codDatabase = codDatabase
                ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<ICodDatabaseService>()
                ?? new CodDatabaseService(
                    _codDb,
                    _versionChecker,
                    new HttpCodDatabaseSource());

            Searcher = new CrystallographicSearcherViewModel();

            // Without a connectivity service, no handler is attached and IsInternetAvailable keeps
            // its initial value.
            if (_connectivity != null)
            {
                IsInternetAvailable = _connectivity.IsConnected;
                _connectivity.ConnectivityChanged += OnConnectivityChanged;
            }

            // Search is allowed only when a database is present, no search is running and at least
            // one filter is set; with no filters, the command stays disabled.
            IObservable<bool> searchCanExecute = this
                .WhenAnyValue(
                    x => x.IsDatabaseAvailable,
                    x => x.IsSearching,
                    x => x.Searcher.HasAnyFilter,
                    (avail, searching, hasFilter) => avail && !searching && hasFilter);

            SearchCommand = TrackCommand(
                ReactiveCommand.CreateFromTask(ExecuteSearchAsync, searchCanExecute));

            // ClearCommand is the one command here that is not passed through TrackCommand.
            ClearCommand = ReactiveCommand.Create(ExecuteClear);

            // When the searcher requests a search, it runs if allowed (that is,
            // if there is a database and a filter) — without a confirmation dialog.
            Searcher.SearchRequested += () => SearchCommand.ExecuteIfPossible();

            // A fresh download is offered only while no database is available and none is
            // downloading; once a database exists, new data arrives through the update commands.
            IObservable<bool> downloadCanExecute = this
                .WhenAnyValue(
                    x => x.IsDownloading,
                    x => x.IsDatabaseAvailable,
                    (downloading, avail) => !downloading && !avail);

            IObservable<bool> updateCanExecute = this
                .WhenAnyValue(
                    x => x.IsDownloading,
                    x => x.IsUpdateAvailable,
                    (downloading, update) => !downloading && update);

            // Starts the download at once with no confirmation; UpdateCommand asks first through
            // ExecuteConfirmedUpdateAsync.
            DownloadDbCommand = TrackCommand(
                ReactiveCommand.Create(ExecuteStartDownload, downloadCanExecute));

            _startUpdateCommand = TrackCommand(
                ReactiveCommand.Create(ExecuteStartDownload, updateCanExecute));

            UpdateCommand = TrackCommand(
                ReactiveCommand.CreateFromTask(ExecuteConfirmedUpdateAsync, updateCanExecute));

            // Enabled only while IsDownloading is true; it delegates the cancellation to the
            // service.
            CancelDownloadCommand = TrackCommand(
                ReactiveCommand.Create(
                    () => _codDatabase.CancelDownload(),
                    this.WhenAnyValue(x => x.IsDownloading)));

            // Has no effect on an unconfigured service, because CheckForUpdateAsync returns before
            // touching any flag.
            RefreshCommand = TrackCommand(
                ReactiveCommand.CreateFromTask(CheckForUpdateAsync));

            // Subscribes first and then applies the current state once, so the properties match
            // the service before any event arrives; IsClosing removes both handlers.
            _codDatabase.StateChanged += OnCodDatabaseStateChanged;
            _codDatabase.DownloadChanged += OnCodDatabaseDownloadChanged;
            ApplyCodDatabaseState();
            ApplyCodDatabaseDownload();

            // WhenAnyValue emits the current values on subscribe, so the texts are computed right
            // away and again on every change of the four inputs.
            this.WhenAnyValue(
                    x => x.LocalDatabaseVersion,
                    x => x.TotalEntries,
                    x => x.IsDatabaseAvailable,
                    x => x.IsCheckingVersion)
                .Subscribe(_ => UpdateDatabaseTexts());

            // Botao de copiar Pelrenia: exige selecao online. O comando em si baixa o CIF, o
            // constroi em memoria e copia para a area de transferencia.
            IObservable<bool> importCanExecute = this
                .WhenAnyValue(
                    x => x.SelectedCount,
                    x => x.IsImporting,
                    x => x.IsDatabaseAvailable,
                    x => x.IsInternetAvailable,
                    (count, importing, avail, online) => count > 0 && !importing && avail && online);

            // The import, copy, add-phase and download-CIF commands share one gate: at least one
            // entry selected, no CIF operation running, a database available and the connection
            // online.
            ImportToCrystalsCommand = TrackCommand(
                ReactiveCommand.CreateFromTask(ExecuteImportToCrystalsAsync, importCanExecute));

            CopyPelreniaTextCommand = TrackCommand(
                ReactiveCommand.CreateFromTask(ExecuteCopyPelreniaTextAsync, importCanExecute));

            // Adiciona as fases das entradas selecionadas ao modelo (baixa os CIFs em
            // memoria, nao importa). Exige selecao online e um alvo de insercao disponivel.
            IObservable<bool> insertionAvailable = ModelInsertionHostAccess.CanInsert(
                () => ModelInsertionHostAccess.Resolve(_modelInsertion));

            // Adding phases also needs an insertion host to be available, so the import gate is
            // combined with that signal.
            AddPhaseToModelCommand = TrackCommand(
                ReactiveCommand.CreateFromTask(
                    ExecuteAddPhaseToModelAsync,
                    importCanExecute
                        .CombineLatest(insertionAvailable, (import, insert) => import && insert)));

            // Tip priority: a blocked reason from the host wins, then "select entries", then "go
            // online", then the count message. For example, 3 entries selected while online and
            // unblocked gives the text with "(3)". The subscription is disposed through
            // RUIDisposables.
            RUIDisposables.Add(
                ModelInsertionHostAccess.BlockedReason(
                        () => ModelInsertionHostAccess.Resolve(_modelInsertion))
                    .CombineLatest(
                        this.WhenAnyValue(x => x.SelectedCount),
                        this.WhenAnyValue(x => x.IsInternetAvailable),
                        (reason, count, online) =>
                            reason
                            ?? (count == 0
                                ? "Select COD entries to add their phases to the model."
                                : !online
                                    ? "Connect to the internet to download the CIF files from the COD server."
                                    : $"Add the phases of the ({count}) selected entries to the model (downloads the CIF files from the COD server, does not import)"))
                    .Subscribe(tip => AddPhaseToModelTip = tip));

            // Baixar o CIF das entradas selecionadas (online) e salva-los em disco, sem
            // importar. Mesmo criterio de "pode executar" do botao de importar.
            DownloadCifCommand = TrackCommand(
                ReactiveCommand.CreateFromTask(ExecuteDownloadCifAsync, importCanExecute));

            // Cancela a operacao de CIF em andamento (copiar/adicionar/baixar/importar).
            CancelCifOperationCommand = TrackCommand(
                ReactiveCommand.Create(() => _cifCts?.Cancel(), this.WhenAnyValue(x => x.IsImporting)));

            // Always enabled; ExecuteOpenDataBaseFolder checks the path itself.
            OpenDataBaseFolderCommand = TrackCommand(
                ReactiveCommand.Create(ExecuteOpenDataBaseFolder));
        }

        // ── Connectivity ──────────────────────────────────────────

        private void OnConnectivityChanged(object? sender, EventArgs e)
        {
            // The connectivity event may come on any thread, so the property is set on the UI
            // thread. The ! is sound because this handler is attached only when _connectivity is
            // not null.
            _uiThread.RunOnUIThread(() => IsInternetAvailable = _connectivity!.IsConnected);
        }

        private void OnCodDatabaseStateChanged(object? sender, EventArgs e)
        {
            // Service events are likewise marshalled to the UI thread before any bound property
            // changes.
            _uiThread.RunOnUIThread(ApplyCodDatabaseState);
        }

        private void OnCodDatabaseDownloadChanged(object? sender, EventArgs e)
        {
            _uiThread.RunOnUIThread(ApplyCodDatabaseDownload);
        }

        /// <summary>
        /// Maps the service's single state value onto separate flags; only one of correction,
        /// incremental and offline can be true at a time.
        /// </summary>
        private void ApplyCodDatabaseState()
        {
            CodDatabaseState databaseState = _codDatabase.State;
            IsCorrectionAvailable = databaseState == CodDatabaseState.CorrectionAvailable;
            IsIncrementalAvailable = databaseState == CodDatabaseState.IncrementalAvailable;
            IsUpdateAvailable = IsCorrectionAvailable || IsIncrementalAvailable;
            IsOffline = databaseState == CodDatabaseState.Offline;
            UpdateNotes = _codDatabase.UpdateNotes;
            CodVersion? remote = _codDatabase.Remote;
            // Uses the current culture for N0, so 512345 entries reads as 512,345 in an English
            // culture.
            UpdateInfo = remote != null
                ? $"Version {remote.Version}: {remote.Entries:N0} entries available"
                : string.Empty;
            // Refreshed here because the status text depends on State and Remote, which are not
            // among the properties watched in the constructor.
            UpdateDatabaseTexts();

            // Reavalia a disponibilidade quando a tela ainda indica um banco que deixou
            // de estar disponivel.
            if (IsDatabaseAvailable && !_codDb.IsDatabaseAvailable())
                RefreshAvailability();
        }

        // Banco corrompido: descarta; demais falhas: reporta ao usuario.
        private void ReportDatabaseFailure(Exception ex)
        {
            // A corrupt database is discarded by the service without being awaited, and no error
            // is shown; any other failure is reported to the user.
            if (CodDbCorruption.IsCorrupt(ex))
            {
                _ = _codDatabase.DiscardCorruptDatabaseAsync();
                return;
            }
            _ = SendExceptionAsync(ex);
        }

        /// <summary>
        /// Progress and status are always copied, but the rest of the method runs only on the call
        /// where a download has just ended.
        /// </summary>
        private void ApplyCodDatabaseDownload()
        {
            IsDownloading = _codDatabase.IsDownloading;
            DownloadProgress = _codDatabase.Progress;
            DownloadStatus = _codDatabase.Status;
            // Example: the previous call saw true and this one sees false, so finished is true;
            // while the download is still running, or when none is running, the method returns
            // after the copy.
            bool finished = _wasDownloading && !IsDownloading;
            _wasDownloading = IsDownloading;
            if (!finished)
                return;

            // Reporta o erro do download uma unica vez (a nova tentativa reinicia
            // reportando novamente).
            if (_codDatabase.LastError is { } downloadError
                && !ReferenceEquals(downloadError, _reportedDownloadError))
            {
                // Recorded before sending, so a later event that carries the same error object
                // does not report it again.
                _reportedDownloadError = downloadError;
                _ = SendExceptionAsync(downloadError);
            }
            // Availability is rechecked only at full progress; a failed or cancelled download
            // below 100 leaves the displayed state unchanged.
            if (_codDatabase.Progress >= 100)
                RefreshAvailability();
        }

        /// <summary>
        /// Builds the confirmation text from the current state; a dialog result other than true,
        /// such as a dismissal, starts nothing.
        /// </summary>
        private async Task ExecuteConfirmedUpdateAsync()
        {
            string text = UpdateConfirmationText(
                IsCorrectionAvailable,
                UpdateNotes,
                _codDatabase.Remote);

            if (await NamedConfirmDialog(text, "Update", "Not now") == true)
                ExecuteStartDownload();
        }

        /// <summary>
        /// Public and static, so the text can be built without a view model.
        /// </summary>
        public static string UpdateConfirmationText(
            bool correction,
            string notes,
            CodVersion? remote)
        {
            const string lineBreak = "\r\n\r\n";
            // The title depends only on the correction flag; an incremental update gets the
            // generic title.
            string title = correction
                ? "An important correction to the COD database is available."
                : "A new version of the COD database is available.";

            // Invariant culture keeps the grouping fixed: 500000 entries always reads as "500,000
            // entries." whatever the user's culture.
            string versionText = remote != null && !string.IsNullOrWhiteSpace(remote.Version)
                ? string.Create(CultureInfo.InvariantCulture, $" Version {remote.Version}: {remote.Entries:N0} entries.")
                : string.Empty;

            // Notes appear only for corrections; for incremental updates they are dropped even
            // when present.
            string notesText = correction && !string.IsNullOrWhiteSpace(notes)
                ? lineBreak + notes.Trim()
                : string.Empty;

            // Bytes are converted to MiB and rounded by F0. For example, 157286400 / 1048576 = 150
            // gives " (about 150 MB)"; a size of 0 or less shows no size at all.
            string sizeText = remote != null && remote.SizeBytes > 0
                ? string.Create(CultureInfo.InvariantCulture, $" (about {remote.SizeBytes / (1024D * 1024D):F0} MB)")
                : string.Empty;

            // Example: a new version with 500000 entries and 157286400 bytes gives "A new version
            // of the COD database is available. Version V: 500,000 entries.", a blank line, then
            // "Download it now (about 150 MB)?".
            return title
                + versionText
                + notesText
                + lineBreak
                + "Download it now"
                + sizeText
                + "?";
        }

        /// <summary>
        /// Shared by the download and update paths; the paths are given to the service only if it
        /// is not yet configured and both are known, and otherwise the service starts with its
        /// existing settings.
        /// </summary>
        private void ExecuteStartDownload()
        {
            if (!_codDatabase.IsConfigured && _dbFilePath != null && _localVersionPath != null)
                _codDatabase.SetPaths(_dbFilePath, _localVersionPath);
            _codDatabase.StartDownload();
        }

        // ── Lifecycle ─────────────────────────────────────────────

        public override void IsClosing()
        {
            // Detaches both event sources, so a service that outlives the page no longer calls
            // into it.
            if (_connectivity != null)
                _connectivity.ConnectivityChanged -= OnConnectivityChanged;
            if (_codDatabase != null)
            {
                _codDatabase.StateChanged -= OnCodDatabaseStateChanged;
                _codDatabase.DownloadChanged -= OnCodDatabaseDownloadChanged;
            }
            // Cancela a operacao de CIF em andamento e libera a fonte propria.
            _cifCts?.Cancel();
            // Only the source this class created is disposed; an injected source or one from the
            // container is left as it is.
            _ownedCifSource?.Dispose();
            // Cleared so that a later ResolveCifSource builds a new source instead of reusing a
            // disposed one.
            _ownedCifSource = null;
            base.IsClosing();
        }

        // ── Public API ────────────────────────────────────────────

        /// <summary>
        /// Registra o caminho do banco de dados COD e atualiza a disponibilidade.
        /// </summary>
        public void SetDbFilePath(string dbFilePath, string? localVersionPath = null, string? tempFolder = null)
        {
            _dbFilePath = dbFilePath;
            _localVersionPath = localVersionPath;
            _tempFolder = tempFolder;
            // The database access gets the path even without a version path, so searches can work
            // before the service is configured.
            _codDb.SetDbFilePath(dbFilePath);
            // Without a version path the service stays unconfigured here, and
            // ExecuteStartDownload's own check needs that path too.
            if (localVersionPath != null)
                _codDatabase.SetPaths(dbFilePath, localVersionPath);
            RefreshAvailability();
        }

        /// <summary>
        /// Define o destino da importacao para My Crystals.
        /// </summary>
        public void SetImportTarget(ICrystalCifBatchImporter target)
            => _importTarget = target;

        /// <summary>Recebe as entradas selecionadas na lista.</summary>
        public void SetSelectedEntries(IReadOnlyList<CodEntry> entries)
        {
            // Stores the caller's list as given; the CIF commands copy it when they start, so
            // later selection changes do not alter a running operation.
            _selectedEntries = entries;
            SelectedCount = entries.Count;
            // Details exist only for exactly one selected entry; 0 or 2 entries clear both the
            // entry and the card.
            DetailEntry = entries.Count == 1 ? entries[0] : null;
            DetailCard = DetailEntry == null ? null : CrystalInfoCardViewModel.FromCod(DetailEntry);
        }

        // ── Database availability ─────────────────────────────────

        private void RefreshAvailability()
        {
            // When a database is available, version, count, update check and a first search all
            // start without being awaited. When it is not, results are cleared and the update
            // check still runs, so a download can be offered.
            IsDatabaseAvailable = _codDb.IsDatabaseAvailable();

            if (IsDatabaseAvailable)
            {
                LoadLocalVersionInfo();
                _ = LoadEntryCountAsync();
                _ = CheckForUpdateAsync();
                // Skipped when a search is already running, because ExecuteSearchAsync would
                // return at once anyway.
                if (!IsSearching)
                    _ = ExecuteSearchAsync(CancellationToken.None);
            }
            else
            {
                LocalDatabaseVersion = string.Empty;
                ReplaceCollection(null);
                _ = CheckForUpdateAsync();
            }

            UpdateDatabaseTexts();
        }

        private void LoadLocalVersionInfo()
        {
            // With no version path, the local version stays unknown and LocalDatabaseVersion
            // becomes empty.
            CodVersion? local = _localVersionPath != null
                ? _versionChecker.GetLocalVersion(_localVersionPath)
                : null;
            LocalDatabaseVersion = string.IsNullOrWhiteSpace(local?.Version)
                ? string.Empty
                : local.Version;
        }

        private void UpdateDatabaseTexts()
        {
            if (_codDatabase == null)
                return;
            // The file date is looked up only when a database path is known.
            DateTime? fileDate = _dbFilePath == null ? null : _fileDate(_dbFilePath);
            InstalledDatabaseText = IsDatabaseAvailable
                ? CodDatabaseInfoText.Installed(LocalDatabaseVersion, TotalEntries, fileDate)
                : string.Empty;
            // The status text is told whether a local version is known, so that an installed
            // database with no version record can be told apart.
            UpdateStateText = CodDatabaseInfoText.Status(
                _codDatabase.State,
                _codDatabase.Remote,
                !string.IsNullOrWhiteSpace(LocalDatabaseVersion),
                IsCheckingVersion);
        }

        /// <summary>
        /// Returns null for a missing file or for I/O and permission errors; any other exception
        /// reaches the caller.
        /// </summary>
        private static DateTime? FileDateOrNull(string path)
        {
            try
            {
                return File.Exists(path) ? File.GetLastWriteTime(path) : null;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        private async Task LoadEntryCountAsync()
        {
            try
            {
                // Counts on the thread pool; a failure goes through ReportDatabaseFailure, so a
                // corrupt file is discarded instead of being reported.
                TotalEntries = await Task.Run(() => _codDb.CountAsync());
            }
            catch (Exception ex)
            {
                ReportDatabaseFailure(ex);
            }
        }

        private async Task CheckForUpdateAsync()
        {
            // An unconfigured service returns before IsCheckingVersion is set, so the checking
            // state never shows.
            if (!_codDatabase.IsConfigured)
                return;

            // Set before the await and cleared in finally, so the flag drops even when the refresh
            // throws.
            IsCheckingVersion = true;

            try
            {
                await _codDatabase.RefreshAsync();
            }
            catch (Exception ex)
            {
                _ = SendExceptionAsync(ex);
            }
            finally
            {
                IsCheckingVersion = false;
            }
        }

        // ── Search ────────────────────────────────────────────────

        private async Task ExecuteSearchAsync(CancellationToken ct)
        {
            // Guards against re-entry, since RefreshAvailability and ExecuteClear call this
            // directly and bypass the command's can-execute check.
            if (IsSearching) return;
            IsSearching = true;

            try
            {
                long count;
                try
                {
                    // The old results are cleared and disposed before the new query runs, so the
                    // list stays empty while the count is computed.
                    await _uiThread.RunOnUIThreadAsync(() => ReplaceCollection(null));

                    CodQuery query = BuildQuery();

                    // The count runs on the thread pool with the token; on cancellation the catch
                    // below stays silent and the list stays empty.
                    count = await Task.Run(() => _codDb.SearchCountAsync(query, ct), ct);

                    // The collection receives the query and the total count, and gets its rows
                    // from the same database access.
                    VirtualCodCollection newCol = new VirtualCodCollection(_codDb, query, _uiThread, count);
                    await _uiThread.RunOnUIThreadAsync(() => ReplaceCollection(newCol));
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    // After a failure, the results are cleared and availability is checked again,
                    // so a database that has disappeared disables search.
                    ReportDatabaseFailure(ex);
                    await _uiThread.RunOnUIThreadAsync(() =>
                    {
                        ReplaceCollection(null);
                        IsDatabaseAvailable = _codDb.IsDatabaseAvailable();
                    });
                }
            }
            finally
            {
                IsSearching = false;
            }
        }

        // Swaps `Results` and disposes of the previous collection.
        private void ReplaceCollection(VirtualCodCollection? newCol)
        {
            // The old collection is disposed only at the end, after Results and the selection have
            // moved away from it.
            VirtualCodCollection? old = _currentCollection;
            _currentCollection = newCol;
            Results = newCol;
            // A null collection gives a count of 0, as after a clear or a failed search.
            ResultCount = newCol?.Count ?? 0;
            SelectedEntry = null;

            // The selection no longer exists: clear the detail entry and card.
            DetailEntry = null;
            DetailCard = null;
            old?.Dispose();
        }

        private void ExecuteClear()
        {
            // Clearing the filters makes HasAnyFilter false, but this direct call still lists the
            // database without filters.
            Searcher.Clear();
            // Repopula a lista sem os filtros anteriores.
            if (IsDatabaseAvailable && !IsSearching)
                _ = ExecuteSearchAsync(CancellationToken.None);
        }

        // ── Import ────────────────────────────────────────────────

        // Fonte de CIFs: a injetada, a registrada no container ou uma propria criada sob demanda.
        private ICodCifSource ResolveCifSource()
        {
            // Resolution order: injected source, then the one the container yields, then an owned
            // source.
            return _cifSource
                ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<ICodCifSource>()
                ?? (_ownedCifSource ??= new CodCifSource(() => string.Empty));
        }

        /// <summary>
        /// When set, each fetch builds its own CodCifSource on a new client and disposes it
        /// afterwards, and a CIF that fails to parse is not invalidated.
        /// </summary>
        internal Func<HttpClient>? HttpClientFactory { get; }

        // Baixa o CIF de cada entrada para a pasta temporaria e importa em lote para My Crystals.
        private async Task ExecuteImportToCrystalsAsync(CancellationToken ct)
        {
            // Returns before BeginCifOperation, so a missing target or an empty selection leaves
            // IsImporting and the status unchanged.
            if (_importTarget == null || _selectedEntries.Count == 0) return;

            string folder = _tempFolder ?? Path.GetTempPath();
            // The linked source stops the operation on either the command's own cancellation or
            // CancelCifOperationCommand.
            CancellationTokenSource cts = BeginCifOperation(ct);
            var downloadedFiles = new List<string>();

            try
            {
                // All CIFs are fetched before anything is written, so one failed download means no
                // file is written; each file is named cod_<File>.cif in the temp folder.
                foreach ((CodEntry codEntry, string cifText) in await FetchSelectedCifsAsync(cts.Token))
                {
                    string filePath = Path.Combine(folder, $"cod_{codEntry.File}.cif");
                    await File.WriteAllTextAsync(filePath, cifText, System.Text.Encoding.UTF8, cts.Token);
                    downloadedFiles.Add(filePath);
                }

                ImportStatus = $"Importing {UiText.Count(downloadedFiles.Count, "crystal")} to My Crystals...";
                // The import gets the whole list but no token, so a cancellation after this point
                // does not stop it.
                await _importTarget.ImportFromCifFilesAsync(downloadedFiles);
                ImportStatus = $"{UiText.Count(downloadedFiles.Count, "crystal")} imported.";
            }
            catch (OperationCanceledException)
            {
                ImportStatus = "Import cancelled.";
            }
            catch (CodCifDownloadFailedException ex)
            {
                ImportStatus = ex.Message;
            }
            catch (Exception ex) when (IsTransientNetworkError(ex))
            {
                // A transient network failure gets the server-unreachable status and is not
                // reported as an exception.
                ImportStatus = CifServerUnreachableStatus(ex);
            }
            catch (Exception ex)
            {
                ImportStatus = $"Error: {ex.Message}";
                _ = SendExceptionAsync(ex);
            }
            finally
            {
                // The temporary files are deleted on every outcome; each deletion error is
                // swallowed, so one locked file does not keep the others.
                foreach (string file in downloadedFiles)
                    try { File.Delete(file); } catch { }
                EndCifOperation(cts);
            }
        }

        private async Task ExecuteCopyPelreniaTextAsync(CancellationToken ct)
        {
            if (_selectedEntries.Count == 0) return;

            CancellationTokenSource cts = BeginCifOperation(ct);
            try
            {
                // A null result means one CIF could not be read; the status and notification are
                // already set by the fetch.
                List<DBCrystal>? crystals = await FetchSelectedCrystalsAsync(cts.Token);
                if (crystals == null)
                    return; // falha ja reportada pelo fetch

                // Checked once more after the downloads, so a late cancellation stops the build
                // before the clipboard is touched.
                cts.Token.ThrowIfCancellationRequested();
                // One inscription is built for all the crystals in selection order.
                string inscription = CrystalPelreniaTextBuilder.Build(crystals, pelreniaTextServices);
                await base.CopyToClipBoard(inscription);

                ImportStatus = "Pelrenia inscription copied to the clipboard.";

                const Byte notificationType = 1;
                // Singular and plural follow the count: one crystal gives "Cell object ... was",
                // more give "Cell objects ... were".
                base.AddNotification(
                    notificationType,
                    $"The Pelrenia inscription for Cell object{((crystals.Count > 1) ? "s" : string.Empty)} {((crystals.Count > 1) ? "were" : "was")} copied to the clipboard");
            }
            catch (OperationCanceledException)
            {
                ImportStatus = "Download cancelled.";
            }
            catch (CodCifDownloadFailedException ex)
            {
                ImportStatus = ex.Message;
            }
            catch (Exception ex)
            {
                ImportStatus = $"Error: {ex.Message}";
                _ = SendExceptionAsync(ex);
            }
            finally
            {
                EndCifOperation(cts);
            }
        }

        private async Task ExecuteAddPhaseToModelAsync(CancellationToken ct)
        {
            // The host is resolved when the command runs, because it may have changed since the
            // can-execute signal was computed.
            IModelInsertionHost? host = ModelInsertionHostAccess.Resolve(_modelInsertion);
            if (_selectedEntries.Count == 0 || host == null) return;

            // Declared outside the try so the insertion runs after EndCifOperation; IsImporting is
            // already false while the host inserts.
            List<PhaseFragment>? phases = null;
            CancellationTokenSource cts = BeginCifOperation(ct);
            try
            {
                List<DBCrystal>? crystals = await FetchSelectedCrystalsAsync(cts.Token);
                if (crystals == null)
                    return; // falha ja reportada pelo fetch

                cts.Token.ThrowIfCancellationRequested();
                // Each crystal becomes its own fragment: its name plus a Pelrenia text built from
                // an empty string and marked as the first of its selection.
                phases = [.. crystals.Select(c => new PhaseFragment(
                    CifMethods.GetCrystalName(c),
                    CrystalPelreniaTextBuilder.Append(string.Empty, c, isFirstOfSelection: true, pelreniaTextServices)))];
                // The download status is cleared, so the text stays empty unless the insertion
                // succeeds.
                ImportStatus = string.Empty;
            }
            catch (OperationCanceledException)
            {
                ImportStatus = "Download cancelled.";
            }
            catch (CodCifDownloadFailedException ex)
            {
                ImportStatus = ex.Message;
            }
            catch (Exception ex)
            {
                ImportStatus = $"Error: {ex.Message}";
                _ = SendExceptionAsync(ex);
            }
            finally
            {
                EndCifOperation(cts);
            }

            // Inserts only when at least one phase was built; if the host returns false, the
            // status stays empty.
            if (phases is { Count: > 0 })
            {
                bool inserted = await host.InsertAsync(ModelInsertionRequest.ForPhases(phases));
                if (inserted)
                    ImportStatus = "Added to the model.";
            }
        }

        // Baixa e le o CIF de cada entrada selecionada em memoria, sem importar.
        // Retorna null se algum CIF nao puder ser lido.
        private async Task<List<DBCrystal>?> FetchSelectedCrystalsAsync(CancellationToken ct)
        {
            var cifs = await FetchSelectedCifsAsync(ct);
            // Sized for one crystal per fetched CIF.
            var crystals = new List<DBCrystal>(cifs.Count);

            foreach ((CodEntry codEntry, string cifText) in cifs)
            {
                var tempCrystals = new List<DBCrystal>();
                // Each CIF is parsed into its own list, so an empty result can be told apart from
                // the crystals of the other entries.
                List<string>? errors = CifMethods.GetCrystalInfoFromCIF(cifText, tempCrystals);
                // Any parse error, or no crystal at all, fails the whole batch. For example, null
                // errors with one crystal pass, but an empty error list with no crystals fails.
                if ((errors?.Count > 0) || (tempCrystals.Count == 0))
                {
                    // The message lists each parse error on its own line, prefixed with " * ".
                    string notificationMessage = $"Could not read the CIF of COD {codEntry.File}:\r\n"
                        + string.Join("\r\n", (errors ?? []).Select(e => $" * {e}"));
                    const Byte notificationType = 2;
                    base.AddNotification(notificationType, notificationMessage);
                    ImportStatus = $"Could not read the CIF of COD {codEntry.File}.";

                    // When the shared source is in use, the entry is invalidated in it so the next
                    // fetch does not reuse this text.
                    if (HttpClientFactory == null)
                        ResolveCifSource().Invalidate(codEntry.File);
                    return null;
                }

                // Only the first crystal of each CIF is kept; a file that yields three crystals
                // still adds one.
                crystals.Add(tempCrystals[0]);
            }

            return crystals;
        }

        // Baixa o CIF de cada entrada selecionada pela fonte de CIFs (ou por uma fonte
        // temporaria sobre o HttpClientFactory, quando definido).
        // Lanca CodCifDownloadFailedException se algum falhar.
        private async Task<List<(CodEntry Entry, string CifText)>> FetchSelectedCifsAsync(
            CancellationToken ct,
            IReadOnlyList<CodEntry>? entries = null)
        {
            // The default is a copy of the selection, so a change in the list during the loop does
            // not affect it.
            entries ??= [.. _selectedEntries];
            var fetched = new List<(CodEntry, string)>(entries.Count);

            // A scoped source is disposed when the method ends, through using; otherwise the
            // shared source from ResolveCifSource is used and stays alive.
            Func<HttpClient>? httpFactory = HttpClientFactory;
            using CodCifSource? scoped = httpFactory == null
                ? null
                : new CodCifSource(() => string.Empty, httpFactory(), disposeHttpClient: true);
            ICodCifSource source = scoped ?? ResolveCifSource();

            // Downloads run one after another, and cancellation is checked before each one.
            for (int i = 0; i < entries.Count; i++)
            {
                ct.ThrowIfCancellationRequested();
                CodEntry entry = entries[i];
                // Example status: the second of five entries shows "Downloading 2/5: COD
                // <File>...".
                ImportStatus = $"Downloading {i + 1}/{entries.Count}: COD {entry.File}...";

                // The first entry with no text stops the loop, and the CIFs fetched so far are
                // dropped with the exception.
                CodCifResult result = await source.TryGetAsync(entry.File, ct);
                if (!result.HasText)
                    throw new CodCifDownloadFailedException(
                        CodCifDownloadMessage.Failure(entry.File, result.Outcome));

                fetched.Add((entry, result.CifText));
            }

            // The order matches the input entries, so the callers pair each text with its entry.
            return fetched;
        }

        private async Task ExecuteDownloadCifAsync(CancellationToken ct)
        {
            if (_selectedEntries.Count == 0) return;

            // Uma entrada: pergunta o caminho de destino. Varias: pergunta so a pasta.
            List<CodEntry> entries = [.. _selectedEntries];
            // Exactly one of these is set, depending on the number of entries.
            string? singleTarget = null;
            string? folder = null;

            try
            {
                // One entry gets a save dialog suggesting "<File>.cif"; more entries get a folder
                // picker, both starting at the last folder opened.
                if (entries.Count == 1)
                    singleTarget = await base.SaveFileDialog(
                        extension:
                        [
                            new(new List<string> { "cif" }, "CIF file"),
                            new(new List<string> { "*" }, "All files"),
                        ],
                        initialFile: $"{entries[0].File}.cif",
                        initialFolder: base.AppState?.LastFolderOpened);
                else
                    folder = await base.SelectFolderDialog(base.AppState?.LastFolderOpened);
            }
            catch (Exception ex)
            {
                // A dialog failure is reported and the method returns before any CIF operation has
                // started.
                ImportStatus = $"Error: {ex.Message}";
                _ = SendExceptionAsync(ex);
                return;
            }

            // An empty answer, meaning a cancelled dialog, or a folder that does not exist ends
            // the command silently, before IsImporting is set.
            bool noDestination = entries.Count == 1
                ? string.IsNullOrWhiteSpace(singleTarget)
                : string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder);
            if (noDestination) return;

            CancellationTokenSource cts = BeginCifOperation(ct);
            var partials = new List<(string Partial, string Destination)>();
            try
            {
                // The copied entries are passed in, so the CIFs fetched match the choice made in
                // the dialog.
                foreach ((CodEntry codEntry, string cifText) in await FetchSelectedCifsAsync(cts.Token, entries))
                {
                    // A single entry goes to the chosen path; otherwise each one goes to
                    // <folder>/<File>.cif.
                    string destination = singleTarget ?? Path.Combine(folder!, $"{codEntry.File}.cif");
                    // A new GUID in "N" form (32 hex digits) makes each partial name unique, so
                    // parallel or repeated saves never write to the same temporary file.
                    string partial = $"{destination}.{Guid.NewGuid():N}.partial";
                    partials.Add((partial, destination));

                    // Every CIF is written to its partial file first, so a failure part way
                    // through leaves no destination half-written.
                    await File.WriteAllTextAsync(partial, cifText, System.Text.Encoding.UTF8, cts.Token);
                }

                // Cancellation is checked after all the writes and before any move, so a cancelled
                // batch moves nothing.
                cts.Token.ThrowIfCancellationRequested();
                // Each move replaces any existing file at the destination.
                foreach ((string partial, string destination) in partials)
                    File.Move(partial, destination, overwrite: true);

                ImportStatus = $"{UiText.Count(partials.Count, "CIF file")} saved to disk.";

                const Byte notificationType = 1;
                base.AddNotification(
                    notificationType,
                    partials.Count == 1
                        ? $"The CIF file was saved to:\r\n{partials[0].Destination}"
                        : $"{partials.Count} CIF files were saved to:\r\n{folder}");
            }
            catch (OperationCanceledException)
            {
                ImportStatus = "Download cancelled.";
            }
            catch (CodCifDownloadFailedException ex)
            {
                ImportStatus = ex.Message;
            }
            catch (Exception ex)
            {
                ImportStatus = $"Error: {ex.Message}";
                _ = SendExceptionAsync(ex);
            }
            finally
            {
                // Partials de arquivos que ja viraram o destino foram movidos;
                // o que sobrar sao downloads nao concluidos/cancelados.
                foreach ((string partial, string _) in partials)
                    try { if (File.Exists(partial)) File.Delete(partial); } catch { }
                // Runs after the partial cleanup, so IsImporting stays true until the leftovers
                // are gone.
                EndCifOperation(cts);
            }
        }

        private CancellationTokenSource BeginCifOperation(CancellationToken commandToken)
        {
            // Linking to the command token means both the command and the page's cancel button can
            // stop the operation.
            var cts = CancellationTokenSource.CreateLinkedTokenSource(commandToken);
            // Stored so that CancelCifOperationCommand and IsClosing can reach it; IsImporting
            // disables the CIF commands while one is running.
            _cifCts = cts;
            IsImporting = true;
            // Clears the previous operation's status before the new one begins.
            ImportStatus = string.Empty;
            return cts;
        }

        private void EndCifOperation(CancellationTokenSource cts)
        {
            // Clears the field only if it still holds this source, so a newer operation's source
            // is never cleared.
            if (ReferenceEquals(_cifCts, cts))
                _cifCts = null;
            // Always disposed here, so each Begin must be paired with exactly one End.
            cts.Dispose();
            IsImporting = false;
        }

        private static string CifServerUnreachableStatus(Exception ex)
            => $"Could not reach the COD server (crystallography.net): {ex.Message} Check your connection and try again.";

        private void ExecuteOpenDataBaseFolder()
        {
            // Without a database path there is no folder to open, so the method does nothing.
            if (string.IsNullOrEmpty(_dbFilePath))
                return;

            string? folder = Path.GetDirectoryName(_dbFilePath);
            if (string.IsNullOrEmpty(folder))
                return;

            try
            {
                // The folder is created if missing, so it can be opened before any database has
                // been downloaded.
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                // With UseShellExecute, a folder path opens in the system's file browser;
                // disposing the Process object releases only its handle.
                using var process = new Process
                {
                    StartInfo = new ProcessStartInfo { UseShellExecute = true, FileName = folder },
                };
                process.Start();
            }
            catch (Exception ex)
            {
                _ = SendExceptionAsync(ex);
            }
        }

        /// <summary>
        /// Uses the same rule as the database service, so both paths treat the same failures as
        /// transient.
        /// </summary>
        internal static bool IsTransientNetworkError(Exception ex)
            => CodDatabaseService.IsTransientNetworkError(ex);

        private CodQuery BuildQuery()
        {
            return Searcher.BuildQuery();
        }

        protected override void HandleCommandException(Exception ex)
        {
            // Resets the flags that gate search and download; the next download event copies
            // IsDownloading from the service again.
            IsSearching = false;
            IsDownloading = false;
            _ = SendExceptionAsync(ex);
        }

        // Repassa a excecao ao manipulador da base, ignorando falhas do proprio envio.
        private async Task SendExceptionAsync(Exception ex)
        {
            try
            {
                // The exception's own message is what the user sees.
                await base.SendException(ex, userMessage: ex.Message);
            }
            catch
            {
                // Falha ao reportar nao deve derrubar o chamador.
            }
        }

        /// <summary>
        /// One shared instance serves every Pelrenia text build in this class.
        /// </summary>
        private static readonly PelreniaTextServices pelreniaTextServices = new PelreniaTextServices();

        // Thrown when the CIF of an entry could not be downloaded; its message is shown as the status.
        private sealed class CodCifDownloadFailedException : Exception
        {
            /// <summary>
            /// Caught by each CIF command before its general Exception handler, so these failures
            /// set the status but are never sent to SendExceptionAsync.
            /// </summary>
            public CodCifDownloadFailedException(string message) : base(message)
            {
            }
        }
    }

}
