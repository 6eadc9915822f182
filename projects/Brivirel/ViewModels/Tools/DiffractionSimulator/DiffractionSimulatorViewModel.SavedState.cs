using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Threading;
using LiveChartsCore;
using Brivirel.Business.Crystals.Presets;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Results.Structure;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using static Pelrenia.Basic.RadiationList;
using Pelrenia.CIF;
using Viewer3D;
using Pelrenia.SearchMatch;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// <summary>A live powder-pattern simulator over one crystal.</summary>
public sealed partial class DiffractionSimulatorViewModel : ToolViewModelBase, ICrystalSceneInteraction
{
    // --------------------------------------- the restorable state -----------

    /// <summary>The radiation, the two-theta range, the pattern options and the crystal as
    /// it stands now: the model apart from the structure the session opened on, the source
    /// card, the difference overlay and the instrument settings. The chart is never
    /// captured.</summary>
    public DiffractionSimulatorState ToState() => new()
    {
        Version = 2,
        StartModel = StartModel is null ? null : DiffractionSimulatorModelState.From(StartModel),
        Model = Model is null ? null : DiffractionSimulatorModelState.From(Model),
        SourceName = SourceName,
        Anode = Anode,
        Lambda1 = Lambda1,
        KAlpha2 = KAlpha2,
        TwoThetaMin = TwoThetaMin,
        TwoThetaMax = TwoThetaMax,
        ShowDifference = ShowDifference,
        Microstructure = new DiffractionSimulatorMicrostructureState
        {
            UseCrystalliteSize = UseCrystalliteSize,
            CrystalliteSize = CrystalliteSize,
            SizeEta = SizeEta,
            UseMicrostrain = UseMicrostrain,
            Microstrain = Microstrain,
            StrainEta = StrainEta,
            UsePreferredOrientation = UsePreferredOrientation,
            OrientationUvw = [OrientationU, OrientationV, OrientationW],
            OrientationRatio = OrientationRatio,
            UseFaults = UseFaults,
            FaultAlpha = FaultAlpha,
            FaultBeta = FaultBeta,
        },
        UseCountingNoise = UseCountingNoise,
        MaximumCounts = MaximumCounts,
        NoiseSeed = NoiseSeed,
        ReferenceTemperature = ReferenceTemperature,
        Temperature = Temperature,
        Expansion = Expansion,
        DebyeTemperature = DebyeTemperature,
    };

    /// <summary>Restores what <see cref="ToState"/> captured and shows its structure. Values
    /// that are missing or out of range fall back to the defaults. Returns false when the
    /// state holds no structure; the starting model falls back to the restored one.</summary>
    internal bool ApplyState(DiffractionSimulatorState state)
    {
        StructureModel? model = state.Model?.ToModel();
        if (model is null) { return false; }

        // Quiet stays true while many properties are set in a row, and finally clears it even when
        // a setter throws.
        quiet = true;
        try
        {
            if (state.Anode is { } anode && Anodes.Contains(anode)) { Anode = anode; }
            // This uses the Anode that was possibly restored just above, so the fallback
            // wavelength matches the restored anode. Moving these two lines would break that.
            Lambda1 = state.Lambda1 is > 0 and var wavelength
                ? wavelength
                : SimulationRadiation.FromAnode(Anode, KAlpha2).Lambda1;
            KAlpha2 = state.KAlpha2 ?? true;
            // Both ends are taken together or not at all. For example, 5 and 90 are accepted,
            // while 90 and 5, or 10 and 180, keep the current range.
            if (state.TwoThetaMin is { } min && state.TwoThetaMax is { } max
                && min >= 0 && max > min && max < 180) { (TwoThetaMin, TwoThetaMax) = (min, max); }
            ShowDifference = state.ShowDifference ?? true;
            ApplyMicrostructureState(state.Microstructure);
            UseCountingNoise = state.UseCountingNoise ?? false;
            // Positive turns zero, negatives, NaN and infinities into the default.
            MaximumCounts = Positive(state.MaximumCounts) ?? DefaultMaximumCounts;
            NoiseSeed = state.NoiseSeed ?? 1;
            ReferenceTemperature = Positive(state.ReferenceTemperature) ?? DefaultTemperature;
            Temperature = Positive(state.Temperature) ?? DefaultTemperature;
            // Expansion may be zero or negative; only a non-finite value falls back to 10.
            Expansion = state.Expansion is { } alpha && double.IsFinite(alpha) ? alpha : 10.0;
            // No fallback here: a missing or invalid Debye temperature stays null.
            DebyeTemperature = Positive(state.DebyeTemperature);
        }
        finally { quiet = false; }

        // The starting model is restored after the quiet block. When the state has none, Reset
        // returns to the restored structure itself.
        StartModel = state.StartModel?.ToModel() ?? model;
        SourceName = state.SourceName;
        ShowChoice(new SourceChoice(
            Presets.FirstOrDefault(p => p.Name == state.SourceName), Array.Empty<SimulatorWorkCell>(), null));
        Edit(model);
        return true;
    }

    private void ApplyMicrostructureState(DiffractionSimulatorMicrostructureState? m)
    {
        UseCrystalliteSize = m?.UseCrystalliteSize ?? false;
        CrystalliteSize = Positive(m?.CrystalliteSize) ?? DefaultCrystalliteSize;
        SizeEta = Fraction(m?.SizeEta) ?? 0.5;
        UseMicrostrain = m?.UseMicrostrain ?? false;
        Microstrain = Positive(m?.Microstrain) ?? DefaultMicrostrain;
        StrainEta = Fraction(m?.StrainEta) ?? 0.5;
        UsePreferredOrientation = m?.UsePreferredOrientation ?? false;
        // An all-zero direction is no direction, so it falls back to 0 0 1 like a missing or
        // wrongly sized array.
        if (m?.OrientationUvw is { Length: 3 } uvw && (uvw[0] != 0 || uvw[1] != 0 || uvw[2] != 0))
        { (OrientationU, OrientationV, OrientationW) = (uvw[0], uvw[1], uvw[2]); }
        else { (OrientationU, OrientationV, OrientationW) = (0, 0, 1); }
        OrientationRatio = Positive(m?.OrientationRatio) ?? 1.0;
        UseFaults = m?.UseFaults ?? false;
        FaultAlpha = Fraction(m?.FaultAlpha) ?? DefaultFaultProbability;
        FaultBeta = Fraction(m?.FaultBeta) ?? 0;
    }

    /// <summary>Finite and strictly positive, anything else is no value at all.</summary>
    private static double? Positive(double? value) =>
        value is > 0 and var v && double.IsFinite(v) ? v : null;

    /// <summary>A fraction in [0, 1]; anything outside is no value at all.</summary>
    private static double? Fraction(double? value) =>
        value is >= 0 and <= 1 and var v ? v : null;

    // ------------------------------------------------------ computation ---

    /// <summary>The crystal the window opens on: the default preset, if the catalog holds it.</summary>
    private Task LoadDefaultAsync()
    {
        // A catalog without the default preset opens on nothing.
        CrystalPreset? preset = catalog.All.FirstOrDefault(p => p.Key == DefaultPresetKey);
        if (preset is null) { return Task.CompletedTask; }
        return LoadCellAsync(() => catalog.ReadCell(preset), preset.Name,
            $"the preset {preset.Name}", true, new SourceChoice(
                Presets.Contains(preset) ? preset : null, Array.Empty<SimulatorWorkCell>(), null));
    }

    /// <summary>The session's structure exactly as it opened. Whatever has been done since
    /// is undone with it.</summary>
    private void Reset()
    {
        // Without a starting model there is nothing to return to, and no state is cleared.
        if (StartModel is not { } start) { return; }
        CancelDrag();
        ClearGeometrySelection();
        ClearRigidBodyState();
        ResetStructurePanel();
        Edit(start);
    }

    /// <summary>Closes the current gesture: a run it started no longer counts as current.</summary>
    private void EndDragSession()
    {
        // Bumping the session makes every later StartRequest from this gesture's runs fail. Runs
        // already started are left to become stale through the generation.
        using (requestLock.EnterScope()) { dragSession++; }
        IsDragging = false;
        atomDrag = null;
        geometryDrag = null;
    }

    /// <summary>A settled change: the pattern one more time, at the real step, immediately.</summary>
    private void RequestFull()
    {
        if (Model is { } model && !isClosed) { LastRun = RunAsync(BuildRequest(model, full: true), null); }
    }

    /// <summary>The request for one run: the model, the radiation, the two-theta range and the
    /// step, the full step for a settled run and the drag step otherwise.</summary>
    private SimulationRequest BuildRequest(StructureModel model, bool full) =>
        new(model, Radiation, TwoThetaMin, TwoThetaMax, full ? FullStep : DragStep,
            full, Microstructure, Noise);

    /// <summary>Claims the generation and its cancellation source atomically. A drag run gives up if
    /// the gesture that made it has already ended; the settled run joins no one.</summary>
    private bool StartRequest(int? session, out int mine, out CancellationTokenSource? source)
    {
        using (requestLock.EnterScope())
        {
            // A drag run carries the session of the gesture that made it; once that gesture has
            // ended, the session has moved on and the run starts nothing. A settled run passes
            // null, so only closing the window stops it.
            if (isClosed || session is { } s && s != dragSession)
            {
                mine = 0;
                source = null;
                return false;
            }
            // The new generation and the cancellation of the previous run happen under the same
            // lock. A run can then never be cancelled after it became current, and IsCurrent sees
            // exactly one winner.
            mine = ++generation;
            source = new CancellationTokenSource();
            running?.Cancel();
            running = source;
            return true;
        }
    }

    private bool IsCurrent(int mine) { using (requestLock.EnterScope()) { return mine == generation && !isClosed; } }

    /// <summary>Runs one request off the UI thread. A newer run makes this one stale, and a stale
    /// run neither draws its pattern nor changes the busy flag.</summary>
    private async Task RunAsync(SimulationRequest request, int? session)
    {
        if (!StartRequest(session, out int mine, out CancellationTokenSource? source)) { return; }
        // A run is full exactly when it belongs to no drag session, as RequestFull passes null.
        bool full = session is null;

        try
        {
            // The busy flag is touched only by the current run. A stale run that finishes late
            // cannot clear the flag of the run that replaced it.
            await ui.RunOnUIThreadAsync(() => { if (IsCurrent(mine)) { IsBusy = true; } }).ConfigureAwait(false);
            CancellationToken token = source!.Token;
            (bool computed, SimulatedPattern? pattern) = await engineGate.RunAsync(
                () => IsCurrent(mine),
                () => simulator.Value.Simulate(request, token)).ConfigureAwait(false);

            // False from the gate means the run had gone stale before the engine was entered.
            // Nothing is drawn and the finally block still leaves the busy flag alone.
            if (!computed || pattern is null) { return; }
            await ui.RunOnUIThreadAsync(() => { if (IsCurrent(mine)) { Apply(pattern, request, full); } })
                .ConfigureAwait(false);
        }
        catch (Exception ex) { faults.OnNext(ex); }
        finally { await ui.RunOnUIThreadAsync(() => { if (IsCurrent(mine)) { IsBusy = false; } }).ConfigureAwait(false); }
    }

    private void Apply(SimulatedPattern pattern, SimulationRequest request, bool full)
    {
        // On an engine error, or an empty pattern, the previous Pattern, Ghost and lastFull all
        // stay as they were. Only the message changes.
        if (pattern.Errors.Count > 0 || pattern.TwoTheta.Length == 0)
        {
            string message = pattern.Errors.Count > 0 ? pattern.Errors[0].Trim() : "the engine returned no points";
            ErrorText = $"The pattern could not be computed for this structure: {message}. "
                        + "The last pattern stays on screen; change the value back or reset the structure.";
            return;
        }
        ErrorText = null;
        (double min, double max) range = (request.TwoThetaMin, request.TwoThetaMax);
        // A ghost only exists when the last full pattern was computed over the same two-theta
        // range. After a range change the first pattern is shown with no comparison.
        SimulatedPattern? lastAtThisRange = lastFull is not null
                                            && lastFullRange == range
            ? lastFull : null;
        // The comparison is read before lastFull is overwritten. A full run is therefore compared
        // with the previous full pattern, never with itself.
        SimulatedPattern? before = lastAtThisRange;
        // Only a full pattern becomes the comparison for later runs, and only at the same range.
        if (full) { lastFull = pattern; lastFullRange = range; }
        Ghost = before;
        Pattern = pattern;
        UpdateComparison();
        if (full)
        {
            FollowPickedReflection(pattern);
            FollowFullPatternInAcquisition(pattern);
        }
        RequestCause(request.Model);
    }

    private void UpdateComparison()
    {
        // Without a pattern, every derived view is cleared and the chart is emptied.
        if (Pattern is not { } after) { Difference = null; Highlights = Array.Empty<ReflectionChange>(); HasNoChangeYet = false; Chart.Show(null, null, null); return; }
        Difference = ShowDifference ? PatternComparison.Difference(after, Ghost) : null;
        // At most five changed reflections are highlighted. A pattern with no reflections gets
        // none.
        Highlights = after.Reflections.Count > 0 ? PatternComparison.Highlights(after, Ghost, 5) : Array.Empty<ReflectionChange>();
        // No ghost means there is nothing yet to compare against.
        HasNoChangeYet = Ghost is null;
        Chart.Show(after, Ghost, Difference);
    }

    /// <summary>The highlighted rows as a table: a header and a tab between every field, so
    /// the table pastes into a spreadsheet in the order of the rows.</summary>
    internal static string HighlightsTable(IReadOnlyList<ReflectionChange> rows)
    {
        // Fields are separated by tabs and rows by newlines, which a spreadsheet splits into
        // cells.
        var table = new System.Text.StringBuilder("hkl\t2θ (°)\tBefore (a.u.)\tNow (a.u.)\tChange (a.u.)");
        foreach (ReflectionChange row in rows)
        {
            // The invariant culture keeps the decimal point a dot under any locale. The change
            // always shows its sign: for example, +1.5, -0.3, or 0.0.
            table.Append('\n').Append(System.FormattableString.Invariant(
                $"{row.H} {row.K} {row.L}\t{row.TwoTheta:0.000}\t{row.Before:0.0}\t{row.After:0.0}\t{row.Delta:+0.0;-0.0;0.0}"));
        }
        return table.ToString();
    }

    private Task CopyHighlightsAsync() => clipboard is null ? Task.CompletedTask : clipboard.CopyToClipBoard(HighlightsTable(Highlights));

    private void RefreshScene(StructureModel model)
    {
        CrystalStructure scene = SceneStructure(model);
        shownStructure = scene;
        var candidates = new Lazy<IReadOnlyList<CrystalBond>>(
            () => SimulatorStructureAdapter.BondCandidates(model, editor, scene));

        Structure.SetStructure(scene, null, null, null, () => candidates.Value, null);
        UpdateGeometryReadouts(model);
        UpdateRigidBodyPanel(model);
    }

    internal CrystalStructure? ShownStructure => shownStructure;

    public static IReadOnlyList<string> Elements { get; }

    public SimulatorChartViewModel Chart { get; }

    public IReadOnlyList<SimulatorLatticeFieldViewModel> LatticeFields { get; private set; } = Array.Empty<SimulatorLatticeFieldViewModel>();

    public ObservableCollection<SimulatorSiteViewModel> Sites { get; }

    [Reactive]
    public partial bool UseB { get; set; }

    public IReadOnlyList<CrystalPreset> Presets { get; }

    bool ICrystalSceneInteraction.TryHandleClick(CrystalItemInfo item) => HandleGeometryClick(item);
    bool ICrystalSceneInteraction.CanDrag(CrystalItemInfo item) => Tool == SimulatorTool.MoveAtom
        ? DraggedAtom(item) is not null
        : CanDragGeometry(item);
    void ICrystalSceneInteraction.Drag(CrystalItemInfo item, System.Numerics.Vector3 origin, System.Numerics.Vector3 direction, CrystalDragPhase phase)
    {
        // At Start the work mode decides where the gesture goes. From then on, Move, End and
        // Cancel follow whichever drag actually began, even if the mode changes mid-gesture.
        if (phase == CrystalDragPhase.Start ? Tool != SimulatorTool.MoveAtom : geometryDrag is not null)
        {
            DragGeometry(item, origin, direction, phase);
            return;
        }
        DragAtom(item, origin, direction, phase);
    }

    /// <summary>Moves one free atom from one ray through the viewport. The anchor is the
    /// placement where motion began and the plane is the viewing plane through that point.
    /// Every move goes through the editor, starting from the model the drag began on.</summary>
    internal void DragAtom(CrystalItemInfo item, System.Numerics.Vector3 origin, System.Numerics.Vector3 direction, CrystalDragPhase phase)
    {
        switch (phase)
        {
            case CrystalDragPhase.Start:
                CancelDrag();
                StartAtomDrag(item, origin, direction);
                break;
            case CrystalDragPhase.Move when atomDrag is not null:
                MoveAtom(origin, direction);
                break;
            case CrystalDragPhase.End when atomDrag is not null:
                MoveAtom(origin, direction);
                EndDrag();
                break;
            case CrystalDragPhase.Cancel:
                CancelDrag();
                break;
        }
    }

    private CrystalAtom? DraggedAtom(CrystalItemInfo item)
    {
        if (isClosed || Model is not { } model || shownStructure is not { } scene
            || item.Kind != CrystalItemKind.Atom
            || (uint)item.AtomIndex >= (uint)scene.Atoms.Count) { return null; }
        CrystalAtom atom = scene.Atoms[item.AtomIndex];
        if (atom.IsVoid || (uint)atom.SiteIndex >= (uint)model.Sites.Count) { return null; }
        SiteFreedom freedom = editor.GetSiteFreedom(model, atom.SiteIndex);
        return freedom.FreeCount > 0 && (uint)atom.SourceIndex < (uint)freedom.Images.Count
            ? atom
            : null;
    }

    private void StartAtomDrag(CrystalItemInfo item, System.Numerics.Vector3 origin, System.Numerics.Vector3 direction)
    {
        if (DraggedAtom(item) is not { } atom || shownStructure is not { } scene || direction.LengthSquared() == 0) { return; }
        CrystalCell cell = scene.Cell;
        LatticeShift offset = item.Offset;
        var anchor = cell.ToCartesian(atom.X + offset.A, atom.Y + offset.B, atom.Z + offset.C);
        var normal = System.Numerics.Vector3.Normalize(direction);
        // A ray parallel to the plane, or one the plane lies behind, gives no grab point, and the
        // drag never begins.
        if (PlaneHit(origin, direction, anchor, normal) is not { } grab) { return; }
        BeginDrag();
        // BeginDrag may decline, so IsDragging is checked before any drag state is kept.
        if (!IsDragging) { return; }
        atomDrag = new AtomDrag(atom.SiteIndex, atom.SourceIndex, offset, cell, normal, anchor, grab);
        RefreshScene(Model!);
    }

    private void MoveAtom(System.Numerics.Vector3 origin, System.Numerics.Vector3 direction)
    {
        if (atomDrag is not { } drag || dragStart is not { } start
            || PlaneHit(origin, direction, drag.Anchor, drag.Normal) is not { } hit)
        {
            return;
        }
        // Each move starts again from the model the drag began on, with the full offset from the
        // grab point. Errors therefore do not pile up over many small moves.
        DragTo(MoveByCartesian(start, drag.Site, drag.Image, drag.Cell, hit - drag.Grab));
    }

    /// <summary>Moves one referenced fractional site by one viewport translation. The translation is
    /// converted back to the dragged site's fractional coordinates before the editor moves it.</summary>
internal StructureModel MoveByCartesian(StructureModel model, int site, int image, CrystalCell cell, System.Numerics.Vector3 delta)
    {
        var (a, b, c) = cell.ToFractional(delta.X, delta.Y, delta.Z);
        return editor.MoveSite(model, site, image, [a, b, c]);
    }

    /// <summary>Where a viewport ray meets the plane through a point with this normal. A ray the
    /// plane lies behind is no answer, and neither is a plane seen edge on.</summary>
    private static System.Numerics.Vector3? PlaneHit(System.Numerics.Vector3 origin, System.Numerics.Vector3 direction,
        System.Numerics.Vector3 point, System.Numerics.Vector3 normal)
    {
        float toward = System.Numerics.Vector3.Dot(direction, normal);
        // Below this the ray runs along the plane and the distance would blow up.
        if (MathF.Abs(toward) < 1e-9f) { return null; }
        float distance = System.Numerics.Vector3.Dot(point - origin, normal) / toward;
        // A negative distance puts the hit behind the ray's origin.
        return distance >= 0 && float.IsFinite(distance) ? origin + distance * direction : null;
    }

    /// <summary>The viewport's picture of the model: the adapter's structure, with the drag
    /// guide, the geometry marks and the cause arrows as its annotations.</summary>
    private CrystalStructure SceneStructure(StructureModel model)
    {
        CrystalStructure scene = SimulatorStructureAdapter.ToCrystalStructure(model, editor, geometry.Bonds(model));
        IReadOnlyList<SceneItem> guide = atomDrag is { Site: var matched } drag && (uint)matched < (uint)model.Sites.Count
            ? Guide(model, drag, scene.Cell)
            : Array.Empty<SceneItem>();

        // When there is nothing to annotate, the adapter's structure is returned as it is.
        IReadOnlyList<SceneItem> marks = GeometryMarks(model, scene.Cell);
        IReadOnlyList<MeshItem> arrows = CauseArrows(model, scene);
        if (guide.Count + marks.Count + arrows.Count > 0)
        {
            // The guide first, then the marks, then the arrows.
            scene = scene with
            {
                Annotations = [..guide, ..marks, ..arrows],
            };
        }
        return scene;
    }

    /// <summary>The guide around a dragged atom: a line along its one free direction, or a square
    /// in its free plane, found by probing a small move along each lattice axis. Nothing is drawn
    /// for a site with another number of free parameters or an image it does not have.</summary>
    internal IReadOnlyList<SceneItem> Guide(StructureModel model, AtomDrag drag, CrystalCell cell)
    {
        SiteFreedom freedom = editor.GetSiteFreedom(model, drag.Site);
        // Only one or two free parameters give a line or a square; zero or three draw nothing.
        if (freedom.FreeCount is not (1 or 2) || (uint)drag.Image >= (uint)freedom.Images.Count) { return []; }
        SiteImage image = freedom.Images[drag.Image];
        // One probe per lattice direction: three round trips through the converter, whatever
        // the site's freedom.
        var moves = new List<System.Numerics.Vector3>(3);
        for (int axis = 0; axis < 3; axis++)
        {
            var probe = axis switch { 0 => new[] { GuideProbe, 0, 0 }, 1 => new[] { 0, GuideProbe, 0 }, _ => new[] { 0, 0, GuideProbe } };
            StructureModel moved = editor.MoveSite(model, drag.Site, drag.Image, probe);
            SiteImage centre = editor.GetSiteFreedom(moved, drag.Site).Images[drag.Image];
            // Wrap measures the probe's response the short way. For example, a coordinate that
            // moved from 0.99 to 0.01 counts as +0.02, not -0.98.
            moves.Add(cell.ToCartesian(Wrap(centre.X - image.X), Wrap(centre.Y - image.Y), Wrap(centre.Z - image.Z)));
        }
        // The probe the site answers most strongly becomes the first guide axis. When no probe
        // moved the site, there is no guide.
        var x = moves.MaxBy(v => v.LengthSquared());
        if (x.LengthSquared() == 0) { return []; }
        x = System.Numerics.Vector3.Normalize(x);
        // The half-length scales with the longest cell edge, so the guide keeps its proportion
        // across cell sizes.
        float halfLength = (float)(GuideHalfLength * System.Math.Max(cell.AVector.Length(), System.Math.Max(cell.BVector.Length(), cell.CVector.Length())));
        var centreCartesian = cell.ToCartesian(image.X + drag.Offset.A, image.Y + drag.Offset.B, image.Z + drag.Offset.C);
        if (freedom.FreeCount == 1)
        {
            return [GuideLine(0, centreCartesian - halfLength * x, centreCartesian + halfLength * x)];
        }
        // Removing each probe's part along x leaves the strongest direction across it; this is one
        // Gram–Schmidt step. A zero result means the free plane collapsed to a line.
        var yComponent = moves
            .Select(v => v - System.Numerics.Vector3.Dot(v, x) * x)
            .MaxBy(v => v.LengthSquared());
        if (yComponent.LengthSquared() == 0) { return []; }
        yComponent = System.Numerics.Vector3.Normalize(yComponent);
        var corners = new[]
        {
            centreCartesian + halfLength * (x + yComponent),
            centreCartesian + halfLength * (x - yComponent),
            centreCartesian - halfLength * (x + yComponent),
            centreCartesian - halfLength * (x - yComponent)
        };
        var lines = new List<SceneItem>();
        // The corners are in order around the square, and i + 1 modulo 4 closes the last edge back
        // to the first corner.
        lines.AddRange(Enumerable.Range(0, 4).Select(i => GuideLine(i, corners[i], corners[(i + 1) % 4])));
        return lines;
    }

    /// <summary>One guide line: dashed, unpickable, with an id counted down from the guide's base.</summary>
    private static LineItem GuideLine(int index, System.Numerics.Vector3 start, System.Numerics.Vector3 end) => new()
    {
        Id = GuideIdBase - index,
        Pickable = false,
        Start = start,
        End = end,
        Color = GuideColor,
        Width = 2f,
        Dash = 6f,
    };

    /// <summary>Wraps a fractional coordinate difference to the shortest lattice vector, so
    /// a motion that crossed the periodic boundary is measured the short way round.</summary>
    private static double Wrap(double d) => d - Math.Round(d);
}
