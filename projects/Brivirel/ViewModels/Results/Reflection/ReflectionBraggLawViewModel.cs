using System.Globalization;
using System.Numerics;
using System.Reactive;
using BaseLibrary;
using BaseLibrary.Math;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Math;
using Viewer3D;
using Unit = ReactiveUI.Primitives.RxVoid;

namespace Brivirel.ViewModels.Results.Reflection;

/// <summary>
/// The view of a Bragg-law result: a scene that sweeps the incidence angle through the Bragg angle.
/// It shows the path difference Δ = 2d·sinθ between rays scattered by neighbouring planes. Beside
/// it is the eight-plane intensity curve, with a marker at the current angle.
/// </summary>
public sealed partial class ReflectionBraggLawViewModel : ViewModelBase
{
    /// <summary>Eight planes in the intensity curve.</summary>
    private const int PlaneCount = 8;

    /// <summary>Odd, so the middle sample of the curve falls on the Bragg angle.</summary>
    private const int CurveSamples = 121;

    /// <summary>Odd, so the middle frame of the sweep shows the Bragg angle.</summary>
    private const int FrameCount = 41;

    /// <summary>One frame every 100 ms.</summary>
    internal static readonly TimeSpan FrameDuration = TimeSpan.FromMilliseconds(100);

    /// <summary>
    /// A sweep heavier than this is not animated. The view then falls back to a static figure.
    /// </summary>
    internal long MaxWeight { get; } = 4000000;

    // A translucent blue-grey plane family, grey rays, a red path difference, a blue intensity
    // curve, a grey axis and an orange marker.
    private static readonly Rgba PlaneColor = new(120, 144, 156, 90);
    private static readonly Rgba BeamColor = new(110, 110, 110);
    private static readonly Rgba DeltaColor = new(213, 62, 79);
    private static readonly Rgba CurveColor = new(8, 81, 156);
    private static readonly Rgba AxisColor = new(150, 150, 150);
    private static readonly Rgba MarkerColor = new(230, 159, 0);

    private readonly IUIThreadServices? ui;

    private BraggRequest? last;
    private CancellationTokenSource? buildCancel;

    private IReadOnlyList<string> captions = [];

    internal ReflectionBraggLawViewModel(IUIThreadServices? ui)
    {
        this.ui = ui;

        PlayCommand = ReactiveCommand.Create(() => { IsPlaying = !IsPlaying; }, this.WhenAnyValue(x => x.HasSequence));

        this.WhenAnyValue(x => x.Sequence, x => x.FrameIndex)
            .Subscribe(v =>
            {
                SceneSequence? seq = v.Property1;
                HasSequence = seq is not null;
                LastFrameIndex = seq is null ? 0 : seq.Frames.Count - 1;
                // Shows no caption while the captions and the sequence disagree in count. The
                // index is clamped to the last frame.
                FrameCaption = seq is null || captions.Count != seq.Frames.Count
                    ? string.Empty
                    : captions[Math.Clamp(v.Property2, 0, seq.Frames.Count - 1)];
            });

        this.WhenAnyValue(x => x.IsPlaying).Subscribe(playing => PlayText = playing ? "Pause" : "Play");
    }

    [Reactive]
    public partial Scene? Scene { get; private set; }

    [Reactive]
    public partial SceneSequence? Sequence { get; private set; }

    [Reactive]
    public partial int FrameIndex { get; set; }

    [Reactive]
    public partial bool IsPlaying { get; set; }

    [Reactive]
    public partial double PlaybackRate { get; set; } = 1d;

    [Reactive]
    public partial bool HasSequence { get; private set; }

    [Reactive]
    public partial int LastFrameIndex { get; private set; }

    [Reactive]
    public partial string FrameCaption { get; private set; } = string.Empty;

    [Reactive]
    public partial string PlayText { get; private set; } = "Play";

    [Reactive]
    public partial string SummaryText { get; private set; } = string.Empty;

    [Reactive]
    public partial string AnimationText { get; private set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> PlayCommand { get; }

    public Func<bool>? MotionEnabled { get; set; }

    /// <summary>
    /// The panel's own camera. It is framed on the middle frame of the sweep.
    /// </summary>
    public Camera Camera { get; } = new();

    /// <summary>The latest build.</summary>
    private Task RequestTask { set; get; } = Task.CompletedTask;

    private IReadOnlyList<double> Thetas { set; get; } = [];

    private double ThetaBragg { set; get; } = double.NaN;

    private IReadOnlyList<Scene> Frames { set; get; } = [];

    /// <summary>
    /// Builds the sweep for <paramref name="request"/> in the background and shows it. The same
    /// request a second time is ignored.
    /// </summary>
    /// <param name="request">The run's input.</param>
    public void Show(BraggRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Equality is whatever BraggRequest defines. A request equal to the last one keeps the
        // current sweep and does not restart the build.
        if (request == last)
        {
            return;
        }

        last = request;
        // Cancels the earlier build. It may still have passed its last cancellation check, which
        // is why the reference check below is still needed.
        buildCancel?.Cancel();

        var cancel = new CancellationTokenSource();
        buildCancel = cancel;
        // Read on the calling thread, so the background build does not touch the instance.
        long maxWeight = MaxWeight;
        RequestTask = Task.Run(async () =>
        {
            Built? built;

            try
            {
                built = Build(request, maxWeight, cancel.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            // Apply sets reactive properties, so it runs on the UI thread. A null built also goes
            // through, which shows the "no Bragg angle" summary.
            await OnUi(() =>
            {
                // Superseded while running? Leave the result that came after undisturbed.
                if (ReferenceEquals(buildCancel, cancel))
                {
                    Apply(request, built);
                }
            }).ConfigureAwait(false);
        });
    }

    /// <summary>
    /// Empties the panel and cancels any build that is still running.
    /// </summary>
    public void Clear()
    {
        last = null;
        // A build that is still running sees the reference check fail and drops its result.
        buildCancel?.Cancel();
        buildCancel = null;
        Apply(null, null);
    }

    private Task OnUi(Action action)
    {
        if (ui is null)
        {
            action();
            return Task.CompletedTask;
        }

        return ui.RunOnUIThreadAsync(action);
    }

    private void Apply(BraggRequest? request, Built? built)
    {
        // Stops playback before the frames are replaced, so the player never steps into a sequence
        // that is being swapped out.
        IsPlaying = false;

        captions = built?.Captions ?? [];
        Thetas = built?.Thetas ?? [];
        ThetaBragg = built?.ThetaBragg ?? double.NaN;
        Frames = built?.Frames ?? [];

        // Sequence is reset before the new one is assigned. The subscription in the constructor
        // then sees the captions and the sequence change together, so the caption count matches
        // the frame count.
        Sequence = null;
        FrameIndex = 0;

        if (request is null || built is null)
        {
            Scene = null;
            AnimationText = string.Empty;
            SummaryText = request is null ? string.Empty : "This reflection has no Bragg angle at this wavelength: λ/2d is above 1.";

            return;
        }

        // Looking onto the figure from slightly above, 15° off straight on.
        float level = (float)MathMethods.Radians(15);

        // The middle frame (index 20 of 41) is the Bragg angle. It serves as the still image and
        // fixes the camera's framing.
        var scene = built.Frames[FrameCount / 2];

        Scene = scene;

        // The framing is worked out on a clone and then copied back with Set in a single step.
        var cameraState = Camera.Clone();
        cameraState.LookAlong(new Vector3(0, -MathF.Sin(level), -MathF.Cos(level)), Vector3.UnitY);
        cameraState.Frame(scene);
        var state = cameraState.State;
        Camera.Set(ref state);

        // A sweep that is too heavy gets no sequence at all, so HasSequence stays false and the
        // play command is disabled.
        Sequence = built.Fits ? new SceneSequence(built.Frames, FrameDuration, SequenceRepeat.PingPong, null, 4000000) : null;
        AnimationText = built.Fits
            ? string.Empty
            : "The sweep is not animated: the scene is too heavy to draw in every frame.";
        // Autoplay happens only when the sweep fits and motion is allowed. With no MotionEnabled
        // callback, motion counts as allowed.
        IsPlaying = built.Fits && (MotionEnabled?.Invoke() ?? true);

        SummaryText = string.Create(CultureInfo.InvariantCulture, $"d = {request.D:F4} Å, λ = {request.Lambda:F5} Å: Bragg angle θ = {built.ThetaBragg:F2}° (2θ = {2 * built.ThetaBragg:F2}°). The sweep goes from θ = {built.Thetas[0]:F2}° to {built.Thetas[^1]:F2}° and back.");
    }

    /// <summary>
    /// Returns null when λ/2d gives no Bragg angle, i.e. when the Bragg angle comes back NaN or not
    /// positive. The middle index always holds the exact Bragg angle, and the other entries are
    /// spaced evenly from center − swing to center + swing. Example: with count = 41, middle = 20
    /// and the step is swing/20.
    /// </summary>
    internal static double[]? SweepThetas(double d, double lambda, int count)
    {
        double center = DiffractionMethods.Calcule2ThetaBragg(d, lambda) / 2;

        if (double.IsNaN(center) || center <= 0)
        {
            return null;
        }

        // A wavelength 25 % shorter gives a smaller Bragg angle and a 25 % longer one gives a
        // larger angle. These bound the swing on each side so the sweep stays between those
        // neighbouring angles.
        double refined = DiffractionMethods.Calcule2ThetaBragg(d, lambda * 0.75) / 2;
        double coarse = DiffractionMethods.Calcule2ThetaBragg(d, lambda * 1.25) / 2;

        // When 1.25·λ/2d is above 1, the longer wavelength has no Bragg angle, and the 89° ceiling
        // bounds that side instead.
        if (double.IsNaN(coarse))
        {
            coarse = 89;
        }

        // The swing stays short of the Bragg angles of the wavelengths 25 % shorter and longer,
        // and within 0.5° to 89°.
        double swing = Math.Min(Math.Min(coarse - center, center - refined), Math.Min(89 - center, center - 0.5));
        // The negated test also turns a NaN swing into 0. Every angle then equals the center, and
        // CurvePoint puts each point at mid-width.
        if (!(swing > 0))
        {
            swing = 0;
        }

        int middle = count / 2;
        var thetas = new double[count];

        for (int index = 0; index < count; index++)
        {
            thetas[index] = index == middle ? center : center + swing * (index - middle) / middle;
        }

        return thetas;
    }

    private static Built? Build(BraggRequest request, long maxWeight, CancellationToken token)
    {
        double d = request.D;
        double lambda = request.Lambda;

        double[]? thetas = d > 0 && lambda > 0 ? SweepThetas(d, lambda, FrameCount) : null;

        if (thetas is null)
        {
            return null;
        }

        const int middle = FrameCount / 2;

        // Uses the same d and λ that just gave a non-null sweep, so this call cannot return null
        // either. The curve spans the same end angles as the frames, and the marker therefore
        // stays on the axis.
        double[] samples = SweepThetas(d, lambda, CurveSamples)!;
        double center = thetas[middle];
        // The curve points do not depend on θ. They are computed once and shared by all 41 frames.
        var frame = Curve(d, lambda, samples);
        var frames = new List<Scene>(FrameCount);
        var captions = new List<string>(FrameCount);
        long weight = 0;

        for (int index = 0; index < FrameCount; index++)
        {
            // Cancellation is checked once per frame. The OperationCanceledException is caught in
            // Show, which then returns without touching the panel.
            token.ThrowIfCancellationRequested();

            var scene = Frame(d, lambda, thetas[index], frame);

            weight += SceneSequence.WeightOf(scene);
            frames.Add(scene);
            // At the middle frame Δ = 2d·sinθ_B = λ, so the ratio reads 1.000 there, which is the
            // in-phase caption.
            double ratio = DiffractionMethods.BraggPathDifference(d, thetas[index]) / lambda;
            string caption = string.Create(CultureInfo.InvariantCulture, $"θ = {thetas[index]:F2}°, Δ/λ = {ratio:F3}");
            captions.Add(index == middle
                ? caption + ": the scattered waves leave in phase"
                : caption);
        }

        // Fits compares the summed weight of all frames with the limit captured when the build
        // started.
        return new Built(center, thetas, frames, captions, weight <= maxWeight);
    }

    /// <summary>
    /// The relative eight-plane intensity at <paramref name="theta"/>.
    /// </summary>
    /// <param name="d">The atomic interplanar distance, in Å.</param>
    /// <param name="lambda">The wavelength, in Å.</param>
    /// <param name="theta">The incidence angle, in degrees.</param>
    /// <returns>The eight-plane intensity, relative to its maximum at <i>N</i>² = 64.</returns>
    private static double Relative(double d, double lambda, double theta)
    {
        // Divides by N² = 64, the peak value, so the Bragg angle maps to 1 and the marker reaches
        // the top of the panel.
        return DiffractionMethods.PlanesInterference(PlaneCount, 2 * Math.PI * DiffractionMethods.BraggPathDifference(d, theta) / lambda) / (PlaneCount * PlaneCount);
    }

    /// <summary>
    /// The intensity curve to the right of the planes, drawn over the sample angles.
    /// </summary>
    private static CurveFrame Curve(double d, double lambda, double[] samples)
    {
        float box = (float)d;

        float x0 = 4.5f * box;
        float width = 4f * box;
        float y0 = -3f * box;
        float height = 3f * box;

        double thetaMin = samples[0];
        double thetaMax = samples[^1];
        var points = new Vector3[samples.Length];

        for (int step = 0; step < samples.Length; step++)
        {
            points[step] = CurvePoint(samples[step], Relative(d, lambda, samples[step]), thetaMin, thetaMax, x0, width, y0, height);
        }

        return new CurveFrame(thetaMin, thetaMax, x0, width, y0, height, points);
    }

    /// <summary>
    /// The static intensity curve's geometry, computed once per build.
    /// </summary>
    private sealed record CurveFrame(double ThetaMin, double ThetaMax,
        float X0, float Width, float Y0, float Height,
        Vector3[] Points);

    /// <summary>
    /// A point on the intensity curve: the abscissa interpolates the panel's width between the
    /// sweep's end angles, the ordinate scales the relative intensity by the panel's height.
    /// </summary>
    private static Vector3 CurvePoint(double theta, double relative, double min, double max,
        float x0, float width, float y0, float height)
    {
        // When the sweep collapses to a single angle, every point is placed at the middle of the
        // width rather than dividing by zero.
        double t = max > min ? (theta - min) / (max - min) : 0.5;

        return new Vector3(x0 + (float)(t * width), y0 + (float)(relative * height), 0);
    }

    /// <summary>
    /// One animation frame at the incidence angle <paramref name="theta"/>. It holds the plane family
    /// and the incident and scattered rays at O and at one spacing below O. The path difference
    /// on the lower ray is drawn in red. It also holds the intensity curve with a marker at
    /// <paramref name="theta"/>, and the labels.
    /// </summary>
    private static Scene Frame(double d, double lambda, double theta, CurveFrame curve)
    {
        float box = (float)d;

        double angle = MathMethods.Radians(theta);
        float cos = (float)Math.Cos(angle);
        float sin = (float)Math.Sin(angle);
        var scattered = new Vector3(cos, -sin, 0);
        var delta = new Vector3(cos, sin, 0);
        var a = Vector3.Zero;
        var o = new Vector3(0, -box, 0);
        // Half of Δ is marked off on each side of O, so the two red segments together equal
        // 2d·sinθ.
        float excess = (float)(DiffractionMethods.BraggPathDifference(d, theta) / 2);
        // The scattered vector is used here as the incident direction: the incoming ray arrives
        // along it.
        var beamLower = o - scattered * excess;
        var beamEnd = o + delta * excess;

        float length = 3.2f * box;
        float shaft = 0.025f * box;
        float head = 0.08f * box;
        float headLength = 0.25f * box;
        var items = new List<SceneItem>(64);

        // The clip box is 8d wide and 3d tall, starting at (−4d, −3d), so the plane family holds
        // lines at y = 0, −d, −2d and −3d.
        var boundary = new CellBox(new Vector3(-4, -3, -1.5f) * box, new Vector3(8 * box, 0, 0), new Vector3(0, 3 * box, 0), new Vector3(0, 0, 3 * box));

        items.AddRange(PlaneFamilyShapes.Build(Vector3.UnitY, box, 0, 3, boundary, PlaneColor, null, PlaneColor, 0));
        items.Add(Arrow(a - scattered * length, a, shaft, head, headLength, BeamColor, -1));
        items.Add(Arrow(a, a + delta * length, shaft, head, headLength, BeamColor, -2));
        items.Add(Arrow(o - scattered * length, o, shaft, head, headLength, BeamColor, -3));
        items.Add(Arrow(o, o + delta * length, shaft, head, headLength, BeamColor, -4));
        items.Add(new LineItem { Id = -5, Start = beamLower, End = o, Color = DeltaColor, Width = 4, Pickable = false });
        items.Add(new LineItem { Id = -6, Start = o, End = beamEnd, Color = DeltaColor, Width = 4, Pickable = false });
        items.Add(new LineItem { Id = -7, Start = a, End = beamLower, Color = BeamColor, Dash = 4, Pickable = false });
        // Both dashed construction lines share Id −7.
        items.Add(new LineItem { Id = -7, Start = a, End = beamEnd, Color = BeamColor, Dash = 4, Pickable = false });

        // The curve segments are rebuilt as plain LineItems so they are not pickable, like every
        // other item in the figure.
        foreach (var sample in LineShapes.Polyline(curve.Points, CurveColor, 2, null, CurveColor, 2, false, -8))
        {
            items.Add(new LineItem { Id = sample.Id, Start = sample.Start, End = sample.End, Color = sample.Color, Width = sample.Width, Pickable = false });
        }

        items.Add(new LineItem { Id = -9, Start = new Vector3(curve.X0, curve.Y0, 0), End = new Vector3(curve.X0 + curve.Width, curve.Y0, 0), Color = AxisColor, Pickable = false });
        var marker = CurvePoint(theta, Relative(d, lambda, theta), curve.ThetaMin, curve.ThetaMax,
            curve.X0, curve.Width, curve.Y0, curve.Height);
        items.Add(new SphereItem { Id = -10, Center = marker, Radius = 0.09f * box, Color = MarkerColor, Pickable = false });

        items.Add(Label(-20, new Vector3(curve.X0, curve.Y0 + curve.Height * 1.1f, 0), "N = 8 planes"));
        items.Add(Label(-21, beamEnd, "Δ = 2d sinθ"));
        items.Add(Label(-22, new Vector3(-0.3f * box, -0.5f * box, 0), "d"));

        return new Scene(items);
    }

    private static MeshItem Arrow(Vector3 start, Vector3 end,
        float shaft, float head, float headLength, Rgba color, int id)
    {
        var raw = MeshShapes.Arrow(start, end, shaft, head, headLength, color, 16, id);

        return new MeshItem { Id = raw.Id, Pickable = false, Positions = raw.Positions, Indices = raw.Indices, Color = raw.Color, Lighting = raw.Lighting };
    }

    private static LabelItem Label(int id, Vector3 position, string text)
    {
        return new LabelItem { Id = id, Position = position, Text = text, Size = 14, Offset = new Vector2(6, -6), Pickable = false };
    }

    /// <summary>
    /// The output of a build: the sweep's angles, frames and captions, and whether the sweep is
    /// light enough to animate.
    /// </summary>
    private sealed record Built(double ThetaBragg, IReadOnlyList<double> Thetas, IReadOnlyList<Scene> Frames, IReadOnlyList<string> Captions, bool Fits);
}
