/*
 * Keeps a compact summary of the run history store up to date. Each reload request reads every run
 * and the committed head on a background scheduler. It then builds the history map and, on the UI
 * scheduler, fills up to twelve marks for the deepest points on the current path, plus a header, a
 * detail line and an accessible name. Visibility follows the host's model-page stream. The open
 * command and the tooltip depend on both whether runs exist and whether results can be opened.
 * Subscriptions and subjects live until Dispose.
 */
using Brivirel.Business.Results;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Results;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Collections.ObjectModel;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Pelrenia.Runs;

namespace Brivirel.ViewModels.Main;

    // An overview of the run history on the workspace canvas: one number and the shape of the twelve latest runs on
    // the current path, read off the same store the History tree places its points on.
    public sealed record RunHistoryStripMark(RunHistoryShape Shape,
                                             int ColorIndex,
                                             bool IsAgent,
                                             bool IsHead,
                                             bool BranchLeaves);

    public sealed partial class RunHistoryStripViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Holds every subscription made in the constructor, so that Dispose can release them
        /// together.
        /// </summary>
        private readonly CompositeDisposable subscriptions = [ ];
        private readonly IRunHistoryStripHost host;
        private readonly IResultFormatting formatting;
        /// <summary>
        /// Each value pushed here starts one read of the store. It is a plain subject, so a value
        /// pushed before the read pipeline subscribes is lost.
        /// </summary>
        private readonly Subject<Unit> reloadRequests = new();
        /// <summary>
        /// Starts at false, so the open command and the tooltip have a state before the first read
        /// completes. Apply pushes the current state after each read.
        /// </summary>
        private readonly BehaviorSubject<bool> hasRuns = new(false);

        [Reactive] public partial bool IsVisible { get; private set; }
        [Reactive] public partial string Text { get; private set; } = "No runs yet";
        [Reactive] public partial string Detail { get; private set; } = string.Empty;
        [Reactive] public partial string AutomationName { get; private set; } = "No runs yet";
        [Reactive] public partial string ToolTip { get; private set; } = "Each run of the model is recorded here. Run the model to start the history.";
        [Reactive] public partial bool HasRuns { get; private set; }
        public ObservableCollection<RunHistoryStripMark> Marks { get; } = [ ];
        public ReactiveCommand<Unit, Unit> OpenCommand { get; }

        public RunHistoryStripViewModel(IRunHistoryStripHost host,
                                        IResultFormatting? formatting = null,
                                        IScheduler? readScheduler = null,
                                        IScheduler? uiScheduler = null)
        {
            ArgumentNullException.ThrowIfNull(host);
            this.host = host;
            this.formatting = formatting ?? new ResultFormatting();
            // Checks the three host streams up front, so a missing stream fails at construction
            // rather than at subscription.
            IObservable<bool> modelPageChanges = host.IsModelPageChanges
                                              ?? throw new ArgumentNullException(nameof(host.IsModelPageChanges));
            IObservable<Unit> historyChanges = host.HistoryChanges
                                            ?? throw new ArgumentNullException(nameof(host.HistoryChanges));
            IObservable<bool> resultsChanges = host.CanOpenResultsChanges
                                               ?? throw new ArgumentNullException(nameof(host.CanOpenResultsChanges));
            IScheduler read = readScheduler ?? TaskPoolScheduler.Default;
            IScheduler ui = uiScheduler ?? RxSchedulers.MainThreadScheduler.AsScheduler();
            // StartWith(false) lets CombineLatest emit before the results stream produces
            // anything, so the command starts disabled. DistinctUntilChanged stops repeated
            // CanExecute notifications when neither input really changed.
            IObservable<bool> canOpen = Observable.DistinctUntilChanged(
                                            Observable.CombineLatest(hasRuns,
                                                                     Observable.StartWith(resultsChanges, false),
                                                                     static (runs, results) => runs && results));

            OpenCommand = ReactiveCommand.Create(host.OpenHistory, canOpen);
            // Reports exceptions thrown by OpenHistory through the host instead of letting them
            // reach the command's default error handling.
            subscriptions.Add(OpenCommand.ThrownExceptions.Subscribe(ex => host.ReportExceptionAsync(ex, "[TORREREN] History strip", null, true)));
            subscriptions.Add(modelPageChanges.Subscribe(visible => IsVisible = visible));
            // Chooses among three tooltips. Without runs, the prompt to run the model is shown.
            // With runs and openable results, the strip offers to open the history. With runs but
            // no openable results, it asks the user to run the model.
            subscriptions.Add(Observable.CombineLatest(hasRuns,
                                                       Observable.StartWith(resultsChanges, false),
                                                       static (runs, results) => (runs, results))
                                        .Subscribe(state =>
                                            ToolTip = !state.runs
                                                ? "Each run of the model is recorded here. Run the model to start the history."
                                                : state.results
                                                    ? "Open the refinement history in Results: every run, its branches and its χ²."
                                                    : "Run the model to see the results."));
            // The work folder and store are taken from the host when each request arrives. Switch
            // drops the result of an older read that finishes after a newer request. Catch turns a
            // failed read into an empty snapshot, because an error reaching Switch would end the
            // pipeline and stop all later reloads.
            subscriptions.Add(Observable.Switch(reloadRequests
                                .Select(_ => (host.WorkFolder, host.Store))
                                .Select(request =>
                                    Observable.Start(() => Read(request.WorkFolder, request.Store), read)
                                                .Catch<Snapshot, Exception>(ex =>
                                                {
                                                    host.ReportExceptionAsync(ex, "[TORREREN] History strip", null, true);
                                                    return Observable.Return(Snapshot.Empty);
                                                })))
                                .ObserveOn(ui)
                                .Subscribe(Apply));
            // The first reload runs only after the pipeline has subscribed; otherwise the subject
            // would drop it.
            subscriptions.Add(historyChanges.Subscribe(_ => Reload()));
            Reload();
        }

        /// <summary>
        /// Returns an empty snapshot for a blank work folder or a missing store. Otherwise it asks
        /// for every run, from offset 0 with no practical limit, and the head's number, which may
        /// be null.
        /// </summary>
        private static Snapshot Read(string? work, IRunHistoryStore? store)
        {
            if (string.IsNullOrWhiteSpace(work) || store is null)
            {
                return Snapshot.Empty;
            }

            try
            {
                return new Snapshot(store.List(work, 0, int.MaxValue), store.Head(work)?.Number);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
                                        or System.Text.Json.JsonException or InvalidOperationException
                                        or FormatException)
            {
                return Snapshot.Empty;
            }
        }

        /// <summary>
        /// Runs on the UI scheduler, since it changes the bound collection and properties.
        /// </summary>
        private void Apply(Snapshot snapshot)
        {
            Marks.Clear();
            if (snapshot.Runs.Count == 0)
            {
                Text = "No runs yet";
                Detail = string.Empty;
                AutomationName = "No runs yet";
                HasRuns = false;
                hasRuns.OnNext(false);
                return;
            }

            // Uses the committed head only when a run with that number is present. For example,
            // runs 1, 2 and 3 with head 5 give head 3.
            int head = snapshot.Head is { } committed && snapshot.Runs.Any(r => r.Number == committed)
                       ? committed
                       : snapshot.Runs.Max(r => r.Number);
            RunHistoryEntry headRun = snapshot.Runs.First(r => r.Number == head);
            RunHistoryMap map = RunHistoryMapLayout.Build(snapshot.Runs, head, null);
            Dictionary<int, int> colourByBranch = map.Branches.ToDictionary(b => b.Key, b => b.ColorIndex);
            // Work down the path carries no information: a leaf twin on it would be the path's own end.
            HashSet<int> omitted = map.Links.Where(l => !l.OnCurrentPath).Select(l => l.FromNumber).ToHashSet();
            // Keeps the twelve deepest points on the current path. A path of 20 points shows
            // depths 8 through 19.
            foreach (RunHistoryMapPoint point in map.Points.Where(p => p.OnCurrentPath)
                                                            .OrderBy(p => p.Depth)
                                                            .TakeLast(12))
            {
                // A branch key missing from the map falls back to colour index 0.
                Marks.Add(new RunHistoryStripMark(point.Shape,
                                                  colourByBranch.GetValueOrDefault(point.BranchKey),
                                                  point.IsAgent,
                                                  point.IsHead,
                                                  omitted.Contains(point.Number)));
            }

            string header = string.Create(System.Globalization.CultureInfo.InvariantCulture, $"Run {head}");
            // The χ² part is left out when the head run has no value, or when the value is NaN or
            // infinite.
            string? fit = headRun.Chi2 is { } chi2 && double.IsFinite(chi2)
                          ? "χ² " + this.formatting.Chi2Work(chi2)
                          : null;
            // Uses the singular only for exactly one branch. Zero and all other counts use
            // "branches".
            string branches = map.Branches.Count == 1
                              ? "1 branch"
                              : string.Create(System.Globalization.CultureInfo.InvariantCulture,
                                              $"{map.Branches.Count} branches");

            // Gives "Run 7" without a fit, or "Run 7 · " followed by the formatted χ² with one.
            Text = fit is null ? header : header + " · " + fit;
            Detail = branches + " · History";
            AutomationName = string.Create(System.Globalization.CultureInfo.InvariantCulture, $"Open History: run {head}")
                             + (fit is null ? string.Empty : ", " + fit)
                             + ", " + branches;
            // Sets both the bindable property and the subject, because the command and the tooltip
            // listen only to the subject.
            HasRuns = true;
            hasRuns.OnNext(true);
        }

        /// <summary>
        /// Can be called again at any time. Because of Switch, only the newest read that is still
        /// pending gets applied.
        /// </summary>
        internal void Reload() => this.reloadRequests.OnNext(Unit.Default);

        public void Dispose()
        {
            // Subscriptions go first, so that disposing the subjects cannot reach live observers.
            subscriptions.Dispose();
            reloadRequests.Dispose();
            hasRuns.Dispose();
        }

        /// <summary>
        /// Pairs the runs with the head number read from the store. Empty stands for "nothing to
        /// show" after every failure and on missing input.
        /// </summary>
        private sealed record Snapshot(IReadOnlyList<RunHistoryEntry> Runs, int? Head)
        {
            public static Snapshot Empty { get; } = new([], null);
        }
    }
