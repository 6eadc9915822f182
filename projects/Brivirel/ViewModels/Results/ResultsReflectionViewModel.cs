using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using BaseLibrary.Collections;
using BaseLibrary.Numbers;
using DynamicData;
using Brivirel.Models.Results;
using ReactiveUI.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Results;
using Unit = ReactiveUI.Primitives.RxVoid;

namespace Brivirel.ViewModels.Results;

/// <summary>Reflection table and site-contribution views for the selected refinement phase.</summary>
public partial class ResultsReflectionViewModel : ResultsViewModelBase<ResultsPhase>
{
    private Subject<bool> changeHasReflections;
    private readonly Subject<ResultsReflection> showPlanesRequested = new();

    /// <summary>Reflections of the selected refinement phase.</summary>
    public ObservableCollection<ResultsReflection> Reflections { get; }

    private ObservableAsPropertyHelper<bool> hasReflections;

    /// <summary>True when <see cref="Reflections"/> has rows to show.</summary>
    public bool HasReflections => hasReflections.Value;

    /// <summary>Reflection rows flattened for the microstructure table, with local site labels attached.</summary>
    public ObservableCollection<MicrostructureResultsToShow> Microstructures { get; }

    /// <summary>Equivalent reflection indices for the selected reflection.</summary>
    public ObservableCollection<int[]> EquivalentReflections { get; }

    /// <summary>Per-site contributions for the selected reflection.</summary>
    public ObservableCollection<SiteContributionToShow> SiteContributions { get; }

    [Reactive] private string selectedReflectionSummary = string.Empty;

    /// <summary>Resolved 2θ of the single selected reflection, or <see langword="null"/> when none is selected.</summary>
    [Reactive(SetModifier = AccessModifier.Private)] private double? selectedTwoTheta;

    /// <summary>Selected reflection when exactly one is selected.</summary>
    private ResultsReflection? SelectedReflection { get; set; }

    /// <summary>True when exactly one reflection which carries H, K and L is selected.</summary>
    [Reactive(SetModifier = AccessModifier.Private)] private bool canShowPlanes;

    /// <summary>Asks the contour pane to plot the planes of the selected reflection.</summary>
    public ReactiveCommand<Unit, Unit> ShowPlanesCommand { get; }

    /// <summary>Planes of a reflection, to be drawn in the 3D viewer.</summary>
    public IObservable<ResultsReflection> ShowPlanesRequested => showPlanesRequested;

    public ResultsReflectionViewModel()
    {
        Reflections = new ObservableCollection<ResultsReflection>();
        changeHasReflections = new Subject<bool>();
        hasReflections = ObservableAsPropertyHelper<bool>.Default();
        Microstructures = new ObservableCollection<MicrostructureResultsToShow>();
        EquivalentReflections = new ObservableCollection<int[]>();
        SiteContributions = new ObservableCollection<SiteContributionToShow>();

        // HasReflections is published on the main thread because the helper backs a bound
        // property.
        changeHasReflections.ObserveOn(RxSchedulers.MainThreadScheduler).ToProperty(this, x => x.HasReflections, out hasReflections);

        // The command is gated by CanShowPlanes, and the body checks it again together with the
        // selection, so a stale execution raises nothing.
        ShowPlanesCommand = TrackCommand(ReactiveCommand.Create(() =>
        {
            ResultsReflection? reflection = SelectedReflection;
            if (reflection != null && CanShowPlanes)
                showPlanesRequested.OnNext(reflection);
        }, this.WhenAnyValue(x => x.CanShowPlanes)));
    }

    protected override void ChangedResults()
    {
        // When there are no results only the reflection list is cleared here; ClearResults empties
        // the other panels.
        if (Results == null)
        {
            Reflections.Clear();
            changeHasReflections.OnNext(false);
            return;
        }

        ResultsPhase? phase = Results;
        if (phase == null)
            return;

        // Microstructures are rebuilt after the copy so both tables show the same phase.
        phase.Reflections.CloneTo(Reflections);
        changeHasReflections.OnNext(Reflections.Count > 0);
        ProcessMicrostructures();
    }

    protected override void ClearResults()
    {
        Reflections.Clear();
        changeHasReflections.OnNext(false);
        Microstructures.Clear();
        EquivalentReflections.Clear();
        SiteContributions.Clear();
        SelectedReflectionSummary = string.Empty;
        SelectedTwoTheta = null;
    }

    private void ProcessMicrostructures()
    {
        Microstructures.Clear();

        if (Results == null)
            return;

        Microstructures.AddRange(Results.Reflections.Select(x => new MicrostructureResultsToShow(x)));
    }

    /// <summary>Updates the detail panels from the single selected reflection.</summary>
    public void SetSelectedReflection(IReadOnlyList<ResultsReflection>? value)
    {
        if (value == null || value.Count != 1 || value[0] == null)
            SelectedReflection = null;
        else
            SelectedReflection = value[0];

        // A missing or non-finite 2θ becomes null, so the plot never receives NaN or infinity.
        SelectedTwoTheta = SelectedReflection?.TwoTheta is { } twoTheta && twoTheta.HasValue && double.IsFinite(twoTheta.Value)
            ? twoTheta.Value
            : null;

        // Planes need all three Miller indices; a selection lacking any of them disables the
        // command.
        CanShowPlanes = SelectedReflection is { H: not null, K: not null, L: not null };

        // Runs on every selection change, including a cleared one, so the detail panels empty when
        // the selection is not exactly one row.
        ProcessSelectedReflection();
    }

    private void ProcessSelectedReflection()
    {
        ProcessSiteContributions();

        EquivalentReflections.Clear();
        if (SelectedReflection is null || SelectedReflection.EquivalentRelfections is null)
            return;

        EquivalentReflections.AddRange(SelectedReflection.EquivalentRelfections);
    }

    private void ProcessSiteContributions()
    {
        SiteContributions.Clear();
        SelectedReflectionSummary = string.Empty;

        List<ResultsAtom>? atoms = Results?.Cell?.Atoms;
        ResultsSiteContribution[]? contributions = SelectedReflection?.SiteContributions;
        // Contributions are paired with atoms by position, so any length mismatch shows nothing
        // rather than mislabelled sites.
        if (contributions == null || atoms == null || contributions.Length != atoms.Count)
            return;

        for (int i = 0; i < contributions.Length; i++)
            SiteContributions.Add(new SiteContributionToShow(atoms[i], contributions[i]));

        // The summary is set only when site contributions were shown and the index is finite;
        // invariant culture keeps the decimal point fixed, for example 0.4567 becomes
        // "Cancellation index 0.46".
        if (double.IsFinite(SelectedReflection!.CancellationIndex))
            SelectedReflectionSummary = "Cancellation index " + SelectedReflection.CancellationIndex.ToString("F2", CultureInfo.InvariantCulture);
    }

    /// <summary>Site label plus percentage of the reflection's Fcalc taken by the site it dominates.</summary>
    /// <param name="reflection">The reflection.</param>
    public string TopSiteText(ResultsReflection reflection)
        => ResultsNumberText.TopSiteText(reflection, Results?.Cell?.Atoms);

    /// <summary>Orders two reflections by the share of Fcalc due to the site each dominates, keeping the
    /// approximation separate from the exact site-index sort.</summary>
    /// <param name="first">The first reflection.</param>
    /// <param name="second">The second reflection.</param>
    /// <param name="descending">True to put the largest share first.</param>
    public int CompareTopSite(ResultsReflection first, ResultsReflection second, bool descending)
        => ResultsNumberText.CompareTopSite(first, second, descending);
}
