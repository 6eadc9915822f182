/*
 * Holds the structure-editing part of the diffraction simulator view model: it names and reports
 * rigid bodies, lists subgroups, orders mixed sites in supercells and moves the sample to another
 * temperature. InitializeStructure creates the three commands and subscribes to Model, so it must
 * run before any command is bound. A change of space group recomputes the subgroup list on a
 * worker thread, guarded by subgroupGeneration. Every model change resyncs the mixed-site list.
 * Each command funnels through ApplySymmetry, which either shows a notice or clears the geometry
 * selection and hands the new model to Edit.
 */
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Globalization;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using BaseLibrary.DependencyInjection;
using Brivirel.Models.Results;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Results.Structure;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.CIF;
using Pelrenia.Crystallography;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// <summary>
/// The structure is an editable surface: rebuild supercells, choose a subgroup and a mixed-site order,
/// prepare a sample at another temperature. Each change is applied to the live model as an edit.
/// </summary>
public sealed partial class DiffractionSimulatorViewModel : ToolViewModelBase, ICrystalSceneInteraction
{
    #region Rigid bodies

    /// <summary>
    /// Matches names case-insensitively and returns null when the model has no rigid bodies or none
    /// matches.
    /// </summary>
    private static StructureRigidBody? BodyNamed(StructureModel model, string name) =>
        (model.RigidBodies ?? Array.Empty<StructureRigidBody>())
        .FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Falls back to "?" when the geometry service gives no description for the body.
    /// </summary>
    private string FixedBySymmetrySymbol(StructureModel model, string name) =>
        geometry.DescribeRigidBody(model, name)?.SiteSymmetry ?? "?";

    /// <summary>
    /// Yields exactly three tips, one per axis, using fixedTip for locked axes. Any value of what
    /// other than "Rotation" is treated as a shift in Å.
    /// </summary>
    private static IEnumerable<string> FreeTips(string what, bool[] free, string fixedTip)
    {
        string[] axes = ["x", "y", "z"];
        string unit = what == "Rotation" ? "°" : " Å";
        for (int i = 0; i < 3; i++)
        {
            yield return free[i]
                ? what == "Rotation"
                    ? $"Rotation of the group about the {axes[i]} axis (Järvinen axes), in degrees. Default: 0{unit}."
                    : $"Shift of the group along the {axes[i]} axis (Järvinen axes), in Å. Default: 0{unit}."
                : fixedTip;
        }
    }

    /// <summary>
    /// Tolerance is 1e-9 relative to the first value, but never below 1e-9 absolute; for example,
    /// 1000 and 1000.0000005 differ by 5e-7 against a tolerance of 1e-6, so they count as equal.
    /// </summary>
    private static bool SameTerms(double[] a, double[] b) =>
        a.Length == b.Length
        && a.Zip(b).All(p => Math.Abs(p.First - p.Second) <= 1e-09 * Math.Max(1d, Math.Abs(p.First)));

    /// <summary>
    /// A name from the origin's element and the other members' elements with their counts, made unique
    /// against the model's rigid bodies with a numeric suffix.
    /// </summary>
    internal static string RigidBodyName(StructureModel model, AtomRef origin, IReadOnlyList<AtomRef> group)
    {
        // The origin's element always comes first; other elements follow in ordinal order, with
        // counts written only when above one, so origin Si with four O members gives "SiO4".
        StringBuilder name = new(ElementOf(model, origin));
        foreach (IGrouping<string, AtomRef> members in group
                     .Where(a => a != origin)
                     .GroupBy(a => ElementOf(model, a))
                     .OrderBy(g => g.Key, StringComparer.Ordinal))
        {
            name.Append(members.Key);
            if (members.Count() > 1)
            {
                name.Append(members.Count().ToString(CultureInfo.InvariantCulture));
            }
        }

        string baseName = name.ToString();
        // Uses the same case-insensitive comparison as BodyNamed, so names differing only in case
        // collide.
        HashSet<string> taken = new(
            (model.RigidBodies ?? Array.Empty<StructureRigidBody>()).Select(b => b.Name),
            StringComparer.OrdinalIgnoreCase);
        if (!taken.Contains(baseName))
        {
            return baseName;
        }

        // Suffixes start at 2: if "SiO4" and "SiO4_2" are both taken, the result is "SiO4_3". The
        // loop ends because the set of taken names is finite.
        for (int j = 2; ; j++)
        {
            if (!taken.Contains($"{baseName}_{j}"))
            {
                return $"{baseName}_{j}";
            }
        }
    }

    /// <summary>
    /// Expects six entries ordered a, b, c, α, β, γ and uses the lattice when no reference cell is
    /// given; invariant culture keeps the decimal point fixed.
    /// </summary>
    internal static string FormatReferenceCell(double[]? referenceCell, IReadOnlyList<double> lattice)
    {
        IReadOnlyList<double> cell = referenceCell ?? lattice;
        string source = referenceCell is null ? "phase cell as written" : "reference cell";
        return string.Create(
            CultureInfo.InvariantCulture,
            $"Reference geometry measured in the {source}: a = {cell[0]:0.0000} Å, b = {cell[1]:0.0000} Å, c = {cell[2]:0.0000} Å, " +
            $"α = {cell[3]:0.000}°, β = {cell[4]:0.000}°, γ = {cell[5]:0.000}°");
    }

    /// <summary>
    /// Writes one origin-distance line per member, then one angle line for each pair i&lt;j, then
    /// the three distortion indices; four members give 4 distance lines and 6 angle lines.
    /// </summary>
    internal static string FormatReadout(StructureRigidBodyReadout readout)
    {
        StringBuilder text = new();
        IReadOnlyList<string> labels = readout.MemberLabels;
        for (int i = 0; i < labels.Count; i++)
        {
            text.Append(
                CultureInfo.InvariantCulture,
                $"{readout.OriginLabel}-{labels[i]} (Å): {readout.Current.OriginDistances[i]:0.0000} (reference {readout.Reference.OriginDistances[i]:0.0000})\n");
        }

        for (int i = 0; i < labels.Count; i++)
        {
            for (int j = i + 1; j < labels.Count; j++)
            {
                text.Append(
                    CultureInfo.InvariantCulture,
                    $"{labels[i]}-{readout.OriginLabel}-{labels[j]}: {readout.Current.Angles[i, j]:0.0}° (reference {readout.Reference.Angles[i, j]:0.0}°)\n");
            }
        }

        text.Append("Distortion index Δ: ").Append(Index(readout.BrownShannonDelta, "0.000000"));
        text.Append("\nQuadratic elongation ⟨λ⟩: ").Append(Index(readout.QuadraticElongation, "0.0000"));
        text.Append("\nBond angle variance σ² (deg²): ").Append(Index(readout.BondAngleVariance, "0.00"));
        return text.ToString();

        // NaN or infinite indices are shown as text instead of a number.
        static string Index(double value, string format) =>
            double.IsFinite(value)
                ? value.ToString(format, CultureInfo.InvariantCulture)
                : "not defined for this polyhedron";
    }

    #endregion

    #region Subgroups

    /// <summary>Allowed subgroups for the current space-group setting.</summary>
    [Reactive]
    public partial IReadOnlyList<SimulatorSubgroup> Subgroups { get; private set; } =
        Array.Empty<SimulatorSubgroup>();

    [Reactive] public partial SimulatorSubgroup? SelectedSubgroup { get; set; }

    public ReactiveCommand<Unit, Unit> ApplySubgroupCommand { get; private set; } = null!;

    /// <summary>Test seam: the task of the latest subgroup computation.</summary>
    internal Task SubgroupsRun { get; private set; } = Task.CompletedTask;

    private void InitializeStructure()
    {
        // Editing is allowed only with a model loaded and no drag in progress; the subgroup
        // command also needs a selected row.
        IObservable<bool> canEdit = this.WhenAnyValue(x => x.Model, x => x.IsDragging, (m, d) => m is not null && !d);
        ApplySubgroupCommand = ReactiveCommand.Create(
            ApplySubgroup,
            canEdit.CombineLatest(this.WhenAnyValue(x => x.SelectedSubgroup), (ok, s) => ok && s is not null));
        ApplySupercellCommand = ReactiveCommand.Create(ApplySupercell, canEdit);
        ApplyTemperatureCommand = ReactiveCommand.Create(ApplyTemperature, canEdit);

        // DistinctUntilChanged restricts recomputation to real space-group changes, including a
        // switch to or from no model.
        disposables.Add(this.WhenAnyValue(x => x.Model)
            .Select(m => m?.SpaceGroupIndex)
            .DistinctUntilChanged()
            .Subscribe(_ => RefreshSubgroups(Model)));
        // Runs on every model change; RefreshMixedSites itself skips changes that leave
        // occupancies alone.
        disposables.Add(this.WhenAnyValue(x => x.Model).Subscribe(RefreshMixedSites));
        // Re-evaluates whether ordering is possible whenever the chosen site or any supercell
        // multiplier changes.
        disposables.Add(this.WhenAnyValue(
                x => x.SelectedMixedSite, x => x.SupercellA, x => x.SupercellB, x => x.SupercellC)
            .Subscribe(_ => UpdateOrderReason()));
    }

    /// <summary>
    /// The subgroup list depends on the model only through its space group. Each request wins over the
    /// earlier ones still computing; the loser's result is dropped, so a slow list can never
    /// overwrite a newer one.
    /// </summary>
    private void RefreshSubgroups(StructureModel? model)
    {
        // The generation is bumped before any await, so a run started earlier sees a mismatch and
        // discards its result.
        int mine = ++subgroupGeneration;
        // Clearing the list and selection at once disables ApplySubgroupCommand until the new list
        // arrives.
        Subgroups = Array.Empty<SimulatorSubgroup>();
        SelectedSubgroup = null;
        if (model is null || isClosed)
        {
            return;
        }

        SubgroupsRun = ComputeSubgroupsAsync(model, mine);
    }

    private async Task ComputeSubgroupsAsync(StructureModel model, int mine)
    {
        try
        {
            // The computation and row mapping run off the UI thread; only the assignment is
            // marshalled back.
            IReadOnlyList<SubgroupOption> options = await Task.Run(() => symmetry.Subgroups(model))
                .ConfigureAwait(false);
            SimulatorSubgroup[] rows = options.Select(Row).ToArray();
            await ui.RunOnUIThreadAsync(() =>
            {
                // The staleness and closed checks run on the UI thread, where subgroupGeneration
                // is changed.
                if (mine == subgroupGeneration && !isClosed)
                {
                    Subgroups = rows;
                }
            }).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // Failures are forwarded to the faults stream and the list stays empty.
            faults.OnNext(e);
        }
    }

    private static SimulatorSubgroup Row(SubgroupOption option)
    {
        // Looks up the target group by index to show its ITC number, giving rows like "{Symbol}
        // (No. N), index K".
        SpaceGroupInfo target = Symbols.SpaceGroups[option.SpaceGroupIndex];
        return new SimulatorSubgroup(
            option,
            $"{option.Symbol} (No. {target.ITCNumber}), index {option.IndexInGroup}");
    }

    #endregion

    #region Supercell and mixed-site order

    [Reactive] public partial int SupercellA { get; set; }
    [Reactive] public partial int SupercellB { get; set; }
    [Reactive] public partial int SupercellC { get; set; }

    /// <summary>Order a mixed-occupancy site at the chosen supercell, instead of only expanding it.</summary>
    [Reactive] public partial bool OrderMixedSite { get; set; }

    [Reactive] public partial IReadOnlyList<SimulatorMixedSite> MixedSites { get; private set; } =
        Array.Empty<SimulatorMixedSite>();

    [Reactive] public partial SimulatorMixedSite? SelectedMixedSite { get; set; }

    /// <summary>
    /// Why the chosen mixed site cannot be ordered at this supercell; null when it can.
    /// </summary>
    [Reactive] public partial string? OrderMixedSiteReason { get; private set; } = NoMixedSiteReason;

    /// <summary>True when the chosen mixed site can be ordered at this supercell.</summary>
    [Reactive]
    public partial bool CanOrderMixedSite { get; private set; }

    public ReactiveCommand<Unit, Unit> ApplySupercellCommand { get; private set; } = null!;

    /// <summary>
    /// Sync with the model: the sites holding two elements, keeping the chosen one where it is still
    /// there, and the reason it cannot be ordered.
    /// </summary>
    private void RefreshMixedSites(StructureModel? model)
    {
        // The key lists every site's label and occupants, with occupancies in round-trip format,
        // so any occupancy change alters it while a pure thermal edit does not.
        string? key = model is null
            ? null
            : string.Join(";", model.Sites.Select(s =>
                s.Label + ":" + string.Join(",", s.Occupants.Select(o => $"{o.Element}={o.Occupancy:R}"))));
        if (key == mixedSitesKey)
        {
            return; // a temperature edit does not change which sites are mixed
        }

        mixedSitesKey = key;
        // Keeps the previous choice by site index when that site is still mixed, otherwise takes
        // the first row, or null when there is none.
        int? kept = SelectedMixedSite?.Site;
        // Only sites with exactly two occupants are listed; Site stores the index into
        // model.Sites.
        SimulatorMixedSite[] rows = model is null
            ? Array.Empty<SimulatorMixedSite>()
            : model.Sites
                .Select((s, i) => (s, i))
                .Where(x => x.s.Occupants.Count == 2)
                .Select(x => new SimulatorMixedSite(x.i, x.s.Label))
                .ToArray();
        MixedSites = rows;
        SelectedMixedSite = rows.FirstOrDefault(s => s.Site == kept) ?? rows.FirstOrDefault();
        // Called directly because the subscription fires only on selection or supercell changes,
        // not when the model itself changes.
        UpdateOrderReason();
    }

    private void UpdateOrderReason()
    {
        string? reason = NoMixedSiteReason;
        // A site index beyond the model's site count falls back to the no-mixed-site reason.
        if (Model is { } model && SelectedMixedSite is { } site && site.Site < model.Sites.Count)
        {
            reason = symmetry.OrderMixedSiteRestriction(
                model, site.Site, SupercellA, SupercellB, SupercellC);
        }

        OrderMixedSiteReason = reason;
        CanOrderMixedSite = reason is null;
    }

    private void ApplySubgroup()
    {
        if (SelectedSubgroup is { } subgroup)
        {
            ApplySymmetry(model => symmetry.ToSubgroup(model, subgroup.Option));
        }
    }

    private void ApplySupercell()
    {
        // Multipliers are copied before the lambda, so the operation uses the values at the time
        // of the click.
        int a = SupercellA;
        int b = SupercellB;
        int c = SupercellC;
        if (!OrderMixedSite)
        {
            ApplySymmetry(model => symmetry.Supercell(model, a, b, c));
            return;
        }

        // Ordering needs a selected site and no restriction; otherwise the reason is shown and
        // nothing is applied.
        if (SelectedMixedSite is not { } site || OrderMixedSiteReason is not null)
        {
            StructureNotice = OrderMixedSiteReason ?? NoMixedSiteReason;
            return;
        }

        ApplySymmetry(model => symmetry.OrderMixedSite(model, site.Site, a, b, c));
    }

    #endregion

    #region Temperature

    [Reactive] public partial double ReferenceTemperature { get; set; }

    [Reactive] public partial double Temperature { get; set; }

    [Reactive] public partial double Expansion { get; set; }

    [Reactive] public partial double? DebyeTemperature { get; set; }

    [Reactive] public partial string? StructureNotice { get; private set; }

    public ReactiveCommand<Unit, Unit> ApplyTemperatureCommand { get; private set; } = null!;

    private void ApplyTemperature()
    {
        double s0 = ReferenceTemperature;
        double s = Temperature;
        // The change goes from the current reference temperature to the target, with Expansion
        // scaled by NegligibleArrow.
        ThermalChange change = new(s0, s, Expansion * NegligibleArrow, DebyeTemperature);
        if (ApplySymmetry(model => symmetry.AtTemperature(model, change)))
        {
            // Only the first successful change is remembered (293 → 100, then 100 → 50 still
            // stores 293), so a reset returns to the starting temperature. The reference then
            // moves to the target so the next change chains from it.
            resetReferenceTemperature ??= s0;
            ReferenceTemperature = s;
        }
    }

    /// <summary>
    /// Runs a structure operation on the live model and hands the result to the edit history.
    /// </summary>
    /// <returns>False when nothing was applied.</returns>
    private bool ApplySymmetry(Func<StructureModel, SymmetryEdit> operation)
    {
        // Returns false without calling the operation when no model is loaded or a drag is in
        // progress.
        if (Model is not { } model || IsDragging)
        {
            return false;
        }

        SymmetryEdit result;
        try
        {
            // Any exception from the operation becomes the generic failure notice and leaves the
            // model untouched.
            result = operation(model);
        }
        catch (Exception)
        {
            StructureNotice = StructureFailure;
            return false;
        }

        StructureNotice = result.Notice;
        // A non-null notice means the operation declined; the notice stays visible and no edit is
        // recorded.
        if (result.Notice is not null)
        {
            return false;
        }

        // The geometry selection is cleared before the new model goes to Edit.
        ClearGeometrySelection();
        Edit(result.Model);
        return true;
    }

    /// <summary>
    /// Clears the notice, restores the reference temperature saved by the first successful
    /// ApplyTemperature and forgets it.
    /// </summary>
    private void ResetStructurePanel()
    {
        StructureNotice = null;
        if (resetReferenceTemperature is { } s0)
        {
            ReferenceTemperature = s0;
        }

        resetReferenceTemperature = null;
    }

    #endregion

    #region Detached windows

    /// <summary>
    /// Get-only, so these window view models are assigned once during construction.
    /// </summary>
    public DetachToWindowViewModel StructureWindow { get; }
    public DetachToWindowViewModel PatternWindow { get; }
    public DetachToWindowViewModel ArgandWindow { get; }

    #endregion
}
