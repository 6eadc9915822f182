using System.Globalization;
using System.Numerics;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using Viewer3D;
using Viewer3D.Crystal;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Models.Results;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.DiffractogramProcessing;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Results;
using Pelrenia.Results.Text;

namespace Brivirel.ViewModels.Results.Structure;

public partial class CrystalStructureViewModel : ViewModelPageBase, IBondDrawingTarget
{
    /// <summary>Whether this item is the edit's to move by dragging.</summary>
    public bool CanDragItem(int itemId)
    {
        return Interaction is { } a && crystalScene?.Lookup(itemId) is { } b && a.CanDrag(b);
    }

    /// <summary>
    /// One drag phase, remembering where it began so that leaving the item's own geometry
    /// mid-drag does not cancel it.
    /// </summary>
    public void DragItem(int itemId, Ray worldRay, CrystalDragPhase phase)
    {
        if (phase == CrystalDragPhase.Start)
            draggedItem = crystalScene?.Lookup(itemId);
        // The item captured at Begin takes priority, so a ray that leaves the item's geometry
        // during Move or End still drags the same item. Lookup is only the fallback when no Begin
        // was seen.
        var info = draggedItem ?? crystalScene?.Lookup(itemId);
        // Cleared before the Drag call, but info already holds the item, so End and Cancel still
        // reach the interaction with it.
        if (phase is CrystalDragPhase.End or CrystalDragPhase.Cancel)
            draggedItem = null;
        if (Interaction is { } a && info is not null)
            a.Drag(info, worldRay.Origin, worldRay.Direction, phase);
    }

    [Reactive]
    public partial string MeasurementText { get; private set; } = string.Empty;
    [Reactive]
    public partial IReadOnlyList<MeasurementAtomRow> MeasurementAtoms { get; private set; } = Array.Empty<MeasurementAtomRow>();
    [Reactive]
    public partial bool HasMeasurement { get; private set; }

    public string MeasurementCopyText => HasMeasurement
        ? MeasurementText + "\r\n" + string.Join("\r\n", MeasurementAtoms.Select(a => a.Label + "  " + a.Translation))
        : string.Empty;

    public ReactiveCommand<Unit, Unit> CopyMeasurementCommand { get; private set; }

    private void CreateMeasureCommands()
    {
        CopyMeasurementCommand = TrackCommand(ReactiveCommand.CreateFromTask(() => CopyToClipBoard(MeasurementCopyText), this.WhenAnyValue(x => x.HasMeasurement)));
    }

    /// <summary>
    /// The drawn distance or angle of a two- or three-atom ctrl-selection: atoms read left to
    /// right, each with its translation, so repeated measurements agree and a cell translation
    /// is never mistaken for a separate atom.
    /// </summary>
    private void UpdateMeasurement()
    {
        // The measurement atoms come from the drawn periodic assembly,
        // the same object the scene and the pick read.
        var atoms = new List<(CrystalItemInfo Item, CrystalAtom Atom)>();
        var drawn = drawnStructure ?? structure;
        if (drawn is not null && crystalScene is not null && (selection.Count == 2 || selection.Count == 3))
        {
            foreach (var id in selection)
            {
                var info = crystalScene.Lookup(id);
                // break, not continue, leaves atoms shorter than selection whenever any selected
                // item is not a valid atom. The count check below then drops the measurement
                // completely.
                if (info is null || info.Kind != CrystalItemKind.Atom) break;
                if (info.AtomIndex < 0 || info.AtomIndex >= drawn.Atoms.Count) break;
                atoms.Add((info, drawn.Atoms[info.AtomIndex]));
            }
        }
        SceneItem[] overlay = null;
        // Requiring atoms.Count == selection.Count means a mixed selection, such as atoms plus a
        // bond, shows no measurement at all instead of a partial one.
        if (drawn is not null && atoms.Count == selection.Count && (atoms.Count == 2 || atoms.Count == 3))
        {
            var cell = drawn.Cell;
            // Fractional coordinates plus the item's cell offset locate the drawn copy. For
            // example, X = 0.25 with Offset.A = 1 gives 1.25 before conversion to Cartesian.
            var points = atoms.Select(a => cell.ToCartesian(a.Atom.X + a.Item.Offset.A, a.Atom.Y + a.Item.Offset.B, a.Atom.Z + a.Item.Offset.C)).ToArray();
            var labels = string.Join("-", atoms.Select(a => a.Atom.Label));
            if (atoms.Count == 2)
            {
                var d = MeasureMath.Distance(cell, Fraction(atoms[0]), Fraction(atoms[1]));
                var text = d.ToString("F4", CultureInfo.InvariantCulture) + " Å";
                MeasurementText = "Distance " + labels + ": " + text;
                overlay = ThemeLabels(MeasureShapes.Distance(points[0], points[1], measureLineColor, text));
            }
            else
            {
                var angle = MeasureMath.Angle(cell, Fraction(atoms[0]), Fraction(atoms[1]), Fraction(atoms[2]));
                var text = angle.ToString("F2", CultureInfo.InvariantCulture) + "°";
                MeasurementText = "Angle " + labels + ": " + text;
                // Each angle arm is 30% of the shorter bond from the vertex, so the arc stays
                // inside both bonds. With bonds of 2.0 and 3.0 Å the arm is 0.6.
                var arm = 0.3f * MathF.Min(Vector3.Distance(points[0], points[1]), Vector3.Distance(points[2], points[1]));
                overlay = ThemeLabels(MeasureShapes.Angle(points[0], points[1], points[2], arm, measureLineColor, text));
            }
            var rows = new List<MeasurementAtomRow>();
            rows.AddRange(atoms.Select(a => new MeasurementAtomRow(
                a.Atom.Label,
                "[" + a.Item.Offset.A.ToString(CultureInfo.InvariantCulture) + ", " + a.Item.Offset.B.ToString(CultureInfo.InvariantCulture) + ", " + a.Item.Offset.C.ToString(CultureInfo.InvariantCulture) + "]")));
            MeasurementAtoms = rows;
        }
        else
        {
            MeasurementText = string.Empty;
            MeasurementAtoms = Array.Empty<MeasurementAtomRow>();
        }
        HasMeasurement = overlay is not null;
        // MeasurementCopyText is computed from other properties and has no setter, so its change
        // must be raised by hand after they are updated.
        this.RaisePropertyChanged(nameof(MeasurementCopyText));
        // Composing is skipped only when there was no overlay before and there is none now, which
        // saves a scene rebuild on every selection change that measures nothing.
        if (overlay is not null || measureOverlay is not null)
        {
            measureOverlay = overlay;
            ComposeScenes();
        }
    }
    private static (double A, double B, double C) Fraction((CrystalItemInfo Item, CrystalAtom Atom) a)
        => (a.Atom.X + a.Item.Offset.A, a.Atom.Y + a.Item.Offset.B, a.Atom.Z + a.Item.Offset.C);
    private static SceneItem[] ThemeLabels(SceneItem[] items)
        => items.Select(i => i is LabelItem l ? new LabelItem { Id = l.Id, Pickable = l.Pickable, Position = l.Position, Text = l.Text, Size = l.Size, Offset = l.Offset, Color = new Rgba(255, 230, 51) } : i).ToArray();

    private void ComposeScenes()
    {
        // Nothing is composed while a mesh replaces the structure or while no view is attached;
        // Scene stays as PublishMesh or ClearScene left it.
        if (crystalScene is null || meshScene is not null || attachedViews == 0) return;
        // Measurement labels lead the coordination labels: rejection is by priority and the
        // measured quantity is what someone picked, so a dense neighbourhood must not starve it.
        var overlay = measureOverlay is null
            ? coordinationOverlay
            : coordinationOverlay is null
                ? measureOverlay
                : (SceneItem[])[.. measureOverlay, .. coordinationOverlay];
        Scene = overlay is null
            ? crystalScene.Scene
            : new Scene(crystalScene.Scene.Items.Concat(overlay));
        LowDetailScene = crystalLowDetail is null
            ? null
            : overlay is null
                ? crystalLowDetail
                : new Scene(crystalLowDetail.Items.Concat(overlay));
    }

    [Reactive]
    public partial bool IsMeshShown { get; private set; }
    [Reactive]
    public partial string MeshCaption { get; private set; } = string.Empty;
    public string MeshShownReason => IsMeshShown
        ? "These options are for the crystal structure. Use Back to structure to change them."
        : null;

    /// <summary>Shows a mesh in place of the structure, replacing any other mesh.</summary>
    public void ShowMesh(Scene mesh, string name)
    {
        ArgumentNullException.ThrowIfNull(mesh);
        // Called first so that a background structure build finishing later cannot overwrite the
        // mesh.
        SupersedeBackground();
        meshScene = mesh;
        meshSequence = null;
        IsPlaying = false;
        var triangles = mesh.Items.OfType<MeshItem>().Sum(static m => m.TriangleCount);
        MeshCaption = "Model: " + name + ", " + triangles.ToString("N0", CultureInfo.InvariantCulture) + " " + (triangles == 1 ? "triangle" : "triangles");
        IsMeshShown = true;
        this.RaisePropertyChanged(nameof(MeshShownReason));
        PublishMesh();
        // When the camera follows, its framing is left alone; otherwise the camera is framed to
        // the new mesh.
        if (!FollowsCamera)
            Camera.Frame(mesh);
    }

    /// <summary>Removes the mesh and redraws the structure.</summary>
    public void CloseMesh()
    {
        if (meshScene is null) return;
        meshScene = null;
        meshSequence = null;
        IsPlaying = false;
        // After the mesh closes, the thermal sequence is treated as new, and cameraFramed is reset
        // so that the rebuilt structure is framed again.
        thermalSequenceIsNew = true;
        Sequence = null;
        Scene = null;
        MeshCaption = string.Empty;
        IsMeshShown = false;
        this.RaisePropertyChanged(nameof(MeshShownReason));
        cameraFramed = false;
        Rebuild();
    }

    private void PublishMesh()
    {
        ClearSelection();
        crystalScene = null;
        drawnStructure = null;
        PublishAppearanceResults();
        crystalLowDetail = null;
        Scene = attachedViews > 0 ? meshScene : null;
        Sequence = attachedViews > 0 ? meshSequence : null;
        LowDetailScene = null;
        Axes = null;
        Legend = [];
        Warning = null;
        DisplacementLegend = string.Empty;
        PolyhedronLegend = string.Empty;
        ImageCaption = string.Empty;
    }

    /// <summary>The most work cost-based extent control approves; zero until it is wired in.</summary>
    internal int MaxCost { get; set; }
    /// <summary>The estimated cost below which a build is small enough to do synchronously.</summary>
    internal int SyncBuildCost { get; set; } = DefaultSyncBuildCost;
    // A tenth of the atoms a scene may hold: builds this small finish quickly enough on the UI thread.
    private const int DefaultSyncBuildCost = CrystalSceneOptions.MaxAtoms / 10;
    /// <summary>The UI thread to deliver back to; the container's unless a test supplies one.</summary>
    internal BaseLibrary.IUIThreadServices UIThread { get; set; }
    [Reactive]
    public partial bool IsBuildingScene { get; private set; }
    /// <summary>The background build in flight; completes when the result has been applied.</summary>
    private Task SceneTask { get; set; } = Task.CompletedTask;
    /// <summary>A test-only probe run on the background thread with a scene being built.</summary>
    internal System.Action BackgroundBuildProbe { get; set; }

    /// <summary>
    /// Restores a saved extent without rebuilding once per value, then rebuilds once.
    /// </summary>
    public void RestoreExtent(int repeatA, int repeatB, int repeatC, double? sphereRadius)
    {
        bool appearanceChanged = false;
        // Each Repeat and SphereRadius setter would otherwise trigger its own rebuild. The finally
        // block restores the flag even if a setter throws, so later edits still rebuild.
        suppressExtentRebuild = true;
        try
        {
            // Repeats below one are raised to one, because a cell has to be drawn at least once.
            RepeatA = Math.Max(1, repeatA);
            RepeatB = Math.Max(1, repeatB);
            RepeatC = Math.Max(1, repeatC);
            // A saved radius outside 1–20 Å, or one equal to the current radius, is ignored, so
            // SaveAppearance runs only when the radius actually changed.
            if (sphereRadius is { } radius and >= 1 and <= 20 && radius != SphereRadius)
            {
                SphereRadius = radius;
                appearanceChanged = true;
            }
        }
        finally { suppressExtentRebuild = false; }
        Rebuild();
        if (appearanceChanged)
            SaveAppearance();
    }

    /// <summary>True once the current repeat's scene has actually been handed to the view.</summary>
    private bool RepeatIsDrawn()
    {
        var request = CurrentRequest();
        return !IsBuildingScene && request.RepeatA == lastApplied.RepeatA
            && request.RepeatB == lastApplied.RepeatB && request.RepeatC == lastApplied.RepeatC;
    }

    /// <summary>True once the current sphere radius's scene is the one on screen.</summary>
    private bool RadiusIsDrawn()
    {
        if (IsBuildingScene) return false;
        return CurrentRequest().SphereRadius == lastApplied.SphereRadius;
    }

    private SceneRequest CurrentRequest()
         { return new SceneRequest(Math.Max(1, RepeatA), Math.Max(1, RepeatB), Math.Max(1, RepeatC), IsSphereRegion, double.IsFinite(SphereRadius) ? Math.Clamp(SphereRadius, 1, 20) : 6); }

    /// <summary>
    /// Rebuilds the scene for the current extent and options: synchronously when the build is
    /// small or no UI thread is available, otherwise in the background. A refused extent is
    /// handed to <see cref="RefuseExtent"/>.
    /// </summary>
    private void Rebuild(bool extent = false)
    {
        // A mesh in view takes priority over the structure. Any pending build is cancelled and the
        // mesh is republished, so an option change never redraws atoms behind it.
        if (meshScene is not null) { SupersedeBackground(); PublishMesh(); return; }
        var request = CurrentRequest();
        // While hidden, the scene is kept only if retention is on and a scene already exists that
        // has not been closed; otherwise it is cleared so that no work is done for a view nobody
        // sees.
        if (structure is null || (attachedViews == 0 && (!RetainSceneWhenHidden || crystalScene is null || retainedSceneClosed)))
        {
            SupersedeBackground();
            ClearScene(request);
            return;
        }
        var parts = PrepareScene(structure, request);
        // Only an extent change that goes beyond a single cell, or uses the sphere region, may be
        // refused. After a fallback it is not refused again, which stops the refusal from
        // repeating.
        bool refusable = extent && !lastFellBack && (request.Sphere || request.RepeatA > 1 || request.RepeatB > 1 || request.RepeatC > 1);
        // A build without thermal motion or animation frames is done synchronously unless its
        // estimated cost is large.
        if (parts.Motion is null && parts.Frames is null && (MaxCost <= SyncBuildCost
            || builder.Estimate(parts.Drawn, parts.Options, parts.Appearance) is not { Fit: true } quick
            || quick.Cost <= SyncBuildCost))
        {
            SupersedeBackground();
            if (!TryCompose(builder, parts, refusable, CancellationToken.None, out var sync, out var refused))
            {
                RefuseExtent(request, refused);
                return;
            }
            ApplyScene(sync);
            return;
        }
        if (SceneThread() is not { } ui)
        {
            SupersedeBackground();
            if (!TryCompose(builder, parts, refusable, CancellationToken.None, out var inline, out var refused))
            {
                RefuseExtent(request, refused);
                return;
            }
            ApplyScene(inline);
            return;
        }
        // A fresh cancellation token supersedes any earlier build at once, and a new ticket
        // then discards the background result before it can publish a stale request.
        var cancel = new CancellationTokenSource();
        // Swapping in the new source and cancelling the old one in a single exchange means exactly
        // one build at a time holds the live token, even when two rebuilds overlap.
        CancelQuietly(Interlocked.Exchange(ref motionCancel, cancel));
        var ticket = sceneGate.Begin();
        IsBuildingScene = true;
        IsBuildingThermalMotion = parts.Motion is not null;
        // The busy text names what is being built.
        BuildingSceneText = parts.Motion is not null
            ? "Building the thermal motion"
            : parts.Frames is not null ? "Building the animation" : "Drawing the structure";
        SceneTask = BuildInBackgroundAsync(ticket, parts, refusable, ui, cancel);
    }

    /// <summary>Prefers the explicitly injected thread, else the application container's.</summary>
    private BaseLibrary.IUIThreadServices SceneThread()
    {
        return UIThread ?? Locator.ConstantContainer.Resolve<BaseLibrary.IUIThreadServices>();
    }

    /// <summary>
    /// Bumps the gate, cancels any in-flight background build and ends the busy state.
    /// </summary>
    private void SupersedeBackground()
    {
        // Taking a ticket and abandoning it at once makes every earlier ticket stale without
        // entering the gate; it also ends the busy state from any build still running.
        sceneGate.Begin();
        sceneGate.Abandon();
        CancelQuietly(Interlocked.Exchange(ref motionCancel, null));
        EndBuilding();
    }

    private void EndBuilding()
    {
        IsBuildingScene = false;
        IsBuildingThermalMotion = false;
    }

    /// <summary>
    /// Composes a build off the UI thread, then applies it there only if no later request has
    /// superseded it. A cancellation is counted and a failure reported, so half a scene is
    /// never published.
    /// </summary>
    private async Task BuildInBackgroundAsync(int ticket, SceneInput input, bool refusable, BaseLibrary.IUIThreadServices ui, CancellationTokenSource cancel)
    {
        var token = cancel.Token;
        bool entered = false;
        // Records whether EnterAsync completed, so the finally block either exits the gate or
        // abandons the claim this ticket made on it, never both.
        try
        {
            try
            {
                await sceneGate.EnterAsync().ConfigureAwait(false);
                entered = true;
                // Building on another thread may not touch what the view owns, so the input
                // was prepared on the caller's thread and the build uses its own builder.
                if (!sceneGate.IsCurrent(ticket)) return;
                var (fits, parts, refused) = await Task.Run(() =>
                {
                    BackgroundBuildProbe?.Invoke();
                    return (TryCompose(new CrystalSceneBuilder(), input, refusable, token, out var parts, out var refused), parts, refused);
                }).ConfigureAwait(false);
                // Hop back to the UI thread before touching view model state.
                await ui.RunOnUIThreadAsync(() =>
                {
                    // Checked again on the UI thread because a newer request can arrive while the
                    // background compose runs; a stale result must never replace the newer scene.
                    if (!sceneGate.IsCurrent(ticket)) { return; }
                    EndBuilding();
                    if (fits)
                    {
                        ApplyScene(parts);
                    }
                    else
                    {
                        RefuseExtent(input.Request, refused);
                    }
                }).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                Interlocked.Increment(ref canceledBuilds);
            }
            catch (Exception ex)
            {
                await ReportBuildFailureAsync(ticket, ex, ui).ConfigureAwait(false);
            }
        }
        finally
        {
            if (entered)
                sceneGate.Exit();
            else
                sceneGate.Abandon();
            // This build has finished or was cancelled: remove its handle if it is still the
            // one being tracked, so a later dispose does not cancel a completed token.
            Interlocked.CompareExchange(ref motionCancel, null, cancel);
            // Disposed here because this method owns the source it was given; Rebuild keeps no
            // other reference after handing it over.
            cancel.Dispose();
        }
    }

    /// <summary>
    /// Reports a build that failed off the UI thread: only while its ticket is still current,
    /// on the UI thread, through <see cref="SendException"/>.
    /// </summary>
    private async Task ReportBuildFailureAsync(int ticket, Exception exception, BaseLibrary.IUIThreadServices ui)
    {
        try
        {
            await ui.RunOnUIThreadAsync(() =>
            {
                // A failure from a superseded build is dropped, so that an old error never
                // overwrites the state of the newer request.
                if (!sceneGate.IsCurrent(ticket)) { return; }
                EndBuilding();
                // A visible warning; the exception itself still goes to SendException.
                Warning = "The structure could not be drawn: building the scene failed. Choose fewer cells or another style.";
                SendException(exception);
            }).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // The UI thread could not be reached, so the warning cannot be published.
        }
    }

    /// <summary>Clears the scene without touching the view's extent.</summary>
    private void ClearScene(SceneRequest request)
    {
        ClearSelection();
        crystalScene = null;
        drawnStructure = null;
        PublishAppearanceResults();
        crystalLowDetail = null;
        Scene = null;
        Sequence = null;
        LowDetailScene = null;
        Axes = null;
        Legend = [];
        Warning = null;
        DisplacementLegend = string.Empty;
        PolyhedronLegend = string.Empty;
        ImageCaption = string.Empty;
        // Recorded as applied, so RepeatIsDrawn and RadiusIsDrawn report the cleared request as
        // drawn. lastFellBack is reset so the next extent change may be refused again.
        lastApplied = request;
        lastFellBack = false;
    }
}
