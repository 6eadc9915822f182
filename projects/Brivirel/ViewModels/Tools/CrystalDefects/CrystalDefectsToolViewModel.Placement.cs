using System.Numerics;
using System.Reactive;
using BaseLibrary.Numbers;
using Brivirel.Business.Crystals.Defects;
using Brivirel.Business.Crystals.Presets;
using Brivirel.Models.Crystals;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Results.Structure;
using Brivirel.ViewModels.Tools.Selection;
using ReactiveUI.Primitives;
using Pelrenia.Objects.Crystallography.Defects;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

/// <summary>
/// The tool that applies a defect to the atomic structure: the source crystal (a structure of
/// the library or a user cell), the lattice type used to build its 3-D model, the defect kind
/// and its defining parameters, and the result — the perturbed structure drawn over the source.
/// </summary>
public sealed partial class CrystalDefectsToolViewModel : ToolViewModelBase, ICrystalSceneInteraction
{
    /// <summary>One sub-action of an entry: a catalog defect with its ready request (invzav).</summary>
    private sealed partial record GenerationRequest(
        string Text,
        DefectRequest Request,
        DefectAnimationKind? Mechanism = null,
        int Frames = 0)
    {
        /// <summary>
        /// The approximation of the stacking fault, stacking fault twin, superformation and
        /// follower of the interstitial action: never on (insel).
        /// </summary>
        public AnnihilationCase Case { get; init; }

        /// <summary>The stacking fault energy of the u-curve annihilation action, mJ/m² (insel).</summary>
        public double StackingFaultEnergy { get; init; } = 45;

        /// <summary>The shear modulus of the u-curve annihilation action, GPa (insel).</summary>
        public double ShearModulus { get; init; } = 48;

        /// <summary>The lattice of the material, Å — blank for the source lattice (insel).</summary>
        public double? MaterialLattice { get; init; }

        /// <summary>The number of dislocations the interstitial action follows (insel).</summary>
        public int Jumps { get; init; } = 6;

        /// <summary>The seed of its jump path (insel).</summary>
        public int Seed { get; init; } = 1;

        /// <summary>The twin boundary inclination of the interstitial action, ° (insel).</summary>
        public double BoundaryAngleDegrees { get; init; } = MaxExaggeration;

        /// <summary>The number of partial dislocations of the superformation case (insel).</summary>
        public int Dislocations { get; init; } = 5;

        /// <summary>The formation stage of the interstitial action (insel).</summary>
        public DissociationStage Stage { get; init; }

        /// <summary>The number of the twin layers of the twin follower case (insel).</summary>
        public int TwinLayers { get; init; } = 3;

        /// <summary>
        /// The action of the other mechanism whose character this one overlays (insel),
        /// <see langword="null"/> for a separate crystal.
        /// </summary>
        public DefectAnimationKind? ComparesWith { get; init; }
    }

    /// <summary>Copies the entry's defect-site placement into a product request (invzav).</summary>
    private DefectRequest WithPlacement(DefectRequest request, DefectEntry entry)
    {
        DefectKind kind = request.Kind;
        // Placement applies only to a plain catalog defect; an entry with an animation mechanism
        // never carries a site, void site or core position.
        bool isPoint = entry.Item.Mechanism is null && IsPointKind(kind);
        bool isDislocation = entry.Item.Mechanism is null && IsDislocation(kind);
        bool isCore = entry.Item.Mechanism is null && kind is DefectKind.EdgeDislocation or DefectKind.ScrewDislocation;

        return request with
        {
            Site = isPoint && (kind is DefectKind.Vacancy or DefectKind.SubstitutionalLarger or DefectKind.SubstitutionalSmaller
                or DefectKind.SelfInterstitial)
                ? entry.Site : null,
            VoidSite = isPoint && kind == DefectKind.Interstitial ? entry.VoidSite : null,
            CorePosition = isDislocation ? entry.Core : null,
            SnapCore = !isDislocation || SnapCore,
            CoreRadiusFactor = isCore && double.IsFinite(entry.CoreRadiusFactor)
                ? Math.Clamp(entry.CoreRadiusFactor, 0.25, 4)
                : null,
            CircuitHalfSize = isDislocation ? CircuitHalfSize : 3,
        };
    }

    #region Core placement state (aritmet op)

    /// <summary>
    /// Places the point defect at the clicked atom, or an interstitial at the clicked void site.
    /// </summary>
    private bool TryPlace(CrystalItemInfo item)
    {
        DefectBlock? block = Block;
        DefectStructure? scene = Scene;
        // The unsigned cast rejects a negative index and one past the end in a single comparison.
        if (!IsPlacing || !CanPlace || isClosed || block is null || scene is null
            || item.Kind != CrystalItemKind.Atom || (uint)item.AtomIndex >= (uint)scene.Structure.Atoms.Count)
        {
            return false;
        }

        CrystalAtom atom = scene.Structure.Atoms[item.AtomIndex];
        if (IsInterstitial)
        {
            // In interstitial mode only a void marker with a valid void-site index is placed; a
            // click on an atom does nothing.
            if (!atom.IsVoid || (uint)atom.SourceIndex >= (uint)block.VoidSites.Count)
            {
                return false;
            }
            voidSitePosition = OwnFrame(block, block.VoidSites[atom.SourceIndex].Position);
        }
        else if (!atom.IsVoid && (uint)atom.SourceIndex < (uint)block.Atoms.Count)
        {
            // The click lands in the display frame — placing is in the entry's own frame (zayav).
            sitePosition = OwnFrame(block, block.Atoms[atom.SourceIndex].Reference);
        }
        else
        {
            return false;
        }

        // The placement flag is refreshed before generation starts, so the run sees the new site.
        UpdateHasPlacement();
        StartGenerate(fromTyping: false);

        return true;
    }

    /// <summary>The display position expressed in the selected entry's own cell frame (zayav).</summary>
    private DefectVector OwnFrame(DefectBlock block, DefectVector position) =>
        block.Members.Count > 1 && (uint)selectedEntry < (uint)block.Members.Count
            ? block.ToMember(selectedEntry, position)
            : position;

    bool ICrystalSceneInteraction.TryHandleClick(CrystalItemInfo item) => TryPlace(item);

    /// <summary>
    /// Whether the pointer grabbed the defect line, rides the picking plane
    /// (<see cref="ICrystalSceneInteraction.CanDrag"/>).
    /// </summary>
    bool ICrystalSceneInteraction.CanDrag(CrystalItemInfo item) => CanDragCore(item);

    /// <summary>
    /// Only a line annotation of the current scene can be grabbed, and only while a Burgers vector
    /// exists.
    /// </summary>
    private bool CanDragCore(CrystalItemInfo item) =>
        IsStaticDislocation && !isClosed && Block?.Burgers is not null && Scene is not null
        && item.Kind == CrystalItemKind.Annotation
        && (uint)item.AnnotationIndex < (uint)Scene.Structure.Annotations.Count
        && Scene.LineIds.Contains(Scene.Structure.Annotations[item.AnnotationIndex].Id);

    void ICrystalSceneInteraction.Drag(CrystalItemInfo item, Vector3 origin, Vector3 direction, CrystalDragPhase phase) =>
        DragCore(origin, direction, phase);

    /// <summary>
    /// The ray-cast drag of the dislocation core (<see cref="ICrystalSceneInteraction.Drag"/>):
    /// the ray meets the glide plane, the core channel is the snap target, the release
    /// commits.
    /// </summary>
    internal void DragCore(Vector3 origin, Vector3 direction, CrystalDragPhase phase)
    {
        switch (phase)
        {
            case CrystalDragPhase.Start:
                // A new gesture first clears whatever an unfinished earlier drag left behind.
                CancelDrag();
                dragging = true;
                dragStart = clock();
                Aim(origin, direction);
                break;

            case CrystalDragPhase.Move:
                if (dragging)
                {
                    Aim(origin, direction);
                    Preview();
                }
                break;

            case CrystalDragPhase.End:
                if (dragging)
                {
                    Aim(origin, direction);
                    // The target and preview flags are captured before CancelDrag clears them.
                    DefectVector? target = dragTarget;
                    bool started = previewStarted;
                    bool shown = previewShown;
                    CancelDrag();
                    if (target is { } position && IsStaticDislocation
                        && !isClosed && Block is { } block)
                    {
                        // The drag target is in the display frame, so it is converted to the
                        // selected entry's own frame before it is stored.
                        corePosition = OwnFrame(block, position);
                        UpdateHasPlacement();
                        StartGenerate(fromTyping: false);
                    }
                    else
                    {
                        // With no target, or once the tool no longer accepts a static dislocation,
                        // the release behaves like a cancel.
                        DiscardPreview(started, shown);
                    }
                }
                break;

            case CrystalDragPhase.Cancel:
                // The flags are read before CancelDrag resets them, because DiscardPreview needs
                // to know whether this gesture started or showed a preview.
                bool started2 = previewStarted;
                bool shown2 = previewShown;
                CancelDrag();
                DiscardPreview(started2, shown2);
                break;
        }
    }

    private void CancelDrag()
    {
        dragging = false;
        dragTarget = null;
        DragHint = null;
        dragPreview = null;
        lastDragRefresh = null;
        previewStarted = false;
        previewShown = false;
    }

    /// <summary>
    /// From <see cref="MinPreviewInterval"/> up a preview generation has been measured — the
    /// interval the pointer waits between starts is at least this proportional, so a case
    /// that cannot keep up does not queue up the worker (insel).
    /// </summary>
    private void Preview()
    {
        // The overlay transform covers the interval between the plane clicks up to this long
        // calculations (MaxPreviewGeneration) — the real footprint is refreshed on the motion.
        if (dragTarget is not { } target || !IsStaticDislocation || isClosed
            || Block is not { } block || lastGenerationDuration is not { } slowness
            || slowness > MaxPreviewGeneration || !GenerateTask.IsCompleted)
        {
            return;
        }
        DateTimeOffset now = clock();
        // The wait between preview starts is the larger of MinPreviewInterval and one and a half
        // times the last measured generation, so a 200 ms generation spaces previews at least 300
        // ms apart.
        TimeSpan interval = TimeSpan.FromTicks(Math.Max(MinPreviewInterval.Ticks, (long)(1.5 * slowness.Ticks)));
        // Until the first preview of this gesture, the interval is measured from the drag start,
        // so a quick flick never starts a generation.
        if (now - (lastDragRefresh ?? dragStart) < interval)
        {
            return;
        }

        lastDragRefresh = now;
        dragPreview = OwnFrame(block, target);
        previewStarted = true;
        StartGenerate(fromTyping: false);
    }

    /// <summary>The imaginary picture shown by this gesture (insel), discarded or cancelled.</summary>
    private void DiscardPreview(bool started, bool shown)
    {
        if (!started || isClosed)
        {
            return;
        }

        // Bumping the generation counter makes any preview still in flight stale, so its result is
        // dropped when it arrives.
        Interlocked.Increment(ref generation);
        // A preview that already reached the screen has to be replaced, so the committed placement
        // is generated again; one that was only started needs no new run.
        if (shown)
        {
            StartGenerate(fromTyping: false);
        }
    }

    /// <summary>When the preview result arrived and for how long its generation took (insel).</summary>
    private void OnGenerationShown(int ticket, DateTimeOffset started)
    {
        lastGenerationDuration = clock() - started;
        // Only the ticket of this gesture's preview marks it as shown; the duration is recorded
        // for every result and sets the next throttle interval.
        if (dragging && previewStarted && ticket == previewTicket)
        {
            previewShown = true;
        }
    }

    /// <summary>Snaps the ray to the glide-plane target (vychisl) and words it (insel).</summary>
    private void Aim(Vector3 origin, Vector3 direction)
    {
        if (CoreTarget(origin, direction) is not { } target)
        {
            return;
        }

        dragTarget = target;
        DragHint = $"Release to move the core to ({F(target.X)}, {F(target.Y)}) Å"
            + (SnapCore ? ", at the nearest channel." : ".");
    }

    /// <summary>
    /// Where the pick ray meets the glide plane (insel) — the plane through the scene origin
    /// with the glide-plane normal, <see langword="null"/> on a parallel ray or one pointing
    /// away from the plane.
    /// </summary>
    internal DefectVector? CoreTarget(Vector3 origin, Vector3 direction)
    {
        if (Scene is not { } scene || Block is not { Burgers: { } burgers } block || block.Atoms.Count == 0)
        {
            return null;
        }

        var o = new DefectVector(origin.X, origin.Y, origin.Z);
        var d = new DefectVector(direction.X, direction.Y, direction.Z);

        // The glide plane is the local z = 0 plane, so its world normal is the local z axis.
        DefectVector normal = scene.Transform.ToWorldDirection(new DefectVector(0, 0, 1));
        double denominator = d.Dot(normal);
        // A ray almost parallel to the plane has no usable intersection.
        if (Math.Abs(denominator) < 1e-9)
        {
            return null;
        }

        double distance = (scene.ToWorld(DefectVector.Zero) - o).Dot(normal) / denominator;
        // A negative distance means the plane lies behind the ray origin.
        if (distance < 0 || double.IsFinite(distance) is false)
        {
            return null;
        }

        DefectVector hit = scene.ToLocal(new DefectVector(
            o.X + (distance * d.X), o.Y + (distance * d.Y), o.Z + (distance * d.Z)));

        // The in-plane coordinates are clamped to the block's linear half-widths,
        //  so the line stays in the drawn slab.
        double halfU = block.Atoms.Max(a => Math.Abs(a.Reference.X)) - burgers.Length;
        double halfV = block.Atoms.Max(a => Math.Abs(a.Reference.Y)) - burgers.Length;
        // A block too thin for that margin gives no target, and the core is then not moved.
        return !(halfU > 0) || !(halfV > 0)
            ? null
            : new DefectVector(Math.Clamp(hit.X, -halfU, halfU), Math.Clamp(hit.Y, -halfV, halfV), 0);
    }

    #endregion

    /// <summary>Serialized defect-site placement of the project state (vaddef, transbool).</summary>
    private CrystalDefectsState WithPlacement(CrystalDefectsState state) => state with
    {
        Version = 4,
        SitePosition = ToArray(sitePosition),
        VoidSitePosition = ToArray(voidSitePosition),
        CorePosition = ToArray(corePosition),
        SnapCore = SnapCore,
        CoreRadiusFactor = CoreRadiusFactor,
        CircuitHalfSize = CircuitHalfSize,
    };

    /// <summary>Applies a restored project's placement, tolerating blanks and junk (vaddef).</summary>
    private void ApplyPlacement(CrystalDefectsState state)
    {
        // A missing or malformed array restores as no placement rather than failing the load.
        sitePosition = FromArray(state.SitePosition);
        voidSitePosition = FromArray(state.VoidSitePosition);
        corePosition = FromArray(state.CorePosition);
        UpdateHasPlacement();
        if (state.SnapCore is { } snap)
        {
            SnapCore = snap;
        }
        if (state.CoreRadiusFactor is { } radius && double.IsFinite(radius))
        {
            // A stored factor outside 0.25 to 4 is clamped, not rejected.
            CoreRadiusFactor = Math.Clamp(radius, 0.25, 4);
        }
        if (state.CircuitHalfSize is { } halfSize)
        {
            // The half-size ceiling depends on the current mode, so a value saved for a static
            // dislocation can come back smaller.
            CircuitHalfSize = Math.Clamp(halfSize, 1,
                IsStaticDislocation ? CircuitHalfSizeMaximum : 10);
        }
    }

    private static double[]? ToArray(DefectVector? v) =>
        v is { } p ? [p.X, p.Y, p.Z] : null;

    private static DefectVector? FromArray(double[]? values) =>
        values is [var x, var y, var z] && double.IsFinite(x) && double.IsFinite(y) && double.IsFinite(z)
            ? new DefectVector(x, y, z)
            : null;
}
