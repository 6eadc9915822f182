/*
 * Shows one phase's bond results as observable collections: distances, angles, site valences,
 * symmetry operations, rigid groups and thermal bonds. ChangedResults rebuilds them from scratch
 * and ClearResults empties them. The selection passed to SetBondSelection drives three commands.
 * One copies restraint text, asking first when unlabeled atoms are involved. The other two delete
 * or restore the selected distance rows in a linked structure drawing. Rows are expanded through
 * alias groups before reaching the drawing, and RefreshDrawn recomputes each row's IsDrawn flag
 * and the delete and restore flags whenever the drawing or the results change.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using DynamicData;
using ReactiveUI;
using Brivirel.Models.Results;
using Brivirel.ViewModels.Results.Structure;
using Pelrenia.Analysis;
using Pelrenia.Results;
using Unit = ReactiveUI.Primitives.RxVoid;

namespace Brivirel.ViewModels.Results;

public partial class ResultsBondsViewModel : ResultsViewModelBase<ResultsPhase>
{
    /// <summary>
    /// Both selections start empty, so the command flags and restraint text can be computed before
    /// any selection is made.
    /// </summary>
    private IReadOnlyList<BondDistanceResultsToShow> selectedDistances = Array.Empty<BondDistanceResultsToShow>();
    private IReadOnlyList<BondAngleResultsToShow> selectedAngles = Array.Empty<BondAngleResultsToShow>();

    public ObservableCollection<BondDistanceResultsToShow> BondDistances { get; } = new();
    public ObservableCollection<BondAngleResultsToShow> BondAngles { get; } = new();
    public ObservableCollection<SiteValenceResultsToShow> SiteValences { get; } = new();
    public bool HasSiteValences => SiteValences.Count > 0;
    public ObservableCollection<string> SymmetryOperations { get; } = new();

    public string SymmetryCodeText =>
        "Symmetry code of the neighbor, written n_pqr as in a CIF: " +
        "n is the symmetry operation of the space group, 1 based, in the " +
        "International Tables order (listed under Symmetry operations in " +
        "the General tab), applied to the declared coordinates of the atom; " +
        "p, q, r are the lattice translations added to the result along a, " +
        "b and c, where 5 means none, 6 means plus one and 4 means minus " +
        "one. 1_555 is the atom at its declared coordinates. A code starting " +
        "with ? did not match any operation of the list and keeps the " +
        "position index.";

    /// <summary>
    /// With no results or cell the value falls back to NaN, the same value
    /// HasGlobalInstabilityIndex tests with double.IsFinite, so the text and its flag agree when
    /// data is absent.
    /// </summary>
    public string GlobalInstabilityIndexText =>
        ResultsNumberText.Finite(
            Results?.Cell?.GlobalInstabilityIndex ?? double.NaN, "F3");

    public string SourcesText =>
        "Sources: bond valence parameters from Brese and O'Keeffe (1991), " +
        "Acta Cryst. B47, 192-197, with b = 0.37 A; Shannon radii from " +
        "Shannon (1976), Acta Cryst. A32, 751-767, as digitized by pymatgen " +
        "v2023.1.30 (MIT license).";

    public bool HasGlobalInstabilityIndex =>
        double.IsFinite(Results?.Cell?.GlobalInstabilityIndex ?? double.NaN);

    /// <summary>
    /// False when there is no analysis.
    /// </summary>
    public bool HasEsdCorrection => Analysis?.HasEsdCorrection ?? false;

    public IndicatorHelpEntry HelpBondEsd => IndicatorHelp.BondEsd;
    public IndicatorHelpEntry HelpBondValence => IndicatorHelp.BondValenceSum;
    public IndicatorHelpEntry HelpGii => IndicatorHelp.Gii;
    public IndicatorHelpEntry HelpThermal => IndicatorHelp.ThermalCorrection;

    public ObservableCollection<RigidGroupResultsToShow> RigidGroups { get; } = new();
    public ObservableCollection<ThermalBondResultsToShow> ThermalBonds { get; } = new();
    public bool HasThermal => ThermalBonds.Count > 0;
    public bool HasRigidGroups => RigidGroups.Count > 0;
    public string GiiCorrectedText => ResultsNumberText.Thermal(
        Results?.Cell?.Thermal?.GiiCorrected);
    /// <summary>
    /// The flag follows the formatted text, so the row shows exactly when ResultsNumberText.Thermal
    /// yields a non-empty string.
    /// </summary>
    public bool HasGiiCorrected => GiiCorrectedText.Length > 0;
    public string GiiDifferentialText => ResultsNumberText.Thermal(
        Results?.Cell?.Thermal?.GiiDifferential);
    public bool HasGiiDifferential => GiiDifferentialText.Length > 0;

    /// <summary>
    /// The pattern match ensures Results, Cell and Thermal were non-null when read. The invariant
    /// culture keeps a dot as the decimal sign, and "0.#" keeps at most one decimal, so 293.15
    /// prints as 293.2 and 100 prints as 100.
    /// </summary>
    public string ThermalTemperatureText =>
        Results?.Cell?.Thermal?.TemperatureK is { } kelvin
            ? string.Create(
                CultureInfo.InvariantCulture,
                $"Measurement temperature: {kelvin:0.#} K " +
                $"({Results.Cell.Thermal.TemperatureSource})")
            : "Measurement temperature: not given. The differential columns " +
              "and the apparent Debye temperature need it.";

    /// <summary>
    /// The fixed explanation paragraphs come first, then this phase's notes, separated by blank
    /// lines. Missing notes add nothing.
    /// </summary>
    public string ThermalExplanationText => string.Join(
        "\r\n\r\n",
        global::Pelrenia.Results.ResultsThermalAnalysis.Explanation
            .Concat(Results?.Cell?.Thermal?.Notes
                ?? new List<string>()));

    [ReactiveUI.SourceGenerators.Reactive]
    public partial bool HasBondSelection { get; private set; }

    public ReactiveCommand<
        Unit, Unit>
        CopyRestraintCommand { get; }

    public void SetBondSelection(
        IEnumerable<BondDistanceResultsToShow> distances,
        IEnumerable<BondAngleResultsToShow> angles)
    {
        // ToList copies the rows and drops nulls, so later changes to the caller's sequences do
        // not alter the stored selection.
        selectedDistances = distances.Where(x => x is not null).ToList();
        selectedAngles = angles.Where(x => x is not null).ToList();
        HasBondSelection = selectedDistances.Count > 0
            || selectedAngles.Count > 0;
        // Must run after both lists are replaced, because it reads selectedDistances to decide the
        // delete and restore flags.
        UpdateDrawingCommands();
    }

    internal string RestraintText()
        => BondRestraintText.Build(selectedDistances, selectedAngles);

    // Atoms of the selection without a label, in selection order and without repeats.
    internal IReadOnlyList<string> UnlabeledAtomsInSelection()
    {
        // Example: distances (O1, Si1) and (O1, Si2), with O1 unlabeled and both Si labeled, give
        // just ["O1"]. Comparison is ordinal, so names differing only in case count as different
        // atoms.
        var atoms = new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var site in selectedDistances)
        {
            Add(site.Central, site.CentralHasLabel);
            Add(site.Neighbor, site.NeighborHasLabel);
        }
        foreach (var site in selectedAngles)
        {
            Add(site.Neighbor1, site.Neighbor1HasLabel);
            Add(site.Central, site.CentralHasLabel);
            Add(site.Neighbor2, site.Neighbor2HasLabel);
        }
        return atoms;

        void Add(string name, bool hasLabel)
        {
            // Labeled atoms never enter the set, and seen.Add returns false on a repeat, so only
            // the first occurrence of each unlabeled name is kept.
            if (!hasLabel && seen.Add(name))
            {
                atoms.Add(name);
            }
        }
    }

    private async Task CopyRestraintAsync()
    {
        // The text is built before the dialog opens, so what gets copied is the selection as it
        // was when the command started.
        string text = RestraintText();
        IReadOnlyList<string> unlabeled = UnlabeledAtomsInSelection();
        // The copy goes ahead without asking when every selected atom has a label. Otherwise only
        // an explicit true from the dialog continues; false or null aborts.
        if (unlabeled.Count > 0
            && await NamedConfirmDialog(
                BondRestraintText.UnlabeledAtomsWarning(unlabeled),
                BondRestraintText.UnlabeledAtomsButtons[0],
                BondRestraintText.UnlabeledAtomsButtons[1])
            is not true)
        {
            return;
        }
        await CopyToClipBoard(text);
    }

    // Link to the structure drawing: bond rows are handled in alias groups, and the
    // drawn flags recompute whenever the drawing changes.
    [ReactiveUI.SourceGenerators.Reactive]
    public partial IReadOnlyList<int> RowsSelectedInDrawing { get; private set; }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial bool CanDeleteFromDrawing { get; private set; }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial bool CanRestoreToDrawing { get; private set; }

    public ReactiveCommand<
        Unit, Unit>
        DeleteFromDrawingCommand { get; }

    public ReactiveCommand<
        Unit, Unit>
        RestoreToDrawingCommand { get; }

    public IBondDrawingTarget? DrawingTarget
    {
        get => drawingTarget;
        set
        {
            // Assigning the same target again keeps the existing subscriptions. Otherwise the old
            // ones are disposed before the new target is wired, so a replaced drawing cannot keep
            // updating this view model.
            if (ReferenceEquals(drawingTarget, value)) return;
            drawingSubscriptions?.Dispose();
            drawingSubscriptions = null;
            drawingTarget = value;
            if (value is not null)
            {
                // Rows selected in the drawing are expanded across alias groups, so every table
                // row describing the same bond is marked selected.
                drawingSubscriptions = new System.Reactive.Disposables
                    .CompositeDisposable(
                    value.BondDrawingChanged.Subscribe(_ => RefreshDrawn()),
                    value.SelectedBondRows.Subscribe(rows =>
                        RowsSelectedInDrawing =
                            BondRowAliases.Expand(Aliases(), rows)));
                // Also registered with the view model's disposables, so the subscriptions end with
                // it even if the target is never reassigned.
                RUIDisposables.Add(drawingSubscriptions);
            }
            // Runs even when the target becomes null: every row is then marked drawn and both
            // drawing commands are disabled.
            RefreshDrawn();
        }
    }
    private IBondDrawingTarget? drawingTarget;
    private IDisposable? drawingSubscriptions;

    public void SelectInDrawing()
    {
        // Sends the selected distance rows expanded by alias groups, so each duplicate of a
        // selected bond is selected too.
        drawingTarget?.SelectBondRows(SelectedRows().ToArray());
    }

    private IReadOnlyList<int> SelectedRows() => BondRowAliases.Expand(
        Aliases(), selectedDistances.Select(d => d.Row));

    private IReadOnlyList<int[]> Aliases()
    {
        // Tuples are added in BondDistances order, so each tuple's position equals the Row index
        // set in ChangedResults. BondRowAliases relies on those indices to group rows.
        var pairs = new List<(string, int, string, int, string)>();
        pairs.AddRange(BondDistances.Select(
            d => (d.Central, d.CentralSiteIndex, d.Neighbor,
                d.NeighborSiteIndex, d.DistanceText)));
        return BondRowAliases.Groups(pairs);
    }

    private void RefreshDrawn()
    {
        // A null list means no drawing is linked, and every row then counts as drawn.
        var removed = drawingTarget?.RemovedBondRows;
        var aliases = Aliases();
        foreach (var d in BondDistances)
        {
            d.IsDrawn = removed is null
                || BondRowAliases.IsDrawn(aliases, d.Row, removed);
        }
        UpdateDrawingCommands();
    }

    private void UpdateDrawingCommands()
    {
        // Delete needs at least one selected row that is drawn, and restore needs at least one
        // that is not. A mixed selection enables both.
        CanDeleteFromDrawing = drawingTarget is not null
            && selectedDistances.Any(d => d.IsDrawn);
        CanRestoreToDrawing = drawingTarget is not null
            && selectedDistances.Any(d => !d.IsDrawn);
    }

    public ResultsBondsViewModel() : this(null, null)
    {
    }

    internal ResultsBondsViewModel(
        ElmeVex.IDialogService? dialog,
        EvroMex.ICopyTextClipboard? textClipboard)
        : base(dialog, textClipboard)
    {
        // Initialised before the commands are built, so the generated property never starts as
        // null.
        RowsSelectedInDrawing = Array.Empty<int>();
        CopyRestraintCommand = TrackCommand(
            ReactiveCommand.CreateFromTask(
                CopyRestraintAsync,
                this.WhenAnyValue(x => x.HasBondSelection)));
        // Both drawing commands send the alias-expanded selection, so removing or restoring a bond
        // affects all rows that describe it.
        DeleteFromDrawingCommand = TrackCommand(
            ReactiveCommand.Create(
                () => drawingTarget?.RemoveBondRows(SelectedRows().ToArray()),
                this.WhenAnyValue(x => x.CanDeleteFromDrawing)));
        RestoreToDrawingCommand = TrackCommand(
            ReactiveCommand.Create(
                () => drawingTarget?.RestoreBondRows(SelectedRows().ToArray()),
                this.WhenAnyValue(x => x.CanRestoreToDrawing)));
    }

    protected override void ChangedResults()
    {
        // The selection is reset first, so commands and flags never point at rows from the
        // previous results.
        SetBondSelection(Array.Empty<BondDistanceResultsToShow>(),
            Array.Empty<BondAngleResultsToShow>());
        BondDistances.Clear();
        BondAngles.Clear();
        SiteValences.Clear();
        SymmetryOperations.Clear();
        RigidGroups.Clear();
        ThermalBonds.Clear();
        // Without a cell, all collections stay empty.
        if (Results?.Cell == null) return;
        var thermal = Results.Cell.Thermal;
        if (thermal != null)
        {
            RigidGroups.AddRange(thermal.Groups
                .Where(g => g is not null)
                .Select(g => new RigidGroupResultsToShow(g)));
            ThermalBonds.AddRange(thermal.Bonds
                .Where(b => b is not null)
                .Select(b => new ThermalBondResultsToShow(b)));
        }
        var operations = Results.Cell.SymmetryOperations
            ?? new List<string>();
        if (Results.Cell.BondDistances is { Count: > 0 })
        {
            // Row is the index in Cell.BondDistances, the same index the alias groups and the
            // drawing use.
            BondDistances.AddRange(Results.Cell.BondDistances
                .Select((x, i) => new BondDistanceResultsToShow(x)
                {
                    Row = i,
                    SymmetryTip = SymmetryCodeDescription.Describe(
                        x.Symmetry, operations)
                }));
        }
        // Runs after the distances are added, so IsDrawn is set against the drawing's current
        // removed rows.
        RefreshDrawn();
        if (Results.Cell.BondAngles is { Count: > 0 })
        {
            BondAngles.AddRange(Results.Cell.BondAngles
                .Select(x => new BondAngleResultsToShow(x)));
        }
        for (int i = 0; i < operations.Count; i++)
        {
            // Numbered from 1, matching the n in symmetry codes as SymmetryCodeText describes
            // them. For example, the first operation prints as "1: ...".
            SymmetryOperations.Add($"{i + 1}: {operations[i]}");
        }
        var sites = Results.Cell.SiteValences
            ?? new List<ResultsSiteValence>();
        foreach (var site in sites)
        {
            // Null entries and the single-atom lines of mixed sites are left out, so a mixed site
            // shows only once.
            if (site is null || IsAtomOfMixedSite(site, sites)) continue;
            var finding = Finding(site);
            SiteValences.Add(new SiteValenceResultsToShow(
                site, finding?.Severity, finding?.Message,
                ThermalSite(site, thermal)));
        }
    }

    /// <summary>
    /// A thermal site matches when its mixed flag agrees and its labels are equal in the same
    /// order. The first match is used, and the result is null when there is no thermal analysis.
    /// </summary>
    private static ResultsThermalSite? ThermalSite(
        ResultsSiteValence site, ResultsThermalAnalysis? thermal)
        => thermal?.Sites.FirstOrDefault(s => s is not null
            && s.IsMixedSite == site.IsMixedSite
            && s.Labels.SequenceEqual(site.Labels));

    // A mixed site also lists each of its atoms singly; those per-atom lines are skipped.
    private static bool IsAtomOfMixedSite(
        ResultsSiteValence site, List<ResultsSiteValence> all)
        => !site.IsMixedSite
            && site.Labels.Count > 0
            && all.Any(other => other is not null && other.IsMixedSite
                && other.Labels.Contains(site.Labels[0]));

    // Findings are keyed by "<phase label>/<site labels joined by +>"; when several
    // share the key, the first error wins.
    private PlausibilityFinding? Finding(ResultsSiteValence site)
    {
        // Example: phase "P1" and labels ["Fe1", "Mn1"] give the key "P1/Fe1+Mn1". With no label
        // the key starts with "/".
        if (Analysis == null) return null;
        string id = (Results?.Label ?? string.Empty) + "/"
                  + string.Join("+", site.Labels);
        // OrderBy is stable, so among several errors the first one returned by ForSubject wins. A
        // non-error finding is used only when no error exists.
        return Analysis.ForSubject(id)
            .OrderBy(f => f.Severity == "error" ? 0 : 1)
            .FirstOrDefault();
    }

    protected override void ClearResults()
    {
        // Same reset as the start of ChangedResults, but nothing is rebuilt and the drawn flags
        // are not refreshed.
        SetBondSelection(Array.Empty<BondDistanceResultsToShow>(),
            Array.Empty<BondAngleResultsToShow>());
        BondDistances.Clear();
        BondAngles.Clear();
        SiteValences.Clear();
        SymmetryOperations.Clear();
        RigidGroups.Clear();
        ThermalBonds.Clear();
    }
}
