/*
 * Drives one results chart. When a result is set, it restores the saved choice, number arguments,
 * curve selection and size-comparison state of that chart from a per-work state store. It then
 * merges curve selection changes, throttled argument edits and comparison changes into one stream
 * that is handed to SubscribeAsyncSwitch, with RecomputeAsync as the action. RecomputeAsync
 * computes plain curves or a size-distribution overlay off the UI thread, discards runs made stale
 * by a shared version counter, applies series and markers on the UI thread and queues a save of
 * the entry. A shared restoring flag keeps programmatic changes from cascading into recomputes or
 * saves. Theme changes repaint axes, curves and markers, and the export members read the chart
 * into a snapshot, a text file or an image.
 */
namespace Brivirel.ViewModels.Results;

using BaseLibrary;
using BaseLibrary.Collections;
using BaseLibrary.DependencyInjection;
using BaseLibrary.Text;
using DynamicData;
using SolteLin;
using LiveChartsCore;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using LiveChartsCore.SkiaSharpView.VisualElements;
using Brivirel.Models.Results;
using Brivirel.ViewModels.Works;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia;
using global::Pelrenia.Results;
using global::Pelrenia.Results.Text;
using global::Pelrenia.Workspace;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;

public sealed partial class ResultsChartViewModel : ResultsViewModelBase<ResultsChartData>
{
    // Colour slots of the overlay's compared curves, in order
    private static readonly int[] OverlaySlots = [0, 8, 18, 3, 11, 21];

    #region constructor
    /// <summary>
    /// Services not passed in are taken from the container, so tests can inject them directly.
    /// </summary>
    public ResultsChartViewModel(IColorServices? colorServices = null,
                                 IGOSChartsBusiness? chartBusiness = null,
                                 IResultsChartStateStore? stateStore = null)
    {
        // Only the colour services get a last fallback; the chart business and the state store may
        // stay null, and the code below checks both for null before using them.
        this.colorServices = colorServices
                                    ?? Locator.ConstantContainer.Resolve<IColorServices>()
                                    ?? new ColorServices();
        this.chartBusiness = chartBusiness ?? Locator.ConstantContainer.Resolve<IGOSChartsBusiness>();
        this.stateStore = stateStore ?? Locator.ConstantContainer.Resolve<IResultsChartStateStore>();
        // By default the work folder is read from AppState on each call, so it always reflects the
        // folder active at that moment.
        WorkFolder = () => AppState?.FolderWorkActive;

        // WhenAnyValue also emits the current value on subscription, so ApplyFilter runs once
        // here, while SeriesOptions is still empty.
        this.WhenAnyValue(x => x.SeriesFilter)
            .Subscribe((_) => ApplyFilter());

        // The choice is skipped until the first result is set; programmatic
        // changes made while restoring are ignored.
        this.WhenAnyValue(x => x.SelectedChoice)
            .Skip(1)
            .Where(_ => !restoring)
            .Subscribe(ChangeChoice);

        // A change of compared sources asks for a recompute that saves. It is ignored while state
        // is being restored and for charts without a size distribution.
        Comparison.SelectionChanged
            .Where(_ => !restoring && Results?.SizeDistribution is not null)
            .Subscribe(_ => recomputeRequests.OnNext(true));

        // Comparison edits go through argumentEdits so they share the argument throttle instead of
        // recomputing on every keystroke.
        Comparison.Edited
            .Where(_ => !restoring && Results?.SizeDistribution is not null)
            .Subscribe(_ => argumentEdits.OnNext(Unit.Default));
    }
    #endregion

    #region properties
    private readonly IColorServices colorServices;
    private readonly IGOSChartsBusiness chartBusiness;
    private readonly IResultsChartStateStore stateStore;
    /// <summary>
    /// Lives for one result: ClearResults and IsClosing dispose it, so the option and recompute
    /// subscriptions of an old result stop.
    /// </summary>
    private CompositeDisposable resultSubscriptions = new();
    /// <summary>
    /// Rebuilt each time BuildArguments builds a new argument list, so the subscriptions of
    /// replaced arguments never fire.
    /// </summary>
    private CompositeDisposable argumentSubscriptions = new();
    /// <summary>
    /// The flag is the save argument of RecomputeAsync: false for the first compute after a result
    /// is set, true for user changes.
    /// </summary>
    private readonly Subject<bool> recomputeRequests = new();
    /// <summary>
    /// Each edit passes through ValidateArguments at once but reaches RecomputeAsync only after the
    /// throttle.
    /// </summary>
    private readonly Subject<Unit> argumentEdits = new();
    /// <summary>
    /// Incremented by each RecomputeAsync run, by ClearResults and by IsClosing; a run whose
    /// captured value no longer matches is stale and neither applies nor saves its result.
    /// </summary>
    private int requestVersion;
    private string? choiceKey;
    /// <summary>
    /// Kept along with markerTop so DrawMarkers can redraw on a theme change and the exports can
    /// add the same markers.
    /// </summary>
    private IReadOnlyList<PlacedMarker> placedMarkers = [];
    private double markerTop;
    /// <summary>
    /// Guards saveChain and lastQueuedSave together, since runs finishing on different threads
    /// queue their saves.
    /// </summary>
    private readonly object saveLock = new();
    /// <summary>
    /// Each save is chained after the previous one, so saves reach the store one at a time and in
    /// queue order.
    /// </summary>
    private Task saveChain = Task.CompletedTask;
    /// <summary>
    /// Version of the newest run that queued a save; older runs compare against it and drop their
    /// save.
    /// </summary>
    private int lastQueuedSave;
    private bool isDarkTheme;
    private bool restoring;                // suppresses WhenAnyValue cascades and per-edit saves while state is applied
    [Reactive] public partial string Description { get; private set; } = string.Empty;
    [Reactive] public partial IReadOnlyList<ResultsChartChoiceOptionViewModel> ChoiceOptions { get; private set; } = Array.Empty<ResultsChartChoiceOptionViewModel>();
    [Reactive] public partial ResultsChartChoiceOptionViewModel? SelectedChoice { get; set; }
    [Reactive] public partial bool HasChoiceSelector { get; private set; }
    [Reactive] public partial string? ChoiceLabel { get; private set; } = string.Empty;
    [Reactive] public partial RectangularSection[] MarkerSections { get; private set; } = [];
    [Reactive] public partial LabelVisual[] MarkerLabels { get; private set; } = [];
    public SizeComparisonViewModel Comparison { get; } = new();
    [Reactive] public partial bool HasComparison { get; private set; }
    /// <summary>
    /// For example, a result labelled A with Occurrence 2 gives "A (2)". Together with PhaseLabel,
    /// this label identifies the saved entry of the chart.
    /// </summary>
    public string Label => Results is null ? string.Empty :
                                             Occurrence <= 1 ? Results.Label :
                                                               $"{Results.Label} ({Occurrence})";

    // The same chart (by label) twice in a phase is otherwise indistinguishable
    internal int Occurrence { get; set; } = 1;
    /// <summary>
    /// Matched with Label when the saved entry is looked up, and put before Label in export titles.
    /// </summary>
    internal string PhaseLabel { get; set; } = string.Empty;

    // Supplies the loaded sources of a size overlay
    internal Func<IReadOnlyList<SizeComparisonSource>>? ComparisonSources { get; set; }

    // The folder of the active work
    internal Func<string?>? WorkFolder { get; set; }

    // The load of the dependency sources may still be running when restoring
    private Task comparisonReady = Task.CompletedTask;
    #endregion

    #region arguments
    /// <summary>
    /// Kept in the order of GetNumberArguments(choiceKey); values are passed by index to
    /// validation, to evaluation and to the saved state.
    /// </summary>
    public ObservableCollection<ResultsChartNumberArgumentViewModel> Arguments { get; } = [];
    [Reactive] public partial bool HasArguments { get; private set; }
    /// <summary>
    /// Quiet period after the last edit; edits 100 ms apart collapse into one recompute, 350 ms
    /// after the last of them.
    /// </summary>
    internal TimeSpan ArgumentThrottle { get; } = TimeSpan.FromMilliseconds(350);
    #endregion

    #region curves
    public ObservableCollection<ResultsChartSeriesOptionViewModel> SeriesOptions { get; } = [];
    /// <summary>
    /// Always a subset of SeriesOptions, rebuilt by ApplyFilter; selection lives on the option
    /// objects, so both lists show the same state.
    /// </summary>
    [Reactive] public partial IReadOnlyList<ResultsChartSeriesOptionViewModel> FilteredOptions { get; private set; } = [];
    [Reactive] public partial string SeriesFilter { get; set; } = string.Empty;
    [Reactive] public partial bool HasSeriesSelector { get; private set; }
    [Reactive] public partial string SeriesLabel { get; private set; } = string.Empty;
    [Reactive] public partial string SelectionLimitText { get; private set; } = string.Empty;
    [Reactive] public partial bool IsAtSelectionLimit { get; private set; }
    [Reactive] public partial bool IsProcessingData { get; private set; }
    /// <summary>
    /// Keys in option order, read fresh each time, so RecomputeAsync captures them before leaving
    /// the UI thread.
    /// </summary>
    internal IReadOnlyList<string> SelectedKeys => [.. SeriesOptions.Where(o => o.IsSelected).Select(o => o.Key)];
    #endregion

    #region chart
    public ObservableCollection<ISeries> Series { get; } = [];
    /// <summary>
    /// Each axis array holds one axis, and every read and write below uses index 0.
    /// </summary>
    public Axis[] AxisX { get; } = [new()];
    public Axis[] AxisY { get; } = [new()];
    [Reactive] public partial SolidColorPaint LegendTextPaint { get; private set; }
    #endregion

    #region protected methods
    /// <summary>
    /// Subscriptions are disposed first, so nothing subscribed to the old result reacts to the
    /// reset below.
    /// </summary>
    protected override void ClearResults()
    {
        resultSubscriptions.Dispose();
        resultSubscriptions = new CompositeDisposable();

        argumentSubscriptions.Dispose();
        argumentSubscriptions = new CompositeDisposable();

        // A computation still running is stale
        Interlocked.Increment(ref requestVersion);

        Series.Clear();
        Arguments.Clear();
        SeriesOptions.Clear();
        FilteredOptions = [];
        HasSeriesSelector = false;
        HasArguments = false;
        IsAtSelectionLimit = false;
        IsProcessingData = false;

        // With restoring set, the SelectedChoice subscription filters out this change and no
        // choice switch runs.
        restoring = true;
        try
        {
            SelectedChoice = null;
        }
        finally
        {
            restoring = false;
        }

        ChoiceOptions = [];
        HasChoiceSelector = false;
        ChoiceLabel = string.Empty;
        choiceKey = null;
        Description = string.Empty;
        placedMarkers = [];
        MarkerSections = [];
        MarkerLabels = [];
        Comparison.Clear();
        HasComparison = false;
        // Reset so a later RecomputeAsync does not wait on the source load of the old result.
        comparisonReady = Task.CompletedTask;
    }

    /// <summary>
    /// Builds the chart state for a new result in one restoring pass, then wires the live
    /// subscriptions and asks for the first compute.
    /// </summary>
    protected override void AfterSetResult()
    {
        if (Results is not ResultsChartData data)
        {
            return;
        }

        // Choice, arguments, selection and filter are restored before the first
        // result is dispatched, so the first draw already has all of them right
        // and the defaults are never computed just to be replaced.
        restoring = true;
        IObservable<bool> argumentAndSelectionChanged;
        try
        {
            // Null when there is no store, no work folder or no matching entry; each restore step
            // below then falls back to its defaults.
            var saved = LoadSavedEntry(data);

            // ResolveChoice turns the saved key into the key used; if it resolves nothing,
            // choiceKey stays null.
            choiceKey = data.ResolveChoice(saved?.ChoiceKey)?.Key;

            if (data.ChoiceArgument is { } choiceArgument)
            {
                ChoiceOptions = [.. choiceArgument.Options.Select(o => new ResultsChartChoiceOptionViewModel(o))];
                // Set while restoring, so ChangeChoice does not run for it; if no option carries
                // choiceKey, the selector starts empty.
                SelectedChoice = ChoiceOptions.FirstOrDefault(o => o.Key == choiceKey);
                ChoiceLabel = choiceArgument.Label;
                HasChoiceSelector = true;
            }

            // The values follow GetNumberArguments(choiceKey), the same list BuildArguments
            // receives, so value i belongs to argument i.
            var values = RestoreArguments(data, saved, choiceKey);
            BuildArguments(data.GetNumberArguments(choiceKey), values);

            if (data.SeriesArgument is { } seriesArgument)
            {
                var selected = RestoreSelection(seriesArgument, saved);
                // Slots are assigned over all option keys at once, so slots[i] is the slot of
                // option i.
                var slots    = ResultsChartSeriesOptionViewModel.AssignSlots([.. seriesArgument.Options.Select(o => o.Key)]);

                for (var i = 0; i < seriesArgument.Options.Count; i++)
                {
                    var option = seriesArgument.Options[i];
                    var item   = new ResultsChartSeriesOptionViewModel(option) { IsSelected = selected.Contains(option.Key),
                                                                                 Slot       = slots[i] };

                    // Coloured for the theme known now; ApplyTheme below recolours all options
                    // again.
                    item.ApplyColor(colorServices, isDarkTheme);
                    SeriesOptions.Add(item);
                }

                HasSeriesSelector    = true;
                SeriesLabel          = seriesArgument.Label;
                // For example, MaxSelected 3 gives "At most 3 curves at a time."
                SelectionLimitText   = $"At most {seriesArgument.MaxSelected} curves at a time.";
            }

            // Run before any subscription exists, so the enabled states match the restored
            // selection before the first draw.
            UpdateSelectionLock();
            ApplyFilter();
            ValidateArguments();
            if (data.SizeDistribution is not null)
            {
                Comparison.Restore(saved);
                HasComparison = true;
                // RecomputeAsync awaits this task, so the first compute already sees the loaded
                // sources and the restored comparison.
                comparisonReady = LoadComparisonSourcesAsync(data, saved?.ComparedSources);
            }
        }
        finally
        {
            restoring = false;
        }

        // None of the above cascades while restoring: the one recompute happens
        // below, after the selection and argument subscriptions are in place.
        AxisX[0].Name = data.XAxisLabel;
        // Done outside the restoring block, since these calls set texts and paints only and
        // trigger no recompute.
        ApplyChoiceTexts(data);
        ApplyTheme();

        foreach (var option in SeriesOptions)
        {
            // Skip(1) drops the value WhenAnyValue emits on subscription, so only real toggles
            // lock the options and ask for a saved recompute.
            resultSubscriptions.Add(option.WhenAnyValue(o => o.IsSelected)
                                          .Skip(1)
                                          .Where(_ => !restoring)
                                          .Subscribe(_ =>
                                          {
                                              UpdateSelectionLock();
                                              recomputeRequests.OnNext(true);
                                          }));
        }

        // Validation runs on each edit so errors show at once. Throttle runs on the task pool,
        // which is why the merged stream is moved back to the main thread below.
        argumentAndSelectionChanged = argumentEdits
            .Do(_ => ValidateArguments())
            .Throttle(ArgumentThrottle, System.Reactive.Concurrency.TaskPoolScheduler.Default)
            .Select(_ => true);

        // Throttled edits always ask for a save, while recomputeRequests carry their own flag.
        // LastRecomputeTask records the task of the latest run for EnsureComputedAsync.
        resultSubscriptions.Add(SubscribeAsyncSwitch(argumentAndSelectionChanged.Merge(recomputeRequests)
                                                                                .ObserveOn(RxSchedulers.MainThreadScheduler),
                                                     save => LastRecomputeTask = RecomputeAsync(save)));

        // Reset before the first request, so a value of 0 tells EnsureComputedAsync that no run
        // has begun for this result.
        Volatile.Write(ref recomputeStarts, 0);
        // The first compute does not save, so merely opening a chart writes nothing to the store.
        recomputeRequests.OnNext(false);
    }

    // Counts RecomputeAsync calls, so a wait can tell that the first one has begun.
    private int recomputeStarts;

    /// <summary>
    /// If no run has begun yet, one is started directly without saving; otherwise the caller waits
    /// on the latest run.
    /// </summary>
    internal Task EnsureComputedAsync() =>
        Volatile.Read(ref recomputeStarts) == 0 && Results is not null ?
            RecomputeAsync(save: false) :
            LastRecomputeTask;

    internal Task LastRecomputeTask { get; private set; } = Task.CompletedTask;

    /// <summary>
    /// Checks for staleness after awaiting the source load and again after computing. Results and
    /// save are applied only by the run whose version is still current.
    /// </summary>
    internal async Task RecomputeAsync(bool save)
    {
        Interlocked.Increment(ref recomputeStarts);

        var data = Results;          // captured: a concurrent ClearResults must not change what this run computes with

        if (data is null)
        {
            return;
        }

        // The source load may still be running; Results can change meanwhile, so the check below
        // compares it again.
        await comparisonReady;

        // With an invalid argument nothing is computed, and the curves last drawn stay on the
        // chart.
        if (data != Results || !ValidateArguments())
        {
            return;
        }

        var distribution  = data.SizeDistribution;
        var comparing     = distribution is not null && Comparison.IsActive;

        // A size-parameter overlay with a direction error draws nothing new; Comparison holds that
        // error.
        if (comparing && Comparison.Quantity == SizeQuantity.SizeParameter
                      && Comparison.DirectionError is not null)
        {
            return;
        }

        // Every input is read here on the calling thread, so Compute touches no view-model state.
        var folder        = WorkFolder?.Invoke();
        var arguments     = Arguments.Select(a => (object)a.Value).ToArray();
        var keys          = SelectedKeys;
        var choice        = choiceKey;
        var sources       = comparing ? Comparison.Sources(Label!, distribution!) : null;
        var weighting     = comparing ? OverlayWeighting(distribution!, choice) : default;
        var options       = comparing ? Comparison.Options(weighting) : null;
        // Taken after the inputs are captured; any later increment by another run, ClearResults or
        // IsClosing makes this run stale.
        var version       = Interlocked.Increment(ref requestVersion);

        IsProcessingData = true;

        (IReadOnlyList<ResultsChartCurve> curves, SizeOverlayResult? result, string? error)
            computed;

        try
        {
            // The heavy part runs off the UI thread
            computed = await Task.Run(() => Compute(data, arguments, keys, choice, sources, options));
        }
        finally
        {
            // Only the current run clears the busy flag, so an older run finishing late does not
            // hide the flag of a newer one. Being in finally, this also happens when Compute
            // throws.
            if (version == Volatile.Read(ref requestVersion))
            {
                await uiThreadServices.RunOnUIThreadAsync(() => IsProcessingData = false);
            }
        }

        // A stale run or a replaced result returns here, before anything is drawn or saved.
        if (version != Volatile.Read(ref requestVersion) || data != Results)
        {
            return;
        }

        // An overlay replaces the curves; otherwise the plain curves are drawn, with any overlay
        // build error shown as a note.
        if (computed is { result: { } overlay })
        {
            await uiThreadServices.RunOnUIThreadAsync(() => ApplyOverlay(overlay));
        }
        else
        {
            var (curves, _, error) = computed;

            // The x range bounds the marker layout in ApplyMarkers.
            data.TryGetXRange(arguments, out var xStart, out var xEnd, out _, choice);
            var markers = data.GetMarkers(choice);

            await uiThreadServices.RunOnUIThreadAsync(() =>
            {
                AxisX[0].Name = data.XAxisLabel;
                ApplyChoiceTexts(data);
                ApplyCurves(curves);
                ApplyMarkers(markers, xStart, xEnd, curves);
                Comparison.SetNotes(error is null ? [] : [error]);
            });
        }

        // Saves only on request, with a store present and a non-blank folder.
        if (save && stateStore is not null && !string.IsNullOrWhiteSpace(folder))
        {
            // These are the number arguments of the captured choice; Arguments was built from the
            // same list, so arguments[i] pairs with argument i.
            var markers = data.GetNumberArguments(choice);
            var entry = new ResultsChartEntryState
            {
                PhaseLabel   = PhaseLabel,
                ChartLabel   = Label!,
                SelectedKeys = [.. keys],
                Arguments    = [.. markers.Select((a, i) => new ResultsChartArgumentState { Label = a.Label,
                                                                                            Value = (double)arguments[i] })],
                ChoiceKey    = choice
            };

            if (distribution is not null)
            {
                // Comparison state is written only for charts with a size distribution.
                Comparison.WriteState(entry);
            }

            var store = stateStore;
            Task queued;

            // For example, if run 6 queues its save first, lastQueuedSave becomes 6, and run 5
            // arriving later finds 5 < 6 and returns.
            lock (saveLock)
            {
                // A saving longer than the edit gap leaves an older computation
                // finishing after a newer one; queueing that stale save after the
                // newer one would write back what the user discarded
                if (version < lastQueuedSave)
                {
                    return;
                }

                lastQueuedSave = version;
                // ContinueWith with no options runs after the previous save whatever way it ended,
                // so one failed save does not block later ones.
                queued = saveChain = saveChain.ContinueWith(_ => store.Save(folder, entry),
                                                            CancellationToken.None,
                                                            TaskContinuationOptions.None,
                                                            TaskScheduler.Default);
            }

            await queued;
        }
    }

    // Plain computation - runs on a thread-pool thread, touches no UI state.
    private static (IReadOnlyList<ResultsChartCurve> curves, SizeOverlayResult? result, string? error) Compute(ResultsChartData data,
                                                                                                               object[] arguments,
                                                                                                               IReadOnlyList<string> keys,
                                                                                                               string? choice,
                                                                                                               IReadOnlyList<SizeDistributionSource>? sources,
                                                                                                               SizeOverlayOptions? options)
    {
        // Sources are set only when comparing, and options are set along with them, which is why
        // options can be dereferenced here.
        string? error = null;

        if (sources is not null)
        {
            try
            {
                return ([], SizeDistributionOverlay.Build(sources, options!), null);
            }
            catch (ArgumentException ex)
            {
                // An ArgumentException from the overlay build does not fail the run: the plain
                // curves are evaluated instead and the message comes back as the error.
                error = ex.Message;
            }
        }

        return (data.Evaluate(arguments, keys, choice), null, error);
    }

    // The choice when it names a weighting, else the native one
    private static SizeWeighting OverlayWeighting(SizeDistributionChartInfo info, string? choice) =>
        Enum.TryParse(choice, out SizeWeighting chosen) && Enum.IsDefined(chosen) ? chosen : info.NativeWeighting;

    /// <summary>
    /// Sources load on the thread pool; I/O and access errors leave the list empty. Any other
    /// exception ends up in comparisonReady and is rethrown where RecomputeAsync awaits it.
    /// </summary>
    private async Task LoadComparisonSourcesAsync(ResultsChartData data, IReadOnlyList<string>? savedIds)
    {
        IReadOnlyList<SizeComparisonSource> sources = [];

        if (ComparisonSources is { } load)
        {
            try
            {
                sources = await Task.Run(load);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {}
        }

        // The result was replaced while loading, so these sources belong to another chart.
        if (data != Results)
        {
            return;
        }

        await uiThreadServices.RunOnUIThreadAsync(() => Comparison.SetSources(sources, savedIds));
    }
    #endregion

    #region computation results shown over the curves
    /// <summary>
    /// Draws an overlay result. Curves are keyed "overlay:" plus their index, so CurveColor can
    /// colour them by position. When HighlightFirstCurve is set, the first curve is drawn thicker.
    /// </summary>
    private void ApplyOverlay(SizeOverlayResult result)
    {
        Series.Clear();

        for (var i = 0; i < result.Curves.Count; i++)
        {
            var curve = result.Curves[i];
            // For example, the third curve gets the key "overlay:2".
            var key   = "overlay:" + i.ToString(CultureInfo.InvariantCulture);
            var points = new ObservableCollection<LiveChartsCore.Defaults.ObservablePoint>();

            for (var j = 0; j < curve.X.Length; j++)
            {
                points.Add(new LiveChartsCore.Defaults.ObservablePoint(curve.X[j], curve.Y[j]));
            }

            Series.Add(new LineSeries<LiveChartsCore.Defaults.ObservablePoint>
            {
                Values         = points,
                Name           = curve.Legend,
                Tag            = key,
                Fill           = null,
                GeometrySize   = 0,
                GeometryFill   = null,
                GeometryStroke = null,
                LineSmoothness = 0,
                Stroke         = new SolidColorPaint(CurveColor(key))
                {
                    StrokeThickness = result.HighlightFirstCurve && i == 0 ? 3.5f : 2f
                }
            });
        }

        AxisX[0].Name = result.XAxisLabel;
        AxisY[0].Name = result.YAxisLabel;
        Description   = result.Description;
        // An overlay has no markers; clearing them keeps theme redraws and exports from showing
        // markers of the previous curves.
        placedMarkers = [];
        MarkerSections = [];
        MarkerLabels   = [];
        Comparison.SetNotes(result.Notes);
    }
    #endregion

    #region arguments, choice and selection
    /// <summary>
    /// Pushes one error to each argument and returns whether all are valid. An errors array shorter
    /// than Arguments clears the errors of the rest, and no result counts as invalid.
    /// </summary>
    private bool ValidateArguments()
    {
        if (Results is not ResultsChartData data)
        {
            return false;
        }

        var values = Arguments.Select(a => (object)a.Value).ToArray();
        var errors = data.ValidateArguments(values, choiceKey);

        for (var i = 0; i < Arguments.Count; i++)
        {
            Arguments[i].SetError(i < errors.Length ? errors[i] : null);
        }

        return errors.All(e => e is null);
    }

    /// <summary>
    /// values needs at least numberArguments.Count entries. The old argument subscriptions are
    /// disposed before the list is cleared.
    /// </summary>
    private void BuildArguments(IReadOnlyList<ResultsChartNumberArgument> numberArguments, double[] values)
    {
        argumentSubscriptions.Dispose();
        argumentSubscriptions = new CompositeDisposable();
        Arguments.Clear();

        for (var i = 0; i < numberArguments.Count; i++)
        {
            // Constructed with its value, so its own recompute subscription
            // sees no change and never fires with the default
            var argument = new ResultsChartNumberArgumentViewModel(numberArguments[i], values[i]);

            Arguments.Add(argument);

            // Skip(1) ignores the value on subscription, and the restoring filter ignores values
            // set while restoring; only user edits reach the throttle.
            argumentSubscriptions.Add(argument.WhenAnyValue(x => x.Value)
                                             .Skip(1)
                                             .Where(_ => !restoring)
                                             .Subscribe(_ => argumentEdits.OnNext(Unit.Default)));
        }

        HasArguments = Arguments.Count > 0;
    }

    /// <summary>
    /// Ignores null, unavailable options and the choice already active, so re-selecting the current
    /// choice recomputes nothing.
    /// </summary>
    private void ChangeChoice(ResultsChartChoiceOptionViewModel? option)
    {
        if (Results is not ResultsChartData data || option is null || !option.IsAvailable || option.Key == choiceKey)
        {
            return;
        }

        // Arguments are rebuilt for the new choice; a label the two choices share
        // keeps an edited value, unless the result is invalid, then all take the defaults.
        var next    = data.GetNumberArguments(option.Key);
        var current = data.GetNumberArguments(choiceKey);
        var values  = CarryArguments(current, next, [.. Arguments.Select(a => a.Value)]);

        // Carried values are validated together under the new choice; if any one is rejected,
        // every argument takes its default.
        if (data.ValidateArguments([.. values.Select(v => (object)v)], option.Key).Any(e => e is not null))
        {
            values = [.. next.Select(a => a.Default)];
        }

        // Set before BuildArguments and ValidateArguments, because ValidateArguments reads
        // choiceKey.
        choiceKey = option.Key;
        restoring = true;

        try
        {
            BuildArguments(next, values);
            ValidateArguments();
        }
        finally
        {
            restoring = false;
        }

        ApplyChoiceTexts(data);
        // A choice switch is a user change, so it recomputes and saves.
        recomputeRequests.OnNext(true);
    }

    // A carried value is validated against the receiving choice, not its own;
    // a rejected value (or a label that is missing) takes the new default.
    internal static double[] CarryArguments(IReadOnlyList<ResultsChartNumberArgument> previous,
                                            IReadOnlyList<ResultsChartNumberArgument> next,
                                            IReadOnlyList<double> current)
    {
        // Arguments are matched by label, first match in previous, and searched only as far as
        // current reaches. Example: previous [A default 1, B default 2], current [1, 5], next [B
        // default 3, C default 4] gives [5, 4] if 5 passes B's new validation; A was untouched.
        var result = new double[next.Count];

        for (var i = 0; i < next.Count; i++)
        {
            result[i] = next[i].Default;

            var index = -1;

            for (var j = 0; j < previous.Count && j < current.Count; j++)
            {
                if (previous[j].Label == next[i].Label)
                {
                    index = j;
                    break;
                }
            }

            // Equals compares exactly, so a value edited back to its old default counts as
            // untouched.
            if (index >= 0
                && !current[index].Equals(previous[index].Default)
                && next[i].TryValidate(current[index], out var carried, out _))
            {
                // An untouched value takes the new default; only an edited one is carried
                result[i] = carried;
            }
        }

        return result;
    }

    /// <summary>
    /// Description and y-axis name depend on the active choice and are refreshed after each choice
    /// change and each plain compute.
    /// </summary>
    private void ApplyChoiceTexts(ResultsChartData data)
    {
        Description      = data.GetDescription(choiceKey);
        AxisY[0].Name    = data.GetYAxisLabel(choiceKey);
    }

    /// <summary>
    /// The entry is found by PhaseLabel and Label, which depends on Occurrence, so both need their
    /// values before the result is set. If entries repeat, the last one wins.
    /// </summary>
    private ResultsChartEntryState? LoadSavedEntry(ResultsChartData data)
    {
        var folder = WorkFolder?.Invoke();

        if (stateStore is null || folder is null || string.IsNullOrWhiteSpace(folder))
        {
            return null;
        }

        return stateStore.Load(folder).Charts
                         .LastOrDefault(c => c.PhaseLabel == PhaseLabel && c.ChartLabel == Label);
    }

    /// <summary>
    /// Example: saved [a, x, a, b], offered a, b, c and MaxSelected 2 give {a, b}, since x is not
    /// offered and a repeats. A MaxSelected of 0 still lets one key through.
    /// </summary>
    private static HashSet<string> RestoreSelection(ResultsChartSeriesArgument argument, ResultsChartEntryState? saved)
    {
        // The stored keys the chart still offers, at most MaxSelected of them; with none left, the
        // first curve is shown.
        var keys = (saved?.SelectedKeys ?? []).Where(k => argument.Options.Any(o => o.Key == k))
                                              .Distinct()
                                              .Take(System.Math.Max(1, argument.MaxSelected))
                                              .ToHashSet();
        if (keys.Count == 0 && argument.Options.Count > 0)
        {
            keys.Add(argument.Options[0].Key);
        }

        return keys;
    }

    /// <summary>
    /// Saved values are used only when the saved choice, or the default key when none was saved,
    /// equals the choice now restored. Each label takes its last stored value, normalized by
    /// TryValidate. If the set as a whole is invalid, all values revert to defaults.
    /// </summary>
    private static double[] RestoreArguments(ResultsChartData data, ResultsChartEntryState? saved, string? choice)
    {
        var numberArguments = data.GetNumberArguments(choice);
        var values = numberArguments.Select(a => a.Default).ToArray();

        if (saved is null || (data.ChoiceArgument is { } choiceArgument && (saved.ChoiceKey ?? choiceArgument.DefaultKey) != choice))
        {
            return values;
        }

        for (var i = 0; i < numberArguments.Count; i++)
        {
            var label   = numberArguments[i].Label;
            var stored  = saved.Arguments?.LastOrDefault(a => a?.Label == label);

            if (stored is not null
                && numberArguments[i].TryValidate(stored.Value, out var normalized, out _))
            {
                values[i] = normalized;
            }
        }

        var typed = values.Select(v => (object)v).ToArray();
        return data.ValidateArguments(typed, choice).All(e => e is null) ? values :
                                                                           numberArguments.Select(a => a.Default).ToArray();
    }

    /// <summary>
    /// Example: with MaxSelected 3 and three curves selected, only the selected options stay
    /// enabled. Without a series argument, max is int.MaxValue and the limit is never reached.
    /// </summary>
    private void UpdateSelectionLock()
    {
        var max = Results?.SeriesArgument?.MaxSelected ?? int.MaxValue;
        var full = SeriesOptions.Count(o => o.IsSelected) >= max;

        foreach (var option in SeriesOptions)
        {
            option.IsEnabled = option.IsSelected || !full;
        }

        IsAtSelectionLimit = HasSeriesSelector && full;
    }

    // The filter only hides options - it never deselects them
    private void ApplyFilter()
    {
        // A blank or whitespace-only filter shows all options; otherwise an option matches when
        // either label contains the trimmed text, ignoring case.
        var filter = SeriesFilter?.Trim() ?? string.Empty;

        FilteredOptions = filter.Length == 0 ?
            [.. SeriesOptions] :
            [.. SeriesOptions.Where(o => o.ShortLabel.Contains(filter, StringComparison.OrdinalIgnoreCase)
                                                || o.LongLabel.Contains(filter, StringComparison.OrdinalIgnoreCase))];
    }
    #endregion

    #region chart
    /// <summary>
    /// Each series carries its curve key as Tag, which CurveColor reads again on theme changes and
    /// exports.
    /// </summary>
    private void ApplyCurves(IReadOnlyList<ResultsChartCurve> curves)
    {
        Series.Clear();

        foreach (var curve in curves)
        {
            var points = new ObservableCollection<LiveChartsCore.Defaults.ObservablePoint>();

            for (var i = 0; i < curve.X.Length; i++)
            {
                points.Add(new LiveChartsCore.Defaults.ObservablePoint(curve.X[i], curve.Y[i]));
            }

            Series.Add(new LineSeries<LiveChartsCore.Defaults.ObservablePoint>
            {
                Values         = points,
                Name           = curve.Name,
                Tag            = curve.Key,
                Fill           = null,
                GeometrySize   = 0,
                GeometryFill   = null,
                GeometryStroke = null,
                LineSmoothness = 0,
                Stroke         = new SolidColorPaint(CurveColor(curve.Key))
                {
                    StrokeThickness = 2
                }
            });
        }
    }

    /// <summary>
    /// The highest finite y over all curves sets the height of the marker labels.
    /// </summary>
    private void ApplyMarkers(IReadOnlyList<ResultsChartMarker> markers,
                              double xStart,
                              double xEnd,
                              IReadOnlyList<ResultsChartCurve> curves)
    {
        // With no curve available there is no height to anchor the markers to
        var top = double.NaN;

        foreach (var curve in curves)
        {
            foreach (var y in curve.Y)
            {
                if (double.IsFinite(y) && (double.IsNaN(top) || y > top))
                {
                    top = y;
                }
            }
        }

        // Markers are placed only when the top is above zero; a NaN top fails that test. For
        // example, curves peaking at -2 show no markers.
        placedMarkers = curves.Count == 0 || !(top > 0) ? [] : ResultsChartMarkerLayout.Place(markers, xStart, xEnd);

        markerTop = top;
        DrawMarkers();
    }

    // Sections draw the marker lines, labels their texts.
    private void DrawMarkers()
    {
        // Xi equal to Xj gives each section zero width, so it draws as a dashed vertical line. The
        // labels are rotated -90 and positioned in chart values at markerTop.
        var color = MarkerColor;

        MarkerSections = [.. placedMarkers.Select(m => new RectangularSection
        {
            Xi     = m.X,
            Xj     = m.X,
            Fill   = null,
            Stroke = MarkerPaint(color)
        })];

        MarkerLabels = [.. placedMarkers.Select(m => new LabelVisual
        {
            Text                = m.Label,
            TextSize            = 12,
            Paint               = new SolidColorPaint(color),
            Padding             = new LiveChartsCore.Drawing.Padding(4),
            HorizontalAlignment = LiveChartsCore.Drawing.Align.Middle,
            VerticalAlignment   = m.Side == MarkerLabelSide.Right ? LiveChartsCore.Drawing.Align.Start :
                                                                      LiveChartsCore.Drawing.Align.Middle,

            X        = m.X,
            Y        = markerTop,
            LocationUnit = LiveChartsCore.Measure.MeasureUnit.ChartValues,

            Rotation            = -90
        })];
    }

    private SKColor MarkerColor => isDarkTheme ?
        new SKColor(0xC8, 0xC8, 0xC8) : new SKColor(0x46, 0x46, 0x46);

    private static SolidColorPaint MarkerPaint(SKColor color) =>
        new(color) { StrokeThickness = 1.5f, PathEffect = new DashEffect([6, 4], 0) };

    // The active choice label and the markers' labels
    private string ExportDetails()
    {
        // Joins the active choice label and the marker labels of that choice with ", "; with
        // neither, it returns an empty string.
        List<string> parts = [];

        if (HasChoiceSelector)
        {
            if (ChoiceOptions.FirstOrDefault(o => o.Key == choiceKey) is { } option)
            {
                parts.Add(option.Label);
            }
        }

        if (Results is ResultsChartData data)
        {
            parts.AddRange(data.GetMarkers(choiceKey).Select(m => m.Label));
        }

        return string.Join(", ", parts);
    }

    /// <summary>
    /// Trace: "overlay:0" falls through to the default colour, "overlay:3" takes OverlaySlots[2],
    /// and "overlay:8" passes the six slots and takes slot 24 + 7 = 31. NumberStyles.None rejects
    /// signs and spaces in the index.
    /// </summary>
    private SKColor CurveColor(string? key)
    {
        byte r, g, b;

        // Overlay curves carry their index in the key; the first one takes the
        // default colour, the others the overlay slots.
        if (key is not null && key.StartsWith("overlay:", StringComparison.Ordinal)
                            && int.TryParse(key.AsSpan("overlay:".Length), NumberStyles.None, CultureInfo.InvariantCulture, out var position))
        {
            if (position == 0)
            {
                key = null;
            }
            else
            {
                (r, g, b) = ResultsChartSeriesOptionViewModel.ColorFor(position - 1 < OverlaySlots.Length ? OverlaySlots[position - 1] : 24 + position - 1,
                                                                       isDarkTheme,
                                                                       colorServices);
                return new SKColor(r, g, b);
            }
        }

        if (key is not null)
        {
            (r, g, b) = SeriesOptions.FirstOrDefault(o => o.Key == key)?.Rgb
                        ?? ResultsChartSeriesOptionViewModel.ColorFor(ResultsChartSeriesOptionViewModel.AssignSlots([key])[0], isDarkTheme, colorServices);
        }
        else if (!isDarkTheme)
        {
            // A curve that carries no key: the default colour
            (r, g, b) = (0, 90, 180);
        }
        else
        {
            (r, g, b) = (110, 180, 255);
        }

        return new SKColor(r, g, b);
    }
    #endregion

    #region theme
    /// <summary>
    /// Reads the theme from AppState and repaints everything that depends on it.
    /// </summary>
    protected override async Task ThemeChanged()
    {
        isDarkTheme = AppState.IsDarkTheme;
        ApplyTheme();
    }

    internal override void ChangeTheme(bool isDark)
    {
        isDarkTheme = isDark;
        ApplyTheme();
    }

    public override void ViewAppeared()
    {
        // The base call runs before the theme check.
        base.ViewAppeared();

        // The theme may have changed while the View was gone
        if (AppState is not null && AppState.IsDarkTheme != isDarkTheme)
        {
            isDarkTheme = AppState.IsDarkTheme;
            ApplyTheme();
        }
    }

    // Off the UI thread this only schedules itself on it
    private void ApplyTheme()
    {
        // Off the UI thread it posts itself and returns, without awaiting the posted call.
        if (!uiThreadServices.IsOnUIThread)
        {
            uiThreadServices.RunOnUIThreadAsync(ApplyTheme);
            return;
        }

        // Text colour for the theme
        var foreground = isDarkTheme ? SKColors.White : SKColors.Black;
        var separator  = isDarkTheme ? new SKColor(0x64, 0x64, 0x64) : new SKColor(0xD2, 0xD2, 0xD2);

        foreach (var axis in AxisX.Concat(AxisY))
        {
            axis.NamePaint       = new SolidColorPaint(foreground);
            axis.LabelsPaint     = new SolidColorPaint(foreground);
            axis.SeparatorsPaint = new SolidColorPaint(separator);
            axis.TextSize        = 12;
            axis.NameTextSize    = 13;
        }

        LegendTextPaint = new SolidColorPaint(foreground);

        // The colour pickers show the colour each curve has on the current theme
        foreach (var option in SeriesOptions)
        {
            option.ApplyColor(colorServices, isDarkTheme);
        }

        // The existing thickness is kept, so a highlighted overlay curve stays thicker after a
        // theme change.
        foreach (var series in Series)
        {
            if (series is LineSeries<LiveChartsCore.Defaults.ObservablePoint> line)
            {
                line.Stroke = new SolidColorPaint(CurveColor(line.Tag as string))
                {
                    StrokeThickness = line.Stroke?.StrokeThickness ?? 2
                };
            }
        }

        // The markers pick their own colour and would otherwise keep the last one.
        if (placedMarkers.Count > 0)
        {
            DrawMarkers();
        }
    }
    #endregion

    #region other methods
    /// <summary>
    /// Disposes the result subscriptions, then the version bump makes a running RecomputeAsync
    /// discard its result.
    /// </summary>
    public override void IsClosing()
    {
        resultSubscriptions.Dispose();
        Interlocked.Increment(ref requestVersion);     // a result still computing must not be applied or saved
        base.IsClosing();
    }

    /// <summary>
    /// The folder combined with the active work title, or with the folder's own name when there is
    /// no title; null without a folder.
    /// </summary>
    private string? FilePathToSaveChart
    {
        get
        {
            var folder = WorkFolder?.Invoke();

            if (folder is null || string.IsNullOrWhiteSpace(folder))
            {
                return null;
            }

            return System.IO.Path.Combine(folder, AppState?.WorkActiveTitle ?? System.IO.Path.GetFileName(folder));
        }
    }

    /// <summary>
    /// param selects the format: "txt" writes the data as text, "png" a PNG image, and any other
    /// value an SVG image.
    /// </summary>
    public void ExecuteSaveToFile(object param)
    {
        if (param is null || chartBusiness is null)
        {
            return;
        }

        var name = FilePathToSaveChart;

        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }

        var snapshot = ExportSnapshot();
        var baseTitle = snapshot.Title;
        var choice = HasChoiceSelector ? ChoiceOptions.FirstOrDefault(o => o.Key == choiceKey)?.Label : null;
        // The title passed to the file name carries the active choice label; the snapshot title
        // alone does not.
        var title = choice is null ? baseTitle : baseTitle + " " + choice;

        name = ResultsExportFileName.For(name, title, $"{param}");
        var details   = snapshot.Details;
        var allSeries = Series.ToList();

        if (param as string == "txt")
        {
            if (details.Length > 0)
            {
                // With details, each text series is a renamed copy whose name ends in ": " and the
                // details.
                allSeries = allSeries.Select(s => RenamedCopy(s, s.Name + ": " + details)).ToList(); // never mutate a live series
            }

            var (x, y)  = chartBusiness.SaveToTextCartesianChart(allSeries,
                                                                 null,
                                                                 name,
                                                                 AxisX[0].Name ?? string.Empty);

            // For example, x only gives "'x'", and both give "'x' and 'y'", which makes the notice
            // below say "files".
            var fileTxt = x is null ? $"'{y}'" : y is null ? $"'{x}'" : $"'{x}' and '{y}'";

            if (!(x is null && y is null))
            {
                AddNotification(GOSMessageType.Success, $"The chart data was saved in {fileTxt} file{(fileTxt.Contains(" and ") ? "s" : string.Empty)}.");
            }
            else
            {
                AddNotification(GOSMessageType.Success, "The chart data was not saved.", false);
            }

            return;
        }

        // For images, the details join the title instead of the series names.
        var axis = AxisX[0];
        var yAxis = AxisY[0];

        if (details.Length > 0)
        {
            baseTitle += ": " + details;
        }

        // Each marker becomes a two-point series from y 0 up to markerTop, always in the same
        // fixed colour whatever the theme.
        allSeries.AddRange(placedMarkers.Select(m => new LineSeries<LiveChartsCore.Defaults.ObservablePoint>
        {
            Values         = [new LiveChartsCore.Defaults.ObservablePoint(m.X, 0),
                              new LiveChartsCore.Defaults.ObservablePoint(m.X, markerTop)],
            Name           = m.Label,
            Fill           = null,
            GeometrySize   = 0,
            GeometryFill   = null,
            GeometryStroke = null,
            LineSmoothness = 0,
            Stroke         = MarkerPaint(new SKColor(0x46, 0x46, 0x46))
        }));

        // Marker series count toward the legend rule, so one curve with one marker still shows a
        // legend. The image is 1600 by 1200 and keeps the current axis limits.
        chartBusiness.SaveToImageCartesianChart(allSeries,
                                                null,
                                                AppState?.IsDarkTheme ?? isDarkTheme,
                                                baseTitle,
                                                axis.Name ?? string.Empty,
                                                yAxis.Name ?? string.Empty,
                                                name,
                                                param as string == "png" ? TORRERENChartsBusiness.FormatImage.PNG :
                                                                           TORRERENChartsBusiness.FormatImage.SVG,
                                                allSeries.Count > 1 ? LegendPosition.Right : LegendPosition.Hidden,
                                                1600,
                                                1200,
                                                axis.MinLimit,
                                                axis.MaxLimit,
                                                yAxis.MinLimit,
                                                yAxis.MaxLimit);
        AddNotification(GOSMessageType.Success, $"The chart image was saved in '{name}'.");
    }

    public bool CanExecuteSaveToFile(object param)
    {
        // Same conditions as ExecuteSaveToFile's early returns for the service and path; param is
        // not checked here.
        return chartBusiness is not null && FilePathToSaveChart.IsNotNullOrWhiteSpace();
    }

    // One consistent read of the chart
    internal ResultsChartSnapshot ExportSnapshot()
    {
        // Without a phase label, the title is the chart label alone.
        var title = string.IsNullOrWhiteSpace(PhaseLabel) ? Label : PhaseLabel + " " + Label;
        List<ResultsChartSnapshotCurve> curves = [];

        foreach (var series in Series)
        {
            // Curves are coloured by the same Tag-based rule as the screen; a series FromSeries
            // cannot read is left out.
            var snapshot = ResultsChartSnapshotCurve.FromSeries(series, CurveColor((series as LineSeries<LiveChartsCore.Defaults.ObservablePoint>)?.Tag as string));

            if (snapshot is not null)
            {
                curves.Add(snapshot);
            }
        }

        var axis  = AxisX[0];
        var yAxis = AxisY[0];

        return new ResultsChartSnapshot(title,
                                        ExportDetails(),
                                        axis.Name ?? string.Empty,
                                        yAxis.Name ?? string.Empty,
                                        axis.MinLimit,
                                        axis.MaxLimit,
                                        yAxis.MinLimit,
                                        yAxis.MaxLimit,
                                        curves,
                                        [.. placedMarkers.Select(m => new ResultsChartSnapshotMark(m.X, markerTop, m.Label))]);
    }

    // A live series shares its name, points and paints with the screen -
    // renaming one would be visible there, so a copy is renamed instead.
    private static ISeries RenamedCopy(ISeries series, string name)
    {
        // Anything other than a line series with values is returned unchanged, so it keeps its own
        // name.
        if (series is not LineSeries<LiveChartsCore.Defaults.ObservablePoint> line || line.Values is null)
        {
            return series;
        }

        // Points are copied into new objects while the stroke paint is shared, so the copy looks
        // like the live series without touching it.
        var copy = new LineSeries<LiveChartsCore.Defaults.ObservablePoint>
        {
            Values         = new ObservableCollection<LiveChartsCore.Defaults.ObservablePoint>(line.Values.Select(p => new LiveChartsCore.Defaults.ObservablePoint(p.X, p.Y))),
            Name           = name,
            Tag            = line.Tag,
            Fill           = null,
            GeometrySize   = 0,
            GeometryFill   = null,
            GeometryStroke = null,
            LineSmoothness = 0,
            Stroke         = line.Stroke
        };

        return copy;
    }
    #endregion

}
