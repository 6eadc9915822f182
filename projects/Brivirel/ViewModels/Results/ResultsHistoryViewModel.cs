using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ElmeVex;
using Brivirel.Business.Results;
using Brivirel.Models.Results;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Chart;
using Pelrenia.Runs;
using Brivirel.ViewModels.Works;
using ReactiveUI;
using ReactiveUI;

namespace Brivirel.ViewModels.Results;

// Inside the namespace, so its Switch is found before the one ReactiveUI.Binding brings in globally.
using System.Reactive.Linq;

/// <summary>
/// One page per work: what was done and what came of it. The map is drawn once —
/// every point and every branch resident — and the view transforms it. The one-level
/// limit has disappeared with the fan chart, so no path of runs is ever under
/// construction; what the page shows is the persisted history, read once on
/// activation and refreshed only by an event. No calculation runs off an event.
/// </summary>
public sealed partial class ResultsHistoryViewModel : ViewModelPageViewInterface
{
    private readonly IRunHistoryHost? host;
    private readonly IResultFormatting formatting;
    private readonly CompositeDisposable subscriptions = [];
    private readonly Subject<Unit> reloadRequests = new();
    private readonly Dictionary<int, RunHistoryPointViewModel> pointsByNumber = [];
    private readonly HashSet<int> expandedSegments = [];
    private readonly IInscriptionDiff diff;
    private readonly IScheduler readScheduler;
    private readonly Action<RefinementModelSnapshot>? compareWithCurrent;
    private readonly Func<RefinementModelSnapshot?>? currentResult;
    private string? hostBlockedReason;
    private RunHistoryPointViewModel? highlighted;
    private readonly Subject<Unit> detailRequests = new();
    private readonly CompositeDisposable commandErrors = [];
    private IReadOnlyList<RunHistoryEntry> runs = [];
    private int? head;
    private string? appliedWork;
    internal RunHistoryMap Map { get; private set; } = RunHistoryMap.Empty;

    public ObservableCollection<RunHistoryPointViewModel> Points { get; } = [];
    public ObservableCollection<RunHistoryMapLink> Links { get; } = [];
    public ObservableCollection<RunHistoryMapBranch> Branches { get; } = [];
    public ObservableCollection<RunHistoryMapCut> Cuts { get; } = [];
    public ObservableCollection<RunHistoryMapTick> Ticks { get; } = [];

    [Reactive] public partial RunHistoryMapMode Mode { get; set; }

    [Reactive] public partial bool CurrentPathOnly { get; set; }

    [Reactive] public partial RunHistoryPointViewModel? SelectedPoint { get; set; }

    [Reactive] public partial bool IsEmpty { get; private set; }

    [Reactive] public partial string Subtitle { get; private set; }

    [Reactive] public partial double MapWidth { get; private set; }

    [Reactive] public partial double MapHeight { get; private set; }

    [Reactive] public partial double? NotAvailableY { get; private set; }

    [Reactive] public partial double PlotTop { get; private set; }

    [Reactive] public partial double PlotBottom { get; private set; }

    [Reactive] public partial string? Banner { get; private set; }

    [Reactive] public partial RunHistoryDetail? Detail { get; private set; }

    public ReactiveCommand<Unit, Unit> CopyTableCommand { get; }

    [Reactive] public partial string? RestoreDisabledReason { get; private set; }

    /// <summary>
    /// What will happen to the runs that come next. Always present, because the
    /// consequence of restoring is not knowable without refining (docs/ux 4.8.1):
    /// the disabled reasons say why an action is not possible, this one says what
    /// happens when it is.
    /// </summary>
    [Reactive] public partial string? RestoreWarning { get; private set; }

    /// <summary>
    /// What the model will be, in words. Present whenever Restore is possible, so
    /// the button is never the only description of a consequence that depends on
    /// the runs after it.
    /// </summary>
    [Reactive] public partial string? RestoreNote { get; private set; }

    [Reactive] public partial string? CompareDisabledReason { get; private set; }

    [Reactive] public partial string? PinCaption { get; private set; }
    public ReactiveCommand<Unit, Unit> RestoreCommand { get; }

    public ReactiveCommand<Unit, Unit> CompareWithCurrentCommand { get; }

    public ReactiveCommand<Unit, Unit> PinCommand { get; }

    public InlineEdit PinEdit { get; }

    public InlineEdit BranchEdit { get; }

    [Reactive] public partial int? EditingBranchKey { get; private set; }

    public ReactiveCommand<Unit, Unit> RenameBranchCommand { get; }
    public bool IsQualityMapMode
    {
        get => Mode == RunHistoryMapMode.QualityMap;
        set
        {
            if (value) Mode = RunHistoryMapMode.QualityMap;
        }
    }

    public bool IsTreeMode
    {
        get => Mode == RunHistoryMapMode.Tree;
        set
        {
            if (value) Mode = RunHistoryMapMode.Tree;
        }
    }

    /// <summary>
    /// Selection, Show data and the folding arrow. Selection drives the detail pane
    /// and there is no other way to select a point by keyboard.
    /// </summary>
    public ReactiveCommand<RunHistoryPointViewModel, Unit> SelectPointCommand { get; }
    public ReactiveCommand<Unit, Unit> MoveToParentCommand { get; }
    public ReactiveCommand<Unit, Unit> MoveToChildCommand { get; }
    public ReactiveCommand<Unit, Unit> MoveUpCommand { get; }
    public ReactiveCommand<Unit, Unit> MoveDownCommand { get; }
    public ReactiveCommand<Unit, Unit> GoToModelCommand { get; }
    public ChartFocusViewModel MapFocus { get; } = new();

    public ResultsHistoryViewModel(IRunHistoryHost? historyHost = null, IResultFormatting? resultFormatting = null, IScheduler? readScheduler = null, IScheduler? uiScheduler = null, IDialogService? dialogService = null, IInscriptionDiff? inscriptionDiff = null, EvroMex.ICopyTextClipboard? textClipboard = null, Action<RefinementModelSnapshot>? compareWithCurrentAction = null, Func<RefinementModelSnapshot?>? currentResultSnapshot = null)
        : base(dialogService, textClipboard: textClipboard)
    {
        Mode = RunHistoryMapMode.QualityMap;
        IsEmpty = true;
        Subtitle = "No runs yet";
        host = historyHost;
        compareWithCurrent = compareWithCurrentAction;
        currentResult = currentResultSnapshot;
        diff = inscriptionDiff ?? new InscriptionDiff();
        formatting = resultFormatting ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<IResultFormatting>() ?? new ResultFormatting();
        this.readScheduler = readScheduler ?? TaskPoolScheduler.Default;
        PinEdit = new InlineEdit(ApplyPin);
        BranchEdit = new InlineEdit(ApplyBranchName);

        var scheduler = uiScheduler ?? RxSchedulers.MainThreadScheduler.AsScheduler();
        // Each reload captures the folder and store at request time, so the read and the snapshot
        // it yields belong to the same folder even if the host is re-pointed before the read
        // finishes.
        subscriptions.Add(reloadRequests
            .Select(_ => (host?.WorkFolder, host?.Store))
            .Select(request => Observable.Start(() => Read(request.Item1, request.Item2), this.readScheduler)
                .Catch<Snapshot, Exception>(ex =>
                {
                    SendException(ex);
                    // A failed read still yields a snapshot, so the pipeline never terminates on
                    // an error; the next reload request can still succeed.
                    return Observable.Return(new Snapshot(request.Item1, [], null, Failed: true));
                }))
            .Switch()
            .ObserveOn(scheduler)
            .Subscribe(Apply));

        if (host is not null)
        {
            // The history is refreshed only by this event, by being shown, and by the page's own
            // writes; nothing polls the store.
            subscriptions.Add(host.HistoryChanges.Subscribe(_ => Reload()));
        }

        // Skip(1) drops the initial value; the first layout comes from Apply after the first read,
        // not from subscribing.
        subscriptions.Add(this.WhenAnyValue(x => x.Mode, x => x.CurrentPathOnly)
                              .Skip(1)
                              .Subscribe(_ => ApplyLayout()));

        // A selection change and an explicit request after each Apply both rebuild the detail. The
        // explicit request matters because a reload can leave the same point selected while its
        // runs have changed.
        subscriptions.Add(this.WhenAnyValue(x => x.SelectedPoint)
                              .Select(_ => Unit.Default)
                              .Merge(detailRequests)
                              .Select(_ => DetailRequestFor(SelectedPoint))
                              .Select(request => request is null
                                  ? Observable.Return<RunHistoryDetail?>(null)
                                  : Observable.Start<RunHistoryDetail?>(() => BuildDetail(request), this.readScheduler))
                              .Switch()
                              .ObserveOn(scheduler)
                              .Subscribe(detail => Detail = detail));

        CopyTableCommand = ReactiveCommand.Create(CopyTable,
            this.WhenAnyValue(x => x.Detail, (RunHistoryDetail? d) => d is not null && d.HasRefined));
        commandErrors.Add(CopyTableCommand.ThrownExceptions.Subscribe(ex => SendException(ex)));

        // Restore is enabled only when the selected point has an entry and RefreshActions left no
        // disabled reason; the reason text and the button state therefore never disagree.
        RestoreCommand = ReactiveCommand.CreateFromTask(RestoreAsync,
            this.WhenAnyValue(
                x => x.SelectedPoint, x => x.RestoreDisabledReason,
                (point, reason) => point?.Entry is not null && reason is null));
        CompareWithCurrentCommand = ReactiveCommand.Create(CompareSelectedWithCurrent,
            this.WhenAnyValue(
                x => x.SelectedPoint, x => x.CompareDisabledReason,
                (point, reason) => point?.Entry is not null && reason is null));
        // Pinning needs a store, because the pin is written through it.
        PinCommand = ReactiveCommand.Create(BeginPin,
            this.WhenAnyValue(x => x.SelectedPoint, (RunHistoryPointViewModel? p) => p?.Entry is not null && host?.Store is not null));
        commandErrors.Add(RestoreCommand.ThrownExceptions.Subscribe(ex => SendException(ex)));
        commandErrors.Add(CompareWithCurrentCommand.ThrownExceptions.Subscribe(ex => SendException(ex)));
        commandErrors.Add(PinCommand.ThrownExceptions.Subscribe(ex => SendException(ex)));
        // Renaming a branch is offered only in Tree mode, where branch lanes are drawn.
        RenameBranchCommand = ReactiveCommand.Create(() => { BeginBranchRenameOfSelected(); },
            this.WhenAnyValue(
                x => x.SelectedPoint, x => x.Mode,
                (sel, m) => sel is not null && m == RunHistoryMapMode.Tree && host?.Store is not null));
        commandErrors.Add(RenameBranchCommand.ThrownExceptions.Subscribe(ex => SendException(ex)));

        // Closing the branch editor, whether committed or cancelled, clears the key, so the next
        // ApplyBranchName without a fresh Begin returns false.
        subscriptions.Add(BranchEdit.WhenAnyValue(x => x.IsEditing)
                                 .Where(editing => !editing)
                                 .Subscribe(_ => EditingBranchKey = null));

        SelectPointCommand = ReactiveCommand.Create<RunHistoryPointViewModel>(SelectOrOpen);
        GoToModelCommand = ReactiveCommand.Create(() => host?.ShowModel(), Observable.Return(host is not null));
        commandErrors.Add(SelectPointCommand.ThrownExceptions.Subscribe(ex => SendException(ex)));
        MoveToParentCommand = ReactiveCommand.Create(() => Move(RunHistoryMove.Parent));
        MoveToChildCommand = ReactiveCommand.Create(() => Move(RunHistoryMove.FirstChild));
        MoveUpCommand = ReactiveCommand.Create(() => Move(RunHistoryMove.Up));
        MoveDownCommand = ReactiveCommand.Create(() => Move(RunHistoryMove.Down));
        foreach (var command in new[] { MoveToParentCommand, MoveToChildCommand, MoveUpCommand, MoveDownCommand, GoToModelCommand })
        {
            commandErrors.Add(command.ThrownExceptions.Subscribe(ex => SendException(ex)));
        }
        subscriptions.Add(this.WhenAnyValue(x => x.SelectedPoint).Subscribe(point =>
        {
            // A pin being edited belongs to the previous point, so it is cancelled rather than
            // applied to the new one.
            PinEdit.Cancel();
            // A branch edit survives a selection change only while the new point is on the same
            // branch.
            if (EditingBranchKey is int editing && BranchKeyOf(point) != editing) BranchEdit.Cancel();
            RefreshActions();
            // Only one point view carries IsSelected at a time; the previous one is cleared before
            // the new one is set.
            if (highlighted is not null && highlighted != point) highlighted.IsSelected = false;
            highlighted = point;
            if (point is not null) point.IsSelected = true;
        }));
        subscriptions.Add(this.WhenAnyValue(x => x.Mode).Skip(1).Subscribe(_ =>
        {
            // The two booleans are computed from Mode, so they must be raised by hand for the
            // view's radio buttons to follow.
            this.RaisePropertyChanged(nameof(IsQualityMapMode));
            this.RaisePropertyChanged(nameof(IsTreeMode));
        }));

        if (host is not null)
        {
            subscriptions.Add(host.RestoreBlockedReasonChanges.Subscribe(reason =>
            {
                // The host can block restoring at any time, for example while a run is in
                // progress; the reason is kept here and folded into RestoreDisabledReason.
                hostBlockedReason = reason;
                RefreshActions();
            }));
        }
    }

    /// <summary>
    /// The runs whose pin resolves to a saved model, as snapshots for the Hamilton
    /// test. A run that cannot be read or deserialized is not on the list: a pin (a
    /// NEW.txt that survived compressing) without its model is not one. Fresh, because
    /// a pin may be renamed while the page is open.
    /// </summary>
    internal IReadOnlyList<RefinementModelSnapshot> PinnedSnapshots()
    {
        // No folder or no store yields an empty list rather than an error, matching how the page
        // treats an unavailable history.
        if (string.IsNullOrWhiteSpace(host?.WorkFolder) || host.Store is not { } store) return [];
        var work = host.WorkFolder;
        IReadOnlyList<RunHistoryEntry> stored;
        try { stored = store.List(work, 0, int.MaxValue); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Text.Json.JsonException or InvalidOperationException or FormatException)
        {
            return [];
        }
        // Pins are listed in run order. Entries whose snapshot cannot be built come back null and
        // are dropped by OfType.
        return [.. stored.Where(e => !string.IsNullOrWhiteSpace(e.Pin))
                         .OrderBy(e => e.Number)
                         .Select(e => RunHistorySnapshotAdapter.From(e, work, RunHistorySnapshotAdapter.NameOf(e)))
                         .OfType<RefinementModelSnapshot>()];
    }

    /// <summary>
    /// Which action becomes available and why, in one place so the three commands
    /// agree. Restoring the model that is already there, or restoring a run that has
    /// no model, are not possible; a run that would not fit the loaded data is not
    /// possible either. None of them changes anything, because a new run is what
    /// would record the choice.
    /// </summary>
    private void RefreshActions()
    {
        var entry = SelectedPoint?.Entry;
        if (entry is null)
        {
            RestoreDisabledReason = null;
            RestoreWarning = null;
            RestoreNote = null;
            CompareDisabledReason = null;
            PinCaption = "Pin";
            return;
        }

        var number = entry.Number.ToString(System.Globalization.CultureInfo.InvariantCulture);
        // head is null before the first read or when the store has none, so no entry counts as
        // current then.
        var isCurrent = entry.Number == head;
        var headEntry = head is int h ? runs.FirstOrDefault(r => r.Number == h) : null;

        // The first matching reason wins: no saved model, then already current, then whatever the
        // host reports. A null result means Restore is allowed.
        RestoreDisabledReason =
            entry.OutputHash is null ? "This run did not save a model."
            : isCurrent ? "This is already the model in the editor"
            : hostBlockedReason;

        RestoreNote = $"Your next run starts a new branch from run {number}; nothing is deleted.";
        // There is no warning when restoring the current run or when there is no head to compare
        // against.
        RestoreWarning = isCurrent || headEntry is null ? null : DataWarning(entry, headEntry);

        // The Hamilton test is between the current model and a past one; against
        // the current run itself there is nothing to compare, and its fingerprint
        // says the same.
        bool currentData;
        string? currentFingerprint;
        if (currentResult is null)
        {
            currentData = isCurrent;
            currentFingerprint = headEntry?.Summary?.DataFingerprint;
        }
        else
        {
            // With a source, the current model is taken to be the newest run that has a summary,
            // falling back to the newest run of all. For example, with runs 1–5 where 5 has no
            // summary, run 4 counts as current.
            var latest = runs.Where(r => r.Summary is not null).MaxBy(r => r.Number) ?? runs.MaxBy(r => r.Number);
            currentData = latest is not null && entry.Number == latest.Number;
            currentFingerprint = currentResult.Invoke()?.DataFingerprint;
        }
        // Different fingerprints disable Compare. A missing fingerprint on either side does not,
        // because there is no recorded evidence of a mismatch.
        CompareDisabledReason =
            currentData ? "This run is the current model."
            : compareWithCurrent is null || string.IsNullOrWhiteSpace(appliedWork)
                || RunHistorySnapshotAdapter.From(entry, appliedWork, RunHistorySnapshotAdapter.NameOf(entry)) is null
                ? "The summary of this run is incomplete, so the Hamilton test cannot use it."
            : string.IsNullOrEmpty(currentFingerprint)
              || string.IsNullOrEmpty(entry.Summary?.DataFingerprint)
              || string.Equals(currentFingerprint, entry.Summary!.DataFingerprint, StringComparison.Ordinal)
                ? null
            : "This run was refined against a different data file than the current model.";

        PinCaption = string.IsNullOrWhiteSpace(entry.Pin) ? "Pin" : "Rename pin";
    }

    /// <summary>What changes between the run that would be current and this one. Null when nothing recorded says it does.</summary>
    private static string? DataWarning(RunHistoryEntry entry, RunHistoryEntry headEntry)
    {
        var saved = entry.Summary?.DataFingerprint;
        var current = headEntry.Summary?.DataFingerprint;
        if (string.IsNullOrEmpty(saved) || string.IsNullOrEmpty(current))
        {
            // Missing data is reported as a warning and does not block the action.
            return "The data of this run was not recorded.";
        }
        return string.Equals(saved, current, StringComparison.Ordinal)
            ? null
            : "This model was refined against a different data file.";
    }

    private async Task RestoreAsync()
    {
        var entry = SelectedPoint?.Entry;
        if (host is not null && entry is not null && entry.OutputHash is { } hash
            && host.WorkFolder is { } work && host.Store is { } store)
        {
            // Whatever has already been computed stays; nothing is invalidated.
            var number = entry.Number.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // The model file is read off the UI thread; the continuation then talks to the host.
            var text = await Observable.Start(() => ReadSavedText(store, work, hash), readScheduler);
            if (text is null)
            {
                host.Notify(BaseLibrary.GOSMessageType.Error, $"The model saved by run {number} could not be read. "
                    + "Its file in the work folder is missing or in use. Close any program using the work folder and try again.");
                return;
            }
            // A false result from the editor write means nothing changed, so the head is left as
            // it was and nothing is reloaded.
            if (await host.WriteToEditorAsync(text,
                    $"Run {number} is now the model in the editor. Your next run starts a new branch from it.",
                    $"The editor already has the model of run {number}."))
            {
                // Only after the editor has the model: a failed write leaves the
                // run number pointing at what the editor still shows.
                var reset = store.SetHead(work, entry.Number);
                if (!reset.Ok)
                {
                    host.Notify(BaseLibrary.GOSMessageType.Error, $"The editor has the model of run {number}, but the run history could not record it: {reset.Error} "
                        + "The next run will be drawn after the previous current model.");
                }
                // The reload runs even when SetHead failed, so the page shows the head the store
                // actually holds.
                Reload();
            }
        }
    }

    private static string? ReadSavedText(IRunHistoryStore store, string work, string hash)
    {
        // Only I/O and access errors are turned into null; other exceptions propagate to
        // RestoreCommand's error handler.
        try { return store.ReadText(work, hash); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A saved run whose model cannot be read says so; it does not crash the page.
            return null;
        }
    }

    /// <summary>
    /// The Hamilton test between the selected run's model and the model that is in
    /// the editor now. Handed to the Results page; nothing is recorded, because a
    /// run is a command and this is not one.
    /// </summary>
    private void CompareSelectedWithCurrent()
    {
        var entry = SelectedPoint?.Entry;
        if (entry is null || string.IsNullOrWhiteSpace(appliedWork)) return;
        var snapshot = RunHistorySnapshotAdapter.From(entry, appliedWork, RunHistorySnapshotAdapter.NameOf(entry));
        if (snapshot is not null) compareWithCurrent?.Invoke(snapshot);
    }

    private void BeginPin()
    {
        var entry = SelectedPoint?.Entry;
        if (entry is not null) PinEdit.Begin(entry.Pin);
    }

    /// <summary>
    /// Creates the pin or renames it, according to the run. The name is a file name,
    /// so it must fit it; <see cref="RunHistory"/> holds the rule.
    /// </summary>
    private bool ApplyPin(string name)
    {
        var pin = name.Trim();
        // A blank name is refused before touching the store, and the inline editor stays open.
        if (pin.Length == 0 || host is null) return false;
        var entry = SelectedPoint?.Entry;
        if (entry is null || host.WorkFolder is not { } work || host.Store is not { } store) return false;

        // An existing pin is renamed rather than pinned a second time, so a run has at most one
        // pin through this path.
        var result = string.IsNullOrWhiteSpace(entry.Pin)
            ? store.Pin(work, entry.Number, pin)
            : store.RenamePin(work, entry.Number, pin);
        if (!result.Ok)
        {
            host.Notify(BaseLibrary.GOSMessageType.Error,
                $"The pin of run {entry.Number.ToString(System.Globalization.CultureInfo.InvariantCulture)} could not be saved: {result.Error} "
                + "Close any program using the work folder and try again.");
            return false;
        }
        // The reload makes the changed pin visible and refreshes PinCaption through
        // RefreshActions.
        Reload();
        return true;
    }

    /// <summary>The branch a point runs on, from the layout. Null before the first read.</summary>
    private int? BranchKeyOf(RunHistoryPointViewModel? point) =>
        point is null ? null : Map.Points.FirstOrDefault(m => m.Number == point.Number)?.BranchKey;

    /// <summary>
    /// Opens the in-place name editor of a branch, on its lane in Tree mode.
    /// False when there is no such lane, which is what lets Quality Map mode answer
    /// F2 by doing nothing instead of opening an editor nobody can see close.
    /// </summary>
    public bool BeginBranchRename(int key)
    {
        // A branch name is written to the work folder, so without a folder and store there is
        // nothing to open.
        if (host?.Store is null || string.IsNullOrWhiteSpace(host.WorkFolder)) return false;
        if (Branches.FirstOrDefault(b => b.Key == key) is not { } branch) return false;
        // Only one inline editor is open at a time.
        PinEdit.Cancel();
        EditingBranchKey = key;
        BranchEdit.Begin(branch.Name);
        return true;
    }

    /// <summary>Opens the editor of the selected point's branch; the F2 of the standards.</summary>
    public bool BeginBranchRenameOfSelected()
    {
        if (Mode != RunHistoryMapMode.Tree || BranchKeyOf(SelectedPoint) is not int key) return false;
        return BeginBranchRename(key);
    }

    /// <summary>
    /// The box's Select action, for a branch by its key: makes its first run the
    /// selected point, which reveals its branch and makes its line the parent one.
    /// True when that run was already the selected point.
    /// </summary>
    public bool SelectBranchStart(int key)
    {
        // A branch's key is the number of its first run, so the point is looked up by that number.
        var point = Points.FirstOrDefault(p => p.Number == key);
        var on = SelectedPoint?.Number == key;
        if (point is not null) SelectedPoint = point;
        return on;
    }

    /// <summary>Names a branch in the work folder. False when the name is unusable or the folder could not be written.</summary>
    private bool ApplyBranchName(string name)
    {
        if (EditingBranchKey is not int key || name.Trim() is not { Length: > 0 } trimmed)
        {
            return false;
        }
        if (host is not { WorkFolder: { } work, Store: { } store }) return false;
        // An unchanged name counts as success without a write.
        if (Branches.FirstOrDefault(b => b.Key == key)?.Name == trimmed) return true;

        var result = store.RenameBranch(work, key, trimmed);
        if (!result.Ok)
        {
            host.Notify(BaseLibrary.GOSMessageType.Error,
                $"The name of the branch could not be saved: {result.Error} Close any program using the work folder and try again.");
            return false;
        }
        Reload();
        return true;
    }

    /// <summary>The page was made visible: what is on screen is no longer known to be right.</summary>
    internal void OnShown() => Reload();

    internal void Reload() => reloadRequests.OnNext(Unit.Default);

    internal void ToggleSegment(int number)
    {
        // Remove returns false when the segment was not expanded, so one call toggles it either
        // way.
        if (!expandedSegments.Remove(number)) expandedSegments.Add(number);
        ApplyLayout();
    }

    internal void SelectOrOpen(RunHistoryPointViewModel point)
    {
        ArgumentNullException.ThrowIfNull(point);
        SelectedPoint = point;
        // Activating a segment header both selects it and folds or unfolds it.
        if (point.IsSegment) ToggleSegment(point.Number);
    }

    /// <summary>Keyboard navigation across the visible points; the graph is not a grid to move through.</summary>
    internal void Move(RunHistoryMove move)
    {
        if (SelectedPoint is null)
        {
            // The first navigation key with nothing selected lands on the head, or on the first
            // point when there is no head.
            SelectedPoint = HeadPoint() ?? Points.FirstOrDefault();
            return;
        }
        // A move with no neighbour in that direction leaves the selection where it is.
        if (RunHistoryMapLayout.Neighbor(Map, SelectedPoint.Number, move) is int number
            && pointsByNumber.TryGetValue(number, out var target))
        {
            SelectedPoint = target;
        }
    }

    public override void IsClosing()
    {
        // Subscriptions are disposed before the subjects, so no reload or detail request is pushed
        // into a disposed subject.
        subscriptions.Dispose();
        commandErrors.Dispose();
        reloadRequests.Dispose();
        detailRequests.Dispose();
        base.IsClosing();
    }

    /// <summary>
    /// The history read, and its failure. What the work folder cannot do — the
    /// antivirus deleting the file, an external editor reading it to index it —
    /// has to read as "this run's history is not available", not as an unhandled
    /// exception (framework 7.5.5).
    /// </summary>
    private static Snapshot Read(string? work, IRunHistoryStore? store)
    {
        // No folder or no store is an empty history, not a failure, so no banner is shown.
        if (string.IsNullOrWhiteSpace(work) || store is null) return new Snapshot(work, [], null, false);
        try
        {
            // The whole history, not the 200 most recent: "Select a model" must be
            // able to point at the pin of every run that has one
            // (docs/ux/Linhos gerais/4.8.9), however far back it is.
            return new Snapshot(work, store.List(work, 0, int.MaxValue), store.Head(work)?.Number, false);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Text.Json.JsonException or InvalidOperationException or FormatException)
        {
            return new Snapshot(work, [], null, Failed: true);
        }
    }

    private void Apply(Snapshot snapshot)
    {
        // A different work folder discards every per-work state, including cached point views, so
        // no point from another work is reused. The folder comparison ignores case.
        if (!string.Equals(appliedWork, snapshot.Work, StringComparison.OrdinalIgnoreCase))
        {
            appliedWork = snapshot.Work;
            SelectedPoint = null;
            expandedSegments.Clear();
            pointsByNumber.Clear();
            Points.Clear();
        }
        // Layout comes before RefreshActions, because RefreshActions reads the reselected point,
        // runs and head.
        runs = snapshot.Runs;
        head = snapshot.Head;
        Banner = snapshot.Failed ? "The run history of this work could not be read. Run again to start recording." : null;
        ApplyLayout();
        RefreshActions();
        // Sent even when the selection is unchanged, because the selected run's detail may differ
        // after a reload.
        detailRequests.OnNext(Unit.Default);
    }

    private void CopyTable()
    {
        var detail = Detail;
        if (detail is null || !detail.HasRefined) return;
        textClipboard.CopyToClipBoard(detail.RefinedTable());
    }

    /// <summary>
    /// What has to be looked at for the refinement diff: the run before the
    /// batch, which for a segment is not the run that stands next to its header.
    /// </summary>
    private DetailRequest? DetailRequestFor(RunHistoryPointViewModel? point)
    {
        var entry = point?.Entry;
        if (entry is null || host?.WorkFolder is not { } work || host.Store is not { } store) return null;
        // For a segment, the diff is taken from its first run's parent, not from the entry's own
        // parent.
        var header = point!.Runs.Count > 1 ? runs.FirstOrDefault(r => r.Number == point.Runs[0]) : null;
        var parent = (header ?? entry).ParentNumber is int p ? runs.FirstOrDefault(r => r.Number == p) : null;
        var mapPoint = Map.Points.FirstOrDefault(m => m.Number == point.Number);
        var branch = mapPoint is null ? null : Map.Branches.FirstOrDefault(b => b.Key == mapPoint.BranchKey)?.Name;
        return new DetailRequest(work, store, entry, parent, header, branch);
    }

    /// <summary>Everything reads a file or parses a model; none of it runs on the UI thread.</summary>
    private RunHistoryDetail BuildDetail(DetailRequest request)
        => RunHistoryDetailBuilder.Build(request.Entry, request.Parent,
            hash => ReadTextOrNull(request, hash),
            diff, formatting, request.Branch, request.SegmentStart);

    /// <summary>
    /// The text of a saved model, or null when its file cannot be read. The
    /// comparison of consecutive results is one of the things a run leaves
    /// behind to inspect, and an unavailable inspection must be a row with a
    /// reason, not an exception printed across the page.
    /// </summary>
    private static string? ReadTextOrNull(DetailRequest request, string hash)
    {
        try { return request.Store.ReadText(request.Work, hash); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or FormatException)
        {
            return null;
        }
    }

    /// <summary>
    /// The map as a value, and the collections brought in line with it: points by
    /// reconciliation so their bindings and expanders survive, links, branches and
    /// the cuts wholesale. Then selection goes back to its run — or to the curve,
    /// and then to the head (framework 4.10.2 and 4.10.4).
    /// </summary>
    private void ApplyLayout()
    {
        // The number is captured before rebuilding, because the collections below can remove the
        // selected view.
        var selected = SelectedPoint?.Number;
        Map = RunHistoryMapLayout.Build(runs, head, new RunHistoryMapOptions(Mode, CurrentPathOnly, expandedSegments));

        var visible = new HashSet<int>(Map.Points.Select(p => p.Number));

        var colors = Map.Branches.ToDictionary(b => b.Key, b => b.ColorIndex);
        // Removal runs backwards so the indices of the items not yet checked stay valid.
        for (var i = Points.Count - 1; i >= 0; i--)
        {
            if (!visible.Contains(Points[i].Number)) Points.RemoveAt(i);
        }
        // Views are reused by number and moved into place instead of being recreated, so bindings
        // and expander state survive. After this loop, Points matches Map.Points in order.
        for (var i = 0; i < Map.Points.Count; i++)
        {
            var point = Map.Points[i];
            if (!pointsByNumber.TryGetValue(point.Number, out var view))
            {
                view = new RunHistoryPointViewModel(point.Number);
                pointsByNumber[point.Number] = view;
            }
            view.Update(point, formatting, colors.GetValueOrDefault(point.BranchKey));
            var at = Points.IndexOf(view);
            if (at < 0) Points.Insert(i, view);
            else if (at != i) Points.Move(at, i);
        }

        // Links, branches, cuts and ticks hold no per-item state, so they are replaced wholesale.
        Replace(Links, Map.Links);
        Replace(Branches, Map.Branches);
        Replace(Cuts, Map.Cuts);
        Replace(Ticks, Map.Chi2Ticks);

        MapWidth = Map.Width;
        MapHeight = Map.Height;
        NotAvailableY = Map.NotAvailableY;
        PlotTop = Map.PlotTop;
        PlotBottom = Map.PlotBottom;

        // The runs of the whole history, enough to know whether there are any at
        // all — the points are the restorable ones, and a history of nothing but
        // interrupted runs still has history.
        var recorded = runs.Select(r => r.Number).Distinct().Count();
        // Runs merged into segments count individually, and Distinct keeps a run shown twice from
        // counting twice.
        var countedRuns = Map.Points.SelectMany(p => p.Runs).Distinct().Count();
        IsEmpty = recorded == 0;
        Subtitle = recorded == 0 ? "No runs yet" : SubtitleText(countedRuns, Map.Branches.Count);
        // The fallback order is the same run, the point that now contains it, the head, then the
        // last point. Null only when there are no points.
        SelectedPoint = Reselect(selected) ?? HeadPoint() ?? Points.LastOrDefault();
    }

    /// <summary>The selection goes back to its run; the model it left behind is merged into it (framework 4.10.2).</summary>
    private RunHistoryPointViewModel? Reselect(int? run)
        => run is not int number ? null : Points.FirstOrDefault(p => p.Number == number) ?? Points.FirstOrDefault(p => p.Runs.Contains(number));

    private RunHistoryPointViewModel? HeadPoint() => Points.FirstOrDefault(p => p.IsHead);

    private static void Replace<T>(ObservableCollection<T> target, IReadOnlyList<T> source)
    {
        target.Clear();
        foreach (var item in source) target.Add(item);
    }

    /// <summary>
    /// For example, (1, 3) yields "1 run in 3 branches". Numbers are formatted with the invariant
    /// culture.
    /// </summary>
    internal static string SubtitleText(int runCount, int branchCount)
        => $"{(runCount == 1 ? "1 run" : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{runCount} runs"))} in {(branchCount == 1 ? "1 branch" : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{branchCount} branches"))}";

    private sealed record DetailRequest(string Work, IRunHistoryStore Store, RunHistoryEntry Entry, RunHistoryEntry? Parent, RunHistoryEntry? SegmentStart, string? Branch);

    /// <summary>
    /// Everything that comes from the store, read once as a value. The folder is
    /// captured with it, so a store that is re-pointed while the read is in flight
    /// cannot hand back a different folder's history.
    /// </summary>
    private sealed record Snapshot(string? Work, IReadOnlyList<RunHistoryEntry> Runs, int? Head, bool Failed);
}
