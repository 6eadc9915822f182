/*
 * Acts as the application shell. It holds the page in front (Content), builds each panel the first
 * time it is asked for, and serves as the host through which the run orchestrator, lifecycle,
 * help, navigation, model insertion, run history and agent-following code call back into the
 * shell. The constructor takes each service from its parameter or from the locator, then creates
 * the run orchestrator, the panel slots and the commands, registers several objects as constants
 * and starts InitializeAsync. InitializeAsync builds the settings, sets the pool, wires the
 * reactive properties and begins restoring the saved page. ViewAppeared later starts
 * RunStartupAsync, once per instance, which awaits that initialisation. Work activation flows
 * through WorkActiveChanged into the run, the history signals, hasWorkCurrent and ChangeHasWork.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using BaseLibrary.Numbers;
using SolteLin;
using ElmeVex;
using EvroMex;
using Brivirel.Business.COD;
using Brivirel.Business.Main;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.DiffractogramProcessing;
using Brivirel.Models.Basic;
using Brivirel.Models.Job;
using Brivirel.Models.ToXML;
using ReactiveUI.Binding;
using ReactiveUI.Binding;
using ReactiveUI.SourceGenerators;
using ReactiveUI;
using Pelrenia.Runs;

namespace Brivirel.ViewModels.Main
{
    public partial class MainViewModel : ViewModelPageBase, DiffractogramProcessing.IPelreniaInscriptionWriter,
        IAppLifecycleHost, IRunHost, IManualAndTutorialHost, Tools.IActiveWorkInscriptionHost, INavigationHost, IRunBarHost, IHomeHost, IModelInsertionEditorHost,
        Brivirel.ViewModels.Base.IPelreniaManualOpener, Brivirel.ViewModels.Base.IRunStopper, Brivirel.ViewModels.Base.IRunStarter, IFollowAgentHost,
        Tools.IHelpNavigator, IRunFailureReportHost, Brivirel.ViewModels.Results.IRunHistoryHost, IRunHistoryStripHost
    {
        #region Base Class Members

        /// <summary>
        /// Typed view of the base class's persisted state. The as-cast makes the getter return null
        /// whenever the stored object is not a MainViewToXML. InitializeAsync assigns a new one
        /// before BeginStartupPageRestore reads its LastPage.
        /// </summary>
        protected new MainViewToXML? ToXML
        {
            get => ToXMLBase as MainViewToXML;
            set => ToXMLBase = value;
        }

        /// <summary>
        /// Each slot-backed property calls Get, so the first read builds that panel, and a binding
        /// that reads it does the same. Code that must not create a panel reads the slot's Created
        /// instead, as MaterializedPanels, CanOpenNow and PeekActiveInscription do.
        /// </summary>
        public HomeViewModel? HomeVM => homeSlot.Get();

        /// <summary>
        /// Not a slot: it stays null until InitializeAsync constructs the settings view model.
        /// </summary>
        public SettingsViewModel? SettingsVM => settingsVM;

        public Library.LibraryViewModel? LibraryVM => librarySlot.Get();

        public Files.FilesViewModel? FilesVM => filesSlot.Get();

        public DiffractogramProcessingViewModel? DiffractogramProcessingVM => diffractogramProcessingSlot.Get();

        public Pelrenia.PelreniaViewModel? PelreniaVM => pelreniaSlot.Get();

        /// <summary>
        /// Reads only Created, so it stays null until the Model panel has been built by some other
        /// path, and reading it never builds that panel.
        /// </summary>
        public System.Windows.Input.ICommand? ReloadObjectsCommand => pelreniaSlot.Created?.PelreniaEditorVM.ReloadObjectsCommand;

        public Diffractogram.DiffractogramViewModel? DiffractogramVM => diffractogramSlot.Get();

        public Results.ResultsViewModel? ResultsVM => resultsSlot.Get();

        public Tools.ToolsViewModel? ToolsVM => toolsSlot.Get();

        /// <summary>
        /// Navigation, RunBar, AgentActivity and StatusBar are created in the constructor, unlike
        /// the slot panels, so bindings can rely on them being non-null.
        /// </summary>
        public NavigationViewModel Navigation { get; }

        public RunBarViewModel RunBar { get; }

        public AgentActivityViewModel AgentActivity { get; }

        public StatusBarViewModel StatusBar { get; }

        /// <summary>
        /// Yields the settings view model, once assigned, and each panel whose slot has already
        /// built it, without creating any panel. IsClosing iterates it so that closing does not
        /// construct panels only to close them.
        /// </summary>
        private IEnumerable<ViewModelPageBase> MaterializedPanels
        {
            get
            {
                if (homeSlot.Created is { } home) yield return home;
                if (settingsVM is { } preferences) yield return preferences;
                if (librarySlot.Created is { } database) yield return database;
                if (pelreniaSlot.Created is { } model) yield return model;
                if (diffractogramSlot.Created is { } fit) yield return fit;
                if (resultsSlot.Created is { } results) yield return results;
                if (filesSlot.Created is { } data) yield return data;
                if (diffractogramProcessingSlot.Created is { } processing) yield return processing;
                if (toolsSlot.Created is { } tools) yield return tools;
            }
        }

        /// <summary>
        /// The view model shown in the content area. Several subscriptions react to it: the fit
        /// live target, the run-bar visibility, the interaction call, page recording and the
        /// model-page flag.
        /// </summary>
        [Reactive]
        private object? content;

        /// <summary>
        /// Set through ChangeWindowState. CreateReactive's subscription forwards it to the two
        /// spacing subjects, but only when the settings report Windows 11.
        /// </summary>
        [Reactive]
        private int windowsState = 0;
        public bool IsVisible1WindowButtonsSpacing => false;
        public bool IsVisible4WindowButtonsSpacing => false;
        private Subject<bool> ChangeIsVisible1WindowButtonsSpacing = new();
        private Subject<bool> ChangeIsVisible4WindowButtonsSpacing = new();

        /// <summary>
        /// WorkTitle merges AppState's title stream with ChangeWorkTitle, so an override from the
        /// activation policy replaces the title until AppState emits again.
        /// </summary>
        private ObservableAsPropertyHelper<string?> _workTitle = ObservableAsPropertyHelper<string?>.Default();
        public string? WorkTitle => _workTitle.Value;
        private Subject<string?> ChangeWorkTitle = new();

        private ObservableAsPropertyHelper<string?> workParents = ObservableAsPropertyHelper<string?>.Default();
        public string? WorkParents => workParents.Value;
        private Subject<string?> ChangeWorkParents = new();

        /// <summary>
        /// ChangeIsRunning drives both IsRunning and the private helper published under the name
        /// "IsStop". Both read false until CreateReactive creates the helpers.
        /// </summary>
        private ObservableAsPropertyHelper<bool> _isRunning = ObservableAsPropertyHelper<bool>.Default();
        public bool IsRunning => _isRunning.Value;
        private Subject<bool> ChangeIsRunning = new();

        /// <summary>
        /// Raised under the property name "IsStop" by CreateReactive. Nothing in this class reads
        /// its value.
        /// </summary>
        private ObservableAsPropertyHelper<bool> isStop = ObservableAsPropertyHelper<bool>.Default();

        /// <summary>
        /// Exposes HasWork on the main thread. Its Do step may redirect Content before the new
        /// value is published.
        /// </summary>
        private ObservableAsPropertyHelper<bool> hasWork = ObservableAsPropertyHelper<bool>.Default();
        public bool HasWork => hasWork.Value;
        private Subject<bool> ChangeHasWork = new();
        // mirror of hasWork.Value for synchronous (non-reactive) reads; see WorkActiveChanged
        private bool hasWorkCurrent;

        /// <summary>
        /// Fed only by ApplyAcrylic, which always pushes a value between 0 and 1.
        /// </summary>
        private ObservableAsPropertyHelper<double> opacityAcrylic = ObservableAsPropertyHelper<double>.Default();
        public double OpacityAcrylic => opacityAcrylic.Value;
        private Subject<double> ChangeOpacityAcrylic = new();

        /// <summary>
        /// The first byte of each tint array is alphaAcrylic. The dark tint has zeros in the other
        /// three bytes, the light tint 255 in each.
        /// </summary>
        private static readonly byte alphaAcrylic = 255;
        private static readonly byte[] AcrylicColorDark = [alphaAcrylic, 0, 0, 0];
        private static readonly byte[] AcrylicColorLight = [alphaAcrylic, 255, 255, 255];

        /// <summary>
        /// Set by ApplyAcrylic, either to one of the two fixed tints or to an accent colour from
        /// AppState, which may be null.
        /// </summary>
        [Reactive]
        private byte[]? acrylicTintColor;

        /// <summary>
        /// Set together with CloudSyncMessage by IAppLifecycleHost.SetCloudSyncState.
        /// </summary>
        [Reactive]
        private bool isCloudSyncing;

        [Reactive]
        private string cloudSyncMessage = string.Empty;

        /// <summary>
        /// Set by the run orchestrator through IRunHost.SetTelcharRunning. It blocks editor writes
        /// and history restores just as a regular run does.
        /// </summary>
        [Reactive]
        private bool isTelcharRunning;

        /// <summary>
        /// Only ToggleSidePane assigns it, and IsClosing disposes it when it implements
        /// IDisposable.
        /// </summary>
        [Reactive(SetModifier = AccessModifier.Private)]
        private ViewModelBase? sidePane;

        [Reactive]
        private bool isSidePaneOpen;

        /// <summary>
        /// Taken once in the constructor from whether a factory is set. It is cleared if the
        /// factory throws, which disables ToggleSidePaneCommand for the rest of the session.
        /// </summary>
        [Reactive(SetModifier = AccessModifier.Private)]
        private bool hasSidePane;

        /// <summary>
        /// Enabled by HasSidePane and bound to ToggleSidePane.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ToggleSidePaneCommand { get; private set; }

        // Built on first open and kept: switching panes would drop the running conversation,
        // which belongs to the application rather than to whichever pane is in front.
        private Func<ViewModelBase>? sidePaneFactory;
        /// <summary>
        /// Keeps the factory to a single call: after one attempt, successful or failed, no new side
        /// pane is ever built.
        /// </summary>
        private bool sidePaneAttempted;

        /// <summary>
        /// An open pane is only hidden; its instance is kept, so reopening shows the same
        /// conversation. A closed pane is built on first open, and a failure reports "AI assistant"
        /// and leaves the pane closed.
        /// </summary>
        private void ToggleSidePane()
        {
            if (IsSidePaneOpen)
            {
                IsSidePaneOpen = false;
                return;
            }

            if (SidePane is null)
            {
                // No factory, or an earlier attempt that failed, leaves the pane closed with
                // nothing reported again.
                if (sidePaneAttempted || sidePaneFactory is null) return;
                sidePaneAttempted = true;

                try
                {
                    SidePane = sidePaneFactory();
                }
                catch (Exception ex)
                {
                    // Disabling the command before reporting means the user cannot trigger a
                    // second report.
                    HasSidePane = false;
                    ReportPanelFailure("AI assistant", ex);
                    return;
                }
            }

            IsSidePaneOpen = true;
        }

        /// <summary>
        /// Filled through the write-only setters in the constructor. Nothing in this class invokes
        /// them; the run bar goes through IRunBarHost.Run instead.
        /// </summary>
        private ReactiveCommand<char, Unit>? interpretCommand;
        private ReactiveCommand<char, Unit>? walkCommand;

        private ReactiveCommand<char, Unit> InterpretCommand
        {
            set => interpretCommand = value;
        }

        private ReactiveCommand<char, Unit> WalkCommand
        {
            set => walkCommand = value;
        }

        public ReactiveCommand<Unit, Unit> AboutCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> SendMessageCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> PelreniaManualCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> BrivirelWebCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> BrivirelYoutubeCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> NewWorkCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> SaveWorkCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> HelpCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> ExamplesCommand { get; private set; }

        private HelpPageViewModel? helpPage;

        /// <summary>
        /// Built on first read and kept. It captures the command instances as they are at that
        /// moment, so it must not be read before the constructor has assigned those commands.
        /// </summary>
        public HelpPageViewModel HelpPage => helpPage ??= new HelpPageViewModel(
            global::Pelrenia.Agent.Knowledge.ManualLibrary.Embedded(),
            new HelpPageLinks(PelreniaManualCommand, ExamplesCommand, SendMessageCommand, AboutCommand,
                BrivirelWebCommand, BrivirelYoutubeCommand));

        /// <summary>
        /// Each parameter falls back to the locator. For most of them, a service missing from both
        /// throws ArgumentNullException naming the parameter. The dialog, notification, exception
        /// and clipboard services go to the base class exactly as given.
        /// </summary>
        public MainViewModel(
            IHTTPServices? hTTPServices = null,
            IEmailSender? emailSender = null,
            IFileServices? fileServices = null,
            IDialogService? dialog = null,
            IGOSNotification? notification = null,
            IExceptionServices? exceptionServices = null,
            ICopyTextClipboard? textClipboard = null,
            IPelreniaManualBusiness? pelreniaManualBusiness = null,
            IPelreniaFolderSinBusiness? pelreniaFolderSinBusiness = null,
            IJobRunnerFactory? jobRunnerFactory = null,
            IProcessControlService? processControlService = null,
            ICloudFolderService? cloudFolderService = null,
            IUpdateService? updateService = null)
            : base(dialog, notification, exceptionServices, textClipboard)
        {
            // These two resolve with the null-forgiving operator and no throw, so a missing
            // registration leaves null in the field rather than failing here. codDatabase has no
            // parameter and always comes from the locator.
            this.updateService = updateService ?? Locator.ConstantContainer.Resolve<IUpdateService>()!;
            codDatabase = Locator.ConstantContainer.Resolve<ICodDatabaseService>()!;
            // processControl, cloudFolder and jobRunnerFactory must be assigned before the
            // services below that take them, and RunOrchestrator takes jobRunnerFactory.
            processControl = processControlService
                             ?? Locator.ConstantContainer.Resolve<IProcessControlService>()
                             ?? throw new ArgumentNullException(nameof(processControlService));
            cloudFolder = cloudFolderService
                          ?? Locator.ConstantContainer.Resolve<ICloudFolderService>()
                          ?? throw new ArgumentNullException(nameof(cloudFolderService));
            this.jobRunnerFactory = jobRunnerFactory
                                    ?? Locator.ConstantContainer.Resolve<IJobRunnerFactory>()
                                    ?? throw new ArgumentNullException(nameof(jobRunnerFactory));

            // These locals are used only to build the manual-and-tutorial service and the help
            // view model.
            var httpServices1 = hTTPServices ?? Locator.ConstantContainer.Resolve<IHTTPServices>()
                                ?? throw new ArgumentNullException(nameof(hTTPServices));
            var emailSender1 = emailSender ?? Locator.ConstantContainer.Resolve<IEmailSender>()
                               ?? throw new ArgumentNullException(nameof(emailSender));
            var fileServices1 = fileServices ?? Locator.ConstantContainer.Resolve<IFileServices>()
                                ?? throw new ArgumentNullException(nameof(fileServices));
            var pelreniaManualBusiness1 = pelreniaManualBusiness
                                          ?? Locator.ConstantContainer.Resolve<IPelreniaManualBusiness>()
                                          ?? throw new ArgumentNullException(nameof(pelreniaManualBusiness));
            var pelreniaFolderSinBusiness1 = pelreniaFolderSinBusiness
                                             ?? Locator.ConstantContainer.Resolve<IPelreniaFolderSinBusiness>()
                                             ?? throw new ArgumentNullException(nameof(pelreniaFolderSinBusiness));

            // Takes this as its host, so its notifications and exception reports come back through
            // the IManualAndTutorialHost members.
            manualAndTutorial = new ManualAndTutorialService(this, pelreniaFolderSinBusiness1,
                pelreniaManualBusiness1, fileServices1, cloudFolder);

            // The orchestrator must exist before the slot factories capture it and before the
            // can-run streams are built from HasJobChanges.
            run = new RunOrchestrator(this, this.jobRunnerFactory);
            // AppState is passed as a lambda, so the help view model reads it each time it needs
            // it rather than at construction.
            help = new HelpViewModel(() => AppState, httpServices1, emailSender1, fileServices1, dialog, notification,
                exceptionServices, textClipboard);

            // Each panel is created the first time it is needed rather than in a fixed order.
            homeSlot = Slot("Home", () => new HomeViewModel(this, codDatabase: codDatabase));
            // Building the Library also wires its work-creation and agent-event streams into this
            // shell. The subscriptions go into RUIDisposables, so they live as long as this view
            // model does.
            librarySlot = Slot("Library", () =>
            {
                var library = new Library.LibraryViewModel();
                RUIDisposables.Add(SubscribeAsyncConcat(library.WorksVM.WorkCreated, OnWorkCreatedAsync));
                RUIDisposables.Add(SubscribeAsyncConcat(library.WorksVM.AgentEvents,
                    (IReadOnlyList<global::Pelrenia.Workspace.LibraryEvent> events) => AgentActivity.OnAgentEventsAsync(events)));
                return library;
            });
            pelreniaSlot = Slot("Model", () => new Pelrenia.PelreniaViewModel(run));
            diffractogramSlot = Slot("Fit", () => new Diffractogram.DiffractogramViewModel(run));
            resultsSlot = Slot("Results",
                () => new Results.ResultsViewModel(run, historyHost: this));
            // The Data panel needs the Library's crystals view model. If the Library cannot be
            // built, the InvalidOperationException is thrown inside this factory, so the Data slot
            // reports its own failure.
            filesSlot = Slot("Data",
                () => new Files.FilesViewModel((LibraryVM
                    ?? throw new InvalidOperationException(
                        $"The {"Data"} panel needs the {"Library"} panel (My Crystals database), which could not be created.")).CrystalsVM));
            // Gives the Processing panel this shell as its writer, so its output reaches
            // WriteToActiveWorkAsync.
            diffractogramProcessingSlot = Slot("Processing",
                () => new DiffractogramProcessingViewModel
                {
                    InscriptionWriter = this
                });
            // The Tools panel receives this shell as its simulator source and as two of its host
            // arguments.
            toolsSlot = Slot("Tools", () => new Tools.ToolsViewModel(
                Tools.ToolsViewModel.AppToolsWithSimulator(null, this),
                null, null, null, null, this, this));

            Navigation = new NavigationViewModel(this);

            // True only when the run has a job, WorkTitle is not blank and no run is in progress.
            // With hasJob true and WorkTitle "   ", IsNullOrWhiteSpace makes the result false.
            var runBarCanRun =
                run.HasJobChanges.CombineLatest(
                    this.WhenAnyValue(x => x.WorkTitle, x => x.IsRunning),
                    (hasJob, estado) => hasJob && !string.IsNullOrWhiteSpace(estado.Property1) && !estado.Property2);
            // Both commands start run.RunAsync without awaiting it, so a failing run surfaces
            // through the orchestrator, not through the command.
            InterpretCommand = ReactiveCommand.Create<char>(mode => { run.RunAsync(mode); }, runBarCanRun);

            // Unlike runBarCanRun, this stream does not check IsRunning, so WalkCommand stays
            // enabled during a run.
            var walkCanRunChanges =
                run.HasJobChanges.CombineLatest(
                    this.WhenAnyValue(x => x.WorkTitle),
                    (hasJob, workTitle) => hasJob && !string.IsNullOrWhiteSpace(workTitle));
            WalkCommand = ReactiveCommand.Create<char>(mode => { run.RunAsync(mode); }, walkCanRunChanges);
            // Stored so that IRunBarHost.CanRunChanges and IRunStarter.CanWalkChanges share this
            // stream. The walk starter therefore follows runBarCanRun, not walkCanRunChanges.
            this.runBarCanRun = runBarCanRun;

            // Built after runBarCanRun is stored, so any read of CanRunChanges during its
            // construction gets this stream rather than the Observable.Return(false) default.
            RunBar = new RunBarViewModel(this, null, new RunHistoryStripViewModel(this));
            AgentActivity = new AgentActivityViewModel(this);
            // The orchestrator's live fit target is the Fit panel while it is in front, and null
            // on any other page.
            RUIDisposables.Add(this.WhenAnyValue(x => x.Content).Subscribe(content =>
                run.FitLiveTarget = content as Diffractogram.DiffractogramViewModel));

            var container = Locator.ConstantContainer;
            // The notification entries are passed only when the registered IGOSNotification is a
            // NotificationFeed; otherwise the status bar gets null. ShowCodLibrary is the action
            // it can call.
            StatusBar = new StatusBarViewModel(
                codDatabase,
                container.Resolve<IConnectivityService>()!,
                container.Resolve<IAgentSetupLauncher>()!,
                (container.Resolve<IGOSNotification>() as NotificationFeed)?.Entries,
                ShowCodLibrary);
            RUIDisposables.Add(StatusBar);

            // Each command goes through TrackCommand. Help-menu actions delegate to the help view
            // model.
            AboutCommand = TrackCommand(
                ReactiveCommand.CreateFromTask(help.ShowAboutAsync));
            SendMessageCommand = TrackCommand(
                ReactiveCommand.CreateFromTask(help.SendMessageAsync));
            PelreniaManualCommand = TrackCommand(
                ReactiveCommand.CreateFromTask(help.OpenPelreniaManualAsync));
            BrivirelWebCommand = TrackCommand(
                ReactiveCommand.CreateFromTask(help.OpenBrivirelWebAsync));
            BrivirelYoutubeCommand = TrackCommand(
                ReactiveCommand.CreateFromTask(help.OpenBrivirelYoutubeAsync));
            ExamplesCommand = TrackCommand(
                ReactiveCommand.Create(() => Navigation.Navigate(MainPage.Library)));
            HelpCommand = TrackCommand(
                ReactiveCommand.Create(ShowHelpForCurrentPage));

            // Navigates to the Library before creating, so the new work appears on the page that
            // shows its tile.
            NewWorkCommand = TrackCommand(
                ReactiveCommand.CreateFromTask(async () =>
                {
                    Navigation.Navigate(MainPage.Library);
                    // The creation is shared with The Library's own New button.
                    await ((IHomeHost)this).NewWorkAsync();
                }));

            // Enabled by HasWork. Because it reads Created, it does nothing when the Model panel
            // has never been built.
            SaveWorkCommand = TrackCommand(
                ReactiveCommand.Create(() =>
                {
                    // The editor is the part that knows which of the work's files is in
                    // front and that the toolbar button saves it in place.
                    pelreniaSlot.Created?.PelreniaEditorVM.SaveCurrentDocumentText();
                }, this.WhenAnyValue(x => x.HasWork)));

            // HasSidePane is read from sidePaneFactory only here; ToggleSidePaneCommand's
            // availability follows it.
            HasSidePane = sidePaneFactory != null;
            ToggleSidePaneCommand = TrackCommand(
                ReactiveCommand.Create(ToggleSidePane, this.WhenAnyValue(x => x.HasSidePane)));

            // Registers the run orchestrator and this shell as constants, so other parts resolve
            // these exact instances. The model insertion coordinator is built with this shell as
            // its host and registered the same way.
            var container2 = Locator.ConstantContainer;
            container2.RegisterConstant(run as Library.IWorkSwitchGate);
            container2.RegisterConstant(run as IObjectsReloader);
            container2.RegisterConstant(this as Brivirel.ViewModels.Base.IPelreniaManualOpener);
            container2.RegisterConstant(this as Brivirel.ViewModels.Base.IRunStopper);
            container2.RegisterConstant(this as Brivirel.ViewModels.Base.IRunStarter);
            modelInsertion = new ModelInsertionCoordinator(this, null);
            container2.RegisterConstant<IModelInsertionHost>(modelInsertion);

            // Started last, so every field that InitializeAsync uses is already assigned.
            InitializationTask = InitializeAsync();
        }

        /// <summary>Completes once construction-time initialisation has run
        /// (settings, pool, reactive wiring, start-up page restore). Awaited by
        /// <see cref="StartupTask"/>.</summary>
        public Task InitializationTask { get; }

        /// <summary>
        /// Order matters here. ToXML must exist before the page restore reads LastPage. The
        /// settings view model must exist before its Pool is given to the base class, and the base
        /// pool must be set before the settings receive Pool back. CreateReactive needs both the
        /// settings and the pool. A failure is reported and swallowed, so InitializationTask still
        /// completes normally and RunStartupAsync then checks Pool for null.
        /// </summary>
        private async Task InitializeAsync()
        {
            try
            {
                ToXML = new MainViewToXML();
                settingsVM = new SettingsViewModel(manualAndTutorial,
                    processControl: processControl,
                    closeSessionBeforeRestart: () => IsClosing());
                // A keyboard-shortcuts request from the settings opens the help page on its
                // shortcut reference.
                RUIDisposables.Add(settingsVM.KeyboardShortcutsRequests.Subscribe(_ => ShowHelp(shortcuts: true)));

                Models.Job.PelreniaWarmup.Start();

                // Ensures the orchestrator has a job before the pool is set and the can-run
                // streams start being read.
                run.EnsureJob();
                await base.SetPool(SettingsVM!.Pool);
                await settingsVM.SetPool(Pool);
                CreateReactive();
                BeginStartupPageRestore(ToXML.LastPage);
            }
            catch (Exception ex)
            {
                // The inner catch keeps a failing report from faulting InitializationTask.
                try { await SendException(ex, null, null, true); }
                catch { }
            }
        }

        protected override void UpdatePropertiesAfterLoadXML()
        {
            // The persisted LastPage drives navigation at startup.
        }

        // A panel is built the first time it is needed. A faulting panel gets one
        // notification and stays unavailable.
        private PanelSlot<T> Slot<T>(string name, Func<T> create) where T : ViewModelPageBase
        {
            // The pool is passed as a lambda, so a slot reads the current Pool when it builds its
            // panel, not the value at slot creation. Failures go to ReportPanelFailure.
            return new PanelSlot<T>(name, create, () => Pool, ReportPanelFailure);
        }

        /// <summary>
        /// Sends the exception without awaiting it. The catch covers only a synchronous throw from
        /// starting the report.
        /// </summary>
        private void ReportPanelFailure(string name, Exception ex)
        {
            try
            {
                _ = SendException(ex, $"Panel {name}",
                    $"The {name} panel could not be opened in this session.", true);
            }
            catch { }
        }

        /// <summary>
        /// Called once from InitializeAsync. It creates every ObservableAsPropertyHelper behind the
        /// Change* subjects, so pushes made to those subjects before this point reach no property.
        /// </summary>
        private void CreateReactive()
        {
            ChangeOpacityAcrylic.ObserveOn(RxSchedulers.MainThreadScheduler)
                .ToProperty(this, nameof(OpacityAcrylic), out opacityAcrylic);
            // Acrylic settings are recomputed whenever any of the three transparency settings, the
            // dark theme or the colour system changes. CombineLatest emits only once every source
            // has produced a value. The tuple is (IsTransparent, IsAllTransparent,
            // TransparencyLevel, isDark), so Item4 and Item3 are passed in ApplyAcrylic's own
            // parameter order.
            AddPoolDisposable(settingsVM!.WhenAnyValue(x => x.IsTransparent, x => x.IsAllTransparent,
                        x => x.TransparencyLevel)
                    .CombineLatest(AppState.DarkThemeChanges, AppState.ColorSystemChanges,
                        (transparency, isDark, _) => (transparency.Property1, transparency.Property2, transparency.Property3, isDark))
                    .Subscribe(x =>
                    {
                        ApplyAcrylic(x.Item1, x.Item2, x.Item4, x.Item3, AppState.SystemAccentColorLight2,
                            AppState.SystemAccentColorDark2);
                    })
            );

            ChangeIsRunning.ObserveOn(RxSchedulers.MainThreadScheduler)
                .ToProperty(this, "IsStop", out isStop);
            ChangeIsRunning.ObserveOn(RxSchedulers.MainThreadScheduler)
                .ToProperty(this, nameof(IsRunning), out _isRunning);
            // Updates the pool's flag on the producer's thread, without the main-thread hop the
            // two properties use, and skips pushes made while the pool is null.
            ChangeIsRunning.Where(_ => Pool is not null).Subscribe(x => Pool!.IsPelreniaRunning = x);

            AppState.WorkActiveTitleChanges.Merge(ChangeWorkTitle).ObserveOn(RxSchedulers.MainThreadScheduler)
                .ToProperty(this, nameof(WorkTitle), out _workTitle);
            AppState.WorkActiveParentsChanges.ObserveOn(RxSchedulers.MainThreadScheduler)
                .ToProperty(this, nameof(WorkParents), out workParents);
            // When the work closes while Model, Fit or Results is in front, Do moves Content to
            // the Library before HasWork turns false, so no work-only page is shown without a
            // work.
            ChangeHasWork.ObserveOn(RxSchedulers.MainThreadScheduler)
                .Do(x =>
                {
                    if (x is false && Content
                            is Pelrenia.PelreniaViewModel or Diffractogram.DiffractogramViewModel
                            or Results.ResultsViewModel)
                    {
                        Content = LibraryVM;
                    }
                })
                .ToProperty(this, nameof(HasWork), out hasWork);
            this.WhenAnyValue(x => x.WindowsState).Subscribe(x =>
            {
                if (settingsVM!.OSVersion == SystemUtility.WindowsVersion.Windows11)
                {
                    if (x == 3)
                        ChangeIsVisible1WindowButtonsSpacing.OnNext(true);
                    else
                        ChangeIsVisible4WindowButtonsSpacing.OnNext(true);
                }
            });

            // When a run stops, the page returns from Fit or Results if no result exists: to Model
            // while a work is open, otherwise to Library. DistinctUntilChanged drops repeats: if
            // two consecutive runs both end without a result, only the first emits and can move
            // the page.
            AddPoolDisposable(AppState.PelreniaRunningChanges.Where(running => !running)
                .Select(_ => AppState.HasPelreniaResult).DistinctUntilChanged()
                .Where(hasResult => !hasResult
                                    && Content
                                        is Diffractogram.DiffractogramViewModel
                                        or Results.ResultsViewModel)
                .Subscribe(_ =>
                {
                    // Reads the synchronous mirror, because HasWork is updated later on the main
                    // thread.
                    Content = hasWorkCurrent
                        ? PelreniaVM
                        : LibraryVM;
                })
            );

            // Skip(1) drops the value WhenAnyValue replays at subscription, so only real page
            // changes are forwarded.
            this.WhenAnyValue(x => x.Content).Skip(1).ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(x =>
                {
                    _ = InteractionInvoke?.Invoke('C', x);
                });

            // Has no scheduler hop, so RecordPage runs inside the Content setter;
            // ShowStartupPage's flag relies on this.
            this.WhenAnyValue(x => x.Content).Skip(1).Subscribe(x => RecordPage(x));
        }

        /// <summary>
        /// Runs on the UI thread. It shows the Model page, building it if needed, then replaces and
        /// saves the inscription. Unwrap makes the returned task complete when the inner async work
        /// does.
        /// </summary>
        public Task WriteToActiveWorkAsync(string inscription) =>
            uiThreadServices.RunOnUIThreadAsync(async () =>
            {
                Content = PelreniaVM;
                await PelreniaVM!.PelreniaEditorVM.ReplaceWorkInscriptionAndSaveAsync(inscription);
            }).Unwrap();
        // end IPelreniaInscriptionWriter

        protected override IObservable<string?> WorkActiveTrigger(Models.Basic.IAppState appState)
        {
            // Work activation is driven by AppState's activation stream rather than by folder
            // changes alone.
            return appState.WorkActivationChanges;
        }

        /// <summary>
        /// Reading LibraryVM builds the Library panel if needed. The policy's decision then feeds
        /// the orchestrator and the run history first. hasWorkCurrent is set before the pages are
        /// built and ChangeHasWork is pushed, so CanOpenNow, called by startupPage.Offer, already
        /// sees the new value. The closing RunAsync is not awaited.
        /// </summary>
        protected override async Task WorkActiveChanged(string? folderWorkActive)
        {
            var work = LibraryVM?.WorksVM.WorkActive;
            // A work folder outside the library counts as no library work.
            if (WorkFolderScope.IsOutsideLibrary(AppState.FolderWorks, AppState.FolderWorkActive))
                work = null;

            var decision = workActivationPolicy.Decide(AppState.FolderWorkActive, AppState.CustomFileActive,
                work != null, (work as Models.HubWorks.ObjectCodeID)?.GetFolder(),
                (work as Models.HubWorks.WorkInfoBase)?.Title);
            // The orchestrator and the run history receive the same folder, so history entries are
            // filed under the work the run belongs to.
            run.SetWork(decision.Folder, decision.Title);
            historyWorkFolder = decision.Folder;
            HistorySignals!.WorkChanged(decision.Folder);

            if (decision.WorkTitleOverride is { } titleOverride)
                ChangeWorkTitle.OnNext(titleOverride);

            hasWorkCurrent = decision.HasWork;
            // The shell's pages are made once a work is open, so the pages the sidebar gates on their own facts
            // (data files for Processing, a result for Results) can report them.
            if (decision.HasWork) MainNavigationPages.Build(this);
            // Goes through the main-thread ObserveOn, so HasWork may lag behind hasWorkCurrent.
            ChangeHasWork.OnNext(decision.HasWork);

            // Each activation gives the startup restorer another chance to open the saved page,
            // now that its gate may allow it.
            startupPage?.Offer();

            run.RunAsync('r');
        }

        public override void IsClosing()
        {
            // The base class closes first. Then each created panel closes, and a side pane that
            // was actually built is disposed.
            base.IsClosing();

            // The child panels that were created, then a side pane that was actually built.
            foreach (var panel in MaterializedPanels) panel.IsClosing();
            (SidePane as IDisposable)?.Dispose();
        }

        internal Models.Basic.PoolBrivirel? GetPool() => Pool;

        public void ChangeModeDev()
        {
            Pool?.ChangeModeDev();
            LibraryVM?.WorksVM.ReloadTilesInView();
        }

        /// <summary>
        /// Resyncs when the orchestrator's running state differs from the published IsRunning,
        /// pushing the orchestrator's value.
        /// </summary>
        public void MainViewInitialized()
        {
            //because run.IsRunning can change on the Initialized method
            if (run.HasJob && run.IsRunning != IsRunning)
                ChangeIsRunning.OnNext(run.IsRunning);
        }

        /// <summary>
        /// Opacity comes from the transparency percentage when transparency is on: 30 gives 0.7,
        /// and 150 clamps to 0. Without transparency, opacity is 1.0. Only the all-transparent case
        /// uses the fixed black or white tints; the other cases use the accent colour for the
        /// theme.
        /// </summary>
        private void ApplyAcrylic(bool isTransparent, bool isAllTransparent, bool isDark, double transparency,
            byte[]? accentColorLight2, byte[]? accentColorDark2)
        {
            if (isTransparent && isAllTransparent)
            {
                ChangeOpacityAcrylic.OnNext(
                    NumbersMethods.Clamp(1.0 - (transparency / 100), 0.0, 1.0));
                AcrylicTintColor = isDark ? AcrylicColorDark : AcrylicColorLight;
            }
            else if (isTransparent && !isAllTransparent)
            {
                ChangeOpacityAcrylic.OnNext(
                    NumbersMethods.Clamp(1.0 - (transparency / 100), 0.0, 1.0));
                AcrylicTintColor = isDark ? accentColorDark2 : accentColorLight2;
            }
            else
            {
                ChangeOpacityAcrylic.OnNext(1.0);
                AcrylicTintColor = isDark ? accentColorDark2 : accentColorLight2;
            }
        }

        public void ChangeWindowState(int value) => WindowsState = value;

        #endregion

        /// <summary>
        /// Starts on Home at once. The restorer then offers the saved page now and again on each
        /// work activation, until navigation cancels it or start-up closes it.
        /// </summary>
        internal void BeginStartupPageRestore(int savedPage)
        {
            // The program opens on Home; a saved page that can open replaces it.
            ShowStartupPage(MainPage.Home);
            startupPage = new StartupPageRestorer(savedPage, CanOpenNow, ShowStartupPage);
            startupPage.Offer();
        }

        /// <summary>
        /// Uses Created for each panel, so checking whether a page can open never builds one.
        /// Panels not yet built count as having no data files and no result.
        /// </summary>
        private bool CanOpenNow(MainPage page)
            => MainPageGate.For(page, hasWorkCurrent,
                diffractogramProcessingSlot.Created?.HasDataFiles ?? false,
                diffractogramSlot.Created?.HasResult ?? false,
                resultsSlot.Created?.HasResult ?? false,
                ModeDev).Item1;

        /// <summary>
        /// The flag tells RecordPage that this navigation comes from the restore, so it must not
        /// cancel it. The finally clears the flag even when ShowPage throws.
        /// </summary>
        private void ShowStartupPage(MainPage page)
        {
            restoringStartupPage = true;

            try
            {
                ((INavigationHost)this).ShowPage(page);
            }
            finally
            {
                restoringStartupPage = false;
            }
        }

        /// <summary>
        /// A page's MainPage value is its index in PageTypes. Only an exact type match counts; a
        /// subclass or an unknown view model gives null.
        /// </summary>
        private static MainPage? PageOf(object? content)
        {
            if (content is null) return null;
            var types = MainNavigationPages.PageTypes;
            for (var i = 0; i < types.Count; i++)
                if (types[i] == content.GetType()) return (MainPage)i;
            return null;
        }

        /// <summary>Opens the help page in the content area. `shortcuts` shows the keyboard
        /// shortcut reference rather than a section.</summary>
        public void ShowHelp(string? section = null, bool shortcuts = false)
        {
            // Shortcuts take precedence over a section. With neither, the page keeps whatever it
            // last showed.
            var page = HelpPage;
            if (shortcuts)
                page.ShowShortcuts();
            else if (section != null)
                page.OpenSection(section);
            Content = page;
        }

        /// <summary>The ? button sits in the banner, above every page, so it opens the manual at the
        /// section of the page in front.</summary>
        internal void ShowHelpForCurrentPage()
        {
            // Pressing the banner's ? while help is in front changes nothing.
            if (Content is HelpPageViewModel) return;

            // The tools page knows which manual section its current tool points at.
            if (Content is Tools.ToolsViewModel tools && tools.CurrentManualSection is { } section)
            {
                ShowHelp(section);
                return;
            }

            // Content that is not a known page makes GetValueOrDefault give the MainPage with
            // value 0.
            ShowHelp(HelpTopics.SectionFor(PageOf(Content).GetValueOrDefault()));
        }

        void Tools.IHelpNavigator.OpenSection(string? section)
        {
            // The same place the banner's ? opens, then the requested section.
            ShowHelp("Brivirel - A Dedicated User Interface");
            if (section is not null) HelpPage.OpenSection(section);
        }

        /// <summary>
        /// Persists the page in front as LastPage. Opening help or another page by hand cancels a
        /// pending restore; visiting the Library does not.
        /// </summary>
        private void RecordPage(object? content)
        {
            if (content is null) return;

            // The help page is not remembered as a page.
            if (content is HelpPageViewModel)
            {
                if (!restoringStartupPage)
                    startupPage?.Cancel();
                return;
            }

            if (PageOf(content) is not { } page) return;

            if (!restoringStartupPage && page != MainPage.Library)
                startupPage?.Cancel();

            // Only pages found by PageOf reach this point, so LastPage always holds a valid page
            // index.
            if (ToXML != null) ToXML.LastPage = (int)page;
        }

        /// <summary>
        /// Waits for the library load, ignoring its failure, before closing the restorer, so the
        /// saved page still gets its chance during loading.
        /// </summary>
        private async Task CloseStartupPageRestoreAsync()
        {
            try
            {
                if (libraryLoad is not null)
                    await libraryLoad;
            }
            catch (Exception)
            {
            }

            startupPage?.Close();
            startupPage = null;
        }

        public void ShowArgs(string[] args)
        {
            // Lists each argument on its own line in a success notification.
            AddNotification(GOSMessageType.Success, "Args: " + string.Join("\r\n", args));
        }

        public Task? StartupTask { get; private set; }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // ??= makes start-up run once per instance, however many times the view appears.
            StartupTask ??= RunStartupAsync();
        }

        /// <summary>
        /// Waits for initialisation. It stops early when the pool was never set. It then points the
        /// COD service at the pool's paths, runs the lifecycle start-up and closes the page
        /// restore. A failure is reported without notifying the user.
        /// </summary>
        private async Task RunStartupAsync()
        {
            try
            {
                await InitializationTask;
                if (Pool == null)
                    return;

                // The paths are set only when the pool names a COD database file.
                if (string.IsNullOrWhiteSpace(Pool.FileCODDatabase) is false)
                    codDatabase?.SetPaths(Pool.FileCODDatabase, Pool.FileCODLocalVersion);

                // Built on first start-up and kept.
                lifecycle ??= new AppLifecycleService(this, cloudFolder, processControl, SettingsVM!,
                    updateService, manualAndTutorial, codDatabase);
                await lifecycle.RunStartupAsync(AppState.FolderUser);
                await CloseStartupPageRestoreAsync();
            }
            catch (Exception ex)
            {
                try { await SendException(ex, "Startup", null, false); }
                catch { }
            }
        }

        #region Host implementations (the services' seams onto this ViewModel)

        IAppState IManualAndTutorialHost.AppState => AppState;
        Library.IWorkTreeSync? IManualAndTutorialHost.WorkTree => LibraryVM?.WorksVM;

        void IManualAndTutorialHost.Notify(byte severity, string message)
            => AddNotification(severity, message);

        void IManualAndTutorialHost.NotifyFromResult(GOSResult result)
            => AddNotifierFromResult(result, false);

        Task IManualAndTutorialHost.ReportExceptionAsync(Exception ex, string? messageExtra, string? userMessage,
            bool notifyUser) => SendException(ex, messageExtra, userMessage, notifyUser);

        /// <summary>
        /// Writing is allowed only with a work open, no run in progress and Telchar idle.
        /// </summary>
        IObservable<bool> Tools.IActiveWorkInscriptionHost.CanWriteChanges =>
            this.WhenAnyValue(x => x.HasWork, x => x.IsRunning, x => x.IsTelcharRunning,
                (work, running, telchar) => work && !running && !telchar);

        IObservable<bool> Tools.IActiveWorkInscriptionHost.HasWorkChanges => ((INavigationHost)this).HasWorkChanges;

        /// <summary>
        /// Reads hasWorkCurrent and run.IsRunning directly, not the main-thread properties, so a
        /// check made just after a change sees the new state.
        /// </summary>
        bool Tools.IActiveWorkInscriptionHost.CanWriteNow => hasWorkCurrent && !run.IsRunning && !IsTelcharRunning;

        /// <summary>
        /// Builds the Model panel if needed; PeekActiveInscription is the variant that avoids
        /// building it.
        /// </summary>
        string Tools.IActiveWorkInscriptionHost.ReadActiveInscription()
            => PelreniaVM!.PelreniaEditorVM.GetDocumentText();

        // A never-opened editor is not created just to be read.
        string? Tools.IActiveWorkInscriptionHost.PeekActiveInscription()
            => pelreniaSlot.Created?.PelreniaEditorVM.GetDocumentText();

        /// <summary>
        /// Tracks the editor's text changes once the Model panel exists. The Created check lets the
        /// stream know whether a panel is already there.
        /// </summary>
        IObservable<System.Reactive.Unit> Tools.IActiveWorkInscriptionHost.InscriptionChanges =>
            EditorTextChanges.Of(pelreniaSlot.CreatedChanges, () => pelreniaSlot.Created is not null,
                panel => panel.PelreniaEditorVM.DocumentTextChanges.Select(
                    _ => System.Reactive.Unit.Default));

        /// <summary>
        /// Routed through the insertion coordinator on the UI thread, with a fixed summary for the
        /// applied settings.
        /// </summary>
        Task<bool> Tools.IActiveWorkInscriptionHost.WriteToActiveWorkAsync(string inscription) =>
            uiThreadServices.RunOnUIThreadAsync(
                () => modelInsertion.ApplyFullTextAsync(inscription, "Applied the diffractometer settings to the model.")).Unwrap();

        // IModelInsertionEditorHost. Availability is checked where the insertion is applied.
        bool IModelInsertionEditorHost.CanWriteNow => hasWorkCurrent && !run.IsRunning && !IsTelcharRunning;

        /// <summary>
        /// Shares the inscription host's stream, so both hosts agree on when writing is allowed.
        /// </summary>
        IObservable<bool> IModelInsertionEditorHost.CanWriteChanges =>
            (this as Tools.IActiveWorkInscriptionHost).CanWriteChanges;

        /// <summary>
        /// Telchar counts as running, so the reason reads "Wait for the run to stop." while it
        /// works.
        /// </summary>
        IObservable<string?> IModelInsertionEditorHost.BlockedReasonChanges =>
            this.WhenAnyValue(x => x.HasWork, x => x.IsRunning, x => x.IsTelcharRunning,
                (work, running, telchar) => BlockedReason(work, running || telchar));

        // BlockedReason already falls back to the work-first message while no work is open, which is
        // exactly what a proposal arriving in that moment should show.
        string IModelInsertionEditorHost.BlockedReasonNow
            => BlockedReason(hasWorkCurrent, run.IsRunning || IsTelcharRunning) ?? string.Empty;

        /// <summary>
        /// Reading it builds the Model panel if needed.
        /// </summary>
        Pelrenia.IModelEditTarget IModelInsertionEditorHost.Editor => PelreniaVM!.PelreniaEditorVM;

        void IModelInsertionEditorHost.ShowModel() => Content = PelreniaVM;

        /// <summary>
        /// UseInModel and AddPhaseToModel have their own settings; any other action uses
        /// PreviewApplyToModel.
        /// </summary>
        bool IModelInsertionEditorHost.GetPreview(ModelInsertionAction action)
            => action switch
            {
                ModelInsertionAction.UseInModel => SettingsVM!.PreviewUseInModel,
                ModelInsertionAction.AddPhaseToModel => SettingsVM!.PreviewAddPhaseToModel,
                _ => SettingsVM!.PreviewApplyToModel,
            };

        /// <summary>
        /// Mirrors GetPreview's mapping, so each action reads back the flag it set.
        /// </summary>
        void IModelInsertionEditorHost.SetPreview(ModelInsertionAction action, bool value)
        {
            switch (action)
            {
                case ModelInsertionAction.UseInModel:
                    SettingsVM!.PreviewUseInModel = value;
                    break;
                case ModelInsertionAction.AddPhaseToModel:
                    SettingsVM!.PreviewAddPhaseToModel = value;
                    break;
                default:
                    SettingsVM!.PreviewApplyToModel = value;
                    break;
            }
        }

        /// <summary>
        /// Shows the preview with Insert and Cancel buttons and returns the dialog's nullable
        /// choice.
        /// </summary>
        Task<bool?> IModelInsertionEditorHost.ShowPreviewAsync(ModelInsertionPreviewViewModel preview, string title)
            => FromViewModelDialog(preview, title, ["Insert", "Cancel"]);

        void IModelInsertionEditorHost.Notify(byte severity, string message)
            => AddNotification(severity, message);

        void IModelInsertionEditorHost.Notify(byte severity, string message, string? actionText, Action? action)
            => AddNotification(severity, message, true, actionText, action);

        /// <summary>
        /// No work takes precedence: hasWork false with running true still gives "Open or create a
        /// work first.", and null means nothing blocks.
        /// </summary>
        private static string? BlockedReason(bool hasWork, bool running)
        {
            if (!hasWork) return "Open or create a work first.";
            return running ? "Wait for the run to stop." : null;
        }

        Task<bool?> IAppLifecycleHost.ConfirmAsync(string message, string confirm, string keep)
            => NamedConfirmDialog(message, confirm, keep);

        async Task IAppLifecycleHost.AcknowledgeAsync(string message) => await OkDialog(message);

        void IAppLifecycleHost.Notify(byte severity, string message) => AddNotification(severity, message);

        Task IAppLifecycleHost.ReportExceptionAsync(Exception ex, string? messageExtra, string? userMessage,
            bool notifyUser) => SendException(ex, messageExtra, userMessage, notifyUser);

        /// <summary>
        /// Both values are set together, so the message always belongs to the current syncing
        /// state.
        /// </summary>
        void IAppLifecycleHost.SetCloudSyncState(bool isSyncing, string message)
        {
            IsCloudSyncing = isSyncing;
            CloudSyncMessage = message;
        }

        /// <summary>
        /// Builds the Library panel if needed and keeps its load task. If the panel cannot be
        /// built, libraryLoad keeps its previous value.
        /// </summary>
        void IAppLifecycleHost.StartLibraryLoad()
        {
            var library = librarySlot.Get();
            if (library != null)
                libraryLoad = library.LoadAllLibrary();
        }

        // Held so the start-up page restore can wait for the library to finish loading.
        private Task? libraryLoad;
        /// <summary>
        /// The services below are assigned in the constructor; lifecycle is built later, in
        /// RunStartupAsync.
        /// </summary>
        private readonly ManualAndTutorialService manualAndTutorial;
        private readonly HelpViewModel help;
        private readonly IJobRunnerFactory jobRunnerFactory;
        private readonly IProcessControlService processControl;
        private readonly ICloudFolderService cloudFolder;
        private readonly IUpdateService updateService;
        private readonly ICodDatabaseService codDatabase;
        private AppLifecycleService? lifecycle;
        /// <summary>
        /// Turns the active folder, the custom file and the library work into the folder, title and
        /// has-work decision used by WorkActiveChanged.
        /// </summary>
        private readonly WorkActivationPolicy workActivationPolicy = new();
        private readonly RunOrchestrator run;
        private readonly ModelInsertionCoordinator modelInsertion;
        /// <summary>
        /// Each panel slot builds its panel on first Get and exposes it through Created afterwards.
        /// </summary>
        private readonly PanelSlot<HomeViewModel> homeSlot;
        private readonly PanelSlot<Library.LibraryViewModel> librarySlot;
        private readonly PanelSlot<Pelrenia.PelreniaViewModel> pelreniaSlot;
        private readonly PanelSlot<Diffractogram.DiffractogramViewModel> diffractogramSlot;
        private readonly PanelSlot<Results.ResultsViewModel> resultsSlot;
        private readonly PanelSlot<Files.FilesViewModel> filesSlot;
        private readonly PanelSlot<DiffractogramProcessingViewModel> diffractogramProcessingSlot;
        private readonly PanelSlot<Tools.ToolsViewModel> toolsSlot;
        /// <summary>
        /// Null before BeginStartupPageRestore and after CloseStartupPageRestoreAsync.
        /// </summary>
        private StartupPageRestorer? startupPage;
        /// <summary>
        /// True only while ShowStartupPage is navigating.
        /// </summary>
        private bool restoringStartupPage;

        /// <summary>
        /// Passed to RunFailureReporter for user-visible run failures.
        /// </summary>
        private readonly ITelemetryScrubber runFailureScrubber = new TelemetryExportScrubber();
        private SettingsViewModel? settingsVM;
        /// <summary>
        /// Holds Observable.Return(false) until the constructor replaces it.
        /// </summary>
        private IObservable<bool> runBarCanRun = Observable.Return(false);
        private RunHistoryHostSignals? historySignals;
        /// <summary>
        /// Set on each activation and exposed only while hasWorkCurrent is true.
        /// </summary>
        private string? historyWorkFolder;

        /// <summary>
        /// Built on first use from the orchestrator's events and result reads, and delivered on the
        /// main thread.
        /// </summary>
        private RunHistoryHostSignals HistorySignals =>
            historySignals ??= new RunHistoryHostSignals(run.Events, run.ResultsRead, RxSchedulers.MainThreadScheduler.AsScheduler());

        IObservable<bool> Brivirel.ViewModels.Base.IRunStopper.IsRunningChanges =>
            this.WhenAnyValue(x => x.IsRunning);

        /// <summary>
        /// Shares the run bar's stream, so a walk is offered only under the same conditions as a
        /// run.
        /// </summary>
        IObservable<bool> Brivirel.ViewModels.Base.IRunStarter.CanWalkChanges => runBarCanRun;

        /// <summary>
        /// Returns the run task, unlike the command path, so the caller can await the walk.
        /// </summary>
        Task Brivirel.ViewModels.Base.IRunStarter.WalkAsync() => run.RunAsync('W');

        void IRunBarHost.Notify(byte severity, string message, bool showBalloon, string? actionText, Action? action)
            => AddNotification(severity, message, showBalloon, actionText, action);

        Task IRunBarHost.ReportExceptionAsync(Exception ex, string? messageExtra, string? userMessage,
            bool notifyUser) => SendException(ex, messageExtra, userMessage, notifyUser);

        // Follows the agent while it works. A null means "do not follow".
        bool IFollowAgentHost.IsFollowEnabled => settingsVM?.FollowAssistant ?? false;

        /// <summary>
        /// Null when the Library panel was never built or no work is active.
        /// </summary>
        string? IFollowAgentHost.ActiveWorkCode => librarySlot.Created?.WorksVM.WorkActive?.CodeID;

        // The edit buffer itself, not whether it has been saved: a script that was
        // edited but not saved is unsaved work, and an agent replaying a resolution
        // must not switch the work out underneath it.
        bool IFollowAgentHost.HasUnsavedEdit => pelreniaSlot.Created?.PelreniaEditorVM?.HasUnsavedEdit ?? false;

        /// <summary>
        /// Any one of the three running signals counts as a run in progress.
        /// </summary>
        bool IFollowAgentHost.IsGuiRunActive => run.IsRunning || IsRunning || IsTelcharRunning;

        Task<bool> IFollowAgentHost.OpenWorkAsync(string code) => OpenWorkFromAssistantAsync(code);

        /// <summary>
        /// Builds the Model panel if needed and highlights the lines in Workfile.sin under the
        /// given work folder.
        /// </summary>
        void IFollowAgentHost.ShowEditedLines(string workFolder, int firstLine, int lastLine)
            => pelreniaSlot.Get()?.PelreniaEditorVM?.RequestAgentEditHighlight(
                Path.Combine(workFolder, "Workfile.sin"), firstLine, lastLine);

        void IFollowAgentHost.SetAgentRun(string readablePath, bool running)
            => RunBar.SetAgentRun(readablePath, running);

        // Results keeps running history per work, and a run can outlive the work the user
        // has moved on to.
        void IFollowAgentHost.AgentRunInWork(string workFolder, bool running)
            => HistorySignals.AgentRun(workFolder, running);

        IObservable<System.Reactive.Unit> Results.IRunHistoryHost.HistoryChanges => HistorySignals.Changes;

        IObservable<string?> Results.IRunHistoryHost.RestoreBlockedReasonChanges
            => HistorySignals.RestoreBlockedReason(((IModelInsertionEditorHost)this).BlockedReasonChanges);

        /// <summary>
        /// With no work open, history has no folder to read from.
        /// </summary>
        string? Results.IRunHistoryHost.WorkFolder => hasWorkCurrent ? historyWorkFolder : null;

        /// <summary>
        /// Resolved on every read, so a recorder registered later is picked up. With no recorder
        /// registered, the result is null.
        /// </summary>
        IRunHistoryStore? Results.IRunHistoryHost.Store
            => Locator.ConstantContainer.Resolve<IRunHistoryRecorder>()?.Store;

        /// <summary>
        /// Goes through the same insertion coordinator as other editor writes, on the UI thread.
        /// </summary>
        Task<bool> Results.IRunHistoryHost.WriteToEditorAsync(string inscription, string summary, string? noChangeSummary)
            => uiThreadServices.RunOnUIThreadAsync(
                () => modelInsertion.ApplyFullTextAsync(inscription, summary, noChangeSummary)).Unwrap();

        void Results.IRunHistoryHost.ShowModel() => Content = PelreniaVM;

        void Results.IRunHistoryHost.Notify(byte severity, string message) => AddNotification(severity, message);

        IObservable<bool> IRunHistoryStripHost.IsModelPageChanges =>
            this.WhenAnyValue(x => x.Content).Select(content => content is Pelrenia.PelreniaViewModel);

        /// <summary>
        /// Converts to the Unit alias that the strip's host interface uses.
        /// </summary>
        IObservable<Unit> IRunHistoryStripHost.HistoryChanges => HistorySignals.Changes.Select(_ => Unit.Default);

        // Shared with the Results button itself, rather than restating "a past run without a result
        // has nothing to show" in a second place that could forget it.
        IObservable<bool> IRunHistoryStripHost.CanOpenResultsChanges => ((INavigationHost)this).HasResultsChanges;

        // Delegated rather than restated, so the two properties cannot drift apart.
        string? IRunHistoryStripHost.WorkFolder => ((Results.IRunHistoryHost)this).WorkFolder;

        IRunHistoryStore? IRunHistoryStripHost.Store => ((Results.IRunHistoryHost)this).Store;

        /// <summary>
        /// The Get after ShowPage ensures the Results panel exists before it is asked to show its
        /// history.
        /// </summary>
        void IRunHistoryStripHost.OpenHistory()
        {
            ((INavigationHost)this).ShowPage(MainPage.Results);
            resultsSlot.Get()?.ShowHistory();
        }

        Task IRunHistoryStripHost.ReportExceptionAsync(Exception ex, string? messageExtra, string? userMessage, bool notifyUser)
            => SendException(ex, messageExtra, userMessage, notifyUser);

        /// <summary>Shows the Library with its COD view.</summary>
        private void ShowCodLibrary()
        {
            var library = librarySlot.Get();
            if (library == null) return;
            Content = library;
            library.ShowCod();
        }

        /// <summary>Imports the files a new work was created with, seeds the model from them,
        /// and shows the new work's data once it is active.</summary>
        private async Task OnWorkCreatedAsync(Library.LibraryWorksViewModel.NewWorkResult created)
        {
            if (created.Files.Count > 0)
            {
                // Import and model seed are skipped when the Data panel cannot be built.
                var files = filesSlot.Get()?.FilesListVM;
                if (files != null)
                {
                    await files.ImportAsync(created.Files);
                    await NewWorkModelSeed.SeedAsync(created.Files, files.DataFilesAmong,
                        () => librarySlot.Get()?.WorksVM.WorkActive == created.Work && hasWorkCurrent,
                        request => modelInsertion.InsertAsync(request));
                }
            }

            if (librarySlot.Get()?.WorksVM.WorkActive == created.Work && hasWorkCurrent)
                ((INavigationHost)this).ShowPage(MainPage.Data);
        }

        #endregion

        #region Host implementations (the other services' seams onto this ViewModel)

        // The Home page's data, delegated to the Library's works collection so its card list
        // cannot drift from the one the Library page shows.
        IObservable<IReadOnlyList<Models.HubWorks.WorkInfo>> IHomeHost.LibraryWorksChanges
            => librarySlot.Get()?.WorksVM.WorksChanges ?? Observable.Return<IReadOnlyList<Models.HubWorks.WorkInfo>>(Array.Empty<Models.HubWorks.WorkInfo>());

        // The same route the Library's own tiles take. A tile clicked from Home shows the
        // work's model once it is the active one.
        async Task IHomeHost.OpenWorkAsync(Models.HubWorks.WorkInfo work)
        {
            // A Library that cannot be built makes opening a work from Home do nothing.
            var works = librarySlot.Get()?.WorksVM;
            if (works == null) return;

            await works.OpenWorkAsync(work);
            // ReferenceEquals confirms the clicked work itself became active, not merely an equal
            // one.
            if (ReferenceEquals(works.WorkActive, work) && hasWorkCurrent)
                ((INavigationHost)this).ShowPage(MainPage.Model);
        }

        // The same creation the Library's New work button does.
        Task IHomeHost.NewWorkAsync() => librarySlot.Get()?.WorksVM.NewWorkAsync() ?? Task.CompletedTask;

        /// <summary>
        /// Returns false when the Library is unavailable or opening by code fails. It returns true
        /// once the open succeeds, even when the model is not shown.
        /// </summary>
        private async Task<bool> OpenWorkFromAssistantAsync(string code)
        {
            var works = librarySlot.Get()?.WorksVM;
            if (works is null) return false;
            if (!await works.OpenWorkByCodeAsync(code)) return false;
            // A tile click shows the model only when a work is now live; do the same
            // here because the tool path bypasses the collection command.
            if (((Models.HubWorks.ObjectCodeID?)works.WorkActive)?.CodeID == code && hasWorkCurrent)
                ((INavigationHost)this).ShowPage(MainPage.Model);
            return true;
        }

        void IHomeHost.ShowPage(MainPage page) => Navigation.Navigate(page);

        void IHomeHost.ShowCodLibrary() => ShowCodLibrary();

        Task IHomeHost.OpenManualAsync() => help.OpenPelreniaManualAsync();

        Task Brivirel.ViewModels.Base.IPelreniaManualOpener.OpenPelreniaManualAsync() => help.OpenPelreniaManualAsync();

        Task IHomeHost.OpenYoutubeAsync() => help.OpenBrivirelYoutubeAsync();

        Task IHomeHost.ShowWhatsNewAsync() => help.ShowAboutAsync(true);

        /// <summary>
        /// The run targets read the panel properties, so a run builds the Model and Fit panels it
        /// writes to.
        /// </summary>
        Pelrenia.IRunEditor? IRunHost.Editor => PelreniaVM!.PelreniaEditorVM;

        Pelrenia.IRunTerminal? IRunHost.Terminal => PelreniaVM!.PelreniaTerminalErrorVM;

        LiveCharts.IRunChartTarget? IRunHost.EditorChart => PelreniaVM!.PelreniaChartsVM;

        Diffractogram.IRunDiffractogramTarget? IRunHost.Diffractogram => DiffractogramVM;

        void IRunHost.SetRunning(bool isRunning)
            => ChangeIsRunning.OnNext(isRunning);

        void IRunHost.SetChi2(double? chi2)
        {
        }

        void IRunHost.SetTelcharRunning(bool isRunning)
        {
            IsTelcharRunning = isRunning;
        }

        /// <summary>
        /// Assumes the pool is set, as it is once initialisation succeeds.
        /// </summary>
        void IRunHost.SetHasPelreniaResult(bool hasResult)
        {
            Pool!.HasPelreniaResult = hasResult;
        }

        /// <summary>
        /// Stores Chi2 always and Rwp only when it was read. Nothing is recorded for a work outside
        /// the library or when no work is active.
        /// </summary>
        void IRunHost.RecordRunQuality(float chi2, float? rwp)
        {
            // Records Chi2 (and Rwp, when it was read) on the active work so its tile shows both.
            if (WorkFolderScope.IsOutsideLibrary(AppState.FolderWorks, AppState.FolderWorkActive))
                return;
            var work = librarySlot.Get()?.WorksVM.WorkActive;
            if (work == null) return;
            if (rwp is { } r) work.SetRwp(r);
            work.Chi2 = chi2;
        }

        void IRunHost.ShowEditorInsteadOfDiffractogram()
        {
            /* Diffractogram is its own page now; nothing to swap. */
        }

        void IRunHost.Notify(byte severity, string message, bool showBalloon)
            => AddNotification(severity, message, showBalloon);

        /// <summary>
        /// The fixed button labels frame the question as stopping the run to switch work.
        /// </summary>
        Task<bool?> IRunHost.ConfirmAsync(string message)
            => NamedConfirmDialog(message, "Stop and switch", "Keep running");

        /// <summary>
        /// A report that should not reach the user goes straight to SendException. One that should
        /// goes through RunFailureReporter with the scrubber and the current time.
        /// </summary>
        Task IRunHost.ReportExceptionAsync(Exception ex, string? messageExtra, string? userMessage, bool notifyUser)
        {
            if (!notifyUser)
                return SendException(ex, messageExtra, userMessage, false);

            return RunFailureReporter.ReportAsync(this, ex, messageExtra, userMessage,
                runFailureScrubber, DateTimeOffset.Now);
        }

        bool IRunHost.NotifyRunFailure(RunFailureNotice notice, string? details, Exception? exception)
        {
            return NotifyRunFailure(notice, details, exception);
        }

        RunFailureEnvironment? IRunHost.FailureEnvironment => FailureEnvironment;

        bool IRunFailureReportHost.TryNotifyEnvironmentFailure(Exception ex)
            => base.TryNotifyEnvironmentFailure(ex);

        Task<bool> IRunFailureReportHost.SendTelemetryAsync(Exception ex, string? messageExtra)
            => base.SendTelemetryAndAdviseAsync(ex, messageExtra);

        RunFailureEnvironment? IRunFailureReportHost.FailureEnvironment => FailureEnvironment;

        void IRunFailureReportHost.NotifyRunFailure(RunFailureNotice notice, string? details)
            => NotifyRunFailure(notice, details, null);

        /// <summary>
        /// Null when AppState is null. A missing version becomes a null string rather than an
        /// error.
        /// </summary>
        private RunFailureEnvironment? FailureEnvironment
        {
            get
            {
                var state = AppState;
                return state is null
                    ? null
                    : new RunFailureEnvironment(
                        state.BrivirelVersion?.ToString(), state.PelreniaVersion?.ToString(), state.OSVersion);
            }
        }

        /// <summary>
        /// An environment failure the base class recognises replaces the generic notice, and the
        /// method returns true. Otherwise it shows the notice with copy and log-folder actions and
        /// returns false.
        /// </summary>
        private bool NotifyRunFailure(RunFailureNotice notice, string? details, Exception? exception)
        {
            if (exception is not null && base.TryNotifyEnvironmentFailure(exception))
                return true;

            AddNotification(notice.Severity, notice.Message, true,
                "Copy details", () => CopyToClipBoard(details),
                "Open log folder", OpenLogFolder);
            return false;
        }

        // Opens the exceptions folder under the control folder, or the control folder itself.
        private void OpenLogFolder()
        {
            var state = AppState;
            if (state is null || string.IsNullOrWhiteSpace(state.FolderControl)) return;

            // Falls back to a plain FolderLauncher when none is registered. If the Exceptions
            // folder cannot be opened, it opens the control folder.
            var launcher = Locator.ConstantContainer.Resolve<IFolderLauncher>() ?? new FolderLauncher();
            if (!launcher.TryOpenFolder(Path.Combine(state.FolderControl, "Exceptions")))
                launcher.TryOpenFolder(state.FolderControl);
        }

        IObservable<bool> INavigationHost.HasWorkChanges => this.WhenAnyValue(x => x.HasWork);

        // Panels not yet created report nothing rather than being created just for the sidebar.
        IObservable<bool> INavigationHost.HasDataFilesChanges =>
            PanelFact(diffractogramProcessingSlot, vm => vm.WhenAnyValue(x => x.HasDataFiles));

        IObservable<bool> INavigationHost.HasFitResultChanges =>
            PanelFact(diffractogramSlot, vm => vm.WhenAnyValue(x => x.HasResult));

        IObservable<bool> INavigationHost.HasResultsChanges =>
            PanelFact(resultsSlot, vm => vm.WhenAnyValue(x => x.HasResult));

        IObservable<bool> INavigationHost.ModeDevChanges => this.WhenAnyValue(x => x.ModeDev);

        IObservable<string?> INavigationHost.WorkTitleChanges => this.WhenAnyValue(x => x.WorkTitle);

        /// <summary>
        /// A page with no panel leaves Content unchanged.
        /// </summary>
        void INavigationHost.ShowPage(MainPage page)
        {
            var panel = MainNavigationPages.Get(this, page);
            if (panel != null) Content = panel;
        }

        void INavigationHost.Notify(byte severity, string message, bool showBalloon)
            => AddNotification(severity, message, showBalloon);

        Task INavigationHost.ReportExceptionAsync(Exception ex, string? messageExtra, string? userMessage, bool notifyUser)
            => SendException(ex, messageExtra, userMessage, notifyUser);

        // False until the panel is created, then the panel's own fact.
        private static IObservable<bool> PanelFact<T>(PanelSlot<T> slot,
            Func<T, IObservable<bool>> fact) where T : ViewModelPageBase
            => Observable.Switch(slot.CreatedChanges.Select(fact))
                .StartWith(false).DistinctUntilChanged();

        #endregion

        #region IRunBarHost — what the always-visible run bar needs of this ViewModel

        IObservable<RunEvent> IRunBarHost.RunEvents => run.Events;

        IObservable<bool> IRunBarHost.CanRunChanges => runBarCanRun;

        IObservable<bool> IRunBarHost.IsRunningChanges => this.WhenAnyValue(x => x.IsRunning);

        IObservable<string?> IRunBarHost.WorkTitleChanges => this.WhenAnyValue(x => x.WorkTitle);

        /// <summary>
        /// The run bar shows only while Model, Fit or Results is in front.
        /// </summary>
        IObservable<bool> IRunBarHost.ShowsRunBarChanges =>
            this.WhenAnyValue(x => x.Content)
                .Select(content => content is Pelrenia.PelreniaViewModel
                    or Diffractogram.DiffractogramViewModel or Results.ResultsViewModel);

        /// <summary>
        /// Starts the run without awaiting it.
        /// </summary>
        void IRunBarHost.Run(char mode) => run.RunAsync(mode);

        /// <summary>
        /// Stops the run and completes once it has actually ended.
        /// </summary>
        Task IRunBarHost.StopAsync() => run.StopRunAndWaitAsync();

        void IRunBarHost.ShowPage(MainPage page) => Navigation.Navigate(page);

        /// <summary>
        /// Builds the Model panel if needed to move to the line.
        /// </summary>
        void IRunBarHost.GoToModelLine(int line)
            => pelreniaSlot.Get()?.PelreniaEditorVM?.GoToLocation(line);

        #endregion

        /// <summary>
        /// Being async void, it gives the caller no task to await; the report continues after the
        /// call returns.
        /// </summary>
        public async void SendException(Exception ex, string? messageExtra, bool notifyUser)
        {
            await base.SendException(ex, messageExtra, null, notifyUser);
        }
    }
}
