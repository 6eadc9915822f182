using System.Globalization;
using System.Reactive.Linq;
using BaseLibrary.Math;
using ReactiveUI.SourceGenerators;
using ReactiveUI;
using ReactiveUI;
using Pelrenia.CIF;
using Pelrenia.Math;
using Viewer3D;
using Unit = ReactiveUI.Primitives.RxVoid;

namespace Brivirel.ViewModels.Results.Reflection;

/// <summary>Backs the reciprocal-space panel of a reflection: the reciprocal lattice, the Ewald construction about the beam source C, the powder sphere of radius d* with its Debye-Scherrer ring at 2θ, and a rotation animation of the lattice. The construction comes from the explainer on a background task; the scene is rebuilt on the UI thread when 2θ changes.</summary>
public sealed partial class ReflectionReciprocalSpaceViewModel : Brivirel.ViewModels.Base.ViewModelBase
{
    private readonly global::Pelrenia.CIF.IReflectionExplainer explainer;
    internal BaseLibrary.Math.Point3D RotationAxis { get; private set; } = new(0, 0, 1);
    private readonly BaseLibrary.IUIThreadServices? ui;
    private readonly Brivirel.ViewModels.DiffractogramProcessing.LatestWinsGate gate = new();
    private ReciprocalRequest? last;
    private bool applying;
    private double builtTwoTheta = double.NaN;
    private System.Threading.CancellationTokenSource? rotationCancel;
    private bool openPlayer;
    private IReadOnlyList<IReadOnlyList<int>> LitByFrame { set; get; } = System.Array.Empty<IReadOnlyList<int>>();

    public Viewer3D.Camera Camera { get; } = new();

    /// <summary>Incident beam direction (unit, from the beam source C towards O) that puts the selected point on the Ewald sphere; (1,0,0) until a reflection is displayed.</summary>
    internal BaseLibrary.Math.Point3D Beam { get; private set; } = new(1, 0, 0);
    /// <summary>Indices of the points lying on the Ewald sphere (within <see cref="Tolerance"/>), drawn with the Ewald halo.</summary>
    private IReadOnlyList<int> OnEwald { set; get; } = System.Array.Empty<int>();
    /// <summary>Indices of the points on the powder sphere — d* within <see cref="Tolerance"/> of the ring's d* at the current 2θ — drawn with the Debye-Scherrer halo.</summary>
    private IReadOnlyList<int> OnShell { set; get; } = System.Array.Empty<int>();
    /// <summary>Distance (Å⁻¹) within which a point counts as lying on a sphere: the smallest point radius, a tenth of the smallest non-zero d*.</summary>
    internal double Tolerance { get; private set; }

    internal ReflectionReciprocalSpaceViewModel(global::Pelrenia.CIF.IReflectionExplainer explainer, BaseLibrary.IUIThreadServices? ui)
    {
        ArgumentNullException.ThrowIfNull(explainer);
        this.explainer = explainer;
        this.ui = ui;
        PlayCommand = ReactiveCommand.Create(() => { IsPlaying = !IsPlaying; }, this.WhenAnyValue(x => x.HasSequence));
        // Skip(1) ignores the initial value. The builtTwoTheta test drops values equal to the last
        // built one (within 1e-9), which is the case when Apply clamps TwoTheta. The applying flag
        // keeps Apply's own write from rebuilding twice, since Apply rebuilds once at its end. The
        // negated <= lets NaN through.
        this.WhenAnyValue(x => x.TwoTheta).Skip(1).Where(t => !applying && !(System.Math.Abs(t - builtTwoTheta) <= 1e-9)).Subscribe(_ => Rebuild(frame: false));
        this.WhenAnyValue(x => x.Sequence, x => x.FrameIndex).Subscribe(v =>
        {
            var sequence = v.Property1;
            HasSequence = sequence is not null;
            LastFrameIndex = sequence is null ? 0 : sequence.Frames.Count - 1;
            // A FrameIndex bound by the view may briefly exceed a shorter sequence, so it is
            // clamped for the caption.
            int index = sequence is null ? 0 : Math.Clamp(v.Property2, 0, sequence.Frames.Count - 1);
            // ω is index·2°, matching the 2° frame step.
            FrameCaption = sequence is null
                ? string.Empty
                : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"ω = {index * 2.0:0}° (frame {index + 1} of {sequence.Frames.Count})");
        });
        this.WhenAnyValue(x => x.IsPlaying).Subscribe(playing => PlayText = playing ? "Pause" : "Play");
    }

    /// <summary>The explainer's reciprocal-space construction of the displayed reflection; null when nothing is shown.</summary>
    [Reactive] public partial global::Pelrenia.CIF.ReciprocalSpaceView? View { get; private set; }
    [Reactive] public partial Viewer3D.Scene? Scene { get; private set; }
    /// <summary>2θ (degrees) of the powder sphere; changing it rebuilds the construction.</summary>
    [Reactive] public partial double TwoTheta { get; set; }
    /// <summary>Upper limit of 2θ: the Bragg angle of the smallest d in the view (1/d*max), or 180° when λ·d*max/2 is not below 1.</summary>
    [Reactive] public partial double TwoThetaMax { get; private set; } = 180;
    /// <summary>Number of points, the d* limit and the Ewald radius; or the diagnostics when the construction failed.</summary>
    [Reactive] public partial string SummaryText { get; private set; } = string.Empty;
    /// <summary>d* of the powder sphere at the current 2θ and how many points lie on it; empty until a reflection is shown.</summary>
    [Reactive] public partial string ShellText { get; private set; } = string.Empty;
    [Reactive] private partial bool IsBusy { set; get; }
    /// <summary>The rotation animation of the selected reflection, or null under the live cap / while recomputing (see RotationText).</summary>
    [Reactive] public partial Viewer3D.SceneSequence? Sequence { get; private set; }
    /// <summary>Index of the displayed rotation frame (180 frames of 2° each, looping); reset to the first frame when a new reflection is shown.</summary>
    [Reactive] public partial int FrameIndex { get; set; }
    [Reactive] public partial bool IsPlaying { get; set; }
    /// <summary>Playback speed factor of the rotation animation.</summary>
    [Reactive] public partial double PlaybackRate { get; set; } = 1;
    /// <summary>Whether a rotation animation is available; enables the Play command.</summary>
    [Reactive] public partial bool HasSequence { get; private set; }
    /// <summary>ω and frame number of the displayed rotation frame; empty without an animation.</summary>
    [Reactive] public partial string FrameCaption { get; private set; } = string.Empty;
    /// <summary>"Play" or "Pause" for the play button.</summary>
    [Reactive] public partial string PlayText { get; private set; } = "Play";
    [Reactive] public partial int LastFrameIndex { get; private set; }
    /// <summary>Empty when the animation is available; otherwise why it is not.</summary>
    [Reactive] public partial string RotationText { get; private set; } = string.Empty;
    public ReactiveCommand<Unit, Unit> PlayCommand { get; }
    /// <summary>Whether motion is allowed; when it returns false the animation does not start playing on its own.</summary>
    public Func<bool>? MotionEnabled { get; set; }
    /// <summary>Animates the camera to the given state when the view is reframed. Null: the state is set immediately.</summary>
    public Action<Viewer3D.CameraState>? AnimateCameraTo { get; set; }
    private Task RequestTask { set; get; } = Task.CompletedTask;
    private Task RotationTask { set; get; } = Task.CompletedTask;
    /// <summary>The Debye-Scherrer ring at the current 2θ: distance of its centre along the beam, its radius, and the d* of the powder sphere.</summary>
    internal (double Distance, double Radius, double DStar) Ring { get; private set; }

    /// <summary>Shows this reflection. The construction runs on a background task through the explainer and is applied on the UI thread; latest wins over rapid requests. An unchanged request is ignored.</summary>
    public void Show(ReciprocalRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Equal requests are ignored, so re-selecting the same reflection does not reset the frame
        // or the camera. Clear resets last so that the same request can be shown again.
        if (request == last) return;
        last = request;
        int ticket = gate.Begin();
        IsBusy = true;
        RequestTask = System.Threading.Tasks.Task.Run(async () =>
        {
            bool entered = false;
            try
            {
                // The entered flag records whether the gate was taken, so the finally block either
                // exits it or abandons the ticket, never both. Exit must not run for a wait that
                // threw or was never reached.
                await gate.EnterAsync().ConfigureAwait(false); entered = true;
                // A newer Show or a Clear has advanced the gate while this one waited, so the
                // costly construction is skipped.
                if (!gate.IsCurrent(ticket)) return;
                var view = explainer.ReciprocalSpace(request.Cell, request.H, request.K, request.L, request.Lambda, DefaultRadius(request.Cell, request.Lambda));
                // The ticket is checked again on the UI thread because another request may have
                // begun while the explainer ran. Without the check an older result could overwrite
                // a newer one.
                await OnUi(() => { if (gate.IsCurrent(ticket)) Apply(view, request.TwoTheta); }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A failed run replaces the shown construction with its error.
                await OnUi(() => { if (gate.IsCurrent(ticket)) { Apply(null, request.TwoTheta); SummaryText = "The reciprocal space could not be built: " + ex.Message; } }).ConfigureAwait(false);
            }
            finally
            {
                if (entered) gate.Exit(); else gate.Abandon();
                // IsBusy stays true while any later request is still pending, so the busy
                // indicator does not flicker off between overlapping requests.
                await OnUi(() => { if (!gate.HasPending) IsBusy = false; }).ConfigureAwait(false);
            }
        });
    }

    /// <summary>Clears the view.</summary>
    public void Clear()
    {
        last = null;
        // Taking a ticket and abandoning it at once makes any in-flight request stale, so its
        // result is never applied after the clear.
        gate.Begin();
        gate.Abandon();
        Apply(null, 0);
    }

    /// <summary>Radius of the reciprocal sphere to build for the cell at this wavelength, sized for 2000 points; 0 for an invalid wavelength or cell volume.</summary>
    internal static double DefaultRadius(global::Pelrenia.Results.ResultsCell cell, double lambda)
    {
        double volume = global::Pelrenia.Math.CrystallographyMethods.CalculeVolumeCell(cell.A.Value, cell.B.Value, cell.C.Value, cell.Alpha.Value, cell.Beta.Value, cell.Gamma.Value);
        if (!(lambda > 0) || !(volume > 0)) return 0;
        return global::Pelrenia.Math.DiffractionMethods.ReciprocalSphereRadius(2000, volume, lambda);
    }

    /// <summary>Incident beam direction (unit, from the beam source C towards O) that puts p on the Ewald sphere; (1,0,0) when p is zero or lies beyond 2/λ.</summary>
    internal static BaseLibrary.Math.Point3D BeamFor(BaseLibrary.Math.Point3D p, double lambda)
    {
        double norm = p.Length();
        // θ is the Bragg angle, with sin θ = λ|p|/2. This value is the cosine between p and the
        // beam's reverse, which puts p on the sphere. Example: λ = 1.5406, |p| = 0.5 gives 0.385.
        // Points beyond 2/λ give a value above 1 and cannot be reached.
        double cosTheta = lambda * norm / 2;
        if (!(norm > 0) || !(cosTheta <= 1)) return new(1, 0, 0);
        BaseLibrary.Math.Point3D h = p * (1 / norm);
        // The helper axis must not be near-parallel to h, or the cross product is close to zero
        // and normalising it fails. |h.Z| < 0.9 guarantees a well-conditioned choice.
        BaseLibrary.Math.Point3D a = Math.Abs(h.Z) < 0.9 ? new(0, 0, 1) : new(1, 0, 0);
        BaseLibrary.Math.Point3D u = GeometryMethods.Cross(h, a).Normalize();
        // This is a unit vector with component −cosTheta along h plus a perpendicular part. |beam|
        // = 1 because the two parts are orthogonal and cos² + sin² = 1.
        return h * -cosTheta + u * Math.Sqrt(1 - cosTheta * cosTheta);
    }

    private Task OnUi(System.Action action)
    {
        if (ui is null)
        {
            action();
            return Task.CompletedTask;
        }
        return ui.RunOnUIThreadAsync(action);
    }

    private void Apply(global::Pelrenia.CIF.ReciprocalSpaceView? view, double twoTheta)
    {
        applying = true;
        try
        {
            View = view;
            if (view is not null && view.Success)
            {
                double sinTheta = view.Lambda * view.DStarMax / 2;
                // When λ·d*max/2 ≥ 1, the Bragg angle of the smallest d is undefined, so the full
                // 180° is allowed.
                TwoThetaMax = sinTheta < 1 ? DiffractionMethods.Calcule2ThetaBragg(1 / view.DStarMax, view.Lambda) : 180;
                // The clamp runs inside the applying window, so this TwoTheta change does not
                // start its own rebuild.
                TwoTheta = Math.Clamp(twoTheta, 0, TwoThetaMax);
                Beam = view.Selected is { } s ? BeamFor(Position(s), view.Lambda) : new(1, 0, 0);
                RotationAxis = AxisFor(Beam, view.Selected is { } sel ? Position(sel) : Beam);
            }
        }
        finally { applying = false; }
        // The old animation is dropped before rebuilding. openPlayer makes the next published
        // animation rewind to frame 0 and autoplay.
        Sequence = null;
        openPlayer = true;
        Rebuild(frame: true);
    }

    /// <summary>Axis about which the reciprocal point P rotates: the normal to the plane of the beam and P, cross(beam, P), normalised. When P is (nearly) parallel to the beam, any unit axis perpendicular to the beam.</summary>
    internal static BaseLibrary.Math.Point3D AxisFor(BaseLibrary.Math.Point3D beam, BaseLibrary.Math.Point3D p)
    {
        BaseLibrary.Math.Point3D c = GeometryMethods.Cross(beam, p);                      // cross(beam, P)
        // The threshold is relative to |P| (at least 1), so "parallel" does not depend on the
        // lattice scale.
        if (c.Length() > 1e-9 * Math.Max(1, p.Length())) return c.Normalize();
        BaseLibrary.Math.Point3D a = Math.Abs(beam.Normalize().Z) < 0.9 ? new(0, 0, 1) : new(1, 0, 0);
        return GeometryMethods.Cross(beam, a).Normalize();
    }

    private static BaseLibrary.Math.Point3D Position(global::Pelrenia.CIF.ReciprocalPoint p) => new(p.X, p.Y, p.Z);
    private static System.Numerics.Vector3 ToVector(BaseLibrary.Math.Point3D p) => new((float)p.X, (float)p.Y, (float)p.Z);

    private void Rebuild(bool frame)
    {
        var view = View;
        // Empty or failed views clear all derived state and cancel any rotation build. Resetting
        // builtTwoTheta to NaN means the next TwoTheta change always rebuilds.
        if (view is not { Success: true } || view.Points.Count is 0)
        {
            SummaryText = view is { Success: false } ? string.Join(" ", view.Diagnostics.Select(d => d.Message)) : string.Empty;
            ShellText = string.Empty;
            OnEwald = System.Array.Empty<int>();
            OnShell = System.Array.Empty<int>();
            rotationCancel?.Cancel();
            rotationCancel = null;
            LitByFrame = System.Array.Empty<IReadOnlyList<int>>();
            Sequence = null;
            IsPlaying = false;
            RotationText = string.Empty;
            builtTwoTheta = double.NaN;
            Scene = null;
            return;
        }
        var points = view.Points;
        // Zero-d* points (the origin) are excluded. If none remain, d*max is used so that Min
        // never throws on an empty sequence.
        double dMin = points.Where(p => p.DStar > 0).Select(p => p.DStar).DefaultIfEmpty(view.DStarMax).Min();
        double maxF2 = points.Max(p => p.F2);
        // √(F²/F²max), clamped to [0, 1]: the point's area follows its intensity
        double Ratio(double f2) => !(maxF2 > 0) ? 0 : Math.Sqrt(Math.Clamp(f2 / maxF2, 0, 1));
        // The point radii scale with the finest spacing, so neighbours never overlap: the largest
        // is 0.3·dMin, giving a diameter of 0.6·dMin. Example: dMin = 0.2 gives radii from 0.02 to
        // 0.06 and a tolerance of 0.02.
        double rMax = 0.3 * dMin, rMin = 0.1 * dMin;
        Tolerance = rMin;
        // This records the 2θ the scene was built for, which the TwoTheta subscription compares
        // against.
        builtTwoTheta = TwoTheta;
        Ring = DiffractionMethods.DebyeScherrerRing(view.Lambda, TwoTheta);
        var ewald = new List<int>();
        var shell = new List<int>();
        for (int i = 0; i < points.Count; i++)
        {
            if (Math.Abs(DiffractionMethods.EwaldDistance(Position(points[i]), Beam, view.Lambda)) <= Tolerance) ewald.Add(i);
            if (Math.Abs(points[i].DStar - Ring.DStar) <= Tolerance) shell.Add(i);
        }
        OnEwald = ewald;
        OnShell = shell;
        var spheres = PointCloudShapes.Build([.. points.Select(p => ToVector(Position(p)))], [.. points.Select(p => p.F2)], f2 => (float)(rMin + (rMax - rMin) * Ratio(f2)), new FuncColorMap(f2 => Lerp(Weak, Strong, Ratio(f2))), [.. points.Select(p => p.Status != default)], 0);
        var litSet = new HashSet<int>(ewald);
        var litMask = new bool[points.Count];
        foreach (int i in shell) litMask[i] = true;
        int index = -1;
        // The selected point is found by reference, not by value. If it is not among the points,
        // index stays −1 and no point gets the selected halo.
        for (int i = 0; i < points.Count; i++) if (ReferenceEquals(points[i], view.Selected)) index = i;
        var items = new List<SceneItem>(spheres.Length + 400);
        for (int i = 0; i < spheres.Length; i++)
            items.Add(Halo(spheres[i], spheres[i].Center, i == index, litSet.Contains(i), litMask[i]));
        IReadOnlyList<SceneItem> fixedItems = [.. Construction(view, rMin)];
        items.AddRange(fixedItems);
        if (view.Selected is { } selected)
            items.AddRange(SelectedItems(view, selected, ToVector(Position(selected)), diffracts: true));
        // The camera is animated only when replacing an existing scene. The first display snaps
        // directly.
        bool hadPlayer = Scene is not null;
        var scene = new Viewer3D.Scene(items);
        Scene = scene;
        if (frame) Frame(scene, view, animate: hadPlayer);
        // The rotation reuses the spheres, the shell mask and the fixed construction. The fixed
        // items are materialised once, so every frame shares them without rebuilding.
        StartRotation(new(points.Select(Position).ToArray(), spheres, litMask, index, view, Beam, RotationAxis, fixedItems));
        SummaryText = string.Create(CultureInfo.InvariantCulture, $"{points.Count} reciprocal lattice points with d* ≤ {view.DStarMax:F3} Å⁻¹ (d ≥ {1 / view.DStarMax:F3} Å). Ewald sphere radius 1/λ = {view.EwaldRadius:F4} Å⁻¹.");
        ShellText = string.Create(CultureInfo.InvariantCulture, $"At 2θ = {TwoTheta:F2}°, d* = {Ring.DStar:F4} Å⁻¹: {shell.Count} {(shell.Count == 1 ? "point" : "points")} on the powder sphere.");
    }

    private static SphereItem Halo(SphereItem s, System.Numerics.Vector3 centre, bool selected, bool onEwald, bool onShell)
    {
        // Halo priority is selected, then Ewald, then shell. A point on both spheres shows only
        // the Ewald halo.
        var halo = selected ? (Rgba?)SelectedHalo : onEwald ? EwaldHalo : onShell ? ShellHalo : null;
        // The original item is returned unchanged when nothing differs, avoiding an allocation per
        // point per frame.
        if (halo is null && !s.Dashed && centre == s.Center) return s;
        return new() { Id = s.Id, Pickable = s.Pickable, Center = centre, Radius = s.Radius, Color = s.Dashed ? AbsentColor : s.Color, Dashed = s.Dashed, Halo = halo };
    }

    private static IEnumerable<SceneItem> SelectedItems(global::Pelrenia.CIF.ReciprocalSpaceView view, ReciprocalPoint selected, System.Numerics.Vector3 at, bool diffracts)
    {
        var radius = (float)view.EwaldRadius;
        if (diffracts && radius > 0)
        {
            // The arrow starts at C, −beam·(1/λ), and ends at the point, showing the diffracted
            // beam from the sphere centre. It is drawn only when the point lies on the sphere in
            // that frame.
            var beamOrigin = ToVector(BeamOf(view)) * -radius;
            yield return Overlay(Viewer3D.MeshShapes.Arrow(beamOrigin, at, 0.01f * radius, 0.03f * radius, 0.08f * radius, RingColor, 16, -3));
        }
        int pickId = -22;
        var label = at;
        yield return Label(pickId, label, string.Create(CultureInfo.InvariantCulture, $"({selected.H} {selected.K} {selected.L})"));
    }

    private static BaseLibrary.Math.Point3D BeamOf(global::Pelrenia.CIF.ReciprocalSpaceView view)
        => view.Selected is { } selected ? BeamFor(Position(selected), view.Lambda) : new(1, 0, 0);

    internal static readonly System.TimeSpan RotationFrameDuration = System.TimeSpan.FromSeconds(1.0 / 15.0);                                       // 15 frames/s, 2° per frame

    /// <summary>The fixed construction: the origin O, the incident beam, the Ewald sphere about C and, when the ring exists, the powder sphere of radius d*, its Debye-Scherrer ring and the cone from C to it.</summary>
    private IEnumerable<SceneItem> Construction(global::Pelrenia.CIF.ReciprocalSpaceView view, double rMin)
    {
        float radius = (float)view.EwaldRadius;
        var centre = ToVector(Beam);
        // C sits at −beam/λ, so O lies on the Ewald sphere about C.
        var origin = centre * -radius;                                        // C, the beam source
        yield return new SphereItem { Id = -1, Center = System.Numerics.Vector3.Zero, Radius = (float)rMin, Color = Viewer3D.Rgba.Black, Pickable = false };
        yield return Overlay(Viewer3D.MeshShapes.Arrow(origin, System.Numerics.Vector3.Zero, 0.01f * radius, 0.03f * radius, 0.08f * radius, BeamColor, 16, -2));
        foreach (var segment in Viewer3D.LineShapes.WireSphere(origin, radius, EwaldColor, 6, 5, 48, 1f, -10))
            yield return segment;
        // the powder sphere at the current 2θ, its Debye-Scherrer ring and the cone from C
        var ring = Ring;
        float dStar = (float)ring.DStar;
        // d* is zero or negative when no ring exists, so the powder sphere, ring and cone are
        // omitted.
        if (dStar > 0)
        {
            foreach (var segment in Viewer3D.LineShapes.WireSphere(System.Numerics.Vector3.Zero, dStar, PowderColor, 6, 5, 48, 1f, -11))
                yield return segment;
            var center = centre * (float)ring.Distance;
            float ringRadius = (float)ring.Radius;
            foreach (var segment in Viewer3D.LineShapes.Circle(center, centre, ringRadius, RingColor, 48, 2f, 0f, -12))
                yield return segment;
            // u and v form an orthonormal basis of the ring's plane, which is perpendicular to the
            // beam. v needs no normalising because centre is unit and perpendicular to u.
            var u = System.Numerics.Vector3.Normalize(System.Numerics.Vector3.Cross(centre, System.MathF.Abs(centre.Z) < 0.9f ? System.Numerics.Vector3.UnitZ : System.Numerics.Vector3.UnitX));
            var v = System.Numerics.Vector3.Cross(centre, u);
            for (int i = 0; i < 12; i++)
            {
                float angle = i * 2 * System.MathF.PI / 12f;
                var position = center + ringRadius * (System.MathF.Cos(angle) * u + System.MathF.Sin(angle) * v);
                yield return new LineItem { Id = -13, Start = origin, End = position, Color = RingColor with { A = 110 }, Dash = 4, Pickable = false };
            }
        }
        yield return Label(-20, System.Numerics.Vector3.Zero, "O");
        yield return Label(-21, origin, "C");
    }

    private static LabelItem Label(int id, System.Numerics.Vector3 position, string text) => new() { Id = id, Position = position, Text = text, Size = 14, Offset = new(6, -6), Pickable = false };

    private static Viewer3D.MeshItem Overlay(Viewer3D.MeshItem mesh) => new() { Id = mesh.Id, Pickable = false, Positions = mesh.Positions, Indices = mesh.Indices, Color = mesh.Color, Lighting = mesh.Lighting };

    /// <summary>Builds the rotation animation on a background task and publishes it on the UI thread unless a later build or a reset has replaced it. The first build after a new reflection rewinds to the first frame and starts playing when motion is enabled; without an animation the Play command stays disabled.</summary>
    private void StartRotation(RotationInput input)
    {
        rotationCancel?.Cancel();
        var cancel = new System.Threading.CancellationTokenSource();
        rotationCancel = cancel;
        RotationTask = Task.Run(async () =>
        {
            (SceneSequence? Sequence, IReadOnlyList<IReadOnlyList<int>> Lit) built;
            try { built = BuildRotation(input, cancel.Token); }
            catch (OperationCanceledException) { return; }
            await OnUi(() =>
            {
                // Only the newest build may publish. A later StartRotation, or a reset that nulls
                // rotationCancel, replaces the token source, so a stale build that was not
                // cancelled in time is dropped here.
                if (rotationCancel != cancel) return;
                LitByFrame = built.Lit;
                Sequence = built.Sequence;
                RotationText = built.Sequence is null ? "The rotation is not animated: the lattice has too many points to draw in every frame." : string.Empty;
                if (openPlayer)
                {
                    openPlayer = false;
                    FrameIndex = 0;
                    // Autoplay respects MotionEnabled. A null delegate counts as motion being
                    // allowed.
                    IsPlaying = built.Sequence is not null && (MotionEnabled is null || MotionEnabled());
                }
            }).ConfigureAwait(false);
        });
    }

    /// <summary>Builds 180 frames of the lattice rotated about the axis, 2° apart, and for each frame the points that cross the Ewald sphere; no animation when the accumulated frame weight exceeds 4 000 000.</summary>
    private static (SceneSequence? Sequence, IReadOnlyList<IReadOnlyList<int>> Lit) BuildRotation(RotationInput input, System.Threading.CancellationToken token)
    {
        int n = input.Positions.Length;
        double inc = BaseLibrary.Math.MathMethods.Radians(2), lambda = input.View.Lambda;
        var u = new BaseLibrary.Math.Point3D[n];                              // axis × P_i
        var w = new BaseLibrary.Math.Point3D[n];                              // (axis·P_i) axis, the component along the axis
        var rotR = new double[n];
        for (int i = 0; i < n; i++)
        {
            var position = input.Positions[i];
            u[i] = GeometryMethods.Cross(input.Axis, position);
            w[i] = input.Axis * GeometryMethods.Dot(input.Axis, position);
            // This is half the arc a point travels in one 2° step. A point counts as crossing the
            // sphere within that distance, so fast-moving outer points are not missed between
            // frames. Example: |P| = 0.5 gives about 0.0087.
            rotR[i] = position.Length() * inc / 2;
        }
        var frames = new List<Scene>(180);
        var lit = new List<IReadOnlyList<int>>(180);
        long weight = 0;
        // The point is looked up by index. It is −1 when the selection was not found among the
        // points.
        var sel = input.Selected >= 0 ? input.View.Points[input.Selected] : null;
        for (int k = 0; k < 180; k++)
        {
            token.ThrowIfCancellationRequested();
            double angle = k * inc;
            double c = Math.Cos(angle), s = Math.Sin(angle);
            var items = new List<SceneItem>(n + input.FixedItems.Count + 2);
            var indices = new List<int>();
            var selPosition = System.Numerics.Vector3.Zero;
            bool selDiffracts = false;
            for (int i = 0; i < n; i++)
            {
                // This is Rodrigues' rotation formula. It needs a unit axis, which AxisFor
                // guarantees.
                var rotated = input.Positions[i] * c + u[i] * s + w[i] * (1 - c);                 // P cos + (axis × P) sin + (axis·P) axis (1 − cos)
                bool diffracts = Math.Abs(DiffractionMethods.EwaldDistance(rotated, input.Beam, lambda)) <= rotR[i];
                if (diffracts) indices.Add(i);
                var floatPosition = ToVector(rotated);
                if (i == input.Selected) { selPosition = floatPosition; selDiffracts = diffracts; }
                items.Add(Halo(input.Spheres[i], floatPosition, i == input.Selected, diffracts, input.OnShell[i]));
            }
            items.AddRange(input.FixedItems);
            if (sel is not null) items.AddRange(SelectedItems(input.View, sel, selPosition, selDiffracts));
            var scene = new Viewer3D.Scene(items);
            weight += Viewer3D.SceneSequence.WeightOf(scene);
            // The cap is checked after each frame, so a large lattice abandons the build early
            // instead of building all 180 frames. The Lit list is emptied with the sequence, so
            // LitByFrame is never longer than the frame count.
            if (weight > 4000000L) return (null, System.Array.Empty<IReadOnlyList<int>>());   // live cap: no animation
            frames.Add(scene);
            lit.Add(indices);
        }
        return (new Viewer3D.SceneSequence(frames, RotationFrameDuration, Viewer3D.SequenceRepeat.Loop, null, 4000000L), lit);
    }

    /// <summary>Frames the camera on the scene, looking perpendicular to the plane of the beam and the selected point, with the beam across the view; animated through AnimateCameraTo when requested.</summary>
    private void Frame(Viewer3D.Scene scene, global::Pelrenia.CIF.ReciprocalSpaceView view, bool animate)
    {
        var beam = ToVector(Beam);
        var up = view.Selected is { } selected ? System.Numerics.Vector3.Cross(beam, ToVector(Position(selected))) : System.Numerics.Vector3.Zero;
        if (up.LengthSquared() < 1e-12f)               // no selection, or the selected point on the beam axis: any normal to the beam
            up = System.Numerics.Vector3.Cross(beam, System.MathF.Abs(beam.Z) < 0.9f ? System.Numerics.Vector3.UnitZ : System.Numerics.Vector3.UnitX);
        up = System.Numerics.Vector3.Normalize(up);
        var target = Camera.Clone();
        // The view looks along −up, perpendicular to the beam–point plane, with the beam running
        // across the screen.
        target.LookAlong(-up, System.Numerics.Vector3.Normalize(System.Numerics.Vector3.Cross(up, beam)));
        target.Frame(scene);
        if (animate && AnimateCameraTo is { } animateTo)
            animateTo(target.State);
        else
        {
            var state = target.State;
            Camera.Set(ref state);
        }
    }

    /// <summary>Linear per-channel interpolation between two opaque colours.</summary>
    private static Viewer3D.Rgba Lerp(Viewer3D.Rgba a, Viewer3D.Rgba b, double t) => new((byte)Math.Round(a.R + (b.R - a.R) * t), (byte)Math.Round(a.G + (b.G - a.G) * t), (byte)Math.Round(a.B + (b.B - a.B) * t));

    /// <summary>
    /// These colours are blended per channel by Lerp, using √(F²/F²max) as the weight.
    /// </summary>
    private static readonly Viewer3D.Rgba Weak = new(158, 202, 225), Strong = new(8, 81, 156);   // light → dark sequential blue
    private static readonly Viewer3D.Rgba AbsentColor = new(120, 120, 120);                       // dashed (absent) points
    private static readonly Viewer3D.Rgba SelectedHalo = new(255, 200, 0);                        // halo of the selected point
    private static readonly Viewer3D.Rgba EwaldHalo = new(230, 159, 0);                           // halo of a point on the Ewald sphere
    private static readonly Viewer3D.Rgba ShellHalo = new(213, 62, 79);                           // halo of a point on the powder sphere
    private static readonly Viewer3D.Rgba EwaldColor = new(230, 159, 0);                          // the Ewald sphere
    private static readonly Viewer3D.Rgba PowderColor = new(150, 150, 150);                       // the powder sphere
    private static readonly Viewer3D.Rgba RingColor = new(213, 62, 79);                           // Debye-Scherrer ring, its cone and the diffracted beam
    private static readonly Viewer3D.Rgba BeamColor = new(110, 110, 110);                         // incident beam

    /// <summary>Inputs of the background rotation build, handed to the worker and not changed afterwards.</summary>
    private sealed record RotationInput(BaseLibrary.Math.Point3D[] Positions, Viewer3D.SphereItem[] Spheres, bool[] OnShell, int Selected, global::Pelrenia.CIF.ReciprocalSpaceView View, BaseLibrary.Math.Point3D Beam, BaseLibrary.Math.Point3D Axis, IReadOnlyList<Viewer3D.SceneItem> FixedItems);
}
