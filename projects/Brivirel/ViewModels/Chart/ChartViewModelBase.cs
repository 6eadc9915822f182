/*
 * Holds the experimental and calculated point arrays and the optional overlay data (phases,
 * backgrounds, reflections, white) for a chart page, and drives hooks that subclasses override to
 * prepare and process chart series and redraw. Work on the data is split: series preparation runs
 * on the UI thread and heavy processing on pool threads, and both run under the write lock of
 * rwLockIsChangingData. Changing SelectedIndex starts a pipeline that reprocesses points and
 * optional series and then redraws. Redraws can be batched with
 * BeginDeferUpdate/EndDeferUpdateAndFlush, and optional processing can wait until
 * NotifyChartsSyncInstalled is called.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using SolteLin;
using ElmeVex;
using EvroMex;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI;
using Pelrenia;

namespace Brivirel.ViewModels.Chart;

public partial class ChartViewModelBase : ViewModelPageAfterRunningBase
{
    #region Attributes

    protected static string chartSufixFile = " - Chart";
    /// <summary>
    /// Slot 0 backs X and slot 1 backs Y.
    /// </summary>
    protected double[][][][] DatasExp = new double[3][][][];
    /// <summary>
    /// Slots 0, 1 and 2 back Xc, Yc and Yb.
    /// </summary>
    protected double[][][][] Datas = new double[3][][][];
    /// <summary>
    /// Set by BeginDeferUpdate and read by TryDeferUpdate; volatile because these can be called
    /// from different threads.
    /// </summary>
    private volatile bool deferUpdateChart;
    private volatile bool pendingUpdateChart;
    /// <summary>
    /// margeY, yMinLimit and yMaxLimit read the per-experiment bounds at this index, so it must be
    /// within the length of YsMin/YsMax whenever those arrays are set.
    /// </summary>
    protected int expIndex;
    /// <summary>
    /// A change starts the reprocessing pipeline built in ReactiveCreate, unless SetData is writing
    /// data at that moment.
    /// </summary>
    [Reactive(SetModifier = AccessModifier.Public)]
    public partial int SelectedIndex { get; set; }

    private readonly ObservableCollection<string> experimentalsLabel = new ObservableCollection<string>();

    private readonly ReaderWriterLockSlim
        rwLockIsUpdatingChart = new ReaderWriterLockSlim();

    private bool isUpdatingChart;
    protected IFileServices fileServices;
    private readonly ITaskQueue poolTaskProcessPoints;

    #endregion

    /// <summary>
    /// The file service is taken from the argument, then from the container, and the constructor
    /// throws if neither supplies one; the task queue always comes from the container.
    /// </summary>
    public ChartViewModelBase(
        IChartToMain mainToChart,
        IFileServices? fileServices = null,
        IDialogService? dialog = null,
        IGOSNotification? notification = null,
        IExceptionServices? exceptionServices = null,
        ICopyTextClipboard? textClipboard = null)
        : base(dialog, notification, exceptionServices, textClipboard)
    {
        this.fileServices = fileServices ??
                            Locator.ConstantContainer.Resolve<IFileServices>() ??
                            throw new ArgumentNullException("IFileServices");

        poolTaskProcessPoints = Locator.ConstantContainer.Resolve<ITaskQueue>() ??
                                throw new ArgumentNullException("ITaskQueue");
    }

    protected override void ReactiveCreate()
    {
        base.ReactiveCreate();
        // WhenAnyValue also emits the current value on subscription. Each stage takes the data
        // lock separately and alternates schedulers: points on the task pool, series preparation
        // on the main thread, optional data and zoom reset on the task pool, and finally
        // UpdateChart on the main thread.
        this
            .WhenAnyValue(x => x.SelectedIndex)
            .Where(_ => !ReadIsChangingData())
            .ObserveOn(RxSchedulers.TaskpoolScheduler)
            .Do(x =>
                {
                    isExpChange = true;
                    // Marks the points stale before ProcessPoints recomputes them for the new
                    // selection.
                    WritePointProcessed(false);
                    RunUnderDataLock(ProcessPoints);
                })
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Do(x =>
            {
                RunUnderDataLock(PrepareOptionalSeries);
            })
            .ObserveOn(RxSchedulers.TaskpoolScheduler)
            .Do(x =>
            {
                RunUnderDataLock(ProcessOptionalSeriesData);
                ResetZoom();
            })
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(
                x => UpdateChart());
    }

    /// <summary>
    /// Only raises the flag; subclasses are expected to read it when they next process points.
    /// </summary>
    protected override async Task WorkActiveChanged(string folderWorkActive)
    {
        isResetZoomWhenProcessPoints = true;
    }
    #region Process File
    protected bool isExpChange;

    protected override async Task ThemeChanged()
    {
        isDarkTheme = AppState.IsDarkTheme;
        ChangeTheme();
    }

    /// <summary>
    /// Polls every 50 ms until the run finishes, then waits for queued point work, and redraws only
    /// if no redraw has been recorded through chartUpdatedIndexRunningAppeared.
    /// </summary>
    protected override async Task DoAfterRunningOrAppeared()
    {
        while (AppState.IsPelreniaRunning)
        {
            await Task.Delay(50);
        }

        await poolTaskProcessPoints.WaitAllAsync();
        if (!chartUpdatedIndexRunningAppeared)
        {
            UpdateChart();
        }
    }
    protected bool isDarkTheme;

    protected virtual void ResetZoom()
    {
    }

    protected virtual void ChangeTheme()
    {
    }

    protected bool isBackgroundRemoved;
    protected bool isResetZoomWhenProcessPoints;

    /// <summary>
    /// When data is null, every array becomes null, expChanged defaults to true and the labels are
    /// cleared.
    /// </summary>
    public virtual async Task SetData(PelreniaChartData data)
    {
        var x = data?.X;
        var y = data?.Y;
        var xc = data?.X;
        var yc = data?.Yc;
        var yb = data?.Yb;
        var expChanged = data?.ExperimentalChanged ?? true;
        var experimentals = data?.Labels;
        // While this flag is true, the SelectedIndex pipeline ignores changes, including the
        // SelectedIndex = 0 that UpdateExperimentalsLabels may set, so only ProcessPoints below
        // reacts to the new data.
        WriteIsChangingData(true);
        try
        {
            await uiThreadServices.RunOnUIThreadAsync(() =>
            {
                UpdateExperimentalsLabels(experimentals);
            });

            await RunHeavyUnderDataLockAsync(() =>
            {
                // The flag is never cleared here: if it is already true it stays true. Otherwise
                // it becomes true for an explicit change, a switch between null and non-null, or a
                // length change, for example 3 experiments before and 4 now.
                if (!isExpChange)
                {
                    isExpChange = expChanged
                                  || (x == null) != (X == null)
                                  || (x != null && x.Length != X.Length);
                }

                // x[i] is a double[][], so != compares references: a new array holding the same
                // numbers still counts as a change.
                if (!isExpChange && x != null && X != null)
                {
                    for (var i = 0; i < x.Length; i++)
                    {
                        if (x[i] != X[i])
                        {
                            isExpChange = true;
                            break;
                        }
                    }
                }

                // The arrays are stored, marked unprocessed and processed inside a single write
                // lock, so no other locked work can see new arrays before they are processed.
                X = x;
                Y = y;
                Xc = xc;
                Yc = yc;
                Yb = yb;
                WritePointProcessed(false);
                WriteChartUpdatedIndexRunningAppeared(false);
                ProcessPoints();
            });
        }
        finally
        {
            // In finally so the SelectedIndex pipeline is re-enabled even if processing throws.
            WriteIsChangingData(false);
        }
    }

    /// <summary>
    /// With zero or one label the list is emptied, so no experiment selector is offered. Otherwise
    /// entries are updated in place and a null name becomes a 1-based default, e.g. ["A", null]
    /// gives "A", "Experimental 2".
    /// </summary>
    private void UpdateExperimentalsLabels(System.Collections.Generic.IReadOnlyList<string>?
            experimentals)
    {
        if (experimentals == null || experimentals.Count == 0 || experimentals.Count == 1)
        {
            ExperimentalsLabel.Clear();
            return;
        }

        for (var i = 0; i < experimentals.Count; i++)
        {
            var name = experimentals[i] ?? "Experimental " + (i + 1);
            // Only missing or differing entries are written, so labels that are unchanged raise no
            // collection notifications.
            if (i > ExperimentalsLabel.Count - 1)
                ExperimentalsLabel.Add(name);
            else if (ExperimentalsLabel[i] != name)
                ExperimentalsLabel[i] = name;
        }

        // Removes surplus labels from the end when the new list is shorter.
        while (ExperimentalsLabel?.Count > experimentals.Count)
            ExperimentalsLabel.RemoveAt(ExperimentalsLabel.Count - 1);

        // Selects the first experiment when nothing is selected yet.
        if (ExperimentalsLabel?.Count > 0 && SelectedIndex < 0)
        {
            SelectedIndex = 0;
        }
    }

    public ObservableCollection<string> ExperimentalsLabel => experimentalsLabel;
    protected double[][][] X
    {
        get => DatasExp[0];
        set => DatasExp[0] = value;
    }

    protected double[][][] Y
    {
        get => DatasExp[1];
        set => DatasExp[1] = value;
    }

    protected double[][][] Xc
    {
        get => Datas[0];
        set => Datas[0] = value;
    }

    protected double[][][] Yc
    {
        get => Datas[1];
        set => Datas[1] = value;
    }

    protected double[][][] Yb
    {
        get => Datas[2];
        set => Datas[2] = value;
    }

    protected double[][][][] Phas { get; set; }
    protected string[][] PhaLabels { get; set; }
    protected double[][][][] Backs { get; set; }
    protected string[][] BackLabels { get; set; }
    protected double[][][][] Refs { get; set; }
    protected int[][][][] RefMillers { get; set; }
    protected string[][] RefLabels { get; set; }
    protected double[][][][] Whites { get; set; }
    protected string[][] WhiteLabels { get; set; }

    /// <summary>
    /// Per-experiment axis bounds, indexed by expIndex.
    /// </summary>
    protected double[] XsMax { get; set; }
    protected double[] XsMin { get; set; }
    protected double[] YsMax { get; set; }
    protected double[] YsMin { get; set; }

    /// <summary>
    /// A null argument does nothing. Included kinds are stored and their series are prepared on the
    /// UI thread, then processed on a pool thread. Unlike ProcessOptionalSeriesData, this ignores
    /// the Show flags and the charts-sync deferral.
    /// </summary>
    public virtual async Task SetOptionalData(
        PelreniaOptionalChartData data)
    {
        if (data is not null)
        {
            await uiThreadServices.RunOnUIThreadAsync(() =>
            {
                // Entering the write lock here blocks the UI thread until any heavy locked work
                // finishes.
                RunUnderDataLock(() =>
                {
                    if (data.IncludesPhases)
                    {
                        Phas = data.Phases;
                        PhaLabels = data.PhaseLabels;
                        PrepareSeriesForPhases();
                    }

                    if (data.IncludesBackgrounds)
                    {
                        Backs = data.Backgrounds;
                        BackLabels = data.BackgroundLabels;
                        PrepareSeriesForBackgrounds();
                    }

                    if (data.IncludesReflections)
                    {
                        Refs = data.Reflections;
                        RefMillers = data.ReflectionMillers;
                        RefLabels = data.ReflectionLabels;
                        PrepareSeriesForReflections();
                    }

                    if (data.IncludesWhite)
                    {
                        Whites = data.White;
                        WhiteLabels = data.WhiteLabels;
                        PrepareSeriesForWhite();
                    }
                });
            });
            await RunHeavyUnderDataLockAsync(() =>
            {
                if (data.IncludesPhases)
                {
                    ProcessPhasesData();
                }

                if (data.IncludesBackgrounds)
                {
                    ProcessBackgroundsData();
                }

                if (data.IncludesReflections)
                {
                    ProcessReflectionsData();
                }

                if (data.IncludesWhite)
                {
                    ProcessWhiteData();
                }
            });
        }
    }

    protected virtual void ProcessPoints()
    {
    }

    #region Optional

    /// <summary>
    /// Prepares series only for the kinds that are currently switched on.
    /// </summary>
    protected void PrepareOptionalSeries()
    {
        if (ShowPhases)
        {
            PrepareSeriesForPhases();
        }

        if (ShowBackgrounds)
        {
            PrepareSeriesForBackgrounds();
        }

        if (ShowReflections)
        {
            PrepareSeriesForReflections();
        }

        if (ShowWhite)
        {
            PrepareSeriesForWhite();
        }
    }

    /// <summary>
    /// Runs the same two phases as the SelectedIndex pipeline, but without reprocessing points or
    /// redrawing.
    /// </summary>
    protected async Task RebuildOptionalSeriesAsync()
    {
        await uiThreadServices.RunOnUIThreadAsync(() => RunUnderDataLock(PrepareOptionalSeries));
        await RunHeavyUnderDataLockAsync(ProcessOptionalSeriesData);
    }

    [Reactive] public partial bool ShowPhases { get; set; }

    [Reactive] public partial bool PhasesAsArea { get; set; }

    [Reactive] public partial bool ShowBackgrounds { get; set; }

    [Reactive] public partial bool ShowReflections { get; set; }

    [Reactive] public partial bool ShowWhite { get; set; }

    protected void ProcessOptionalSeriesData()
    {
        // While deferred, the work is recorded and is rerun later by
        // FlushPendingProcessAfterSyncAsync.
        if (DeferProcessUntilChartsSync())
        {
            return;
        }
        if (ShowPhases)
        {
            ProcessPhasesData();
        }

        if (ShowBackgrounds)
        {
            ProcessBackgroundsData();
        }

        if (ShowReflections)
        {
            ProcessReflectionsData();
        }

        if (ShowWhite)
        {
            ProcessWhiteData();
        }
    }

    #endregion

    /// <summary>
    /// A fraction of the Y range added as padding: with YsMin 10 and YsMax 110 at expIndex, margeY
    /// is 2 and the limits are 8 and 112.
    /// </summary>
    protected double margeFactor = 0.02;

    /// <summary>
    /// Returns 0 when YsMax is null; otherwise it reads both YsMax and YsMin at expIndex.
    /// </summary>
    protected double margeY =>
        YsMax != null
            ? (YsMax[expIndex] - YsMin[expIndex]) * margeFactor
            : 0;

    protected double yMinLimit =>
        YsMin != null
            ? YsMin[expIndex] - margeY
            : 0;

    protected double yMaxLimit =>
        YsMax != null
            ? YsMax[expIndex] +
              margeY
            : 0;

    /// <summary>
    /// The default implementation completes at once; subclasses override it to load phase data.
    /// </summary>
    protected virtual async Task GetPhasesData()
    {
        await Task.CompletedTask;
    }

    protected virtual void PrepareSeriesForPhases()
    {
    }

    protected virtual void ProcessPhasesData()
    {
    }

    protected virtual async Task GetBackgroundsData()
    {
        await Task.CompletedTask;
    }

    protected virtual void PrepareSeriesForBackgrounds()
    {
    }

    protected virtual void ProcessBackgroundsData()
    {
    }

    protected virtual async Task GetReflectionsData()
    {
        await Task.CompletedTask;
    }

    protected virtual void PrepareSeriesForReflections()
    {
    }

    protected virtual void ProcessReflectionsData()
    {
    }

    protected virtual async Task GetWhiteData()
    {
        await Task.CompletedTask;
    }

    protected virtual void PrepareSeriesForWhite()
    {
    }

    protected virtual void ProcessWhiteData()
    {
    }

    protected int firstIndexPhases;
    protected int firstIndexBackgrounds;
    protected int firstIndexReflections;
    protected int firstIndexWhite;

    #endregion

    #region Definir gráfico

    protected virtual void UpdateChart()
    {
    }

    #endregion

    /// <summary>
    /// Clears any pending request left from an earlier batch so that only requests made during this
    /// batch are flushed.
    /// </summary>
    public void BeginDeferUpdate()
    {
        deferUpdateChart = true;
        pendingUpdateChart = false;
    }

    /// <summary>
    /// However many requests were deferred, this triggers only one redraw; if none were deferred,
    /// it does not redraw.
    /// </summary>
    public void EndDeferUpdateAndFlush()
    {
        deferUpdateChart = false;
        if (pendingUpdateChart)
        {
            pendingUpdateChart = false;
            UpdateChart();
        }
    }

    /// <summary>
    /// Returns true and records a pending redraw while deferral is active; callers should then skip
    /// drawing.
    /// </summary>
    protected bool TryDeferUpdate()
    {
        if (deferUpdateChart)
        {
            pendingUpdateChart = true;
            return true;
        }
        return false;
    }

    protected void WriteIsUpdatingChart(bool value)
    {
        // Writes happen under the exclusive lock so that readers holding the read lock see a
        // consistent value.
        rwLockIsUpdatingChart.EnterWriteLock();
        try
        {
            isUpdatingChart = value;
        }
        finally
        {
            rwLockIsUpdatingChart.ExitWriteLock();
        }
    }

    protected virtual void ClearDatas()
    {
    }

    /// <summary>
    /// Protected only by volatile, not by a lock like the other flags; written by SetData and read
    /// by the SelectedIndex filter.
    /// </summary>
    protected volatile bool isChangingData;

    protected void WriteIsChangingData(bool value)
    {
        isChangingData = value;
    }

    protected bool ReadIsChangingData()
    {
        return isChangingData;
    }

    /// <summary>
    /// ReaderWriterLockSlim defaults to no recursion, so re-entering the write lock on the same
    /// thread would throw; RunUnderDataLock avoids this by checking IsWriteLockHeld.
    /// </summary>
    protected readonly ReaderWriterLockSlim rwLockIsChangingData = new();

    protected void RunUnderDataLock(Action action)
    {
        // IsWriteLockHeld refers to the current thread, so nested calls, such as PrepareSeriesFor*
        // calls made under the lock, run inline.
        if (rwLockIsChangingData.IsWriteLockHeld)
        {
            action();
            return;
        }
        rwLockIsChangingData.EnterWriteLock();
        try
        {
            action();
        }
        finally
        {
            rwLockIsChangingData.ExitWriteLock();
        }
    }

    /// <summary>
    /// The lock is entered and released on the same pool thread, as ReaderWriterLockSlim requires,
    /// so the calling thread is never blocked while waiting for it.
    /// </summary>
    protected Task RunHeavyUnderDataLockAsync(Action heavy)
    {
        return Task.Run(() =>
        {
            rwLockIsChangingData.EnterWriteLock();
            try
            {
                heavy();
            }
            finally
            {
                rwLockIsChangingData.ExitWriteLock();
            }
        });
    }

    /// <summary>
    /// Guards chartsSyncInstalled and pendingProcessAfterSync so that deferring and flushing cannot
    /// lose a request.
    /// </summary>
    private readonly object chartsSyncGate = new();
    private bool chartsSyncInstalled;
    private bool pendingProcessAfterSync;

    /// <summary>
    /// Reads and clears the pending flag under the gate, then starts the flush outside it without
    /// awaiting, so the caller returns at once.
    /// </summary>
    public void NotifyChartsSyncInstalled()
    {
        bool flush;
        lock (chartsSyncGate)
        {
            chartsSyncInstalled = true;
            flush = pendingProcessAfterSync;
            pendingProcessAfterSync = false;
        }
        if (flush)
        {
            _ = FlushPendingProcessAfterSyncAsync();
        }
    }

    /// <summary>
    /// After a reset, optional processing on a shown page is deferred again until the next install.
    /// </summary>
    public void NotifyChartsSyncReset()
    {
        lock (chartsSyncGate)
        {
            chartsSyncInstalled = false;
        }
    }

    /// <summary>
    /// Defers only when the page is shown and the sync is not installed; a hidden page, or one with
    /// the sync installed, processes at once.
    /// </summary>
    protected bool DeferProcessUntilChartsSync()
    {
        lock (chartsSyncGate)
        {
            if (chartsSyncInstalled)
            {
                return false;
            }
            if (!isShown)
            {
                return false;
            }
            pendingProcessAfterSync = true;
            return true;
        }
    }

    /// <summary>
    /// Reprocesses points and optional series in one locked step, then redraws. The inner
    /// ProcessOptionalSeriesData checks the deferral again, so a reset in between records the work
    /// again.
    /// </summary>
    private async Task FlushPendingProcessAfterSyncAsync()
    {
        await RunHeavyUnderDataLockAsync(() =>
        {
            WritePointProcessed(false);
            ProcessPoints();
            ProcessOptionalSeriesData();
        });
        UpdateChart();
    }

    private readonly ReaderWriterLockSlim rwLockPointProcessed = new ReaderWriterLockSlim();

    private bool pointProcessed;

    protected void WritePointProcessed(bool value)
    {
        rwLockPointProcessed.EnterWriteLock();
        try
        {
            pointProcessed = value;
        }
        finally
        {
            rwLockPointProcessed.ExitWriteLock();
        }
    }

    protected bool ReadPointProcessed()
    {
        rwLockPointProcessed.EnterReadLock();
        try
        {
            return pointProcessed;
        }
        finally
        {
            rwLockPointProcessed.ExitReadLock();
        }
    }

    private readonly ReaderWriterLockSlim rwLockChartUpdated = new ReaderWriterLockSlim();

    private bool chartUpdatedIndexRunningAppeared;

    protected void WriteChartUpdatedIndexRunningAppeared(bool value)
    {
        rwLockChartUpdated.EnterWriteLock();
        try
        {
            chartUpdatedIndexRunningAppeared = value;
        }
        finally
        {
            rwLockChartUpdated.ExitWriteLock();
        }
    }

    /// <summary>
    /// Returns 0 for zero or one experiment, otherwise SelectedIndex with negatives mapped to 0: -1
    /// with three labels gives 0, and 2 gives 2. No upper bound is applied.
    /// </summary>
    protected int ResolveExpIndex()
    {
        if (ExperimentalsLabel == null
            || ExperimentalsLabel.Count == 0
            || ExperimentalsLabel.Count == 1)
        {
            return 0;
        }

        return SelectedIndex < 0 ? 0 : SelectedIndex;
    }
}
