using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows.Input;
using Brivirel.Models.DiffractogramProcessing;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Library;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using global::Pelrenia.Math;
using global::Pelrenia.SearchMatch.Contracts;

namespace Brivirel.ViewModels.DiffractogramProcessing;

public sealed partial class SearchMatchToolViewModel : ViewModelBase, IDisposable
{
    private readonly ISearchMatchToolHost host;
    private readonly global::ReactiveUI.Binding.ObservableAsPropertyHelper<bool> structureTogglesEnabled;
    private readonly global::ReactiveUI.Binding.ObservableAsPropertyHelper<bool> thresholdEnabled;
    private bool suspendRequiredChanged;

    [Reactive] private double structureFactorThreshold = 0.05;
    [Reactive] private double searchMatchNoiseFactor = 1.5;

    /// <summary>The candidates in the search order, the base every reorder works from.</summary>
    private List<SearchMatchPhase> searchOrder = new();

    public SearchMatchToolViewModel(
        ISearchMatchToolHost host,
        CrystallographicSearcherViewModel? searcher = null)
    {
        ArgumentNullException.ThrowIfNull(host);
        var canRun = host.CanRun;
        var canCancel = host.IsBusy;
        ArgumentNullException.ThrowIfNull(canRun);
        ArgumentNullException.ThrowIfNull(canCancel);
        this.host = host;
        Searcher = searcher ?? new CrystallographicSearcherViewModel();
        // Every database filter starts on "Any", the first of the names offered.
        Searcher.SetAvailableDatabases(new[] { "Any", "COD", "My Crystals" }, "Any");

        SearchCommand = ReactiveCommand.CreateFromTask(() => host.RunSearchAsync(), canRun);
        CancelCommand = ReactiveCommand.Create(() => host.CancelProcessing(), canCancel);

        // The searcher's Search button joins the tool's own Search, so one
        // click anywhere starts the search. A run is skipped while the
        // command cannot execute.
        Searcher.SearchRequested += OnSearcherSearchRequested;

        var candidateSelected = this.WhenAnyValue(x => x.SelectedCandidate).Select(c => c != null);
        ChooseCommand = ReactiveCommand.Create(ChooseSelected, candidateSelected);
        var chosenSelected = this.WhenAnyValue(x => x.SelectedChosen).Select(c => c != null);
        RemoveChosenCommand = ReactiveCommand.Create(RemoveSelectedChosen, chosenSelected);
        // Kept as a property so RemoveAllChosenCommand can observe it; the collection count itself
        // raises no property change.
        Chosen.CollectionChanged += (_, _) => HasChosenPhases = Chosen.Count > 0;
        RemoveAllChosenCommand = ReactiveCommand.Create(
            RemoveAllChosen,
            this.WhenAnyValue(x => x.HasChosenPhases));
        ClearCommand = ReactiveCommand.Create(ClearFilters);
            ResetCommand = ReactiveCommand.CreateFromTask(ResetAsync);

        ClearRequiredPeaksCommand = ReactiveCommand.Create(
            ClearRequiredPeaks,
            this.WhenAnyValue(x => x.HasRequiredPeaks));
        UnselectRequiredPeakCommand = ReactiveCommand.Create<SearchMatchPeakViewModel>(p =>
        {
            if (p != null)
            {
                p.IsRequired = false;
            }
        });

        // The peaks' d-spacings follow the wavelength of the pattern. SetPeaks refreshes them on a new
        // pattern; this covers also a change of wavelength on the same pattern
        this.WhenAnyValue(x => x.PeakLambda).Skip(1).Subscribe(_ =>
        {
            // Skip(1) leaves out the initial value, since SetPeaks already derives D when it
            // builds the peaks.
            foreach (SearchMatchPeakViewModel peak in Peaks)
            {
                peak.D = DOf(peak.Position);
            }
        });

        // The fit mode is a list: a displayed name mapped to its mode. The
        // default is the second item, the Rietveld with the peak threshold.
        FitModes = new[]
        {
            new SearchMatchFitModeItem(SearchMatchFitMode.RietveldComplete, "Rietveld", true),
            new SearchMatchFitModeItem(SearchMatchFitMode.RietveldThresholdPeaks, "Rietveld (peak threshold)", true),
            new SearchMatchFitModeItem(SearchMatchFitMode.ProfileFitOnlyScale, "Profile fit (only Scale)", true),
            new SearchMatchFitModeItem(SearchMatchFitMode.PeakHeightMatch, "Peak height match (no refine)", true),
        };
        // Index 1 is the peak-threshold Rietveld; RestoreDefaults uses the same index, so both
        // must change together.
        SelectedFitMode = FitModes[1];

        // The candidate order is a choice like the fit mode is. The default, and the first item, keeps the
        // candidates in the order the search produced them; the other names are the figure of merit and the
        // share of the pattern each phase explains, which reorder the list after the fact
        CandidateOrders = new[]
        {
            new SearchMatchCandidateOrderItem(SearchMatchCandidateOrder.FigureOfMeritDescending, "FoM (high first)"),
            new SearchMatchCandidateOrderItem(SearchMatchCandidateOrder.FigureOfMeritAscending, "FoM (low first)"),
            new SearchMatchCandidateOrderItem(SearchMatchCandidateOrder.CoverageDescending, "Coverage (high first)"),
            new SearchMatchCandidateOrderItem(SearchMatchCandidateOrder.CoverageAscending, "Coverage (low first)"),
        };
        SelectedCandidateOrder = CandidateOrders[0];
        // Skip(1) avoids reordering when the subscription starts; only a later change of order
        // reorders the shown candidates.
        this.WhenAnyValue(x => x.SelectedCandidateOrder).Skip(1).Subscribe(_ => ReorderCandidates());

        // Lattice and Uiso refinement only make sense for the two Rietveld modes; other modes
        // refine no structure.
        structureTogglesEnabled = this.WhenAnyValue(x => x.SelectedFitMode)
            .Select(m => m?.Mode is SearchMatchFitMode.RietveldComplete or SearchMatchFitMode.RietveldThresholdPeaks)
            .ToProperty(this, x => x.StructureTogglesEnabled);
        thresholdEnabled = this.WhenAnyValue(x => x.SelectedFitMode)
            .Select(m => m?.Mode is
                SearchMatchFitMode.RietveldThresholdPeaks
                or SearchMatchFitMode.ProfileFitOnlyScale
                or SearchMatchFitMode.PeakHeightMatch)
            .ToProperty(this, x => x.ThresholdEnabled);
    }

    /// <summary>True for a fit mode that actually refines a structure, so the
    /// Lattice and Uiso toggles have something to do.</summary>
    public bool StructureTogglesEnabled => structureTogglesEnabled.Value;

    /// <summary>True when the fit respects the peak threshold.</summary>
    public bool ThresholdEnabled => thresholdEnabled.Value;

    public IReadOnlyList<SearchMatchFitModeItem> FitModes { get; }

    [Reactive] public partial SearchMatchFitModeItem SelectedFitMode { get; set; } = null!;

    public IReadOnlyList<SearchMatchCandidateOrderItem> CandidateOrders { get; }

    [Reactive] public partial SearchMatchCandidateOrderItem SelectedCandidateOrder { get; set; } = null!;

    [Reactive] public partial bool RefineProfile { get; set; } = true;
    [Reactive] public partial bool RefineLatticeParameters { get; set; } = true;
    [Reactive] public partial bool RefineUiso { get; set; } = true;

    public CrystallographicSearcherViewModel Searcher { get; }

    [Reactive] public partial SearchMatchPhase? SelectedCandidate { get; set; }
    [Reactive] public partial SearchMatchPhase? SelectedChosen { get; set; }

    [Reactive] public partial string ChosenExplanationText { get; internal set; } =
        "Choose phases from the candidates to see which observed peaks they explain.";

    public string ChosenExplanationTooltip =>
        "Observed peaks above the noise threshold that a line of at least one chosen phase explains. "
        + "The percentage weights each peak by its integrated intensity corrected for the Lorentz-polarization factor.";

    /// <summary>The phases the search found and the user has not yet chosen.</summary>
    public ObservableCollection<SearchMatchPhase> Candidates { get; } = new();

    /// <summary>The adopted phases.</summary>
    public ObservableCollection<SearchMatchPhase> Chosen { get; } = new();

    /// <summary>The peaks detected on the pattern.</summary>
    public ObservableCollection<SearchMatchPeakViewModel> Peaks { get; } = new();

    /// <summary>The selected adopted phases, for the multi-select remove (Delete and the remove button), so a
    /// group of recognized phases can come off together without removing each one on its own.</summary>
    public ObservableCollection<SearchMatchPhase> SelectedChosenPhases { get; } = new();

    [Reactive] public partial bool HasChosenPhases { get; private set; }

    [Reactive] public partial bool SearchCod { get; set; } = true;
    [Reactive] public partial bool SearchMyCrystals { get; set; } = true;

    [Reactive] public partial string? StatusText { get; set; }
    [Reactive] public partial string? NoiseThresholdText { get; set; }

    [Reactive] public partial int ResultCount { get; private set; }

    public ReactiveCommand<Unit, Unit> SearchCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    public ReactiveCommand<Unit, Unit> ChooseCommand { get; }
    public ReactiveCommand<Unit, Unit> RemoveChosenCommand { get; }
    public ReactiveCommand<Unit, Unit> RemoveAllChosenCommand { get; }

    /// <summary>Empties the search settings (database filter and the candidate
    /// list); unlike Cancel, which keeps the settings for a re-run.</summary>
    public ReactiveCommand<Unit, Unit> ClearCommand { get; }

    /// <summary>Restores every search setting of the tool to its default value and restarts the
    /// environment so a further search begins clean.</summary>
    public ReactiveCommand<Unit, Unit> ResetCommand { get; }

    [Reactive] public partial int RequiredPeakTopN { get; private set; } = 3;

    /// <summary>How many peaks are currently required.</summary>
    [Reactive] private partial int RequiredPeakCount { get; set; }

    /// <summary>Removes the marking of one required peak, for the per-peak remove button on the Target
    /// peaks strip.</summary>
    public ReactiveCommand<SearchMatchPeakViewModel, Unit> UnselectRequiredPeakCommand { get; }

    [Reactive] public partial string RequiredPeaksSummary { get; private set; } = "0 of 3";

    /// <summary>The peaks currently marked as required.</summary>
    public ObservableCollection<SearchMatchPeakViewModel> RequiredPeaks { get; } = new();

    public string RequiredPeaksInstruction { get; } =
        "Shift+click a peak on the chart to select it (up to 3), Ctrl+click to unselect it. Then press Search.";

    public event EventHandler? RequiredPeaksChanged;

    public IReadOnlyList<double> RequiredPeakTwoThetas =>
        Peaks.Where(p => p.IsRequired).Select(p => p.Position).ToArray();

    public bool SelectRequiredNearest(double x, double xTolerance)
    {
        SearchMatchPeakViewModel? peak = Nearest(x, xTolerance, onlyMarked: false);
        if (peak is null || peak.IsRequired)
        {
            return false;
        }

        // The cap of 3 matches the summary and instruction text; a fourth Shift+click is refused
        // with a status message instead of replacing a peak.
        if (RequiredPeakTwoThetas.Count >= 3)
        {
            StatusText = "At most 3 peaks can be selected. Ctrl+click a selected peak to unselect it.";
            return false;
        }

        peak.IsRequired = true;
        return true;
    }

    public bool UnselectRequiredNearest(double x, double xTolerance)
    {
        SearchMatchPeakViewModel? peak = Nearest(x, xTolerance, onlyMarked: true);
        if (peak is null)
        {
            return false;
        }

        peak.IsRequired = false;
        return true;
    }

    [Reactive] public partial bool HasRequiredPeaks { get; private set; }
    public ReactiveCommand<Unit, Unit> ClearRequiredPeaksCommand { get; }

    /// <summary>Unselects every required peak that a line of the phase, placed at the given wavelength,
    /// falls within the match tolerance of, and raises <see cref="RequiredPeaksChanged"/> once when any
    /// was unselected. Returns how many were unselected.</summary>
    public int UnmarkPeaksExplainedBy(SearchMatchPhase phase, double lambda)
    {
        ArgumentNullException.ThrowIfNull(phase);
        double tol = SearchMatchOptions.Default.TwoThetaToleranceDeg;
        var twoThetas = new List<double>();
        if (phase.Lines is not null)
        {
            foreach (SearchMatchLine line in phase.Lines)
            {
                double tt = global::Pelrenia.Math.DiffractionMethods.Calcule2ThetaBragg(line.D, lambda);
                // A line whose d cannot be reached at this wavelength gives NaN and would never
                // match a peak, so it is left out.
                if (!double.IsNaN(tt))
                {
                    twoThetas.Add(tt);
                }
            }
        }

        int cleared = 0;
        // Each IsRequired change below would otherwise raise RequiredPeaksChanged on its own; the
        // flag holds them back so listeners hear one event after the loop.
        suspendRequiredChanged = true;
        try
        {
            foreach (SearchMatchPeakViewModel peak in Peaks)
            {
                if (peak.IsRequired && twoThetas.Exists(tt => Math.Abs(tt - peak.Position) <= tol))
                {
                    peak.IsRequired = false;
                    cleared++;
                }
            }
        }
        finally
        {
            // Reset in finally so an exception inside the loop cannot leave later single-peak
            // changes silenced.
            suspendRequiredChanged = false;
        }

        // No event when nothing was unselected, so a phase that explains no required peak causes
        // no refresh.
        if (cleared > 0)
        {
            OnRequiredPeaksChanged();
        }

        return cleared;
    }

    private void ClearRequiredPeaks()
    {
        bool changed = false;
        suspendRequiredChanged = true;
        try
        {
            foreach (SearchMatchPeakViewModel peak in Peaks)
            {
                // Recorded before the reset so the event is raised only if at least one peak was
                // actually required.
                changed |= peak.IsRequired;
                peak.IsRequired = false;
            }
        }
        finally
        {
            suspendRequiredChanged = false;
        }

        if (changed)
        {
            OnRequiredPeaksChanged();
        }
    }

    private SearchMatchPeakViewModel? Nearest(double x, double xTolerance, bool onlyMarked)
    {
        SearchMatchPeakViewModel? best = null;
        double bestDelta = double.PositiveInfinity;
        foreach (SearchMatchPeakViewModel peak in Peaks)
        {
            if (onlyMarked && !peak.IsRequired)
            {
                continue;
            }

            double delta = Math.Abs(peak.Position - x);
            if (delta < bestDelta)
            {
                bestDelta = delta;
                best = peak;
            }
        }

        // The nearest peak is found first and only then checked against the tolerance, so a click
        // between two peaks picks the closer one or none.
        return best is not null && bestDelta <= xTolerance ? best : null;
    }

    private void OnPeakPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SearchMatchPeakViewModel.IsRequired) && !suspendRequiredChanged)
        {
            OnRequiredPeaksChanged();
        }
    }

    private void OnRequiredPeaksChanged()
    {
        UpdateHasRequiredPeaks();
        RequiredPeaksChanged?.Invoke(this, EventArgs.Empty);
    }

    private void UpdateHasRequiredPeaks()
    {
        var required = Peaks.Where(p => p.IsRequired).ToArray();
        // Rebuilds the list only when its contents or order differ, so bound views see no Clear
        // and re-add when nothing changed.
        if (!RequiredPeaks.SequenceEqual(required))
        {
            RequiredPeaks.Clear();
            foreach (SearchMatchPeakViewModel peak in required)
            {
                RequiredPeaks.Add(peak);
            }
        }

        HasRequiredPeaks = required.Length > 0;
        RequiredPeakCount = required.Length;
        // The allowed rank grows with the count: one required peak must be among the 4 strongest
        // lines of a phase, three among the 6 strongest.
        RequiredPeakTopN = required.Length + 3;
        RequiredPeaksSummary = required.Length == 0
            ? "0 of 3"
            : $"{required.Length} of 3 · each must be among the {RequiredPeakTopN} strongest lines of a phase";
    }

    /// <summary>The wavelength, in Angstrom, the peaks' d-spacings derive from. Kept
    /// here so SetPeaks, which derives the d-spacings, and the refresh on a wavelength change measure
    /// against the same wavelength.</summary>
    [Reactive] public partial double PeakLambda { get; set; } = new SearchMatchRequest().Lambda;

    /// <summary>The lattice d of a two-theta position at the current wavelength.</summary>
    private double DOf(double twoTheta) =>
        global::Pelrenia.Math.DiffractionMethods.CalculeDBragg(twoTheta, PeakLambda);

    public void SetCandidates(IReadOnlyList<SearchMatchPhase>? phases)
    {
        // The search order is the order the search produced the candidates in; a reorder works from it,
        // so a second click back to the first item restores the search order
        searchOrder = phases is null ? new List<SearchMatchPhase>() : phases.ToList();

        Candidates.Clear();
        foreach (SearchMatchPhase phase in Ordered(searchOrder))
        {
            Candidates.Add(phase);
        }

        ResultCount = Candidates.Count;
        SelectedCandidate = Candidates.Count > 0 ? Candidates[0] : null;
    }

    private List<SearchMatchPhase> Ordered(IEnumerable<SearchMatchPhase> inSearchOrder)
    {
        // While no order is selected yet the search order is kept, the same as the first item.
        SearchMatchCandidateOrder order = SelectedCandidateOrder?.Order ?? SearchMatchCandidateOrder.FigureOfMeritDescending;
        // The first item keeps the search order as it stands rather than re-sorting it, which is
        // why picking it again restores the order the search produced.
        return order == SearchMatchCandidateOrder.FigureOfMeritDescending
            ? inSearchOrder.ToList()
            : SearchMatchCandidateOrdering.Apply(inSearchOrder, order);
    }

    private void ReorderCandidates()
    {
        SearchMatchPhase? selected = SelectedCandidate;
        var shown = new HashSet<SearchMatchPhase>(Candidates);
        // Works from the search order filtered to what is still shown, so phases already chosen,
        // and so removed from Candidates, stay out of the reordered list.
        var target = Ordered(searchOrder.Where(shown.Contains));
        // Phases shown but absent from the search order keep their current relative order and go
        // to the end, so a reorder never drops a candidate from the list.
        target.AddRange(Candidates.Where(p => !target.Contains(p)));

        // Walks the target positions in order and moves each phase into place; after step i the
        // first i+1 items match the target, so each Move only shifts items not yet placed.
        for (int i = 0; i < target.Count; i++)
        {
            int from = Candidates.IndexOf(target[i]);
            if (from != i)
            {
                Candidates.Move(from, i);
            }
        }

        // Move leaves the selection where it was spatially; restoring it keeps the information panel
        // and its Entry card button on the phase the user had picked
        SelectedCandidate = selected;
    }

    public void SetPeaks(IReadOnlyList<(double position, double intensity, double sigma)>? peaks)
    {
        // With no new peaks and none shown there is nothing to clear, so no change notifications
        // are raised.
        if ((peaks is null || peaks.Count == 0) && Peaks.Count == 0)
        {
            return;
        }

        // Positions of required peaks are kept so a new peak list that holds the same positions,
        // within 1e-6, keeps their marking.
        var previous = new List<double>();
        foreach (SearchMatchPeakViewModel peak in Peaks)
        {
            if (peak.IsRequired)
            {
                previous.Add(peak.Position);
            }

            // Unsubscribes before Clear so removed peaks no longer raise RequiredPeaksChanged
            // through this view model.
            peak.PropertyChanged -= OnPeakPropertyChanged;
        }

        Peaks.Clear();
        if (peaks is not null)
        {
            foreach ((double pos, double inten, double sig) in peaks)
            {
                var peak = new SearchMatchPeakViewModel(pos, inten, sig)
                {
                    IsRequired = previous.Exists(p => Math.Abs(p - pos) <= 1e-6),
                    D = DOf(pos),
                };

                peak.PropertyChanged += OnPeakPropertyChanged;
                Peaks.Add(peak);
            }
        }

        UpdateHasRequiredPeaks();
        // HasOwnPeaks is raised by name for bindings outside this file that depend on the peak
        // list.
        this.RaisePropertyChanged("HasOwnPeaks");
    }

    private void OnSearcherSearchRequested()
    {
        // Checks CanExecute first, as running a command that cannot execute would raise an error
        // instead of just being skipped.
        if (((ICommand)SearchCommand).CanExecute(null))
        {
            SearchCommand.Execute().Subscribe();
        }
    }

    private void ChooseSelected()
    {
        SearchMatchPhase? phase = SelectedCandidate;
        if (phase is not null)
        {
            Choose(phase);
        }
    }

    public void Choose(SearchMatchPhase phase)
    {
        if (phase is null)
        {
            return;
        }

        // Contains keeps a phase from being added twice when it is chosen again.
        if (!Chosen.Contains(phase))
        {
            Chosen.Add(phase);
        }

        Candidates.Remove(phase);
        ResultCount = Candidates.Count;
        host.ChoosePhase(phase);
    }

    private void RemoveSelectedChosen()
    {
        // A multi-select wins; without one the single selected phase is removed, and with neither
        // the list is empty and nothing happens.
        var selected = SelectedChosenPhases.Count > 0 ? SelectedChosenPhases.ToList() : SelectedChosen is { } single ? new List<SearchMatchPhase> { single } : new List<SearchMatchPhase>();
        RemoveChosen(selected);
    }

    private void RemoveAllChosen() => RemoveChosen(Chosen.ToList());

    public void RequestEntryCard(SearchMatchPhase phase)
    {
        if (phase is not null)
        {
            host.RequestEntryCard(phase);
        }
    }

    public void RemoveChosen(SearchMatchPhase phase)
    {
        if (phase is null)
        {
            return;
        }

        Chosen.Remove(phase);
        SelectedChosenPhases.Remove(phase);
        host.RemoveChosenPhase(phase);
    }

    /// <summary>Removes the given phases from the chosen list and tells the host once, with the
    /// last removed phase, rather than once per phase.</summary>
    public void RemoveChosen(IReadOnlyList<SearchMatchPhase> phases)
    {
        if (phases is null || phases.Count == 0)
        {
            return;
        }

        SearchMatchPhase? last = null;
        foreach (SearchMatchPhase phase in phases)
        {
            // Skips null entries and phases not in Chosen, so the host is told only about a phase
            // that really left the list.
            if (phase is null || !Chosen.Remove(phase))
            {
                continue;
            }

            SelectedChosenPhases.Remove(phase);

            last = phase;
        }

        // The host is called once, with the last phase removed, so removing a group triggers a
        // single update.
        if (last is not null)
        {
            host.RemoveChosenPhase(last);
        }
    }

    private void ClearFilters()
    {
        Searcher.Clear();
        Candidates.Clear();
        ResultCount = 0;
        SelectedCandidate = null;
        StatusText = null;
        NoiseThresholdText = null;
    }

    private async Task ResetAsync()
    {
        // Settings are restored before the environment restarts, so the restart sees the default
        // settings.
        RestoreDefaults();
        await host.ResetEnvironmentAsync();
    }

    /// <summary>Restores every search setting to the value a fresh tool has, without restarting
    /// the environment. ResetAsync calls this before it restarts the environment.</summary>
    public void RestoreDefaults()
    {
        Searcher.Clear();
        Candidates.Clear();
        Chosen.Clear();
        // Handlers are detached before Clear, as in SetPeaks, so removed peaks raise no events
        // later.
        foreach (SearchMatchPeakViewModel peak in Peaks)
        {
            peak.PropertyChanged -= OnPeakPropertyChanged;
        }

        Peaks.Clear();
        UpdateHasRequiredPeaks();
        this.RaisePropertyChanged("HasOwnPeaks");
        ResultCount = 0;
        SelectedCandidate = null;
        SelectedChosen = null;
            SelectedChosenPhases.Clear();
        StatusText = null;
        NoiseThresholdText = null;
        SearchCod = true;
        SearchMyCrystals = true;
        SelectedFitMode = FitModes[1];
        RefineProfile = true;
        RefineLatticeParameters = true;
        RefineUiso = true;
        StructureFactorThreshold = 0.05;
        SearchMatchNoiseFactor = 1.5;
        // Cleared before the order goes back to the first item, so the reorder that change
        // triggers works on an empty list.
        searchOrder.Clear();
        SelectedCandidateOrder = CandidateOrders[0];
    }

    public void Dispose()
        => Searcher.SearchRequested -= OnSearcherSearchRequested;
}
