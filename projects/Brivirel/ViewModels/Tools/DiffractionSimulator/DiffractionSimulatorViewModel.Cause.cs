using Unit = ReactiveUI.Primitives.RxVoid;
using System.Globalization;
using System.Numerics;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Brivirel.ViewModels.Results.Structure;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using static Pelrenia.Basic.RadiationList;
using Pelrenia.CIF;
using Pelrenia.SearchMatch;
using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

public sealed partial class DiffractionSimulatorViewModel : ToolViewModelBase, ICrystalSceneInteraction
{
    private void InitializeCause()
    {
        ShowPlanesCommand = ReactiveCommand.Create(ShowPlanes,
                this.WhenAnyValue(x => x.CauseTitle, x => x.OpenReflectionExplorer,
                    (t, open) => t is not null && open is null));

        disposables.Add(this.WhenAnyValue(
                x => x.CauseTitle, x => x.OpenReflectionExplorer,
                (t, open) => t is null ? ShowPlanesNoReflectionTip
                       : open is not null ? ShowPlanesOpenTip : ShowPlanesEnabledTip)
            .Subscribe(tip => ShowPlanesTip = tip));

        // Skip(1) drops the value WhenAnyValue emits on subscribing, so the scene is redrawn only
        // when the user toggles the arrows.
        disposables.Add(this.WhenAnyValue(x => x.ShowSensitivityArrows).Skip(1)
            .Subscribe(_ => RedrawScene()));
    }

    /// <summary>Picks a reflection for "why is this here?", by the plot's own rule.</summary>
    public bool ChooseCause(double twoTheta, double halfWindow)
    {
        // Picking stops after closing or when the pattern has no reflections, and returns false so
        // the caller knows nothing was chosen.
        if (!isClosed && Pattern is { Reflections.Count: > 0 } processed &&
            SimulatedReflectionPicker.PickAt(processed.Reflections, twoTheta, halfWindow) is { } picked)
        {
            SetCause(picked.Selected, halfWindow);
            return true;
        }

        return false;
    }

    private void SetCause(SimulatedReflection reflection, double halfWindow)
    {
        // The half window is kept with the indices so ShowPlanes opens the planes with the same
        // window the peak was picked by.
        causeHkl = (reflection.H, reflection.K, reflection.L, halfWindow);
        CauseTitle = CauseHeading(reflection.H, reflection.K, reflection.L, reflection.TwoTheta);
        RequestCause(Model);
    }

    private void ClearCause()
    {
        // Bumping the generation makes any explanation still running fail IsCauseCurrent, so it
        // can neither start on the engine nor land after the cause is cleared.
        Interlocked.Increment(ref causeGeneration);
        causeHkl = null;
        CauseTitle = null;
        CauseNotice = null;
        Argand = null;
        causeGradients = [];
    }

    /// <summary>Opens the chosen reflection's planes.</summary>
    private void ShowPlanes()
    {
        if (causeHkl is (var h, var k, var l, var halfWindow) && Pattern is { Cell: not null } processed)
        {
            OpenSame(processed, h, k, l, halfWindow);
        }
    }

    /// <summary>
    /// Re-explains the chosen reflection against the current model on a background task under the
    /// shared engine gate, and shows the result only if it still answers the latest cause request.
    /// </summary>
    private void RequestCause(StructureModel? model)
    {
        // The generation is bumped before the early return, so even a request that starts nothing
        // still voids any explanation already in flight.
        int mine = Interlocked.Increment(ref causeGeneration);
        if (causeHkl is not (var h, var k, var l, _) || model is null || isClosed)
        {
            return;
        }

        // The wavelength is read here on the calling thread, so the background work does not read
        // view state.
        double lambda = Radiation.Lambda1;
        CauseRun = ExplainCauseAsync(model, h, k, l, lambda, mine);
    }

    private bool IsCauseCurrent(int mine) =>
        Volatile.Read(in causeGeneration) == mine && !isClosed;

    private async Task ExplainCauseAsync(StructureModel model, int h, int k, int l, double lambda, int mine)
    {
        try
        {
            (bool ran, CauseResult? result) = await engineGate!.RunAsync(
                () => IsCauseCurrent(mine),
                () => ComputeCause(model, h, k, l, lambda)).ConfigureAwait(false);
            // A false ran means the gate skipped the work because the request was already stale;
            // nothing is shown and the earlier state stays.
            if (!ran || result is null)
            {
                return;
            }

            await ui!.RunOnUIThreadAsync(() =>
            {
                // Checked again on the UI thread: a newer request or a close may have come while
                // the result was being marshalled, and only the latest request may write the view
                // state.
                if (IsCauseCurrent(mine))
                {
                    ApplyCause(result);
                }
            }).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Faults are routed to the Faults stream instead of escaping, because nothing awaits
            // CauseRun to observe them.
            faults.OnNext(ex);
        }
    }

    /// <summary>Engine work, no view state: the explanation and the site gradients.</summary>
    private CauseResult ComputeCause(StructureModel model, int h, int k, int l, double lambda)
    {
        ReflectionExplanation explanation = explainer!.Explain(editor!.ToCellText(model, "Diffraction Simulator"), h, k, l, lambda);
        IReadOnlyList<SiteGradient> gradients = explanation.Success
            ? sensitivity!.FromExplanation(model, explanation)
            : Array.Empty<SiteGradient>();

        return new CauseResult(h, k, l, explanation, gradients);
    }

    /// <summary>
    /// Applies a landed cause to the observable state, then redraws the crystal so the arrows
    /// follow it.
    /// </summary>
    private void ApplyCause(CauseResult result)
    {
        ReflectionExplanation explanation = result.Explanation;
        if (!explanation.Success)
        {
            Argand = null;
            causeGradients = Array.Empty<SiteGradient>();
            // Only the first diagnostic is shown; its trailing period is trimmed because the
            // sentence below adds its own.
            string reason = explanation.Diagnostics.Count == 0
                ? "the engine did not read this structure"
                : explanation.Diagnostics[0].Message.Trim().TrimEnd('.');
            CauseNotice = $"The reflection ({result.H} {result.K} {result.L}) could not be explained: {reason}. " +
                          "Edit the structure back, reset it, or choose another peak.";
        }
        else
        {
            CauseNotice = null;
            // The title is rewritten from the engine's own indices and angle, which may differ
            // from those at pick time.
            CauseTitle = CauseHeading(explanation.H, explanation.K, explanation.L, explanation.TwoTheta);
            Argand = ArgandGeometry.Chain(explanation.Contributions, ElementArgb);
            causeGradients = result.Gradients;
        }

        RedrawScene();
    }

    /// <summary>
    /// Rebuilds the crystal view from the current model, so the arrows appear, change, or vanish
    /// without waiting for the next edit.
    /// </summary>
    private void RedrawScene()
    {
        if (Model is { } model && !isClosed)
        {
            RefreshScene(model);
        }
    }

    /// <summary>Builds and keeps the per-site arrows for the drawn structure (see <see cref="BuildCauseArrows"/>).</summary>
    private List<MeshItem> CauseArrows(StructureModel model, CrystalStructure structure)
    {
        List<MeshItem> arrows = BuildCauseArrows(model, structure);
        SensitivityArrows = arrows;
        return arrows;
    }

    /// <summary>
    /// One arrow per drawn atom, along its image's gradient mapped through the same cell the atoms
    /// were converted with. Scaled so the longest is 0.8 Angstrom long, in the element's own colour.
    /// Gated by <see cref="ShowSensitivityArrows"/>.
    /// </summary>
    private List<MeshItem> BuildCauseArrows(StructureModel model, CrystalStructure structure)
    {
        var arrows = new List<MeshItem>();
        // Gradients are matched to sites by index, so a count that differs from the model's site
        // list means they belong to another model; no arrows are drawn rather than misplaced ones.
        if (!ShowSensitivityArrows || causeGradients.Count != model.Sites.Count)
        {
            return arrows;
        }

        CrystalCell cell = structure.Cell;
        var drawn = new List<(CrystalAtom Atom, Vector3 From, Vector3 Force)>();

        foreach (CrystalAtom atom in structure.Atoms)
        {
            int si = atom.SiteIndex;
            int ii = atom.SourceIndex;
            // The unsigned casts reject negative indices and indices past the end in one
            // comparison, skipping atoms with no matching gradient image.
            if ((uint)si >= (uint)causeGradients.Count || (uint)ii >= (uint)causeGradients[si].Images.Count)
            {
                continue;
            }

            double[] force = causeGradients[si].Images[ii];
            // The force is in fractional components and goes through the same cell as the
            // position, so the arrow points the right way in Cartesian space.
            drawn.Add((atom, cell.ToCartesian(atom.X, atom.Y, atom.Z),
                cell.ToCartesian(force[0], force[1], force[2])));
        }

        float maxLength = drawn.Count == 0 ? 0f : drawn.Max(v => v.Force.Length());
        // The negated comparison also catches NaN, so an empty, all-zero or non-finite set of
        // forces draws nothing instead of dividing by zero.
        if (!(maxLength > 0f) || !float.IsFinite(maxLength))
        {
            return arrows;
        }

        const float TargetLength = 0.8f;
        // For example, a longest force of 2.0 gives a scale of 0.4, so that arrow is 0.8 long and
        // one of 1.0 is 0.4 long.
        float scale = TargetLength / maxLength;
        foreach ((CrystalAtom atom, Vector3 from, Vector3 force) in drawn)
        {
            // Arrows shorter than the NegligibleArrow fraction of the longest are skipped, since
            // they would only be specks.
            if (force.Length() < NegligibleArrow * maxLength)
            {
                continue;
            }

            arrows.Add(MeshShapes.Arrow(from, from + scale * force,
                0.04f, 0.10f, 0.22f, Rgba.FromArgb(ElementArgb(atom.Element)), 16, ArrowIdBase - arrows.Count));
        }

        return arrows;
    }

    private static uint ElementArgb(string element) =>
        ElementTable.TryGet(ElementTable.Normalize(element), out ElementInfo info)
            ? (uint)((info.Color.A << 24) | (info.Color.R << 16) | (info.Color.G << 8) | info.Color.B)
            : 0xFFA0A0A0;

    private static string CauseHeading(int h, int k, int l, double twoTheta) =>
        string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"({h} {k} {l}), 2θ = {twoTheta:F2}°");

    /// <summary>The anode tubes offered for the radiation.</summary>
    public static IReadOnlyList<AnodeTube> Anodes { get; } =
        [AnodeTube.Cu, AnodeTube.Cr, AnodeTube.Co, AnodeTube.Mo, AnodeTube.Ag];

    public override string Title => "Diffraction Simulator";

    public override IObservable<Exception> Faults =>
        Observable.Merge(
            ResetCommand.ThrownExceptions,
            OpenCifCommand.ThrownExceptions,
            LoadFromActiveWorkCommand.ThrownExceptions,
            ClosePlanesCommand.ThrownExceptions,
            ApplySubgroupCommand.ThrownExceptions,
            ApplySupercellCommand.ThrownExceptions,
            ApplyTemperatureCommand.ThrownExceptions,
            NewNoiseCommand.ThrownExceptions,
            ShowPlanesCommand.ThrownExceptions,
            CopyHighlightsCommand.ThrownExceptions,
            DefineRigidBodyCommand.ThrownExceptions,
            RemoveRigidBodyCommand.ThrownExceptions,
            UseInModelCommand.ThrownExceptions,
            ViewFaults,
            AcquisitionFaults,
            faults);

    public CrystalStructureViewModel Structure { get; }

    public ReactiveCommand<Unit, Unit> ResetCommand { get; }

    [Reactive]
    public partial StructureModel? Model { get; private set; }

    /// <summary>The model last passed to <see cref="Load"/>.</summary>
    [Reactive]
    public partial StructureModel? StartModel { get; private set; }

    [Reactive]
    public partial string? SourceName { get; private set; }

    [Reactive]
    public partial SimulatedPattern? Pattern { get; private set; }

    [Reactive]
    public partial SimulatedPattern? Ghost { get; private set; }

    [Reactive]
    public partial double[]? Difference { get; private set; }

    [Reactive]
    public partial IReadOnlyList<ReflectionChange>? Highlights { get; private set; }

    [Reactive]
    public partial bool HasNoChangeYet { get; private set; }

    public ReactiveCommand<Unit, Unit> CopyHighlightsCommand { get; }

    [Reactive]
    public partial bool ShowDifference { get; set; }

    [Reactive]
    public partial AnodeTube Anode { get; set; }

    [Reactive]
    public partial double Lambda1 { get; set; }

    [Reactive]
    public partial bool KAlpha2 { get; set; }

    [Reactive]
    public partial double TwoThetaMin { get; set; }

    [Reactive]
    public partial double TwoThetaMax { get; set; }

    /// <summary>True while a pattern is running.</summary>
    [Reactive]
    public partial bool IsBusy { get; private set; }

    /// <summary>True during a drag; its motion uses the fast pattern only.</summary>
    [Reactive]
    public partial bool IsDragging { get; private set; }

    [Reactive]
    public partial string? ErrorText { get; private set; }

    internal Task? LastRun { get; private set; }

    /// <summary>The working radiation; a <see cref="Lambda1"/> of zero or less keeps the tube's own.</summary>
    public SimulationRadiation Radiation
    {
        get
        {
            var tube = SimulationRadiation.FromAnode(Anode, KAlpha2);
            // A zero or negative Lambda1 leaves the tube's own wavelength in use.
            return Lambda1 > 0 ? tube.WithLambda1(Lambda1) : tube;
        }
    }

    /// <summary>
    /// Loads a new structure: ends any drag, clears the selections and the cause, and makes the
    /// model the new start.
    /// </summary>
    public void Load(StructureModel model, string sourceName)
    {
        ArgumentNullException.ThrowIfNull(model);
        CancelDrag();
        ClearGeometrySelection();
        ClearRigidBodyState();
        RestoreMoleculeChoice();
        ResetStructurePanel();
        // The cause is cleared before the new model is set, so no explanation of the old structure
        // can land on the new one.
        ClearCause();

        StartModel = model;
        SourceName = sourceName;
        // Forgetting the last full pattern and the ghost keeps the new structure from being
        // compared with the old one.
        lastFull = null;
        Ghost = null;
        Edit(model);
    }

    /// <summary>A full-editor change: the model, the crystal, and a fresh full pattern.</summary>
    public void Edit(StructureModel model)
    {
        ArgumentNullException.ThrowIfNull(model);
        Model = model;
        RefreshScene(model);
        RequestFull();
    }

    /// <summary>Starts a fast-only drag session; the model is the one already shown.</summary>
    public void BeginDrag()
    {
        if (Model is null)
        {
            return;
        }

        // The session counter is shared with the drag request pipeline under the lock, so a new
        // session marks requests from an earlier drag as stale.
        using (requestLock.EnterScope())
        {
            dragSession++;
        }

        dragStart = Model;
        IsDragging = true;
    }

    /// <summary>Shows a mid-drag model and enqueues its fast pattern; never waits on the engine.</summary>
    public void DragTo(StructureModel model)
    {
        ArgumentNullException.ThrowIfNull(model);
        if (!IsDragging)
        {
            return;
        }

        Model = model;
        RefreshScene(model);
        int session;
        using (requestLock.EnterScope())
        {
            session = dragSession;
        }

        // Only the fast pattern is asked for, without reflections, so the drag never waits on the
        // full computation.
        dragRequests.OnNext((session, BuildRequest(model, full: false)));
    }

    /// <summary>Ends the drag and promotes the shown model to a full pattern.</summary>
    public void EndDrag()
    {
        if (!IsDragging)
        {
            return;
        }

        // The session ends before Edit, so the full pattern is not overtaken by a late fast result
        // from the drag.
        EndDragSession();
        if (Model is { } model)
        {
            Edit(model);
        }
    }

    /// <summary>Cancels the drag: the model returns to its start and runs a full pattern again.</summary>
    public void CancelDrag()
    {
        if (!IsDragging)
        {
            return;
        }

        EndDragSession();
        if (dragStart is { } start)
        {
            Edit(start);
        }
    }

    /// <summary>
    /// Restores the state saved for the folder, or loads the default structure when there is none
    /// and nothing is shown yet.
    /// </summary>
    public override void SetSettingsFolder(string? folder)
    {
        string? normalized = string.IsNullOrWhiteSpace(folder) ? null : folder;
        // The same folder with a model already shown needs no reload, so the current state is
        // kept.
        if (normalized == settingsFolder && Model is not null)
        {
            return;
        }

        settingsFolder = normalized;
        DiffractionSimulatorState? saved = persistence!.Load(normalized);
        if (saved is not null && ApplyState(saved))
        {
            return;
        }

        // No saved state, or one that did not apply: load the default when nothing is shown.
        if (Model is null)
        {
            LastRun = LoadDefaultAsync();
        }
    }

    /// <summary>Stops the run loop and detaches; safe to call more than once.</summary>
    public override void Closing()
    {
        // The flag makes a second call do nothing, so state is saved and resources released only
        // once.
        if (isClosed)
        {
            return;
        }

        isClosed = true;
        persistence!.Save(settingsFolder, ToState());
        BringViewsBack();
        Acquisition.Stop();
        using (requestLock.EnterScope())
        {
            // Bumping the generation under the lock, with the cancel, keeps queued or running
            // patterns from landing after the close.
            generation++;
            running?.Cancel();
        }

        disposables.Dispose();
        Structure.IsClosing();
        ReflectionExplorer.Clear();
        ReflectionExplorer.PlanesStructure.IsClosing();

        if (ownsSimulator && simulator!.IsValueCreated)
        {
            IDiffractionSimulator owned = simulator.Value;
            // The simulator is disposed through the engine gate, so it is not disposed while
            // engine work is still using it.
            engineGate!.RunAsync(static () => true, () =>
            {
                owned.Dispose();
                return true;
            });
        }
    }
}
