using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Models.Basic;
using Brivirel.Models.Results;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI;
using Pelrenia.Analysis;
using Pelrenia.Runs;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Compares two refinements with the Hamilton test.
///
/// The user picks the two refinements to compare; the comparer decides which of the pair is the simpler one
/// (`ModelComparison`) and refuses pairs the test does not apply to, in which case the reason is shown instead.
/// </summary>
public class ResultsCompareViewModel: ViewModelPageViewInterface
{
    private readonly IModelComparer comparer;
    private readonly IRefinementSnapshotStore store;
    private readonly ElmeVex.IDialogService dialog;

    // The result currently on display, offered as a candidate alongside the saved models.
    private RefinementModelSnapshot? current;

    private Func<IReadOnlyList<RefinementModelSnapshot>>? pinnedSource;

    // A run detail chart can ask for any work's run history to be compared against the
    // current one. That run is added to the candidates on request, so the comparison works
    // without visiting any other view.
    private RefinementModelSnapshot? comparedRun;

    public ResultsCompareViewModel(
        IModelComparer? modelComparer = null,
        IRefinementSnapshotStore? snapshotStore = null,
        ElmeVex.IDialogService? dialogService = null,
        IRunGainMapService? gainMapService = null
    )
    : base(null, null, null, null, null, null, null)
    {
        GainMap = new ResultsGainMapViewModel(gainMapService, null);

        // Services not passed in are resolved from the container, so the parameters exist mainly
        // to allow other implementations to be supplied.
        comparer = modelComparer ?? Locator.ConstantContainer.Resolve<IModelComparer>();
        store = snapshotStore ?? Locator.ConstantContainer.Resolve<IRefinementSnapshotStore>();
        dialog = dialogService ?? Locator.ConstantContainer.Resolve<ElmeVex.IDialogService>();

        // Deleting a saved model is a command, so its failures reach the status line.
        // Only the user's saved models can be deleted: the run history and the current
        // result are not stored models.
        DeleteSavedCommand = Track(
            ReactiveCommand.CreateFromTask(DeleteSavedAsync,
                this.WhenAnyValue(x => x.SelectedSaved)
                    .Select(saved => saved?.FilePath != null
                                     && !RunHistorySnapshotAdapter.IsRunKey(saved.FilePath)
                                     && store != null
                                     ))
        );

        var canKeep = this.WhenAnyValue(x => x.CanKeep, x => x.KeepName, static (can, name) => can && !string.IsNullOrWhiteSpace(name));
        KeepCommand = Track(ReactiveCommand.Create(Keep, canKeep));
        RefreshCommand = Track(ReactiveCommand.Create(RefreshCandidates));
        CompareCommand = Track(ReactiveCommand.Create(
            Compare,
            this.WhenAnyValue(x => x.Simple, x => x.Complex, static (a, b) => a != null && b != null && !ReferenceEquals(a, b))
        ));

        // The user can pick other models, another alpha or another observation count while a
        // comparison is shown: recalculate then.
        this.WhenAnyValue(x => x.Simple, x => x.Complex, x => x.Alpha, x => x.Observations)
            .Skip(1)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => Compare());

        // The gain map's commands are observed too, so a failed calculation surfaces in the
        // status line instead of in a ReactiveCommand's default handler.
        Track(GainMap.CalculateCommand);
        Track(GainMap.StopCommand);
        Track(GainMap.CopyTableCommand);
    }

    public ResultsGainMapViewModel GainMap { get; }

    internal RefinementModelSnapshot? Current => this.current;

    /// <summary>
    /// Routes a command's execution failures to the status line. A ReactiveCommand reports
    /// each execution's exceptions into ThrownExceptions; an unobserved command would hand
    /// them to ReactiveUI's default handler instead. The disposed set stops the
    /// subscriptions at shutdown.
    /// </summary>
    private TCommand Track<TCommand>(TCommand command)
        where TCommand: IHandleObservableErrors
    {
        // The subscription goes into commandErrors, so IsClosing ends it together with every other
        // tracked command.
        this.commandErrors.Add(command.ThrownExceptions.Subscribe(ex => this.SendException(ex)));
        return command;
    }

    private readonly CompositeDisposable commandErrors = new();

    public override void IsClosing()
    {
        // The command subscriptions are disposed before the base class closes, so no error reaches
        // the status line during shutdown.
        this.commandErrors.Dispose();
        base.IsClosing();
    }

    /// <summary>
    /// Called by the window when a refinement result is opened: it becomes the current result, and the
    /// folders decide where saved models are looked up and kept.
    /// </summary>
    internal void SetCurrent(
        RefinementModelSnapshot? snapshot,
        string? activeWorkFolder,
        string? worksRootFolder
    )
    {
        this.current = snapshot;

        if (this.current != null)
        {
            // IsCurrent keeps this snapshot out of SavedCandidates, and Reselect uses it to map
            // any earlier current selection onto this one.
            this.current.IsCurrent = true;

            if (string.IsNullOrWhiteSpace(this.current.Name))
            {
                this.current.Name = "Current result";
            }
        }

        this.workFolder = activeWorkFolder ?? string.Empty;
        this.worksRoot = worksRootFolder ?? string.Empty;
        // Keeping needs a current result, a work folder to save into and a store, the same
        // conditions Keep checks again.
        this.CanKeep = this.current != null && !string.IsNullOrWhiteSpace(this.workFolder) && store != null;

        this.RefreshCandidates();
    }

    private string workFolder = string.Empty;
    private string worksRoot = string.Empty;

    /// <summary>The current result, the saved models and the runs, offered as both the simple and the complex model.</summary>
    public ObservableCollection<RefinementModelSnapshot> Candidates { get; } = new();

    /// <summary>The comparison rows shown in the panel.</summary>
    public ObservableCollection<CompareRowToShow> Rows { get; } = new();

    private double alpha = 0.05;


    public RefinementModelSnapshot? Simple
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public RefinementModelSnapshot? Complex
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }


    /// <summary>
    /// The level the null hypothesis is tested at. It is chosen here and said out loud beside R
    /// rather than hardcoded; 0.05 is the usual value and the one this opens on.
    /// </summary>
    public double Alpha
    {
        get => this.alpha;
        set => this.RaiseAndSetIfChanged(ref this.alpha, value);
    }

    /// <summary>
    /// How many observations the statistic counts. Fewer observations give a larger critical R -
    /// the comparison is harder to win.
    /// </summary>
    public ObservationCount Observations
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = ObservationCount.Effective;

    /// <summary>The offered counts, the default first.</summary>
    public ObservationCount[] ObservationOptions { get; } =
    [
        ObservationCount.Effective,
        ObservationCount.Reflections,
        ObservationCount.Points
    ];

    public ModelComparison? Comparison
    {
        get;
        private set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>The deciding line, or the reason the test does not apply.</summary>
    public string Conclusion
    {
        get;
        private set => this.RaiseAndSetIfChanged(ref field, value);
    } = string.Empty;

    /// <summary>The assumptions, so the number is not read as more than it is.</summary>
    public string Caveat
    {
        get;
        private set => this.RaiseAndSetIfChanged(ref field, value);
    } = string.Empty;

    private bool hasComparison;

    private bool HasComparison
    {
        set => this.RaiseAndSetIfChanged(ref this.hasComparison, value);
    }

    private bool canKeep;

    public bool CanKeep
    {
        get => this.canKeep;
        private set => this.RaiseAndSetIfChanged(ref this.canKeep, value);
    }

    private string? keepName = string.Empty;

    public string? KeepName
    {
        get => this.keepName;
        set => this.RaiseAndSetIfChanged(ref this.keepName, value);
    }

    private string message = string.Empty;

    public string Message
    {
        get => this.message;
        private set => this.RaiseAndSetIfChanged(ref this.message, value);
    }

    /// <summary>Shown once under the controls instead of repeating "more is better" in front of every indicator.</summary>
    public IndicatorHelpEntry HelpHamilton => IndicatorHelp.Hamilton;

    public ReactiveCommand<Unit, Unit> KeepCommand { get; }
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> CompareCommand { get; }

    /// <summary>
    /// Only models the user saved. The result and the work's run history are comparison
    /// targets, not models that can be deleted from the store.
    /// </summary>
    public ObservableCollection<RefinementModelSnapshot> SavedCandidates { get; } = new();

    /// <summary>
    /// The selected saved model. Independent of Simple/Complex so that picking it for removal
    /// does not change what is being compared.
    /// </summary>
    public RefinementModelSnapshot? SelectedSaved
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public ReactiveCommand<Unit, Unit> DeleteSavedCommand { get; }

    /// <summary>
    /// The current result plus every saved model and run. Offered twice - as the simple one and as the
    /// complex one - so any pair can be compared.
    /// </summary>
    private void RefreshCandidates()
    {
        // The selections are captured before Clear, because clearing the list does not clear
        // Simple or Complex, and the new list holds new instances.
        var previousSimple = this.Simple;
        var previousComplex = this.Complex;

        this.Candidates.Clear();

        if (this.current != null)
        {
            this.Candidates.Add(this.current);
        }

        // Then the saved models.
        foreach (var saved in this.Saved())
        {
            this.Candidates.Add(saved);
        }

        // Then the runs of the open works.
        foreach (var run in this.pinnedSource?.Invoke() ?? Array.Empty<RefinementModelSnapshot>())
        {
            this.Candidates.Add(run);
        }

        // A run chart asked for this comparison. If its run is not among the candidates yet,
        // it is appended here.
        if (this.comparedRun != null && !this.Candidates.Any(c => SameKey(c, this.comparedRun)))
        {
            this.Candidates.Add(this.comparedRun);
        }

        // The deletion list is the user's saved models only - the live result and the run
        // history are not stored models and cannot be removed.
        var previousSaved = this.SelectedSaved;

        this.SavedCandidates.Clear();
        // A candidate counts as saved when it is neither the current result nor a run-history key,
        // whatever list it came from.
        foreach (var saved in this.Candidates.Where(c => !c.IsCurrent && !RunHistorySnapshotAdapter.IsRunKey(c.FilePath)))
        {
            this.SavedCandidates.Add(saved);
        }

        // Keep what was selected, or fall back to the current result - its natural place.
        this.Simple = this.Reselect(previousSimple) ?? this.current;
        this.Complex = this.Reselect(previousComplex);
        this.SelectedSaved = this.Reselect(previousSaved);

        // The store's last error goes in the status line.
        var error = this.store?.LastError;
        // Without an error the status line is cleared, so an earlier message does not linger after
        // a rebuild.
        this.Message = !string.IsNullOrWhiteSpace(error) ? error : string.Empty;

        this.Compare();
    }

    /// <summary>Shown each time the page is opened, so a freshly saved refinement appears without an app restart.</summary>
    internal void OnShown()
    {
        this.RefreshCandidates();
    }

    /// <summary>The runs of every work currently open, queried live every time the candidates are rebuilt.</summary>
    internal void SetPinnedSource(Func<IReadOnlyList<RefinementModelSnapshot>> source)
    {
        this.pinnedSource = source;
    }

    /// <summary>
    /// Called by a run detail view through the window: compares one of the runs of any work
    /// with the result currently on display. The run is also added to the candidates, so the
    /// comparison stays visible afterwards.
    /// </summary>
    internal void CompareWithCurrent(RefinementModelSnapshot run)
    {
        ArgumentNullException.ThrowIfNull(run);

        this.comparedRun = run;
        this.RefreshCandidates();

        // The candidate instance that shares the run's file key is preferred over the argument.
        // Reselect and the ReferenceEquals check in Compare work on the instances in Candidates,
        // so an equal but separate object would sit outside the list. The argument itself is used
        // only when it has no file path to match on.
        var other = this.Candidates.FirstOrDefault(c => SameKey(c, run)) ?? run;

        if (this.current == null)
        {
            // There is no result to compare against - show the run alone and say so.
            this.Simple = null;
            // The message is set after Compare, so the refresh above, which puts the store's error
            // in Message, cannot hide it.
            this.Complex = other;
            this.Compare();
            this.Message = "There is no current result to compare with. Run the model, then compare again.";

            return;
        }

        // Fewer parameters are the simple model, whichever of the two it is.
        var otherIsComplex = other.ParameterCount >= this.current.ParameterCount;

        this.Simple = otherIsComplex ? this.current : other;
        this.Complex = otherIsComplex ? other : this.current;
        this.Compare();
    }

    private static bool SameKey(RefinementModelSnapshot a, RefinementModelSnapshot b)
        => a.FilePath != null && string.Equals(a.FilePath, b.FilePath, StringComparison.OrdinalIgnoreCase);

    private async Task DeleteSavedAsync()
    {
        var target = this.SelectedSaved;

        // These checks repeat the command's can-execute condition. The dialog is checked as well,
        // since the can-execute condition never looks at it.
        if (target?.FilePath == null || RunHistorySnapshotAdapter.IsRunKey(target.FilePath) || store == null || dialog == null)
        {
            return;
        }

        var workPart = string.IsNullOrWhiteSpace(target.WorkTitle) ? string.Empty : $" of the work \"{target.WorkTitle}\"";

        var confirmed = await this.dialog.ConfirmDialog(
            $"Delete the saved model \"{target.Name}\"{workPart}? It can no longer be compared.",
            "Delete model",
            "Keep"
        );

        // A dismissed dialog gives something other than true and is treated as "Keep".
        if (confirmed != true)
        {
            return;
        }

        this.store.Delete(target.FilePath);

        // The error is read before RefreshCandidates, because the refresh loads from the store
        // again and the status line must report the delete, not the reload.
        var error = this.store.LastError;

        this.RefreshCandidates();
        this.Message = string.IsNullOrWhiteSpace(error)
            ? $"Model \"{target.Name}\" deleted."
            : $"The saved model \"{target.Name}\" was not deleted: {error}. Close any program using the file and try again.";
    }

    private IEnumerable<RefinementModelSnapshot> Saved()
    {
        if (this.store == null)
        {
            return Enumerable.Empty<RefinementModelSnapshot>();
        }

        // With a works root, the models of every work under it are loaded. Otherwise only the open
        // work's folder is read.
        var all = string.IsNullOrWhiteSpace(this.worksRoot) ? this.store.Load(this.workFolder) : this.store.LoadAllUnder(this.worksRoot);

        // Nothing found under the works root: fall back to the open work's folder.
        if (all.Count <= 0 && !string.IsNullOrWhiteSpace(this.worksRoot))
        {
            return this.store.Load(this.workFolder);
        }

        return all;
    }

    /// <summary>The same saved model is reached through whichever work is open, so it is matched by file or, for the live result, kept as it is.</summary>
    private RefinementModelSnapshot? Reselect(RefinementModelSnapshot? previous)
    {
        if (previous == null)
        {
            return null;
        }

        if (previous.IsCurrent)
        {
            // There is only ever one current result.
            return this.current;
        }

        // File paths are matched ignoring case, as in SameKey, so a model reached through another
        // work's path still selects the same entry.
        return this.Candidates.FirstOrDefault(c => !c.IsCurrent && string.Equals(c.FilePath, previous.FilePath, StringComparison.OrdinalIgnoreCase));
    }

    private void Keep()
    {
        if (this.current == null || this.store == null || string.IsNullOrWhiteSpace(this.workFolder))
        {
            return;
        }

        // The ! relies on canKeep, which only enables the command for a non-blank name.
        var copy = Copy(this.current, this.KeepName!.Trim());

        this.store.Save(this.workFolder, copy);

        // A null FilePath after Save is read as a failed save, so the store is expected to fill it
        // in on success.
        this.Message = copy.FilePath == null
            ? "The model could not be saved: " + (this.store.LastError ?? "unknown reason")
            : $"Model \"{copy.Name}\" saved.";

        // The name box is emptied whatever the outcome, so a second click cannot resave under the
        // same name.
        this.KeepName = string.Empty;

        this.RefreshCandidates();
    }

    /// <summary>
    /// This is a fresh snapshot with new phase and site objects, so later changes to the current
    /// result do not alter the kept model. IsCurrent and FilePath are left unset, which keeps the
    /// copy out of the "current" path and leaves the file to the store. SavedAtUtc is the time of
    /// keeping, not of the refinement.
    /// </summary>
    private static RefinementModelSnapshot Copy(RefinementModelSnapshot source, string name)
    {
        var copy = new RefinementModelSnapshot
        {
            Name = name,
            WorkTitle = source.WorkTitle,
            WorkFolder = source.WorkFolder,
            SavedAtUtc = DateTime.UtcNow,
            Rwp = source.Rwp,
            Chi2 = source.Chi2,
            RExp = source.RExp,
            Gof = source.Gof,
            ParameterCount = source.ParameterCount,
            Points = source.Points,
            Reflections = source.Reflections,
            SerialRho = source.SerialRho,
            DataFingerprint = source.DataFingerprint,
            Chi2Pattern = source.Chi2Pattern,
            RestraintCount = source.RestraintCount
        };

        foreach (var phase in source.Phases)
        {
            var phaseCopy = new RefinementModelPhase { Label = phase.Label, RBragg = phase.RBragg, RF = phase.RF };

            foreach (var site in phase.Sites)
            {
                phaseCopy.Sites.Add(new RefinementModelSite
                {
                    Site = site.Site,
                    Ion = site.Ion,
                    Nox = site.Nox,
                    BondValenceSum = site.BondValenceSum,
                    Deviation = site.Deviation
                });
            }

            copy.Phases.Add(phaseCopy);
        }

        return copy;
    }

    /// <summary>
    /// Keeps the gain map pointed at the two runs behind the open comparison: when both compared
    /// models are runs of the same work, the gain map gets those two runs; otherwise it is cleared.
    /// </summary>
    private void UpdateGainMapRuns()
    {
        var left = this.Simple;
        var right = this.Complex;

        // The gain map is filled only when both sides are runs, with run numbers parsed from their
        // keys, of one non-blank work folder, compared case-sensitively.
        if (left != null && right != null
            && RunHistorySnapshotAdapter.TryGetRunNumber(left.FilePath, out var leftRun)
            && RunHistorySnapshotAdapter.TryGetRunNumber(right.FilePath, out var rightRun)
            && !string.IsNullOrWhiteSpace(left.WorkFolder)
            && string.Equals(left.WorkFolder, right.WorkFolder, StringComparison.Ordinal))
        {
            this.GainMap.SetRuns(left.WorkFolder, leftRun, rightRun);
        }
        else
        {
            this.GainMap.SetRuns(null, null, null);
        }
    }

    private void Compare()
    {
        // Everything is reset first, so an early return below leaves an empty panel rather than
        // the previous pair's numbers.
        this.Rows.Clear();
        this.Comparison = null;
        this.HasComparison = false;
        this.Conclusion = string.Empty;
        this.Caveat = string.Empty;

        // The gain map is updated before the early return, so deselecting a side also clears it.
        this.UpdateGainMapRuns();

        if (this.Simple == null || this.Complex == null || ReferenceEquals(this.Simple, this.Complex))
        {
            return;
        }

        this.FillRows(this.Simple, this.Complex);

        if (this.comparer == null)
        {
            // Without a comparer, the rows are still filled above, so only the verdict is missing.
            this.Conclusion = "The Hamilton test is not available in this build; compare the two columns above.";
            return;
        }

        var result = this.comparer.Compare(
            Summary(this.Simple),
            Summary(this.Complex),
            this.Alpha,
            this.Observations
        );
        this.Comparison = result;
        // A refused pair still carries a Caveat and a Comparison, but HasComparison stays false.
        this.HasComparison = result.Refusal == null;
        this.Caveat = result.Caveat;

        if (result.Refusal != null)
        {
            this.Conclusion = "The test does not apply here: " + result.Refusal
                              + " The columns above are still worth reading side by side.";
        }
        else if (!result.ComplexIsBetter)
        {
            // Placeholder {5} gives verb agreement. With AddedParameters = 1 this reads "The 1
            // extra parameter is not justified…", and with 3 it reads "…are not justified…".
            // InvariantCulture keeps the decimal point regardless of the user's locale.
            this.Conclusion = string.Format(
                CultureInfo.InvariantCulture,
                "The {0} {5} not justified at alpha = {1:0.##}: R = {2:F4} against a critical {3:F4} (p = {4:G3}).",
                UiText.Count(result.AddedParameters, "extra parameter"),
                result.Alpha,
                result.RRatio,
                result.RCritical,
                result.PValue,
                result.AddedParameters == 1 ? "is" : "are");
        }
        else
        {
            this.Conclusion = string.Format(
                CultureInfo.InvariantCulture,
                "The model with {0} is better at alpha = {1:0.##}: R = {2:F4} against a critical {3:F4} (p = {4:G3}).",
                UiText.Count(result.AddedParameters, "more parameter", "more parameters"),
                result.Alpha,
                result.RRatio,
                result.RCritical,
                result.PValue);
        }
    }

    private static ModelSummary Summary(RefinementModelSnapshot snapshot)
        => new(
            snapshot.Rwp,
            snapshot.ParameterCount,
            snapshot.Points,
            snapshot.DataFingerprint,
            snapshot.Reflections,
            snapshot.SerialRho
        );

    /// <summary>χ² on the raw scale: with restraints the headline Chi2 already counts them and would double-count.</summary>
    private static double PatternChi2(RefinementModelSnapshot snapshot)
        => snapshot.RestraintCount <= 0 ? snapshot.Chi2 : snapshot.Chi2Pattern;

    /// <summary>
    /// The rows the panel shows: the global indicators, then per phase the R factors and each
    /// site's valence sum.
    /// </summary>
    private void FillRows(RefinementModelSnapshot simple, RefinementModelSnapshot complex)
    {
        this.Rows.Add(CompareRowToShow.Number("Rwp", simple.Rwp, complex.Rwp, "F5"));
        this.Rows.Add(CompareRowToShow.Number("GoF", simple.Gof, complex.Gof, "F4"));
        this.Rows.Add(CompareRowToShow.Number("Refined parameters", simple.ParameterCount, complex.ParameterCount, "F0"));
        this.Rows.Add(CompareRowToShow.Number("Points", simple.Points, complex.Points, "F0"));
        this.Rows.Add(CompareRowToShow.Number("Reflections", simple.Reflections, complex.Reflections, "F0"));
        this.Rows.Add(CompareRowToShow.Text(
            "Same data",
            simple.DataFingerprint,
            complex.DataFingerprint,
            string.Equals(simple.DataFingerprint, complex.DataFingerprint, StringComparison.Ordinal) ? "yes" : "NO"
        ));

        // With restraints the headline χ² counts the λ·Σr², so the pattern-only χ² is shown
        // alongside the total - the same columns then say what the discrepancy is made of.
        if (simple.RestraintCount > 0 || complex.RestraintCount > 0)
        {
            this.Rows.Add(CompareRowToShow.Number("Restraints", simple.RestraintCount, complex.RestraintCount, "F0"));
            this.Rows.Add(CompareRowToShow.Number("χ² (pattern only)", PatternChi2(simple), PatternChi2(complex), "F4"));
        }

        // One block per phase - A phase missing from one side shows as missing, never as the other side's number.
        foreach (var label in simple.Phases.Select(p => p.Label).Concat(complex.Phases.Select(p => p.Label)).Distinct(StringComparer.Ordinal))
        {
            var leftPhase = simple.Phases.FirstOrDefault(p => string.Equals(p.Label, label, StringComparison.Ordinal));
            var rightPhase = complex.Phases.FirstOrDefault(p => string.Equals(p.Label, label, StringComparison.Ordinal));

            this.Rows.Add(CompareRowToShow.Number(label + ": R-Bragg", leftPhase?.RBragg ?? double.NaN, rightPhase?.RBragg ?? double.NaN, "F4"));
            this.Rows.Add(CompareRowToShow.Number(label + ": R-F", leftPhase?.RF ?? double.NaN, rightPhase?.RF ?? double.NaN, "F4"));

            // Sites are merged the same way within each phase. A site on only one side shows NaN
            // on the other.
            foreach (var site in (leftPhase?.Sites ?? new List<RefinementModelSite>())
                                 .Select(s => s.Site)
                                 .Concat((rightPhase?.Sites ?? new List<RefinementModelSite>()).Select(s => s.Site))
                                 .Distinct(StringComparer.Ordinal))
            {
                var left = leftPhase?.Sites.FirstOrDefault(s => string.Equals(s.Site, site, StringComparison.Ordinal))?.BondValenceSum ?? double.NaN;
                var right = rightPhase?.Sites.FirstOrDefault(s => string.Equals(s.Site, site, StringComparison.Ordinal))?.BondValenceSum ?? double.NaN;

                this.Rows.Add(CompareRowToShow.Number($"{label}/{site}: valence sum", left, right, "F3"));
            }
        }
    }
}
