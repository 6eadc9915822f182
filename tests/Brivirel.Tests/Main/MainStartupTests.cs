/*
 * Tests the startup sequence of AppLifecycleService and the page gating of NavigationViewModel
 * using in-memory hosts. LifecycleHost appends a string for each host call to a shared log list
 * and forwards each reported exception to an ExceptionServicesAzure pointed at a closed local
 * port. Both the update check and the COD refresh fail with HttpRequestException, so the log shows
 * which steps ran, in what order, and which failures were reported. NavigationHost exposes
 * BehaviorSubjects for the view model to subscribe to, and it records the pages shown and the
 * notices raised. Proxy stubs any interface through DispatchProxy with a supplied delegate.
 */
using System.Reactive.Subjects;
using System.Reflection;
using BaseLibrary.DependencyInjection;
using Brivirel.Business.COD;
using Brivirel.Business.Main;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Main;

namespace Brivirel.Tests.Main;

public class MainStartupTests : IClassFixture<MainFixture>
{
    // Nothing listens here: every host call fails as it would without a network.
    private const string Unreachable = "InstrumentationKey=00000000-0000-0000-0000-000000000000;IngestionEndpoint=http://127.0.0.1:9/";

    [Fact]
    public async Task StartupStepsRunInOrderAndHostFailuresAreReported()
    {
        var log = new List<string>();
        var telemetry = new ExceptionServicesAzure(Unreachable, ["Brivirel"]);
        var host = new LifecycleHost(log, telemetry);
        // IsConfigured answers true, so the COD step goes on to refresh. RefreshAsync returns a
        // faulted task instead of throwing, so the failure surfaces only when the task is awaited.
        var cod = Proxy<ICodDatabaseService>((m, _) => m.Name switch
        {
            "get_IsConfigured" => true,
            "RefreshAsync" => Task.FromException<CodDatabaseState>(new HttpRequestException("COD server unreachable")),
            _ => null,
        });
        // This proxy logs the name of any process-control member it receives. The expected log
        // below holds no such names, so this startup makes no process-control call.
        var service = new AppLifecycleService(host, new CloudFolderService(), Proxy<IProcessControlService>((m, _) => { log.Add(m.Name); return null; }),
            new Policy(), new OfflineUpdates(), new Manual(log), cod);

        await service.RunStartupAsync(Directory.CreateTempSubdirectory().FullName);

        // The order is manual files, library load, then the update-check failure, then the COD
        // failure. The update failure being reported before the COD step shows that a failed step
        // does not stop the ones after it.
        Assert.Equal(["manual files", "library load", "report Update check", "report COD database"], log);
        // Sending to the closed endpoint returns a result with Success false and the caught
        // exception instead of throwing.
        var sent = await new MenssageAzureTrackTrace(Unreachable).SendMessage("a@b.c", "Feedback", "text", false);
        Assert.False(sent.Success);
        Assert.NotNull(sent.Exception);
    }

    [Fact]
    public void ModelPageIsRefusedWithoutAWorkAndOpensAfterOne()
    {
        var host = new NavigationHost();
        var navigation = new NavigationViewModel(host);

        // With HasWork still false, the Model page is refused. Nothing is shown, one notice is
        // raised, and the Model item stays disabled.
        navigation.Navigate(MainPage.Model);
        Assert.Empty(host.Shown);
        Assert.Equal(["Open or create a work first"], host.Notices);
        Assert.False(navigation.Model.IsEnabled);

        // The BehaviorSubject pushes the new value to the view model at once. The Fit item keeps
        // its reason because HasFitResultChanges stays false.
        host.HasWork.OnNext(true);
        navigation.Navigate(MainPage.Model);
        Assert.Equal([MainPage.Model], host.Shown);
        Assert.Equal("Run the model to see the fit", navigation.Fit.Reason);
    }

    /// <summary>
    /// Creates a T proxy whose every call is answered by the delegate.
    /// </summary>
    private static T Proxy<T>(Func<MethodInfo, object?[]?, object?> answer) where T : class
    {
        T proxy = DispatchProxy.Create<T, Answering>();
        ((Answering)(object)proxy).Answer = answer;
        return proxy;
    }

    public class Answering : DispatchProxy
    {
        public Func<MethodInfo, object?[]?, object?> Answer = (_, _) => null;
        protected override object? Invoke(MethodInfo? method, object?[]? args) => Answer(method!, args);
    }

    /// <summary>
    /// ConfirmAsync always answers false, and AcknowledgeAsync completes at once.
    /// ReportExceptionAsync logs "report " plus messageExtra before awaiting telemetry, so the
    /// entry is in the log even when the send to the unreachable host fails.
    /// </summary>
    private sealed class LifecycleHost(List<string> log, ExceptionServicesAzure telemetry) : IAppLifecycleHost
    {
        public Task<bool?> ConfirmAsync(string message, string confirm, string keep) => Task.FromResult<bool?>(false);
        public Task AcknowledgeAsync(string message) => Task.CompletedTask;
        public void Notify(byte severity, string message) => log.Add("notify " + message);
        public async Task ReportExceptionAsync(Exception ex, string messageExtra, string? userMessage, bool notifyUser)
        {
            log.Add("report " + messageExtra);
            await telemetry.SendException(ex, true, messageExtra, null);
        }
        public void SetCloudSyncState(bool isSyncing, string message) => log.Add("cloud " + message);
        public void StartLibraryLoad() => log.Add("library load");
    }

    private sealed class Manual(List<string> log) : IManualAndTutorialSync
    {
        public Task ProcessManualFilesAsync() { log.Add("manual files"); return Task.CompletedTask; }
        public Task TutorialFolderVerifyAsync(bool rewrite) => Task.CompletedTask;
    }

    /// <summary>
    /// Always answers Automatic, which is the mode under which startup ran the update check logged
    /// above.
    /// </summary>
    private sealed class Policy : IUpdatePolicy
    {
        public AppUpdateMode GetAppUpdateMode() => AppUpdateMode.Automatic;
    }

    private sealed class OfflineUpdates : IUpdateService
    {
        public bool IsInstalled => true;
        public string? CurrentVersion => "1.0.0";
        public string? PendingUpdateVersion => null;
        /// <summary>
        /// Throws synchronously instead of returning a faulted task, yet the log shows it reported,
        /// so the caller covers a throw at the call itself.
        /// </summary>
        public Task<string?> CheckForUpdatesAsync(CancellationToken ct = default) => throw new HttpRequestException("Update feed unreachable");
        public Task<bool> DownloadPendingAsync(CancellationToken ct = default) => Task.FromResult(false);
    }

    private sealed class NavigationHost : INavigationHost
    {
        /// <summary>
        /// Starts false, and any new subscriber receives the current value immediately.
        /// </summary>
        public readonly BehaviorSubject<bool> HasWork = new(false);
        public readonly List<MainPage> Shown = [];
        public readonly List<string> Notices = [];
        public IObservable<bool> HasWorkChanges => HasWork;
        /// <summary>
        /// These streams hold false or null for the whole test, so only the work state changes.
        /// </summary>
        public IObservable<bool> HasDataFilesChanges { get; } = new BehaviorSubject<bool>(false);
        public IObservable<bool> HasFitResultChanges { get; } = new BehaviorSubject<bool>(false);
        public IObservable<bool> HasResultsChanges { get; } = new BehaviorSubject<bool>(false);
        public IObservable<bool> ModeDevChanges { get; } = new BehaviorSubject<bool>(false);
        public IObservable<string?> WorkTitleChanges { get; } = new BehaviorSubject<string?>(null);
        public void ShowPage(MainPage page) => Shown.Add(page);
        public void Notify(byte severity, string message, bool showBalloon) => Notices.Add(message);
        public Task ReportExceptionAsync(Exception ex, string messageExtra, string? userMessage, bool notifyUser) => Task.CompletedTask;
    }
}
