using BaseLibrary;
using BaseLibrary.DependencyInjection;
using SolteLin;
using ElmeVex;
using EvroMex;
using Brivirel.Models.Basic;
using Brivirel.Models.ToXML;
using ReactiveUI;
using ReactiveUI.Binding; // Para WhenAnyValueUnsafe
using ReactiveUI.Binding;
using ReactiveUI;
using System;
using System.IO;
using System.Linq.Expressions;
using System.Reactive; // Para Unit
using System.Reactive.Disposables;
using System.Reactive.Linq; // Para Skip, OfType, Select
using System.Reactive.Subjects; // Para Subject
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace Brivirel.ViewModels.Base
{
    /// <summary>
    /// Base for paginated ViewModels Views.
    /// Implement different properties of the ViewModel and links those changes from the elements of the View 
    /// Implement ICommand for different buttons in the View and links those Commands to methods in the ViewModel. 
    /// Methods in this View model uses Models and those Models use the BackgroundWorker of WorkBase
    /// </summary>
    public class ViewModelPageBase : ViewModelPageViewInterface
    {
        #region Properties in Settings

        /// <summary>
        /// Is the Settings, properties from this ViewModel is saved here
        /// </summary>
        protected PoolBrivirel Pool;

        /// <summary>
        /// Optional DI-backed application state.
        /// Views that already use PoolBrivirel can leave this null.
        /// </summary>
        private IAppState _resolvedAppState;

        /// <summary>
        /// This viewmodels is created inside this ViewModel
        /// </summary>
        protected ViewModelPageBase[] viewmodels;

        /// <summary>
        /// Total Viewmodels that this ViewModel contains
        /// </summary>
        protected virtual byte TotalViewModels { get => 0; }

        /// <summary>
        /// Propiedades de AppState
        /// </summary>
        protected string FolderUser
        {
            get => AppState?.FolderUser;
        }

        protected string FolderSettings
        {
            get => AppState?.FolderSettings;
        }

        protected IAppState AppState
        {
            // Pool wins when set, so the DI-resolved state is used only before SetPool runs; the
            // resolution is cached after the first non-null result.
            get => Pool ?? (_resolvedAppState ??= Locator.ConstantContainer.Resolve<IAppState>());
        }

        protected override string OSVersionForTelemetry
        {
            get => AppState?.OSVersion;
        }

        protected virtual IToXMLBase ToXMLBase
        {
            get;
            set;
        }

        #endregion
        #region Subscribers

        /// <summary>
        /// For generic subscriptions
        /// </summary>
        protected CompositeDisposable RUIDisposables = new();

        // Tracks the pool-dependent subscriptions (AppState notifications, events).
        // SetPool disposes and rebuilds it when the pool is swapped after first assignment.
        private CompositeDisposable poolDisposables = new();

        /// <summary>
        /// Internal observable property for Dev mode
        /// </summary>
        private ObservableAsPropertyHelper<bool> modeDev = ObservableAsPropertyHelper<bool>.Default();

        /// <summary>
        /// DevModet
        /// </summary>
        public bool ModeDev
        {
            get => this.modeDev.Value;
        }

        public bool IsSnap
        {
            get => AppState?.IsSnap ?? false;
        }

        #endregion Subscribers

        #region Methods for Inherited Constructor

        /// <summary>
        /// New system
        /// </summary>
        public ViewModelPageBase(IDialogService dialog = default, IGOSNotification notification = default,
            IExceptionServices exceptionServices = null, ICopyTextClipboard textClipboard = null) : 
            base(dialog, notification, exceptionServices, textClipboard)
        {
            // TotalViewModels is virtual and read from the base constructor, so an override must
            // return a constant and not depend on fields the subclass constructor sets.
            if (TotalViewModels > 0)
                viewmodels = new ViewModelPageBase[TotalViewModels];

            // Both hooks run from the base constructor, before any subclass constructor body, so
            // overrides see subclass fields still at their defaults.
            SetInitialValues();
            ReactiveCreate();
        }

        /// <summary>
        /// Values created at the start of the constructor
        /// </summary>
        protected virtual void SetInitialValues()
        { 
        
        }

        /// <summary>
        /// Values after pool is set
        /// </summary>
        protected virtual void ReactiveCreate()
        { 
        
        }

        #endregion Methods for Inherited Constructor

        #region Methods

        /// <summary>
        /// What this method do :
        /// 1 -Sets the pool and loads the settings of this ViewModel and its inner ViewModels
        /// 2 -Subscribes to the changes of the application state
        /// </summary>
        public async Task SetPool(PoolBrivirel pool)
        {
            if (pool is not null)
            {
                // Setting the same pool again is a no-op, so the subscriptions below are never
                // doubled for one pool.
                if (!ReferenceEquals(Pool, pool))
                {
                    // Drop subscriptions held against the previous pool before rebinding
                    if (Pool is not null)
                    {
                        // A CompositeDisposable cannot be reused once disposed, so a fresh one
                        // replaces it before any new pool subscription is added.
                        poolDisposables.Dispose();
                        poolDisposables = new CompositeDisposable();
                    }

                    Pool = pool;
                    // The settings folder is read after Pool is assigned, because FolderSettings
                    // goes through AppState, which prefers Pool.
                    ToXMLBase?.SetFolder(FolderSettings);

                    UpdatePropertiesAfterLoadXML();

                    ObserveAppStateModeDev();
                                        
                    // Inner view models get the same pool one after another, each awaited, before
                    // this one subscribes to AppState changes.
                    if(viewmodels is not null)
                        for (int i = 0; i < viewmodels.Length; i++)
                        {
                            if (viewmodels[i] is not null)
                                await viewmodels[i].SetPool(Pool);
                        }
                                        
                    // The work-active trigger skips its first emission by default, so the current
                    // value seen on subscribing does not count as a change.
                    AddPoolDisposable(SubscribeAsyncConcat(WorkActiveTrigger(AppState), WorkActiveChanged));
                    AddPoolDisposable(SubscribeAsyncConcat(AppState.DarkThemeChanges, _ => ThemeChanged()));
                    AddPoolDisposable(SubscribeAsyncConcat(AppState.PelreniaRunningChanges, _ => PelreniaRunningChanged()));
                                        
                    // CapturePostRun runs after the subscriptions exist, so changes it causes
                    // reach the handlers above.
                    AppState.CapturePostRun();

                    await AfterSetPool();
                }
            }
        }

        /// <summary>
        /// Properties from this class to update after set and the XML is loaded
        /// </summary>
        protected virtual void UpdatePropertiesAfterLoadXML() { }
        /// <summary>
        /// The OAPH field is replaced on every call; its subscription goes in poolDisposables and
        /// is dropped on the next pool swap.
        /// </summary>
        protected void ObserveAppStateModeDev() =>
            poolDisposables.Add(this.WhenAnyValueUnsafe(x => x.AppState.ModeDev)
                    .ObserveOn(RxSchedulers.MainThreadScheduler)
                    .ToProperty(this, x => x.ModeDev, out this.modeDev));

        /// <summary>
        /// What triger the change in WorkActive
        /// </summary>
        /// <param name="appState"></param>
        /// <returns></returns>
        protected virtual IObservable<string> WorkActiveTrigger(IAppState appState) =>
            appState.WorkActiveChanges.Skip(1);

        /// <summary>
        /// Operations after a new pool is set
        /// </summary>
        protected virtual async Task AfterSetPool()
        {
        }

        /// <summary>
        /// Closes the settings, the subscriptions and the inner ViewModels
        /// </summary>
        public override void IsClosing()
        {
            // Settings are closed before the subscriptions are disposed, then inner view models
            // are closed; a second call disposes already disposed containers again.
            ToXMLBase?.Closing();

            poolDisposables.Dispose();
            RUIDisposables.Dispose();

            if (viewmodels is not null)
                for (int i = 0; i < viewmodels.Length; i++)
                {
                    viewmodels[i]?.IsClosing();
                }
        }
        
        #endregion Operations in Background

        #region Rx helpers
        
        /// <summary>
        /// Track a ReactiveCommand's thrown exceptions so they are routed through the
        /// view's exception handling rather than being silently dropped.
        /// </summary>
        protected TCommand TrackCommand<TCommand>(TCommand command) where TCommand : IHandleObservableErrors
        {
            // The subscription lives in RUIDisposables, so it lasts for the whole view model, not
            // for one pool.
            RUIDisposables.Add(command.ThrownExceptions.Subscribe(HandleCommandException));
            return command;
        }

        /// <summary>
        /// Add a pool-lifetime disposable; it is disposed/rebuilt when SetPool swaps
        /// the pool, or when the view closes (IsClosing).
        /// </summary>
        protected void AddPoolDisposable(IDisposable disposable) =>
            poolDisposables.Add(disposable);

        /// <summary>
        /// Observe an async source and run the handler for every emission, awaiting
        /// the previous handler before starting the next (emissions queue, none are
        /// dropped). The handler is wrapped in Observable.FromAsync so an exception
        /// counts as a handled error (no UnhandledException) and routes through
        /// HandleSubscriptionException while the source keeps listening.
        /// </summary>
        protected IDisposable SubscribeAsyncConcat<T>(IObservable<T> source, Func<T, Task> handler)
        {
            // Catch inside each inner observable turns a handler failure into one Unit, so the
            // outer Concat never errors and later emissions still run.
            return source
                .Select(x => Observable.FromAsync(() => handler(x))
                    .Catch<System.Reactive.Unit, Exception>(ex =>
                    {
                        HandleSubscriptionException(ex);
                        return Observable.Return(System.Reactive.Unit.Default);
                    }))
                .Concat()
                .Subscribe(_ => { }, HandleSubscriptionException);
        }

        /// <summary>
        /// Observe the latest emission only: a new emission cancels an in progress handler.
        /// Use this when the handler is expensive (e.g. reloads the whole tree).
        /// </summary>
        protected IDisposable SubscribeAsyncSwitch<T>(IObservable<T> source, Func<T, Task> handler)
        {
            // Switch unsubscribes from the previous FromAsync, which only drops its result; the
            // running Task is not given a cancellation token here.
            // Observable.Switch by name: ReactiveUI.Binding (for WhenAnyValueUnsafe) has a Switch too.
            return Observable.Switch(source
                .Select(x => Observable.FromAsync(() => handler(x))
                    .Catch<System.Reactive.Unit, Exception>(ex =>
                    {
                        HandleSubscriptionException(ex);
                        return Observable.Return(System.Reactive.Unit.Default);
                    })))
                .Subscribe(_ => { }, HandleSubscriptionException);
        }

        /// <summary>
        /// Central handling for exceptions thrown by ReactiveCommands in views that
        /// track their commands with TrackCommand.
        /// </summary>
        protected virtual void HandleCommandException(Exception ex) =>
            RouteBackgroundException(ex, "ReactiveCommand");

        /// <summary>
        /// Central handling for exceptions thrown inside subscription handlers.
        /// </summary>
        protected virtual void HandleSubscriptionException(Exception ex) =>
            RouteBackgroundException(ex, "ReactiveSubscription");

        /// <summary>
        /// Reports an exception from a background command or subscription. Best effort only;
        /// the exception is dropped if even this fallback cannot run.
        /// </summary>
        private void RouteBackgroundException(Exception ex, string context)
        {
            try
            {
                // SendException is not awaited, so failures after its first await are not caught
                // by this try.
                SendException(ex, context, null, notifyUser: true);
            }
            catch
            {
                // A reporting failure must never crash the app handling the original exception.
            }
        }

        /// <summary>
        /// Actions when the active work folder changes
        /// </summary>
        /// <returns></returns>
        protected virtual async Task WorkActiveChanged(string folderWorkActive)
        {
        }

        /// <summary>
        /// Actions when Theme is changed
        /// </summary>
        /// <returns></returns>
        protected virtual async Task ThemeChanged()
        {

        }

        /// <summary>
        /// Actions when Pelrenia starts or stops running.
        /// </summary>
        protected virtual async Task PelreniaRunningChanged()
        {

        }      

        #endregion IViewModelBase

        #region Folders handling
        
        /// <summary>
        /// Record the folder of a newly opened file as the LastFolderOpened of the pool
        /// </summary>
        protected override void UpdateFolderOpened(string folder)
        {
            if (Pool == null)
                return;

            // The path is first tried as a directory and then as a file, so passing either one
            // records a folder; a path that is neither leaves LastFolderOpened as it was.
            bool isDirectory = BaseLibrary.FileMethods.IsDirectoryPathValid(folder);
            bool isFile = false;

            if (!isDirectory)
                isFile = BaseLibrary.FileMethods.IsFilePathValid(folder);

            string lastFolder = isDirectory ? folder :
                        isFile ? Path.GetDirectoryName(folder) : string.Empty;

            if (!string.IsNullOrWhiteSpace(lastFolder))
                Pool!.LastFolderOpened = lastFolder;

        }

        #endregion Folders handling


    }
}
