using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using BaseLibrary.Text;
using EvroMex;
using SolteLin;
using SolteLin.NavigationBar.Model;
using ElmeVex;
using Brivirel.Business.Reporting;
using Brivirel.Models.Basic;
using Brivirel.Models.Results;
using Brivirel.Models.ToXML;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.DiffractogramProcessing;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia;
using Pelrenia.Analysis;
using Pelrenia.Citation;
using Pelrenia.CIF;
using Pelrenia.Reporting;
using Pelrenia.Results;
using Pelrenia.Results.Text;
using Pelrenia.Workspace;
using Unit = ReactiveUI.Primitives.RxVoid;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Página Results: navegação de resultados lateral à esquerda + conteúdo à direita.
/// Adapta a navegação do ResultsGeneralTabsControl (que tinha 3 colunas: tabs + nav + conteúdo).
/// Aqui a estrutura de tabs vira um TreeView persistente; selecionar um nó troca o conteúdo.
/// </summary>
public partial class ResultsViewModel : ViewModelPageAfterRunningBase
{
    /// <summary>
    /// Caminho base usado pelo botão de resultado em ficheiro de texto (compatível com o programa antigo).
    /// O ficheiro de texto fica junto dos outros ficheiros do work.
    /// </summary>
    private string? fileResultPath
    {
        // The text file sits in the open work's folder; without an active work folder there is
        // nothing to write to, so the getter returns null and the save command stays disabled.
        get
        {
            // O ficheiro de texto passa a ser "<work>/Results.txt" (antes era "Results Text/<work>.txt",
            // numa pasta própria). Um work novo sempre tem FolderWorkActive; sem work aberto, nada a gravar.
            if (AppState is not null && !string.IsNullOrWhiteSpace(AppState.FolderWorkActive))
            {
                return Path.Combine(AppState.FolderWorkActive, "Results.txt");
            }

            return null;
        }
    }

    private IFileServices fileServices;
    private IResultsText<ResultsMain> resultsMainText;
    private readonly IResultsTextComposer resultsTextComposer = new ResultsTextComposer();
    private readonly ISoftwareCitation softwareCitation = new SoftwareCitation();
    private readonly IEnvironmentService? environment;
    private readonly IFolderLauncher folderLauncher;
    private readonly IResultsReportDataBuilder reportDataBuilder = new ResultsReportDataBuilder();
    private readonly IResultsReportComposer reportComposer = new ResultsReportComposer();
    private readonly IResultsWorkbookWriter workbookWriter = new XlsxResultsWriter();
    private readonly IReportPdfRenderer pdfRenderer = new MigraDocReportRenderer();
    private readonly IReportDocxRenderer docxRenderer = new OpenXmlReportDocxRenderer();
    private readonly IResultsChartCollector chartCollector = new ResultsChartCollector();
    private IReportFigureFiller? figureFiller;
    private IResultsServices resultsServices;
    private IRunResultProvider? runResultProvider;
    private readonly IPlausibilityChecker? plausibilityChecker;
    private readonly IEsdCorrection? esdCorrection;
    private readonly IDeclaredPhaseStore declaredPhaseStore = new DeclaredPhaseFileStore();
    private readonly IMeasurementTemperatureStore measurementTemperatures = new MeasurementTemperatureStore();
    private readonly IMeasurementTemperatureApplier measurementTemperatureApplier = new MeasurementTemperatureApplier();
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, string>
        pendingMeasurementTemperatureMessages = new();
    private readonly Dictionary<object, ViewModelPageBase> subViewModels = new(ReferenceEqualityComparer.Instance);
    private string? gainMapBlockedReason;
    // Restore-Blocked state is persistent: AddSubscription would only release on close-page,
    // so we keep a local IDisposable and cancel it in IsClosing.
    private IDisposable? restoreBlockedSubscription;
    private Func<Results3DImageViewModel>? createImage;
    private SizeDistributionSourceProvider? sizeSources;

    // The image detached into its own window, kept by its tree path and label, so it can be detached again
    // after the tree is rebuilt.
    private (string Phase, string Label)? detachedImageKey;

    // Set while the sub-view-model caches are being released at close; the image stage then reports
    // the detach back, which must not erase the remembered image.
    private bool releasingSubViewModels;

    [Reactive(SetModifier = AccessModifier.Private)]
    private ResultsMainViewModel? overviewVM;

    public ResultsHistoryViewModel? HistoryVM { get; }

    /// <summary>
    /// The fit chart in the slim right strip (graph on top, proportional height), expanded in its own window
    /// (larger, wider). The strip gives way to the open phase images and result tabs; the loaded diffractogram
    /// has its own inspector beside it.
    /// </summary>
    public ResultsFitChartViewModel FitChart { get; } = new();

    /// <summary>
    /// Cria as imagens 3D do phase — carregado pelo provedor de view models ao referenciar as imagens.
    /// </summary>
    internal Func<Results3DImageViewModel>? CreateImage
    {
        get => createImage;
        set => createImage = value;
    }

    /// <summary>
    /// The size-distribution sources for the phase pages, created on first use.
    /// </summary>
    internal SizeDistributionSourceProvider SizeSources =>
        sizeSources ??= new SizeDistributionSourceProvider(() => ResultsMain, Locator.ConstantContainer.Resolve<IRefinementSnapshotStore>(), () => AppState?.FolderWorkActive, () => AppState?.FolderWorks);

    /// <summary>
    /// The phase images stage: the open 3D image trays, the one shown and the detached image window.
    /// </summary>
    public ResultsImageStageViewModel ImageStage { get; } = new();

    protected internal ResultsViewToXML ToXML
    {
        get => (ResultsViewToXML)ToXMLBase;
        set => ToXMLBase = value;
    }

    // Additional Populated Props (TreeView + item selecionado)
    private ObservableAsPropertyHelper<ViewModelBase?> resultsVMToShow = ObservableAsPropertyHelper<ViewModelBase?>.Default();
    public ViewModelBase? ResultsVMToShow => resultsVMToShow.Value;

    [Reactive]
    private partial global::Pelrenia.Results.ResultsMain? ResultsMain { get; set; }

    [Reactive(SetModifier = AccessModifier.Private)]
    private bool resultsPassFailed;

    [Reactive(SetModifier = AccessModifier.Private)]
    private bool hasResults;

    [Reactive(SetModifier = AccessModifier.Private)]
    private bool showEmptyState = true;

    [Reactive(SetModifier = AccessModifier.Private)]
    private bool isGeneratingResults;

    [Reactive(SetModifier = AccessModifier.Private)]
    private bool showLoadingState;

    private readonly LatestWinsGate resultsPassGate = new();
    private int pendingResultsPasses;

    internal RunAnalysis? Analysis { get; private set; }

    [Reactive]
    private object? resultSelected;

    private readonly Subject<object> ChangeResultSelected = new();

    public GOSNavigationBarTree MainResultsNavigation { get; } = new();

    /// <summary>
    /// Árvore de nós "lateral" (substitui as tabs). Construída a partir de MainResultsNavigation.
    /// </summary>
    public ObservableCollection<ResultsTreeNode> TreeNodes { get; } = new();

    // Last node the operator selected, by its stable tree path. The outcome tree is rebuilt on every run pass
    // and role change; the path keeps the open page when it still exists, since its item object is replaced.
    private string? lastSelectedPath;

    [Reactive]
    private ResultsTreeNode? selectedNode;

    #region Commands
    public ReactiveCommand<Unit, Unit> SaveResultToTextFileCommand { get; }
    public ReactiveCommand<Unit, Unit> SavePhasesToCIFCommand { get; }
    public ReactiveCommand<Unit, Unit> ExportToXlsxCommand { get; }
    public ReactiveCommand<Unit, Unit> ExportReportPdfCommand { get; }
    public ReactiveCommand<Unit, Unit> ExportReportDocxCommand { get; }

    [Reactive]
    private partial string ExportReportDocxTip { get; set; }

    [Reactive(SetModifier = AccessModifier.Private)]
    private string exportSpreadsheetTip
        = "There are no results to export yet. Run the model first.";

    [Reactive(SetModifier = AccessModifier.Private)]
    private string exportReportTip
        = "There are no results to export yet. Run the model first.";

    public ReactiveCommand<Unit, Unit> OpenFolderCommand { get; }
    public ReactiveCommand<Unit, Unit> GoToFindingsCommand { get; }
    /// <summary>
    /// Starts a run of the current work, when the run starter allows one.
    /// </summary>
    public ReactiveCommand<Unit, Unit> RunCommand { get; }

    #endregion
}
public partial class ResultsViewModel : ViewModelPageAfterRunningBase
{
    public ResultsViewModel(
            IRunResultProvider? runResultProvider,
            IFileServices? ifileServices = null,
            IDialogService? idialog = null,
            IResultsText<ResultsMain>? iresultsMainText = null,
            IResultsServices? iresultsServices = null,
            IMeasurementTemperatureStore? imeasurementTemperatures = null,
            IMeasurementTemperatureApplier? imeasurementTemperatureApplier = null,
            ISoftwareCitation? isoftwareCitation = null,
            IEnvironmentService? ienvironment = null,
            IRunStarter? irunStarter = null,
            IFolderLauncher? ifolderLauncher = null,
            IGOSNotification? inotification = null,
            IRunHistoryHost? historyHost = null,
            IResultsReportDataBuilder? ireportDataBuilder = null,
            IResultsReportComposer? ireportComposer = null,
            IResultsWorkbookWriter? iworkbookWriter = null,
            IReportPdfRenderer? ipdfRenderer = null,
            IResultsChartCollector? ichartCollector = null,
            IReportFigureFiller? ifigureFiller = null,
            IReportDocxRenderer? idocxRenderer = null)
        : base(idialog, inotification)
    {
        ExportReportDocxTip = "There are no results to export yet. Run the model first.";

        reportDataBuilder = ireportDataBuilder ?? Locator.ConstantContainer.Resolve<IResultsReportDataBuilder>() ?? reportDataBuilder;
        reportComposer = ireportComposer ?? Locator.ConstantContainer.Resolve<IResultsReportComposer>() ?? reportComposer;
        workbookWriter = iworkbookWriter ?? Locator.ConstantContainer.Resolve<IResultsWorkbookWriter>() ?? workbookWriter;
        pdfRenderer = ipdfRenderer ?? Locator.ConstantContainer.Resolve<IReportPdfRenderer>() ?? pdfRenderer;
        chartCollector = ichartCollector ?? Locator.ConstantContainer.Resolve<IResultsChartCollector>() ?? chartCollector;
        figureFiller = ifigureFiller ?? Locator.ConstantContainer.Resolve<IReportFigureFiller>();
        docxRenderer = idocxRenderer ?? Locator.ConstantContainer.Resolve<IReportDocxRenderer>() ?? docxRenderer;

        // Left null by callers outside a run's composition (the designer and tests); every use is guarded.
        HistoryVM
            = historyHost is null
                ? null
                    : new ResultsHistoryViewModel(
                            historyHost,
                            compareWithCurrentAction: run => CompareRunWithCurrent(run),
                            currentResultSnapshot: () => OverviewVM?.CompareVM.Current);
        if (historyHost is not null)
        {
            // The subscription is kept in a field and disposed in IsClosing; the reason is stored
            // so a view model built later gets it in RebuildTree.
            restoreBlockedSubscription = historyHost.RestoreBlockedReasonChanges.Subscribe(reason =>
            {
                gainMapBlockedReason = reason;
                OverviewVM?.CompareVM.GainMap.SetBlockedReason(reason);
            });
        }

        var runStarter = irunStarter ?? Locator.ConstantContainer.Resolve<IRunStarter>();

        softwareCitation = isoftwareCitation
                           ?? Locator.ConstantContainer.Resolve<ISoftwareCitation>()
                           ?? new SoftwareCitation();
        environment = ienvironment ?? Locator.ConstantContainer.Resolve<IEnvironmentService>();
        folderLauncher = ifolderLauncher
                         ?? Locator.ConstantContainer.Resolve<IFolderLauncher>()
                         ?? new FolderLauncher();
        measurementTemperatures = imeasurementTemperatures ?? measurementTemperatures;
        measurementTemperatureApplier = imeasurementTemperatureApplier ?? measurementTemperatureApplier;

        fileServices = ifileServices
                       ?? Locator.ConstantContainer.Resolve<IFileServices>()
                       ?? throw new ArgumentNullException(nameof(ifileServices));

        resultsMainText = iresultsMainText
                          ?? Locator.ConstantContainer.Resolve<IResultsText<ResultsMain>>()
                          ?? throw new ArgumentNullException(nameof(iresultsMainText));

        // The page only works with the concrete ResultsMainText; any other implementation fails at
        // construction rather than when exporting.
        if (resultsMainText is not ResultsMainText)
        {
            throw new InvalidCastException(nameof(resultsMainText));
        }

        resultsServices = iresultsServices
                          ?? Locator.ConstantContainer.Resolve<IResultsServices>()
                          ?? throw new ArgumentNullException(nameof(iresultsServices));

        this.runResultProvider = runResultProvider;
        plausibilityChecker = Locator.ConstantContainer.Resolve<IPlausibilityChecker>();
        esdCorrection = Locator.ConstantContainer.Resolve<IEsdCorrection>();
        declaredPhaseStore = Locator.ConstantContainer.Resolve<IDeclaredPhaseStore>() ?? declaredPhaseStore;

        var canSaveToTextFile = this.WhenAnyValue(x => x.ResultsMain)
                                    .Select(x => x is not null && !string.IsNullOrWhiteSpace(fileResultPath));
        SaveResultToTextFileCommand = TrackCommand(ReactiveCommand.CreateFromTask(
            async () =>
        {
            if (ResultsMain is null || needDoAfterRunning)
            {
                await DoAfterRunningOrAppeared();
            }
            await SaveResultToTextFile();
        },
            canSaveToTextFile));

        var canSaveToCIF = this.WhenAnyValue(x => x.ResultsMain)
                               .Select(x => ResultsMain is not null
                                            && ResultsMain.Experimentals is not null
                                            && ResultsMain.Experimentals.Count > 0
                                            // if Experimentals any phase != null
                                            // with necessary to save cif
                                            && ResultsMain.Experimentals
                                                          .Where(a => a is not null)
                                                          .Where(b => b.Phases is not null)
                                                          .SelectMany(c => c.Phases)
                                                          .Any(d => resultsServices.HasCompleteCrystallographicInfo(d)));
        SavePhasesToCIFCommand = TrackCommand(ReactiveCommand.CreateFromTask(
            async () =>
        {
            if (ResultsMain is null || needDoAfterRunning)
            {
                await DoAfterRunningOrAppeared();
            }
            await SavePhasesToCIF();
        },
           canSaveToCIF));

        // Gated on the results being there, like every other entry; the reason kept for when there are none,
        // mirroring the file-save buttons above.
        var canExportResults = this.WhenAnyValue(x => x.ResultsMain)
                                    .Select(x => x is not null);
        _ = canExportResults.Subscribe(enabled =>
        {
            ExportSpreadsheetTip = enabled
                ? "Write every results table to an Excel workbook, one sheet per table."
                : "There are no results to export yet. Run the model first.";
            ExportReportTip = enabled
                ? "Write a PDF report with the method, the global indicators and the tables of each phase."
                : "There are no results to export yet. Run the model first.";
            ExportReportDocxTip = enabled
                ? "Write the same report as an editable Word document, with the figures and the tables of each phase."
                : "There are no results to export yet. Run the model first.";
        });

        // Gated like SavePhasesToCIFCommand: a button that can do nothing stays disabled. The tooltip states
        // the prerequisite plainly instead of the generic "not available" message.
        ExportToXlsxCommand = TrackCommand(
            ReactiveCommand.CreateFromTask(ExportToXlsx, canExportResults));
        ExportReportPdfCommand = TrackCommand(
            ReactiveCommand.CreateFromTask(ExportReportPdf, canExportResults));
        ExportReportDocxCommand = TrackCommand(
            ReactiveCommand.CreateFromTask(ExportReportDocx, canExportResults));

        // The work root: the results and the diffractogram both belong to it.
        OpenFolderCommand = TrackCommand(
            ReactiveCommand.Create(OpenWorkFolder));

        GoToFindingsCommand = TrackCommand(
            ReactiveCommand.Create(() =>
            {
                SelectedNode = FindByKind(TreeNodes, ResultsTreeNodeKind.Plausibility) ?? SelectedNode;
            },
                this.WhenAnyValue(x => x.OverviewVM).Select(x => x is not null)));

        RunCommand = TrackCommand(
            ReactiveCommand.CreateFromTask(() => runStarter?.WalkAsync() ?? Task.CompletedTask,
                runStarter?.CanWalkChanges ?? Observable.Return(false)));

        this.WhenAnyValue(x => x.HasResults, x => x.ResultsPassFailed, x => x.IsGeneratingResults)
            .Subscribe(v =>
            {
                // Results or a failed pass take precedence over the loading page, which takes precedence
                // over the empty page.
                ShowEmptyState = !v.Property1 && !v.Property2 && !v.Property3;
                ShowLoadingState = v.Property3 && !v.Property1 && !v.Property2;
            });

        // At construction ResultsMain is always null, so this builds the tree with only the
        // history node once a host exists.
        if (HistoryVM is not null && ResultsMain is null)
        {
            // The pinned-runs node is part of the tree regardless of whether a run has been computed.
            _ = uiThreadServices.RunOnUIThreadAsync(() => RebuildTree(ResultsMain));
        }
    }

    protected override void SetInitialValues()
    {
        base.SetInitialValues();
        ToXML = new ResultsViewToXML();
    }

    protected override void UpdatePropertiesAfterLoadXML()
    {
        FitChart.IsOpen = ToXML.IsFitChartOpen;
        FitChart.Height = ToXML.FitChartHeight;
    }

    public override void IsClosing()
    {
        detachedImageKey = null;
        // The remembered image is cleared before the caches are released, so the detach that the
        // release reports cannot store a key again.
        InvalidateSubViewModels();
        ImageStage.IsClosing();
        HistoryVM?.IsClosing();
        restoreBlockedSubscription?.Dispose();
        restoreBlockedSubscription = null;
        base.IsClosing();
    }

    /// <summary>
    /// Opens the persisted history node from outside the tab strip — the "see past runs" entry and the main
    /// history button both reach the pinned runs through this.
    /// </summary>
    internal void ShowHistory()
    {
        SelectedNode = FindByKind(TreeNodes, ResultsTreeNodeKind.History) ?? SelectedNode;
    }

    protected override void ReactiveCreate()
    {
        base.ReactiveCreate();

        // Sempre que ResultsMain muda, gera navegação + rebuild da árvore
        this.WhenAnyValue(x => x.ResultsMain).Subscribe(x =>
        {
            CreateResultsNavigation(x);
            _ = uiThreadServices.RunOnUIThreadAsync(() => RebuildTree(x));
        });

        // Seleção de nó -> define SelectedNode no VM (replica o papel do SelectedTab do antigo)
        this.WhenAnyValue(x => x.SelectedNode).Subscribe(OnSelectedNodeChanged);

        // Persist the fit chart's open state and height, except while it is folded for a phase tab.
        FitChart.WhenAnyValue(x => x.IsOpen).Skip(1).Where(_ => !FitChart.IsCollapsedForImage)
            .Subscribe(x => ToXML.IsFitChartOpen = x);

        FitChart.WhenAnyValue(x => x.Height).Skip(1).Subscribe(x => ToXML.FitChartHeight = x);

        // Resolve o VM selecionado a partir de ResultSelected (object) ou via seleção explícita
        this.WhenAnyValue(x => x.ResultSelected)
            .Merge(ChangeResultSelected)
            .Select(ProcessResultSelected)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, nameof(ResultsVMToShow), out resultsVMToShow);

        SubscribeAsyncConcat(
                this.WhenAnyValue(x => x.ResultsVMToShow),
                _ => ThemeChanged());

        // Fold the fit chart while the phase page shows the tab that takes the full space.
        Observable.Switch(this.WhenAnyValue(x => x.ResultsVMToShow)
            .Select(vm => vm is ResultsPhaseViewModel phase
                ? phase.WhenAnyValue(p => p.SelectedIndexTab).Select(i => i == 5)
                : Observable.Return(false)))
            .DistinctUntilChanged()
            .Subscribe(FitChart.CollapseForImage);

        // Highlight the pattern when a reflection row of the phase in view is selected there.
        Observable.Switch(this.WhenAnyValue(x => x.ResultsVMToShow)
            .Select(vm => vm is ResultsPhaseViewModel phase
                ? phase.ResultsReflectionVM.WhenAnyValue(r => r.SelectedTwoTheta)
                    .Select(t => (phase.GetResults(), t))
                : Observable.Return(((global::Pelrenia.Results.ResultsPhase?)null, (double?)null))))
            .Subscribe(x => FitChart.Highlight(x.Item1, x.Item2));

        FitChart.ReflectionPicked.Subscribe(OpenPicked);

        // Remember the detached image by its tree path and label, so it can be detached again after the tree
        // is rebuilt.
        ImageStage.WhenAnyValue(x => x.DetachedImage).Skip(1).Subscribe(image =>
        {
            if (image is not null)
            {
                // The image is remembered by the tree path of its phase, falling back to the last
                // selected path, since the node objects are replaced on every rebuild.
                detachedImageKey = (FindByItem(TreeNodes, image.StageContext?.Phase.GetResults())?.Path
                    ?? lastSelectedPath ?? string.Empty,
                    image.Label ?? string.Empty);
            }
            else if (!releasingSubViewModels)
            {
                // Releasing the sub-view-models is not the operator closing the window.
                detachedImageKey = null;
            }
        });
    }

    protected override async Task WorkActiveChanged(string? folderWorkActive)
    {
        await base.WorkActiveChanged(folderWorkActive);

        if (string.IsNullOrWhiteSpace(folderWorkActive))
        {
            detachedImageKey = null;
        }

        // A pass still computing for the previous work would publish its results back into the view model the
        // loop has just reset; its ticket is no longer current, and it is waited out before the reset.
        resultsPassGate.Begin();
        await resultsPassGate.EnterAsync();
        try
        {
            // Views of the previous work's sub-tabs must leave the page before their view models are dropped:
            // AboutPage reads ResultsMainViewModel.ResultsMain, and rebinding it to null on a live tree logs.
            await uiThreadServices.RunOnUIThreadAsync(InvalidateSubViewModels);
            Analysis = null;
            ResultsMain = null;

            // A fresh pass will recompute this; clearing it keeps the flag false when DoAfterRunning
            // has nothing to provide, so the page resolves to the empty state instead of a placeholder.
            await uiThreadServices.RunOnUIThreadAsync(() => ResultsPassFailed = false);
        }
        finally
        {
            resultsPassGate.Exit();
        }
    }

    protected override async Task DoAfterRunningOrAppeared()
    {
        if (runResultProvider is null)
        {
            return;
        }

        if (AppState.IsPelreniaRunning)
        {
            needDoAfterRunning = true;
            return;
        }

        // Begin takes a fresh ticket, so any pass that started earlier is no longer current and
        // drops its results when it reaches the gate.
        var ticket = resultsPassGate.Begin();
        var entered = false;
        try
        {
            // The started mark is raised before the read and the ended mark in finally, so the
            // counter stays balanced even when the read throws or the pass is discarded.
            var started = MarkResultsPassStartedAsync();
            IsDoingAfterRunning = true;
            await started;
            var results = await runResultProvider.GetInterpretResult();
            var failed = runResultProvider.ResultsPassFailed;
            // A pass belongs to the work data it was read from; a pass that would be thrown away is what the
            // gate is for.
            await resultsPassGate.EnterAsync();
            entered = true;
            if (!resultsPassGate.IsCurrent(ticket))
            {
                return;
            }

            await uiThreadServices.RunOnUIThreadAsync(() =>
            {
                // The ticket is checked again on the UI thread, because another pass may have
                // begun between the check above and this dispatch.
                if (resultsPassGate.IsCurrent(ticket))
                {
                    ResultsPassFailed = failed;
                }
            });

            await ApplyWorkMeasurementTemperatureAsync(results);
            await PublishResultsAsync(results, isCurrent: () => resultsPassGate.IsCurrent(ticket));
        }
        catch (Exception e)
        {
            // Keep the page renderable when the backend fails while the run settles,
            // and give the operator a way forward.
            await SendException(e, userMessage: "Results could not be loaded. Try again.");
        }
        finally
        {
            // A pass that never entered the gate abandons its ticket rather than exiting, so Exit
            // is only ever paired with a successful EnterAsync.
            if (entered)
            {
                resultsPassGate.Exit();
            }
            else
            {
                resultsPassGate.Abandon();
            }
            IsDoingAfterRunning = false;
            await MarkResultsPassEndedAsync();
        }
    }

    internal Task MarkResultsPassStartedAsync()
    {
        // The counter lets overlapping passes share one loading flag: with two passes running it
        // is 2, and the flag only drops to false when both have ended and it is back to 0.
        _ = Interlocked.Increment(ref pendingResultsPasses);
        return RefreshGeneratingResultsAsync();
    }

    internal Task MarkResultsPassEndedAsync()
    {
        _ = Interlocked.Decrement(ref pendingResultsPasses);
        return RefreshGeneratingResultsAsync();
    }

    private Task RefreshGeneratingResultsAsync() => uiThreadServices.RunOnUIThreadAsync(() =>
        IsGeneratingResults = Volatile.Read(ref pendingResultsPasses) > 0);

    /// <summary>
    /// Applies the measurement temperatures stored with the open work to a freshly read pass.
    /// </summary>
    private async Task ApplyWorkMeasurementTemperatureAsync(ResultsMain? results)
    {
        // Warnings queued for the previous pass belong to view models that are about to be
        // replaced, so they are cleared before this pass applies its own.
        pendingMeasurementTemperatureMessages.Clear();
        var folder = AppState?.FolderWorkActive;
        if (results is null || string.IsNullOrWhiteSpace(folder))
        {
            return;
        }

        try
        {
            // The temperatures are read and applied off the UI thread; a failure is reported but
            // does not stop the pass from publishing.
            await Task.Run(() => measurementTemperatureApplier.Apply(results, measurementTemperatures.Read(folder)));
        }
        catch (Exception e)
        {
            await SendException(e);
        }
    }

    /// <summary>
    /// Saves the measurement temperature of one pattern to the open work and republishes the current results
    /// with it. Returns a message for the operator when the value could not be saved, otherwise null.
    /// </summary>
    internal async Task<string?> ApplyMeasurementTemperatureAsync(string label, double? kelvin)
    {
        // The file is not written while the engine runs, since a pass would then publish over the
        // new value; the returned message keeps the typed value in the field.
        if (AppState?.IsPelreniaRunning ?? false)
        {
            return "The measurement temperature cannot be changed while Pelrenia is running. The value you typed is kept.";
        }

        var folder = AppState?.FolderWorkActive;
        if (ResultsMain is null || string.IsNullOrWhiteSpace(folder))
        {
            return "There is no open work to save the measurement temperature to. The value you typed is kept.";
        }

        try
        {
            await Task.Run(() => measurementTemperatures.Write(folder, label, kelvin));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return "The measurement temperature could not be saved: " + e.Message + " The value you typed is kept.";
        }

        // The stored double is formatted with the round-trip "R" format and invariant culture so
        // Parse sees exactly the saved value and yields the same warning the input would.
        var warning = kelvin is { } value
            ? MeasurementTemperatureInput.Parse(value.ToString("R", CultureInfo.InvariantCulture)).Warning
            : null;

        // Join takes the current ticket instead of starting a new one, so a pass already running
        // is not cancelled; if a newer pass begins meanwhile, this republication is dropped in
        // favour of it.
        var ticket = resultsPassGate.Join();
        await resultsPassGate.EnterAsync();
        try
        {
            if (!resultsPassGate.IsCurrent(ticket))
            {
                return null;
            }

            // The work may have changed while the file was being written; the temperature then
            // belongs to a work no longer shown, so nothing is republished.
            if (!string.Equals(AppState?.FolderWorkActive, folder, StringComparison.Ordinal))
            {
                return null;
            }

            var current = ResultsMain;
            if (current is null)
            {
                return null;
            }

            await Task.Run(() => measurementTemperatureApplier.Apply(current, measurementTemperatures.Read(folder)));

            if (warning is not null)
            {
                // The warning is kept by pattern label until the experimental view model for that
                // label is created, which then shows it once and removes it.
                pendingMeasurementTemperatureMessages[label] = warning;
            }
            else
            {
                pendingMeasurementTemperatureMessages.TryRemove(label, out _);
            }

            await PublishResultsAsync(current, () => resultsPassGate.IsCurrent(ticket));
        }
        finally
        {
            resultsPassGate.Exit();
        }

        // The notification is raised after the gate is released so it never waits on publication,
        // and it is raised even when the republication was skipped.
        if (warning is not null)
        {
            AddNotification(GOSMessageType.Warning,
                FormattableString.Invariant($"Measurement temperature of \"{label}\" saved: {kelvin!.Value:G} K. {warning}"));
        }
        else
        {
            AddNotification(GOSMessageType.Success,
                kelvin is { } saved
                    ? FormattableString.Invariant($"Measurement temperature of \"{label}\" saved: {saved:G} K.")
                    : "Measurement temperature of \"" + label + "\" cleared.",
                false);
        }

        return null;
    }

    /// <summary>
    /// Awaitable publication of a fresh pass. ResultsMain is assigned last, once the analysis and the fit
    /// chart are ready.
    /// </summary>
    private async Task PublishResultsAsync(ResultsMain? results, Func<bool>? isCurrent)
    {
        // A pass that lost its ticket before publishing leaves the current view models untouched.
        if (isCurrent is not null && !isCurrent())
        {
            return;
        }

        // The cached sub-view-models hold the previous analysis and results, so they are
        // invalidated before the new analysis is computed and the new ones are built.
        await uiThreadServices.RunOnUIThreadAsync(InvalidateSubViewModels);

        // Keep the instance captured at compute time.
        var resultsAtPublication = results;
        var analysis = await ComputeAnalysis(results);
        await FinishPublishAsync(resultsAtPublication, analysis, isCurrent);
    }

    private async Task FinishPublishAsync(ResultsMain? results, RunAnalysis? analysis, Func<bool>? isCurrent = null)
    {
        Analysis = analysis;

        // The fit chart is filled before ResultsMain is assigned, so the tree rebuild that follows
        // the assignment already finds the chart data.
        await PublishFitChartAsync(results);
        // The ticket is checked again after the chart step because another pass may have begun
        // while the analysis and chart were being computed.
        if (isCurrent is not null && !isCurrent())
        {
            return;
        }

        // Assigning the same model raises no change, so the tree is rebuilt here for it; a new model
        // rebuilds the tree through the ResultsMain subscription.
        var unchanged = ReferenceEquals(ResultsMain, results);
        ResultsMain = results;
        if (unchanged)
        {
            await uiThreadServices.RunOnUIThreadAsync(() => RebuildTree(results));
        }
    }

    /// <summary>
    /// Publishes the fit-plot data. A work without results has no data.
    /// </summary>
    private async Task PublishFitChartAsync(ResultsMain? results)
    {
        // The chart is always reset; when there are no results or the build throws, it is cleared
        // to empty instead of keeping the previous run's curves.
        var fit = Array.Empty<FitChartExperimental>();
        if (results is not null && runResultProvider is not null)
        {
            try
            {
                var chart = runResultProvider.GetInterpretData();
                fit = await Task.Run(() => FitChartSeriesBuilder.Build(chart, results));
            }
            catch (Exception e)
            {
                await SendException(e);
            }
        }

        var isDark = AppState?.IsDarkTheme ?? false;
        await uiThreadServices.RunOnUIThreadAsync(() => FitChart.SetData(fit, isDark));
    }

    /// <summary>
    /// Closes and drops the cached sub-view-models, so the next tree is built on the new results; the detach the
    /// image stage reports meanwhile is not the operator closing the window.
    /// </summary>
    private void InvalidateSubViewModels()
    {
        releasingSubViewModels = true;
        try
        {
            foreach (ViewModelPageBase vm in subViewModels.Values) vm.IsClosing();
            subViewModels.Clear();
        }
        finally
        {
            releasingSubViewModels = false;
        }
    }

    private ViewModelPageBase? GetOrCreate(object? result)
    {
        if (result is null) { return null; }

        // The cache compares keys by reference, so two equal result objects still get separate
        // view models and a replaced model never reuses a stale one.
        if (subViewModels.TryGetValue(result, out var existing)) { return existing; }

        ViewModelPageBase? vm = null;
        if (result is ResultsMain)
        {
            var mainViewModel = new ResultsMainViewModel();
            mainViewModel.SetAnalysis(Analysis);
            mainViewModel.SetResults(result as ResultsMain);
            mainViewModel.SetPool(Pool);
            vm = mainViewModel;
        }
        else if (result is ResultsExperimental)
        {
            var experimentalViewModel = new ResultsExperimentalViewModel { ApplyMeasurementTemperature = ApplyMeasurementTemperatureAsync };
            experimentalViewModel.SetAnalysis(Analysis);
            experimentalViewModel.SetResults(result as ResultsExperimental);
            // A warning queued by ApplyMeasurementTemperatureAsync is consumed here, so it appears
            // on the first view model built for that label and not again.
            if (pendingMeasurementTemperatureMessages.TryRemove(((ResultsExperimental)result).Label ?? string.Empty, out var warning))
            {
                experimentalViewModel.ShowMeasurementTemperatureMessage(warning);
            }
            experimentalViewModel.SetPool(Pool);
            vm = experimentalViewModel;
        }
        else if (result is ResultsData)
        {
            var dataViewModel = new ResultsDataViewModel();
            dataViewModel.SetAnalysis(Analysis);
            dataViewModel.SetResults(result as ResultsData);
            dataViewModel.SetPool(Pool);
            vm = dataViewModel;
        }
        else if (result is ResultsPhase)
        {
            vm = NewPhaseViewModel(result, ImageStage);
        }

        if (vm is not null)
        {
            subViewModels[result] = vm;
        }

        return vm;
    }

    private ResultsPhaseViewModel NewPhaseViewModel(object result, ResultsImageStageViewModel? stage)
    {
        var phaseViewModel = new ResultsPhaseViewModel();
        if (CreateImage is not null)
        {
            phaseViewModel.CreateImage = CreateImage;
        }
        phaseViewModel.Stage = stage;
        phaseViewModel.SizeSources = SizeSources;
        // The systematic term comes from the experimental whose Phases list contains this exact
        // phase instance, matched by reference; it is null when no experimental holds it.
        phaseViewModel.USystematic = ResultsMain?.Experimentals
            ?.FirstOrDefault(e => e.Phases is not null && e.Phases.Any(p => ReferenceEquals(p, result)))?.USystematic;
        phaseViewModel.SetAnalysis(Analysis);
        phaseViewModel.SetResults(result as ResultsPhase);
        phaseViewModel.SetPool(Pool);
        return phaseViewModel;
    }

    protected override async Task ThemeChanged()
    {
        var isDark = AppState?.IsDarkTheme ?? false;

        // Para cada sub-VM cacheado que precisa atualizar tema, atualiza
        await uiThreadServices.RunOnUIThreadAsync(() =>
        {
            foreach (var exp in subViewModels.Values.OfType<ResultsExperimentalViewModel>())
            {
                exp.ChangeTheme(isDark);
            }

            foreach (var phase in subViewModels.Values.OfType<ResultsPhaseViewModel>())
            {
                phase.ChangeTheme(isDark);
            }

            OverviewVM?.CompareVM.GainMap.ChangeTheme();

            // Phase tints are hex (a node's colour can sit outside the static phase palette), so they are
            // re-resolved here and fall back to the active palette for phases the plan no longer holds.
            RecolorTree(TreeNodes, isDark);
            FitChart.ApplyTheme(isDark);
        });
    }

    private static void RecolorTree(IEnumerable<ResultsTreeNode> nodes, bool isDark)
    {
        foreach (var node in nodes)
        {
            if (node.Kind == ResultsTreeNodeKind.Phase)
            {
                node.ColorHex = ResultsPhaseColors.HexFor(node.PhaseIndex, isDark);
            }
            RecolorTree(node.Children, isDark);
        }
    }

    // Reconstitui o TreeView do MainResultsNavigation
    private void CreateResultsNavigation(ResultsMain? resultsMain)
    {
        if (resultsMain is null)
        {
            _ = uiThreadServices.RunOnUIThreadAsync(() => MainResultsNavigation.ClearTree());
            return;
        }

        // Navigation bar reading order matches the plausibility report: experimental patterns, data, phases.
        MainResultsNavigation.SetItem(resultsMain, "General");
        // Datas come before Experimentals in the navigation; the group caption is "Experimentals"
        // when any experimental is present, "Datas" for plain data, and none when every entry is
        // null.
        var datas = resultsMain.Datas.IsNotNull()
            ? resultsMain.Datas.Concat(resultsMain.Experimentals ?? Enumerable.Empty<ResultsData>()).ToArray()
            : resultsMain.Experimentals?.ToArray() ?? Array.Empty<ResultsData>();
        MainResultsNavigation.SetChildren(
            datas,
            datas.Any(x => x is ResultsExperimental) ? "Experimentals"
                : datas.Any(x => x is not null) ? "Datas" : null);

        if (resultsMain.Experimentals is not null)
        {
            // Only experimental entries get phase children; plain data entries stay leaves.
            for (var i = 0; i < MainResultsNavigation.Children.Count; i++)
            {
                if (MainResultsNavigation.Children[i].Item is ResultsExperimental experiment)
                {
                    MainResultsNavigation.Children[i].SetChildren(experiment.Phases, "Phases");
                }
            }
        }

        // Os itens recebem os childs, faz a curagem dos objetos, e faz a contagem de itens no caption dos nós
        _ = uiThreadServices.RunOnUIThreadAsync(() => MainResultsNavigation.ProcessTreeCaption());

        // A mutação direta de Children/Item/Caption não dispara PropertyChanged
        // no Item root (IsItemChanging só sobe em set_Item). Sem este NotifyTreeChanged,
        // a TreeView do Navigation Bar não atualiza caption/ícone, e o
        // ItemsSource do avalonia aparece "vazio" no sentido de não rebinar os nós recém-adicionados.
        _ = uiThreadServices.RunOnUIThreadAsync(() => MainResultsNavigation.NotifyTreeChanged());
    }

    private void RebuildTree(ResultsMain? resultsMain)
    {
        // The path is read before Clear, because clearing the tree sets SelectedNode to null,
        // which would otherwise wipe lastSelectedPath.
        var selectedPath = lastSelectedPath;
        TreeNodes.Clear();
        HasResults = resultsMain is not null;
        if (resultsMain is null)
        {
            OverviewVM = null;
            foreach (var node in ResultsTreeBuilder.Build(null, null, false, null, HistoryVM))
            {
                TreeNodes.Add(node);
            }
            // Without results there is no first-node fallback, so the selection is restored only
            // when the previous node, such as the history node, still exists.
            SelectedNode = FindByPath(TreeNodes, selectedPath);
            // A work without results has no data; the plot is taken again on the next run.
            FitChart.SetData(Array.Empty<FitChartExperimental>(), AppState?.IsDarkTheme ?? false);
            return;
        }

        OverviewVM = (ResultsMainViewModel?)GetOrCreate(resultsMain);
        if (HistoryVM is not null && OverviewVM is not null)
        {
            OverviewVM.CompareVM.SetPinnedSource(HistoryVM.PinnedSnapshots);
        }
        OverviewVM?.CompareVM.GainMap.SetBlockedReason(gainMapBlockedReason);
        foreach (var node in ResultsTreeBuilder.Build(MainResultsNavigation, Analysis, AppState?.IsDarkTheme ?? false, OverviewVM, HistoryVM))
        {
            TreeNodes.Add(node);
        }
        // The previously open page is kept by path when it still exists, otherwise the first node
        // is selected.
        SelectedNode = FindByPath(TreeNodes, selectedPath) ?? TreeNodes.FirstOrDefault();
        // The detached image is restored after selection, once the tree holds the nodes its
        // remembered path points to.
        RestoreDetachedImage();
    }

    // The result model is resolved once: the same cached view model carries the image across publications.
    private void RestoreDetachedImage()
    {
        // There is nothing to restore when no image was remembered, or when one is still detached.
        if (detachedImageKey is not ({ } path, { } label) || ImageStage.DetachedImage is not null)
        {
            return;
        }

        // Unless the stage is holding the window open for a republication, the operator closed it,
        // so the remembered image is forgotten.
        if (!ImageStage.HoldWindow)
        {
            detachedImageKey = null;
            return;
        }

        Results3DImageViewModel? target = null;
        if (FindByPath(TreeNodes, path)?.Item is { } model && GetOrCreate(model) is ResultsPhaseViewModel phase)
        {
            target = phase.Results3DImageVM.FirstOrDefault(x => x.Label == label);
        }

        if (target is null)
        {
            // The picture is genuinely gone: forget it BEFORE letting go, so the picker falls back to the
            // part's own picture rather than naming one that is no longer there.
            detachedImageKey = null;
            ImageStage.ReleaseWindowHold();
            return;
        }

        ImageStage.Detach(target);
    }

    /// <summary>
    /// Opens a fit-chart pick: the phase node of the peak's dominant phase, then its reflection page with the
    /// peak selected — or, with several phases under the spot, the dialog that sorts the overlap out.
    /// </summary>
    internal void OpenPicked(FitChartPick pick)
    {
        var node = FindByItem(TreeNodes, pick.Phase);
        if (node is null)
        {
            return;
        }

        SelectedNode = node;

        // The selection change rebuilds the sub-view-model; the click happens after it, on this thread.
        if (GetOrCreate(pick.Phase) is ResultsPhaseViewModel phaseViewModel)
        {
            phaseViewModel.OpenReflection(pick.Overlapping, pick.Selected);
        }
    }

    internal static ResultsTreeNode? FindByItem(IEnumerable<ResultsTreeNode> nodes, object? item)
    {
        if (item is null)
        {
            return null;
        }

        foreach (var node in nodes)
        {
            if (ReferenceEquals(node.Item, item))
            {
                return node;
            }

            var found = FindByItem(node.Children, item);
            if (found is not null)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// When the user selects a container node (Group e.g. "Data" that exists in the tree for grouping)
    /// the selection moves to its first child.
    /// For child nodes, the node's Item already has its result VM.
    /// </summary>
    private void OnSelectedNodeChanged(ResultsTreeNode? node)
    {
        // A group with no children keeps the selection itself; only a non-empty group forwards it
        // to its first child, which re-enters this handler.
        if (node is not null && node.Kind == ResultsTreeNodeKind.Group && node.Children.Count > 0)
        {
            // Nó de grupo: seleciona o primeiro filho
            SelectedNode = node.Children[0];
            return;
        }

        if (node is not null)
        {
            // A null selection, as during Clear, leaves the remembered path as it was, so
            // RebuildTree can still restore it.
            lastSelectedPath = node.Path;
        }

        // Breadcrumb follow: the deep-linked leaf stays the selection, but the path to it is the literal
        // navigation breadcrumb. Wrapper groups are compatibility VMs with no leaf data; phase and
        // compositions nodes carry their real object and belong at their own level.
        MainResultsNavigation.SelectFromTree(node?.Source);

        // Equal phase/composition interpretations already own their sub-view-model through subViewModels,
        // but sending the same object into ResultSelected is a no-op for WhenAnyValue. Route repeats through
        // the subject so fragment, Findings and sibling Compositions selections all refresh the panel.
        var item = node?.Item;
        // WhenAnyValue ignores assigning an equal value, so a repeat selection is pushed through
        // the subject to refresh the panel.
        if (item is not null && ResultSelected == item)
        {
            ChangeResultSelected.OnNext(item);
        }
        else
        {
            ResultSelected = node?.Item;
        }

        FitChart.ShowFor(node?.Item);

        // First selection of a pinned run's tab builds the matrix and its fractional reflection lists now; on
        // later selections OnShown's own next-pass throttle re-checks nothing and returns at once.
        if (node?.Kind == ResultsTreeNodeKind.Compare && node.Item is ResultsCompareViewModel compare)
        {
            compare.OnShown();
        }

        // The run list is loaded when its tab is shown, since opening the view is not what loads it.
        if (node?.Kind == ResultsTreeNodeKind.History && node.Item is ResultsHistoryViewModel history)
        {
            history.OnShown();
        }
    }

    /// <summary>
    /// A run of the work becomes the comparison subject in place of the freshly computed result.
    /// </summary>
    private void CompareRunWithCurrent(RefinementModelSnapshot run)
    {
        var comparison = OverviewVM?.CompareVM;
        if (comparison is null)
        {
            AddNotification(GOSMessageType.Warning,
                "There is no current result to compare with. Run the model, then compare again.");
            return;
        }

        comparison.CompareWithCurrent(run);
        SelectedNode = FindByKind(TreeNodes, ResultsTreeNodeKind.Compare) ?? SelectedNode;
    }

    internal static ResultsTreeNode? FindByKind(IEnumerable<ResultsTreeNode> nodes, ResultsTreeNodeKind kind)
    {
        foreach (var node in nodes)
        {
            if (node.Kind == kind)
            {
                return node;
            }

            var found = FindByKind(node.Children, kind);
            if (found is not null)
            {
                return found;
            }
        }

        return null;
    }

    internal static ResultsTreeNode? FindByPath(IEnumerable<ResultsTreeNode> nodes, string? path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        foreach (var node in nodes)
        {
            if (node.Path == path)
            {
                return node;
            }

            var found = FindByPath(node.Children, path);
            if (found is not null)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// The plausibility facts and which correction the recognised path suits, gathered together so the single
    /// scan and the per-pattern correction are computed and cached once for the whole page. Null when there is
    /// nothing to analyse or a source is missing; the Plausibility node then keeps its text report.
    /// </summary>
    private async Task<RunAnalysis?> ComputeAnalysis(ResultsMain? results)
    {
        // The analysis needs the provider, the plausibility checker and the ESD correction;
        // without any of them the page shows results without findings.
        if (results is null || runResultProvider is null || plausibilityChecker is null || esdCorrection is null)
        {
            return null;
        }

        PelreniaChartData chart;
        double[][]?[]? errors;
        bool diverged;
        try
        {
            // Both belong to the engine's last run and are kept for the whole work, so a work opened long after
            // its run still reports over them.
            chart = runResultProvider.GetInterpretData();
            errors = runResultProvider.GetExperimentalErrors();
            diverged = runResultProvider.LastRunDiverged;
        }
        catch (Exception e)
        {
            await SendException(e);
            return null;
        }

        try
        {
            var work = AppState?.FolderWorkActive;
            return await Task.Run(() =>
            {
                var declared = string.IsNullOrWhiteSpace(work) ? null : declaredPhaseStore.Read(work);
                return RunAnalysisBuilder.Build(
                    new RunAnalysisInput(results, chart, errors, diverged, declared),
                    plausibilityChecker,
                    esdCorrection);
            });
        }
        catch (Exception e)
        {
            // The analysis is optional and edge-case data can make it throw. Report as a notification rather
            // than an unhandled UI exception.
            await SendException(e);
            return null;
        }
    }

    private ViewModelBase? ProcessResultSelected(object? result) => result is ViewModelBase vmBase ? vmBase : GetOrCreate(result);

    private Func<string>? PrepareResultText()
    {
        var results = ResultsMain;
        if (results is null || resultsMainText is not { } text)
        {
            return null;
        }

        // Everything the text needs is captured here on the calling thread, so the returned
        // delegate can run on a worker without reading view-model state.
        var compare = ResultsMainViewModel.CompareFor(OverviewVM, results);
        var analysis = Analysis;
        var comparison = compare?.Comparison;
        var simple = compare?.Simple;
        var complex = compare?.Complex;
        var engineWritesEsdCorrection = results.HasRobustEsd;
        var firstExperimental = results.Experimentals?.FirstOrDefault();
        // A non-finite Durbin-Watson value on the first experimental means the engine wrote no
        // serial-correlation result.
        var engineWritesSerialCorrelation = firstExperimental is not null
                                            && double.IsFinite(firstExperimental.DurbinWatson);

        // The software citation notice goes to Citation/ under the base directory, never to the work folder,
        // which only holds the file the operator exported.
        var citationFolder = Path.Combine(CitationBaseDirectory(), "Citation");
        IResultsTextComposer composer = resultsTextComposer;
        ISoftwareCitation citation = softwareCitation;
        return () => SoftwareCitationText.Append(
            composer.Compose(text.GetResultText(results),
                RunAnalysisText.Build(analysis, comparison, simple, complex, engineWritesEsdCorrection, engineWritesSerialCorrelation)),
            citation,
            citationFolder);
    }

    /// <summary>
    /// The Brivirel user-data root. Resolved through IEnvironmentService so a test or the packaging decides it
    /// rather than this page; absent that, the process base directory stands in.
    /// </summary>
    private string CitationBaseDirectory()
        => string.IsNullOrWhiteSpace(environment?.BaseDirectory)
            ? AppContext.BaseDirectory
            : environment!.BaseDirectory!;

    /// <summary>
    /// Opens the open work's folder in the operating system file manager. The action needs a work and a folder
    /// that still exists; see IFolderLauncher for what is and is not promised there.
    /// </summary>
    internal void OpenWorkFolder()
    {
        var folder = AppState?.FolderWorkActive;
        if (string.IsNullOrWhiteSpace(folder))
        {
            AddNotification(GOSMessageType.Warning,
                "There is no open work, so there is no folder to open. Select a work in the Library first.");
            return;
        }

        if (folderLauncher?.TryOpenFolder(folder) == true)
        {
            return;
        }

        AddNotification(GOSMessageType.Warning,
            "The work folder could not be opened. It may have been moved or deleted outside Brivirel. Select the work again in the Library and try again.");
    }

    // Salva em Txt o resultado atual
    private async Task SaveResultToTextFile()
    {
        if (ResultsMain is null || string.IsNullOrWhiteSpace(fileResultPath))
        {
            return;
        }

        if (PrepareResultText() is not { } prepared)
        {
            return;
        }

        var text = await Task.Run(prepared);
        // FileNameAvailable picks a name that does not collide with an existing file, so an
        // earlier Results.txt is not overwritten.
        var pathAvailable = fileServices.Name.FileNameAvailable(fileResultPath!, null);
        try
        {
            await fileServices.Text.WriteTXTAsync(pathAvailable, text);
            AddNotification(GOSMessageType.Success, $"Results saved to file \"{Path.GetFileName(pathAvailable)}\"");
        }
        catch (Exception e)
        {
            await SendException(e, userMessage: "Result text could not be written. Try again.");
        }
    }

    /// <summary>
    /// The base name of the exported report, from the open work's title - "Quartz 25 C" exports as
    /// "Quartz 25 C - Results.xlsx" etc. Null or blank title falls back to "Work" (never exports a file
    /// named with a leading "-").
    /// </summary>
    internal string SuggestedExportFileName(string suffix)
    {
        var title = string.IsNullOrWhiteSpace(AppState?.WorkActiveTitle) ? "Work" : AppState!.WorkActiveTitle!;
        foreach (var c in Path.GetInvalidFileNameChars())
        {
            // Characters not allowed in file names become underscores, for example "A/B" exports
            // as "A_B - Report.pdf".
            title = title.Replace(c, '_');
        }
        return $"{title} - {suffix}";
    }

    /// <summary>
    /// Everything both export dialogs write: the method text with its citation notice, the chart data, and
    /// the instrument version. Null when there is nothing to report, which the menu action gates on.
    /// </summary>
    internal ResultsReportInput? PrepareReportInput()
    {
        var results = ResultsMain;
        if (results is null)
        {
            return null;
        }

        PelreniaChartData? chart = null;
        try
        {
            chart = runResultProvider?.GetInterpretData();
        }
        catch (Exception)
        {
            // The chart is optional: a run can be missing its curve and still exported as text.
            chart = null;
        }

        var analysis = Analysis is { } runAnalysis
            ? new ReportAnalysis(runAnalysis.Diverged, runAnalysis.Findings)
            : null;

        var citationFolder = Path.Combine(CitationBaseDirectory(), "Citation");
        var citation = SoftwareCitationText.Lines(softwareCitation, citationFolder);

        var title = string.IsNullOrWhiteSpace(AppState?.WorkActiveTitle) ? "Work" : AppState!.WorkActiveTitle!;
        return new ResultsReportInput(
            Results: results,
            Chart: chart is { X: not null } ? chart : null,
            Analysis: analysis,
            WorkName: title,
            GeneratedAt: DateTimeOffset.Now,
            Versions: ReportVersions(),
            SoftwareCitations: citation);
    }

    /// <summary>
    /// The Brivirel and engine versions the reports share, the engine's being the DLL the run used - so a
    /// method can be traced to the exact engine build.
    /// </summary>
    private IReadOnlyList<string> ReportVersions()
    {
        var versions = new List<string>();

        // The app's own version, which is not derivable from the engine's.
        var configured = environment?.AppVersion;
        // A configured version with Major 0 counts as unset, and the entry assembly's version is
        // used instead.
        var app = configured is not null && configured.Major > 0
            ? configured
            : System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version;
        if (app is not null)
        {
            versions.Add($"Brivirel {ShortVersion(app)}");
        }

        // Reading the type forces Pelrenia.Results.dll to load, which is what names the run's version.
        var engine = typeof(ResultsMain).Assembly.GetName().Version;
        if (engine is not null)
        {
            versions.Add($"Pelrenia {ShortVersion(engine)}");
        }
        return versions;
    }

    private static string ShortVersion(Version version) =>
        version.Build >= 0 ? version.ToString(3) : version.ToString();
}
public partial class ResultsViewModel : ViewModelPageAfterRunningBase
{
    private static readonly Tuple<List<string>, string>[] XlsxTypes =
        [Tuple.Create(new List<string> { "xlsx" }, "Excel workbook")];

    private static readonly Tuple<List<string>, string>[] PdfTypes =
        [Tuple.Create(new List<string> { "pdf" }, "PDF document")];

    private static readonly Tuple<List<string>, string>[] DocxTypes =
        [Tuple.Create(new List<string> { "docx" }, "Word document")];

    /// <summary>
    /// Assembles and writes the results workbook to the destination the operator chose. Assembly is pure and
    /// reads only the model and its instrument copy, both already on hand here; writing happens off the UI
    /// thread. A locked or missing folder is a notification, not an abort — the operator picks again.
    /// </summary>
    private async Task ExportToXlsx()
    {
        // The exports first run a pending results pass, so they write the current run and not the
        // stale one.
        if (ResultsMain is null || needDoAfterRunning)
        {
            await DoAfterRunningOrAppeared();
        }
        await ExportResultsFile(XlsxTypes, "Results.xlsx", "spreadsheet",
            (input, stream) => workbookWriter.Write(reportDataBuilder.Build(input), stream));
    }

    /// <summary>
    /// Assembles the results report — resolution, phases with their weight sources, the fit chart — and
    /// writes the PDF to the destination the operator chose. Fonts are embedded by MigraDoc so the document
    /// opens identically on any platform; a missing one is a notification, not a crash.
    /// </summary>
    private async Task ExportReportPdf()
    {
        if (ResultsMain is null || needDoAfterRunning)
        {
            await DoAfterRunningOrAppeared();
        }
        await ExportResultsFile(PdfTypes, "Report.pdf", "report",
            (input, stream) => 
            {
                var data = reportDataBuilder.Build(input);
                pdfRenderer.Render(FigureFiller.Fill(reportComposer.Compose(data), data), stream);
            });
    }

    private async Task ExportReportDocx()
    {
        if (ResultsMain is null || needDoAfterRunning)
        {
            await DoAfterRunningOrAppeared();
        }
        await ExportResultsFile(DocxTypes, "Report.docx", "report",
            (input, stream) =>
                {
                    var data = reportDataBuilder.Build(input);
                    docxRenderer.Render(FigureFiller.Fill(reportComposer.Compose(data), data), stream);
                });
    }

    /// <summary>
    /// The figures are gathered on view models the plot-image pass already created, so a report exports the
    /// charts the operator saw; an open failure omits that one chart, never the report.
    /// </summary>
    internal async Task<ResultsReportInput> WithChartsAsync(ResultsReportInput input, CancellationToken ct = default)
    {
        var request = new ResultsChartCollectRequest(
            input.Results,
            input.Chart,
            phase => subViewModels.TryGetValue(phase, out var existing) && existing is ResultsPhaseViewModel vm
                ? vm
                : null,
            phase => NewPhaseViewModel(phase, null));

        try
        {
            var charts = await chartCollector.CollectAsync(request, ct);
            return input with { Charts = charts };
        }
        catch (OperationCanceledException)
        {
            // The app is shutting down; the export is abandoned along with everything else.
            throw;
        }
        catch (Exception)
        {
            // A figure is icing: a failure to gather ANY of them still exports the numbers.
            AddNotification(GOSMessageType.Warning,
                "The charts of the results could not be gathered, so the file is exported without them. "
                + "The numbers are all there; open each chart in the Results panel to save it as an image.");
            return input;
        }
    }

    private IReportFigureFiller FigureFiller => figureFiller ??= new ReportFigureFiller();

    /// <summary>
    /// Asks where to save, then runs <paramref name="write"/> off the UI thread onto a buffer and writes the
    /// file. No dialog when the operator picks nothing; the work's citation notice rides with every export.
    /// </summary>
    private async Task ExportResultsFile(
        Tuple<List<string>, string>[] types,
        string suffix,
        string what,
        Action<ResultsReportInput, Stream> write)
    {
        // The input is prepared before the dialog, so there is no dialog at all when there are no
        // results.
        var input = PrepareReportInput();
        if (input is null)
        {
            return;
        }

        var work = string.IsNullOrWhiteSpace(AppState?.FolderWorkActive) ? null : AppState!.FolderWorkActive;
        var path = await SaveFileDialog(types, work, SuggestedExportFileName(suffix));
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        input = await WithChartsAsync(input);
        try
        {
            // The file is rendered into memory first, so a build failure leaves no partial file at
            // the destination; only complete bytes are written.
            var bytes = await Task.Run(() =>
            {
                using var buffer = new MemoryStream();
                write(input, buffer);
                return buffer.ToArray();
            });
            await File.WriteAllBytesAsync(path, bytes);
            AddNotification(GOSMessageType.Success, $"Results exported to file \"{Path.GetFileName(path)}\"");
        }
        catch (IOException e)
        {
            // A locked file is the common case: exports overwrite yesterday's report for the same date when
            // Excel or a PDF viewer still holds it open.
            await SendException(e,
                userMessage: $"The {what} could not be written to \"{Path.GetFileName(path)}\". "
                     + "The file may be open in another program, such as Excel, Word or a PDF viewer. "
                     + "Close it and export again, or choose another name.");
        }
        catch (UnauthorizedAccessException e)
        {
            await SendException(e,
                userMessage: $"The {what} could not be written to \"{Path.GetFileName(path)}\". "
                     + "Brivirel has no permission to write in that folder. Choose another folder and export again.");
        }
        catch (Exception e)
        {
            await SendException(e,
                userMessage: $"The {what} could not be built from these results. Run the model again and "
                     + "export again; if it keeps failing, write the results to a text file instead.");
        }
    }

    protected async Task SavePhasesToCIF()
    {
        // The text-file path check also requires an open work, although the CIF files are written
        // to the work folder itself.
        if (ResultsMain == null
            || ResultsMain.Experimentals == null
            || string.IsNullOrWhiteSpace(fileResultPath)
            || AppState.FolderWorkActive.IsNullOrWhiteSpace())
        {
            return;
        }

        // state visible only inside this method
        bool hasCrystallographic = false;

        foreach (var experimental in ResultsMain.Experimentals)
        {
            if (experimental == null || experimental.Phases == null || experimental.Phases.Count == 0)
            {
                continue;
            }

            foreach (var phase in experimental.Phases)
            {
                if (phase == null || !resultsServices.HasCompleteCrystallographicInfo(phase))
                {
                    continue;
                }

                // The flag is set before the CIF text is written, so a phase with complete
                // information whose CIF comes out empty still suppresses the warning below.
                hasCrystallographic = true;

                var cifPhase = CifMethods.WrtieCIFFromResult(phase, experimental.Label, experimental);

                if (string.IsNullOrWhiteSpace(cifPhase))
                {
                    continue;
                }

                // With more than one experimental the file name is prefixed by the pattern label,
                // so equally named phases of different patterns do not collide, for example "P1 -
                // Quartz.cif".
                var path = fileServices.Name.FileNameAvailable(
                    Path.Combine(
                        AppState.FolderWorkActive,
                        (ResultsMain.Experimentals.Count > 1 ? experimental.Label + " - " : string.Empty)
                        + phase.Label
                        + ".cif"
                        )
                    );

                try
                {
                    fileServices.Text.WriteTXT(path, cifPhase);
                    AddNotification(GOSMessageType.Success, $"Phase saved to file \"{Path.GetFileName(path)}\"");
                }
                catch (Exception e)
                {
                    // A failure on one phase is reported and the loop goes on to the remaining
                    // phases.
                    await SendException(e, userMessage: "Phase could not be saved to CIF file. Try again.");
                }
            }
        }

        if (!hasCrystallographic)
        {
            AddNotification(GOSMessageType.Warning, "No phase with complete crystallographic information found.");
        }
    }
}
