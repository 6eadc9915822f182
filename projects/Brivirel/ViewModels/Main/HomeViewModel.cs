namespace Brivirel.ViewModels.Main;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Brivirel.Business.COD;
using Brivirel.Models.Basic;
using Brivirel.Models.COD;
using Brivirel.Models.HubWorks;
using Brivirel.ViewModels.Base;
using ReactiveUI.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

/// <summary>
/// The Home page: the app's start screen — logo, new work, open example, the
/// most recent works, manual and the version (DP86 / UX-5-20 / UX-18-31).
/// The start actions go to the <see cref="IHomeHost"/>, which the shell provides
/// to reach navigation, the project file and the open work. Without a host — a
/// test — these are inert and nothing is read.
/// </summary>
public partial class HomeViewModel : ViewModelPageBase
{
    private readonly IHomeHost? host;
    private readonly BaseLibrary.IFileServices? fileServices;
    private readonly ICodDatabaseService? codDatabase;

    /// <summary>The recent works to offer (UX-18-30) — may be empty.</summary>
    public ObservableCollection<RecentWork> RecentWorks { get; } = [];

    /// <summary>True while the library is being read, the first time.</summary>
    [Reactive]
    public partial bool IsLoading { get; private set; } = true;

    // The recent works exist — the list is shown; otherwise the Start here panel.
    [Reactive]
    public partial bool HasRecentWorks { get; private set; }

    // A new user with no works (UX-18-26): the panel with the steps.
    [Reactive]
    public partial bool ShowStartHere { get; private set; }

    // The offer to download the COD (LIB-20) — only while it is missing and not
    // being downloaded now.
    [Reactive]
    public partial bool ShowDownloadCod { get; private set; }

    /// <summary>The label of the offer to download the COD — with its size once known.</summary>
    [Reactive]
    public partial string DownloadCodText { get; private set; } = CodDownloadLabel(null);

    /// <summary>The steps of the Home checklist (UX-18-36) — en-US (DP46).</summary>
    [Reactive]
    public partial IReadOnlyList<string> StartHereSteps { get; private set; } = StartHereStepsFor(false);

    // With the COD to download, the first step is downloading it (DP61).
    public static IReadOnlyList<string> StartHereStepsFor(bool codStep) =>
        [.. FitSteps.Select((step, i) =>
              string.Create(System.Globalization.CultureInfo.InvariantCulture,
                            $"{(codStep ? 2 : 1) + i}. {step}"))];

    /// <summary>The empty-state intro of the Home checklist (DP61).</summary>
    [Reactive]
    public partial string StartHereIntro { get; private set; } = StartHereIntroFor(false);

    // With the COD to download, there is one step more.
    public static string StartHereIntroFor(bool codStep) =>
        "No works yet. " + (codStep ? "Four" : "Three") + " steps to your first fit:";

    /// <summary>The fit steps of the Home checklist (UX-18-30): set up the work, write the
    /// model, run and check. They are numbered from 2 when downloading the COD comes
    /// first (<see cref="StartHereStepsFor"/>).</summary>
    private static readonly string[] FitSteps =
    [
        "Create a work in the Library and add your data files.",
        "Write the model: phases, instrument and background.",
        "Run Walk and check the Fit and the Results.",
    ];

    /// <summary>Brivirel's version, shown at the foot of the screen.</summary>
    public string VersionText { get; } = string.Empty;

    /// <summary>Opens the <see cref="RecentWorks"/> row's work.</summary>
    public ReactiveCommand<RecentWork, Unit> OpenRecentWorkCommand { get; }

    /// <summary>Creates a work (DP118) and puts it on the Library, ready to save.</summary>
    public ReactiveCommand<Unit, Unit> NewWorkCommand { get; }

    /// <summary>Opens a tutorial example (DP42).</summary>
    public ReactiveCommand<Unit, Unit> OpenExampleCommand { get; }

    /// <summary>Opens the COD (DP88): on Home, where the download that is missing
    /// (UX-18-38) is offered.</summary>
    public ReactiveCommand<Unit, Unit> OpenCodCommand { get; }

    /// <summary>Downloads the COD and takes the page to the download (LIB-20) — an offer,
    /// never automatic.</summary>
    public ReactiveCommand<Unit, Unit> DownloadCodCommand { get; }

    /// <summary>Opens the manual in the web browser (UX-18-13).</summary>
    public ReactiveCommand<Unit, Unit> ManualCommand { get; }

    /// <summary>Opens Brivirel's YouTube channel on the web browser (DP91).</summary>
    public ReactiveCommand<Unit, Unit> YoutubeCommand { get; }

    /// <summary>Opens the "What's new" window (UX-5-20).</summary>
    public ReactiveCommand<Unit, Unit> WhatsNewCommand { get; }

    /// <summary>Builds the page over the host's library and the recent works read
    /// from the work files. Without a host the commands are inert and nothing
    /// is read; <see cref="RecentWorks"/> stays empty.</summary>
    /// <param name="host">The host lending the recent works.</param>
    /// <param name="fileServices">The file services the read from work files uses; the
    /// locator's when <see langword="null"/>.</param>
    /// <param name="environment">The environment service whose version is shown; the
    /// locator's when <see langword="null"/>.</param>
    /// <param name="scheduler">Where the library observable is observed (LIB-4); the
    /// UI scheduler when <see langword="null"/> — a test passes the immediate one.</param>
    /// <param name="backgroundScheduler">Where the recent works' work-file reads run;
    /// the thread pool scheduler when <see langword="null"/> — a test passes the immediate one.</param>
    /// <param name="notification">The services for non-blocking notification; the fallback one when
    /// <see langword="null"/> (a test).</param>
    /// <param name="dialog">The services for displaying and accepting dialogs; the fallback one when
    /// <see langword="null"/> (a test).</param>
    /// <param name="exceptionServices">The services for handling exceptions; the fallback one when
    /// <see langword="null"/> (a test).</param>
    /// <param name="textClipboard">The services for the clipboard; the fallback one when <see langword="null"/>
    /// (a test).</param>
    /// <param name="codDatabase">The COD database state this page follows — the offer
    /// to download it (UX-18-38); followed only when there is a host, and no offer
    /// when <see langword="null"/>.</param>
    public HomeViewModel(IHomeHost? host, BaseLibrary.IFileServices? fileServices = null,
                         IEnvironmentService? environment = null,
                         IScheduler? scheduler = null,
                         IScheduler? backgroundScheduler = null,
                         ElmeVex.IDialogService? dialog = null,
                         SolteLin.IGOSNotification? notification = null,
                         BaseLibrary.IExceptionServices? exceptionServices = null,
                         EvroMex.ICopyTextClipboard? textClipboard = null,
                         ICodDatabaseService? codDatabase = null)
        : base(dialog, notification, exceptionServices, textClipboard)
    {
        this.host = host;
        this.codDatabase = codDatabase;
        // The locator is asked only when no file services are passed in.
        this.fileServices = fileServices
            ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<BaseLibrary.IFileServices>();

        environment ??= BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<IEnvironmentService>();
        var version = environment?.AppVersion;
        if (version is not null)
            VersionText = "Brivirel " + version.ToString(3);    // major.minor.build

        // The actions of the start screen (UX-5-20): each takes the tool to the page
        // where it starts. Without a host — a test — they do nothing.
        OpenRecentWorkCommand = TrackCommand(ReactiveCommand.CreateFromTask((RecentWork work) =>
            host?.OpenWorkAsync(work.Work) ?? Task.CompletedTask));
        NewWorkCommand = TrackCommand(ReactiveCommand.CreateFromTask(async () =>
        {
            if (host is null)
                return;

            // The Library is shown first so the new work appears on the page it belongs to.
            host.ShowPage(MainPage.Library);
            await host.NewWorkAsync();   // DP118
        }));
        OpenExampleCommand = TrackCommand(ReactiveCommand.Create(
            () => host?.ShowPage(MainPage.Library)));   // DP42: examples live in the Library
        OpenCodCommand = TrackCommand(ReactiveCommand.Create(() => host?.ShowCodLibrary()));
        // The command is enabled only while the offer is shown, so it cannot start a second
        // download.
        DownloadCodCommand = TrackCommand(ReactiveCommand.Create(
            DownloadCod, this.WhenAnyValue(x => x.ShowDownloadCod)));
        ManualCommand = TrackCommand(ReactiveCommand.CreateFromTask(() =>
            host?.OpenManualAsync() ?? Task.CompletedTask));
        YoutubeCommand = TrackCommand(ReactiveCommand.CreateFromTask(() =>
            host?.OpenYoutubeAsync() ?? Task.CompletedTask));
        WhatsNewCommand = TrackCommand(ReactiveCommand.CreateFromTask(() =>
            host?.ShowWhatsNewAsync() ?? Task.CompletedTask));

        // Without a host nothing is followed: the COD offer stays hidden, the list stays empty and
        // IsLoading stays true.
        if (host is null)
            return;

        // Observe the library where it changes (LIB-4): the work-file reads go to the
        // background scheduler, the recent works are applied on the UI one.
        var scheduler0 = scheduler ?? RxSchedulers.MainThreadScheduler.AsScheduler();
        var background = backgroundScheduler ?? RxSchedulers.TaskpoolScheduler.AsScheduler();

        // The download offer follows the COD database (UX-18-38) — nothing without one.
        if (this.codDatabase is not null)
        {
            // The offer is set once now, because the events only report later changes.
            ApplyCodState();
            // Both the state and the download events can change the offer, so either one
            // re-applies it; the handler runs on the UI scheduler because it sets bound
            // properties.
            RUIDisposables.Add(Observable.Merge(
                                   Observable.FromEventPattern(h => this.codDatabase.StateChanged += h,
                                                               h => this.codDatabase.StateChanged -= h),
                                   Observable.FromEventPattern(h => this.codDatabase.DownloadChanged += h,
                                                               h => this.codDatabase.DownloadChanged -= h))
                               .ObserveOn(scheduler0)
                               .Subscribe(_ => ApplyCodState(), HandleSubscriptionException));
        }

        // Each library change starts a fresh read of the Workfiles; Switch drops the result of a
        // read that is overtaken by a newer change, so a slow read never overwrites a newer list.
        // A null library becomes a null list, which Apply shows as still loading.
        RUIDisposables.Add(Observable.Switch(host.LibraryWorksChanges
                               .Select(works => works is null
                                                    ? Observable.Return<IReadOnlyList<RecentWork>?>(null)
                                                    : Observable.Start(() => ReadRecentWorks(works),
                                                                       background)))
                               .ObserveOn(scheduler0)
                               .Subscribe(Apply, HandleSubscriptionException));
    }

    // The offer to download the COD (LIB-20): when the remote database is there to
    // download and none is local — nothing while it downloads or once it is there.
    private void ApplyCodState()
    {
        if (codDatabase is null)
            return;

        // The offer needs all three: a configured remote, no local copy and no download running.
        // Starting a download therefore hides it, and that also disables the download command.
        ShowDownloadCod = codDatabase.IsConfigured
                          && codDatabase.State == CodDatabaseState.NoDatabase
                          && !codDatabase.IsDownloading;
        DownloadCodText = CodDownloadLabel(codDatabase.Remote);
        // The checklist follows the offer: with it shown there are four steps, numbered so the COD
        // step is 1 and the fit steps start at 2.
        StartHereSteps = StartHereStepsFor(ShowDownloadCod);
        StartHereIntro = StartHereIntroFor(ShowDownloadCod);
    }

    // The label of the offer, with the COD's size once there is a remote
    // (UX-18-38) - "Download the COD (about ... MB)" (UX-BR-30).
    public static string CodDownloadLabel(CodVersion? remote)
        => remote is null or { SizeBytes: <= 0 }
               ? "Download the COD"
               : string.Create(System.Globalization.CultureInfo.InvariantCulture,
                               $"Download the COD (about {remote.SizeBytes / (1024.0 * 1024.0):F0} MB)");

    // Downloads the COD and takes the page to the download (LIB-20) — from Home, where
    // the offer is.
    private void DownloadCod()
    {
        if (codDatabase is null || host is null)
            return;

        // The download starts before the page changes, so the COD library opens with the download
        // already underway.
        codDatabase.StartDownload();
        host.ShowCodLibrary();
    }

    // The works of the user's library as the start screen shows them: the most recent,
    // newest first (UX-18-30) - from the library model, pure logic in RecentWorksSelector.
    private IReadOnlyList<RecentWork> ReadRecentWorks(IReadOnlyList<WorkInfo> works)
    {
        var recentWorks = new List<RecentWork>(works.Count);

        foreach (var work in works)
        {
            // Works with a blank title are left out of the list.
            if (string.IsNullOrWhiteSpace(work.Title))
                continue;

            // MinValue stands for no date, both when the Workfile is missing and when it cannot be
            // read, so the work is still listed.
            var modified = DateTime.MinValue;

            try
            {
                // The model that was read most recently — the Workfile.
                var folder = work.GetFolder();

                // The date is that of Workfile.sin in the work's folder; with no folder or no file
                // services it stays MinValue.
                if (fileServices is not null
                    && !string.IsNullOrWhiteSpace(folder))
                {
                    modified = fileServices.File.FileLastModification(Path.Combine(folder, "Workfile.sin"));
                }
            }
            catch (Exception exc) when (exc is IOException
                                             or UnauthorizedAccessException
                                             or ArgumentException
                                             or InvalidOperationException)
            {
                // A missing or unreadable Workfile: the work goes without the fit's date.
                modified = DateTime.MinValue;
            }
            // Without that date (a new work has no Workfile yet) the work's own last change is taken,
            // read again from its folder, which was empty when the work was put under its parent.
            if (modified == DateTime.MinValue)
            {
                work.UpdateChildrenInfos();
                modified = work.LastModified;
            }

            recentWorks.Add(new RecentWork(work, work.Title, modified, work.Chi2));
        }

        // At most 8 works are kept, in the order the selector gives.
        return RecentWorksSelector.Select(recentWorks, 8);
    }

    // Updates on the UI thread the latest read of recent works.
    private void Apply(IReadOnlyList<RecentWork>? recent)
    {
        // A null list means the library is not read yet: loading stays on and neither the list nor
        // the Start here panel shows. An empty list ends loading and shows the panel.
        IsLoading = recent is null;
        RecentWorks.Clear();

        foreach (var work in recent ?? [])
            RecentWorks.Add(work);

        HasRecentWorks = RecentWorks.Count > 0;
        // Only an empty list that was actually read shows the panel, never a null one.
        ShowStartHere = recent is not null && recent.Count == 0;
    }

}
