using Unit = ReactiveUI.Primitives.RxVoid;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Brivirel.Business.Crystals.Presets;
using Brivirel.ViewModels.Results.Structure;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.CIF;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator
{
    /// <summary>The simulator tool: build a structure on screen and redraw its pattern.</summary>
    public sealed partial class DiffractionSimulatorViewModel : ToolViewModelBase, ICrystalSceneInteraction
    {
        [Reactive] public partial IReadOnlyList<SimulatorWorkCell>? WorkCells { get; private set; }

        [Reactive] public partial SimulatorWorkCell? SelectedWorkCell { get; set; }

        [Reactive] public partial string? SourceNotice { get; private set; }

        [Reactive] public partial bool HasWorkChoice { get; private set; }

        /// <summary>
        /// <c>true</c> when the simulator has an active work host to load from; <c>false</c> otherwise.
        /// </summary>
        public bool HasActiveWork => activeWork != null;

        [Reactive] public partial string? ActiveWorkTip { get; private set; }

        [Reactive] public partial CrystalPreset? SelectedPreset { get; set; }

        /// <summary>The Geometry tools, in their fixed order.</summary>
        public static IReadOnlyList<SimulatorTool> GeometryTools { get; }

        /// <summary>The group targets, in their fixed order.</summary>
        public static IReadOnlyList<SimulatorGroupTarget> GroupTargets { get; }

        [Reactive] public partial SimulatorTool Tool { get; set; }

        [Reactive] public partial SimulatorGroupTarget GroupTarget { get; set; }

        [Reactive] public partial bool IsGroupTool { get; private set; }

        /// <summary>"U (Å²)" or "B (Å²)", the label of the U row.</summary>
        public string DisplacementName => UseB ? "B (Å²)" : "U (Å²)";

        /// <summary>Opens a CIF file (a crystal structure with atoms) in the simulator.</summary>
        public ReactiveCommand<Unit, Unit> OpenCifCommand { get; }

        /// <summary>
        /// Loads the structure of the active work — the first Cell block of its model — into the simulator.
        /// </summary>
        public ReactiveCommand<Unit, Unit> LoadFromActiveWorkCommand { get; }

        /// <summary>
        /// Sets one of the six lattice parameters — a, b, c, α, β, γ, in ångström and degrees —
        /// and redraws the pattern. The editor constrains the lattice to the space group; values out of
        /// range leave the structure unchanged.
        /// </summary>
        public void SetLatticeParameter(int index, double value)
        {
            // Returning null keeps the structure: an index outside 0..5, a non-finite or
            // non-positive value, an angle (index 3..5) of 180° or more, or the value already
            // shown. Only the edited parameter is replaced before the editor applies the
            // space-group constraint.
            TryEdit(model => (index < 0 || index > 5) || !double.IsFinite(value) || value <= 0
                    || (index >= 3 && value >= 180) || value == model.Lattice[index]
                ? null
                : model with { Lattice = editor.ConstrainLattice(model.SpaceGroupIndex, [.. model.Lattice.Select((v, i) => i == index ? value : v)]) });
        }

        /// <summary>
        /// Sets one coordinate (<paramref name="axis"/>: 0 = x, 1 = y, 2 = z) of the atom site of
        /// <paramref name="site"/> and redraws the pattern. An unchanged value leaves the structure unchanged.
        /// </summary>
        public void SetSiteCoordinate(int site, int axis, double value)
        {
            TryEdit(model =>
                {
                    if (!IsSite(model, site) || axis < 0 || axis > 2 || !double.IsFinite(value))
                        return null;

                    StructureSite position = model.Sites[site];
                    double[] coordinates = [position.X, position.Y, position.Z];
                    if (coordinates[axis] == value)
                        return null;

                    coordinates[axis] = value;
                    return editor.SetSiteCoordinates(model, site, coordinates);
                });
        }

        /// <summary>
        /// Sets the isotropic displacement of the site of <paramref name="site"/> from the U (Å²) or
        /// B (Å²) value of the U row, and redraws the pattern. A U outside [0, 1] leaves the structure
        /// unchanged.
        /// </summary>
        public void SetDisplacement(int site, double value)
        {
            TryEdit(model =>
                {
                    // The field holds B when UseB is set, so it is turned back into U before the
                    // range check; the range [0, 1] always applies to U.
                    double u = UseB ? value / BPerU : value;
                    // IsShown compares with a relative tolerance, so a U that only went round the
                    // B conversion and back does not count as a change.
                    return !IsSite(model, site) || !double.IsFinite(u) || u < 0 || u > 1 || IsShown(u, model.Sites[site].Uiso)
                        ? null
                        : editor.ScaleAdp(model, site, u);
                });
        }

        /// <summary>
        /// Sets the occupancy of an occupant, in [0, 1], and redraws the pattern.
        /// </summary>
        public void SetOccupancy(int site, int occupant, double value)
        {
            TryEdit(model =>
                {
                    if (!IsOccupant(model, site, occupant) || !double.IsFinite(value) || value < 0 || value > 1
                        || value == model.Sites[site].Occupants[occupant].Occupancy)
                        return null;

                    StructureSite location = model.Sites[site];
                    // A copy, so the model on screen is not changed in place; the new model is
                    // built with WithSite.
                    SiteOccupant[] changed = location.Occupants.ToArray();
                    changed[occupant] = changed[occupant] with { Occupancy = value };
                    return WithSite(model, site, location with { Occupants = changed });
                });
        }

        /// <summary>
        /// Sets the element of an occupant — any chemical symbol of <see cref="Elements"/> — and redraws
        /// the pattern. Only a different element takes effect; an element the site already holds leaves
        /// the structure unchanged.
        /// </summary>
        public void SetOccupantElement(int site, int occupant, string element)
        {
            TryEdit(model =>
                {
                    if (!IsOccupant(model, site, occupant) || string.IsNullOrWhiteSpace(element))
                        return null;

                    StructureSite location = model.Sites[site];
                    string chosen = element.Trim();
                    // A symbol another occupant of the site already holds is refused, so one site
                    // never lists the same element twice.
                    return chosen == location.Occupants[occupant].Element || !Elements.Contains(chosen)
                           || location.Occupants.Any(o => o.Element == chosen)
                        ? null
                        : WithSite(model, site, location with
                        {
                            Occupants = [.. location.Occupants
                                .Select((o, i) => i == occupant ? o with { Element = chosen } : o)],
                        });
                });
        }

        /// <summary>
        /// Adds an occupant — any chemical symbol of <see cref="Elements"/> the site does not hold yet —
        /// and redraws the pattern. The occupants already there are halved and the new one takes half of
        /// their total (one half on an empty site), so the total stays the same.
        /// </summary>
        public void AddOccupant(int site, string element)
        {
            TryEdit(model =>
                {
                    if (!IsSite(model, site) || string.IsNullOrWhiteSpace(element))
                        return null;

                    string chosen = element.Trim();
                    StructureSite location = model.Sites[site];
                    return !Elements.Contains(chosen) || location.Occupants.Any(o => o.Element == chosen)
                        ? null
                        : WithSite(model, site, location with
                        {
                            Occupants = [..location.Occupants
                                    .Select(o => o with { Occupancy = o.Occupancy * 0.5 }),
                                new SiteOccupant(chosen, location.Occupants.Sum(o => o.Occupancy) is var sum && sum > 0 ? sum * 0.5 : 0.5)],
                        });
                });
        }

        /// <summary>
        /// Removes an occupant and scales the occupancies of the ones left over so the total of the site
        /// stays the same; when they hold nothing, the removed occupancy is shared equally among them.
        /// A site keeps at least one occupant.
        /// </summary>
        public void RemoveOccupant(int site, int occupant)
        {
            TryEdit(model =>
                {
                    // Fewer than two occupants is refused, so a site always keeps at least one.
                    if (!IsOccupant(model, site, occupant) || model.Sites[site].Occupants.Count < 2)
                        return null;

                    StructureSite location = model.Sites[site];
                    double removed = location.Occupants[occupant].Occupancy;
                    var rest = location.Occupants.Where((_, i) => i != occupant).ToList();
                    double sum = rest.Sum(o => o.Occupancy);
                    // Example: 0.5, 0.3, 0.2 with the 0.2 removed gives sum 0.8; each one left is
                    // scaled by 1.0 / 0.8, giving 0.625 and 0.375. When the rest hold 0, each gets
                    // removed / count.
                    SiteOccupant[] scaled = sum > 0
                        ? [.. rest.Select(o => o with { Occupancy = o.Occupancy * (sum + removed) / sum })]
                        : [.. rest.Select(o => o with { Occupancy = removed / rest.Count })];
                    return WithSite(model, site, location with { Occupants = scaled });
                });
        }

        void InitializeEditing()
        {
            // Lengths (fields 0..2) range from 0.5 to 200, angles (3..5) from 10 to 170.
            LatticeFields = [.. Enumerable.Range(0, 6).Select(i =>
                new SimulatorLatticeFieldViewModel(i, LatticeNames[i], LatticeTips[i],
                    i < 3 ? 0.5 : 10, i < 3 ? 200 : 170, (index, value) => SetLatticeParameter(index, value)))];

            disposables.Add(this.WhenAnyValue(x => x.Model).Subscribe(ShowModel));

            // Skip(1) drops the value read at subscription; only a real switch of U/B relabels the
            // row and redraws the values converted.
            disposables.Add(this.WhenAnyValue(x => x.UseB).Skip(1)
                .Subscribe(_ =>
                {
                    this.RaisePropertyChanged(nameof(DisplacementName));
                    ShowModel(Model);
                }));

            // The combo selects the preset and loads it at once; while the application sets the
            // selection itself (sourceQuiet), the combo is not followed.
            disposables.Add(this.WhenAnyValue(x => x.SelectedPreset).Skip(1)
                .Where(p => p is not null && !sourceQuiet)
                .Subscribe(p => LastRun = LoadPresetAsync(p!)));

            // Which Cell block of the active work to read (SimulatorSources.CellBlocks): the combo
            // selects it and loads it at once, like the preset combo.
            disposables.Add(this.WhenAnyValue(x => x.SelectedWorkCell).Skip(1)
                .Where(c => c is not null && !sourceQuiet)
                .Subscribe(c => LastRun = LoadWorkCellAsync(WorkCells!, c!)));
        }

        /// <summary>
        /// Applies one edit of the structure: <paramref name="change"/> produces the next structure
        /// from the one on screen, or <c>null</c> to keep it. While a value is being dragged no change is
        /// made and the rows show the structure on screen again; a change that throws leaves the structure
        /// unchanged and shows an error.
        /// </summary>
        void TryEdit(Func<StructureModel, StructureModel?> change)
        {
            if (Model is not { } current)
                return;

            // Stays null while dragging, so the rows are shown from the structure on screen again
            // instead of applying the change.
            StructureModel? changed = null;
            if (!IsDragging)
                try
                {
                    changed = change(current);
                }
                catch (Exception)
                {
                    // The engine refused the value: the structure on screen stays, and says so.
                    ErrorText = "The edit could not be applied: the engine could not place this value in the structure. "
                                + "The structure stays as it was; enter another value.";
                }

            // A refused, unchanged or failed edit still redraws the rows, so a field the user
            // typed into goes back to the value of the structure.
            if (changed is null)
            {
                ShowModel(current);
                return;
            }

            Edit(changed);
        }

        static bool IsSite(StructureModel model, int site) => site >= 0 && site < model.Sites.Count;

        /// <summary>
        /// Tolerance 1e-12 times the larger of 1 and uiso: for uiso = 0.02 it is 1e-12, for uiso =
        /// 5 it is 5e-12.
        /// </summary>
        static bool IsShown(double u, double uiso) => Math.Abs(u - uiso) <= 1e-12 * Math.Max(1, uiso);

        static bool IsOccupant(StructureModel model, int site, int occupant)
            => IsSite(model, site) && occupant >= 0 && occupant < model.Sites[site].Occupants.Count;

        static StructureModel WithSite(StructureModel model, int index, StructureSite site)
            => model with { Sites = [.. model.Sites.Select((s, i) => i == index ? site : s)] };

        /// <summary>
        /// Shows a structure in the rows, with the lattice parameters and site coordinates its space
        /// group leaves free.
        /// </summary>
        void ShowModel(StructureModel? model)
        {
            if (model is null)
            {
                Sites.Clear();
                siteFreeCounts = [];
                return;
            }

            // The lattice freedom is cached per space group, so unchanged groups do not call the
            // editor again on every redraw.
            LatticeFreedom freedom = LatticeFreedomOf(model.SpaceGroupIndex);
            for (int i = 0; i < LatticeFields.Count; i++)
                LatticeFields[i].Show(model.Lattice[i], freedom.IsFree(i));

            // The site rows are rebuilt only when the structure changes shape; while a value is being
            // dragged the free counts read before are kept.
            bool rebuilt = Sites.Count != model.Sites.Count;
            if (rebuilt)
            {
                Sites.Clear();
                for (int s = 0; s < model.Sites.Count; s++)
                    Sites.Add(new SimulatorSiteViewModel(s, Elements, SetSiteCoordinate, SetDisplacement, AddOccupant));
                siteFreeCounts = new int[model.Sites.Count];
            }

            for (int s = 0; s < model.Sites.Count; s++)
            {
                StructureSite site = model.Sites[s];
                // While dragging, the free counts of existing rows are kept and the editor is not
                // asked again.
                if (rebuilt || !IsDragging)
                    siteFreeCounts[s] = editor.GetSiteFreedom(model, s).FreeCount;
                SimulatorSiteViewModel row = Sites[s];
                row.Show(site.Label, site.X, site.Y, site.Z, siteFreeCounts[s], UseB ? site.Uiso * BPerU : site.Uiso);
                ShowOccupants(row, site);
            }
        }

        /// <summary>
        /// Shows the occupants of a site in its row: one row per occupant, rebuilt only when their
        /// number changes.
        /// </summary>
        void ShowOccupants(SimulatorSiteViewModel row, StructureSite site)
        {
            // Occupant rows are reused while their number stays the same, so only their values are
            // refreshed.
            if (row.Occupants.Count != site.Occupants.Count)
            {
                row.Occupants.Clear();
                for (int o = 0; o < site.Occupants.Count; o++)
                    row.Occupants.Add(new SimulatorOccupantViewModel(row.Index, o, SetOccupantElement, SetOccupancy, RemoveOccupant));
            }

            for (int o = 0; o < site.Occupants.Count; o++)
                row.Occupants[o].Show(site.Occupants[o].Element, site.Occupants[o].Occupancy, site.Occupants.Count > 1, Elements);
        }

        LatticeFreedom LatticeFreedomOf(int spaceGroup) => latticeFreedom is ({ } group, var freedom) && group == spaceGroup
            ? freedom
            : (latticeFreedom = (spaceGroup, editor.GetLatticeFreedom(spaceGroup))).Value.Item2;

        /// <summary>Loads one preset of the catalog into the simulator.</summary>
        Task LoadPresetAsync(CrystalPreset preset) => LoadCellAsync(
            () => catalog.ReadCell(preset), preset.Name, "the preset " + preset.Name, onlyIfEmpty: false,
            new SourceChoice(preset, [], null));

        /// <summary>Loads one unit cell of the active work into the simulator — the one the combo selects.</summary>
        Task LoadWorkCellAsync(IReadOnlyList<SimulatorWorkCell> cells, SimulatorWorkCell cell)
            => LoadCellAsync(() => cell.CellText, "Active work, " + cell.Label, "the active work", onlyIfEmpty: false,
                new SourceChoice(null, cells, cell));

        /// <summary>Opens a CIF file with the dialog and loads it into the simulator.</summary>
        async Task OpenCifAsync()
        {
            if (dialog is null)
                return;

            // Only the first path chosen is used.
            string[]? paths = await dialog.OpenFile([Tuple.Create(new List<string> { "*.cif" }, "CIF")])
                .ConfigureAwait(false);
            if (paths is not { Length: > 0 } || string.IsNullOrWhiteSpace(paths[0]))
                return;

            string path = paths[0], name = Path.GetFileName(path);
            string text;
            try
            {
                text = await File.ReadAllTextAsync(path).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // The notice is set on the UI thread because the file read resumed without the UI
                // context.
                await ui.RunOnUIThreadAsync(() => SourceNotice = "The file " + name
                    + " could not be opened: it is in use or not accessible. Close the program that holds it, "
                    + "or copy it to another folder, and open it again.").ConfigureAwait(false);
                return;
            }

            await LoadCellAsync(() => SimulatorSources.CellFromCif(text), name, "the file " + name,
                onlyIfEmpty: false, SourceChoice.None).ConfigureAwait(false);
        }

        /// <summary>
        /// Loads the structure of the active work into the simulator. The simulator works on its own
        /// copy of the structure: it never edits the work.
        /// </summary>
        Task LoadFromActiveWorkAsync()
        {
            // Without an active work, a null text is passed in; zero blocks then leaves the notice
            // and loads nothing.
            var blocks = SimulatorSources.CellBlocks(activeWork?.ReadActiveInscription());
            if (blocks.Count == 0)
            {
                SourceNotice = "The active work has nothing to simulate: its model has no Cell block. "
                               + "Add a phase with a Cell to the model, or start from a preset or a CIF.";
                return Task.CompletedTask;
            }

            // With a single block the label has no "of N", as there is nothing to choose between.
            var cells = blocks.Select((block, index) => new SimulatorWorkCell(
                blocks.Count == 1 ? "Cell (line " + block.Line + ")" : "Cell " + (index + 1) + " of " + blocks.Count + " (line " + block.Line + ")",
                block.Text)).ToArray();
            // The first Cell block is loaded by default; the combo can then pick another.
            return LastRun = LoadWorkCellAsync(cells, cells[0]);
        }

        /// <summary>
        /// Reads a cell text into the engine on the crystallography thread and shows the structure read.
        /// With <paramref name="onlyIfEmpty"/>, a structure already on screen is kept. A text the engine
        /// cannot read leaves the structure on screen and a notice that says why.
        /// </summary>
        async Task LoadCellAsync(Func<string?> readText, string sourceName, string from, bool onlyIfEmpty,
            SourceChoice choice)
        {
            try
            {
                // The load goes ahead only when the gate reports it ran (true); a run refused
                // because the tool is closed returns quietly. A null from readText yields a null
                // read, which the UI step turns into the fallback notice.
                if (await engineGate.RunAsync(() => !isClosed, () => readText() is { } text ? editor.FromCellText(text) : (StructureRead?)null)
                        .ConfigureAwait(false) is not (true, var read))
                    return;

                await ui.RunOnUIThreadAsync(() =>
                {
                    // Checked again on the UI thread: the tool may have closed, or a structure may
                    // have appeared, while the engine was reading.
                    if (isClosed || onlyIfEmpty && Model is not null)
                        return;

                    if (read?.Model is not { } loaded)
                    {
                        // The engine's first diagnostic is the reason; without one, the fallback phrase stands.
                        string reason = read?.Diagnostics is { Count: > 0 } diagnostics
                            ? diagnostics[0].Message.Trim().TrimEnd('.')
                            : "it has no crystal structure with atoms";
                        SourceNotice = "The structure could not be read from " + from + ": " + reason + ". "
                                       + "The structure on screen stays; choose another source.";
                        return;
                    }

                    SourceNotice = null;
                    // The source is shown before Load, so the selection matches the structure once
                    // it appears.
                    ShowChoice(choice);
                    Load(loaded, sourceName);
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Faults go to the fault stream rather than out of the task, since LastRun may be
                // stored without being awaited.
                faults.OnNext(ex);
            }
        }

        /// <summary>
        /// Shows the source of the structure on screen — the preset, the cells of an active work, none —
        /// without loading anything: the application's own selection.
        /// </summary>
        void ShowChoice(SourceChoice choice)
        {
            // sourceQuiet must be set before the four assignments: setting SelectedPreset or
            // SelectedWorkCell raises the combo subscriptions, which would otherwise start a
            // second load from inside this one.
            sourceQuiet = true;
            try
            {
                SelectedPreset = choice.Preset;
                WorkCells = choice.WorkCells;
                SelectedWorkCell = choice.WorkCell;
                HasWorkChoice = choice.WorkCells.Count > 1;
            }
            finally
            {
                // Cleared in finally so a throwing setter cannot leave the combos ignored for
                // good.
                sourceQuiet = false;
            }
        }
    }
}
