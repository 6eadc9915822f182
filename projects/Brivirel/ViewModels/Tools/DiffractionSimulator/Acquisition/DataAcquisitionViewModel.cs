/*
 * Turns a simulated pattern into a playable sequence of detector frames and plays them back. Show
 * and any change of geometry, detector or fixed angle go through Invalidate, which clears the old
 * sequence, marks a build as pending and calls TryBuild. TryBuild starts the build only while the
 * page is shown and the module is active, so a later visibility change can start a build that was
 * held back. Each build runs on Task.Run with its own cancellation source, and its result is
 * applied on the UI thread only if that source is still the current one. Playback ticks on the
 * animation scheduler: each tick advances a fractional playhead, and the FrameIndex subscription
 * renders that frame into the scenes and the chart.
 */
using Unit = ReactiveUI.Primitives.RxVoid;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Results;
using Brivirel.ViewModels.Tools.Diffractometer.Scene;
using ReactiveUI.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Diffractometer;
using Pelrenia.SearchMatch;
using System.Collections.Immutable;
using System.Numerics;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using BaseLibrary.DependencyInjection;
using Viewer3D;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator.Acquisition;

public sealed partial class DataAcquisitionViewModel : ViewModelBase
{
    /// <summary>
    /// Bounds on what Advance adds to the playhead per tick; at 0.25 the player takes four ticks to
    /// move one frame.
    /// </summary>
    public const double MinimumPlaybackRate = 0.25;
    public const double MaximumPlaybackRate = 4.0;

    internal const string EmptyText = "Run a full simulation to acquire it.";
    internal const string BuildingText = "Building the frames…";
    internal const string BuildFailedText = "The acquisition could not be built. The frames stopped computing on an unexpected condition."
        + " Change the geometry or the detector and try again.";

    /// <summary>
    /// About 30 ticks a second (1000 / 33 ≈ 30.3), so a rate of 1 plays roughly 30 frames a second.
    /// </summary>
    public static readonly TimeSpan FrameTick = TimeSpan.FromMilliseconds(33);
    /// <summary>
    /// Every value of the enum, offered as the detector choice.
    /// </summary>
    public static IReadOnlyList<AcquisitionDetector> Detectors { get; } = Enum.GetValues<AcquisitionDetector>();

    // Blue cones against the orange highlight of the frame being shown.
    private static readonly Rgba SeriesColor = new(30, 136, 229, 255);
    private static readonly Rgba HighlightColor = new(255, 143, 0, 255);

    /// <summary>
    /// Ticks land on this scheduler, which defaults to the task pool, so Advance is sent back
    /// through OnUi.
    /// </summary>
    private readonly IScheduler animationScheduler;
    private readonly IDiffractometerCalculator calculator;
    /// <summary>
    /// When null, OnUi runs actions inline on the calling thread.
    /// </summary>
    private readonly BaseLibrary.IUIThreadServices? ui;

    /// <summary>
    /// The last pattern given to Show; while it is null, Invalidate and TryBuild do nothing.
    /// </summary>
    private SimulatedPattern? pattern;
    /// <summary>
    /// The pattern the current Sequence was built from, kept beside it so a frame's chart always
    /// pairs a sequence with its own pattern.
    /// </summary>
    private SimulatedPattern? sequencePattern;
    private double lambda;
    private AnodeMaterial anode = AnodeMaterial.Mo;
    private bool hasKAlpha2;
    /// <summary>
    /// Source for the build in flight, or null. Its identity also marks which build is current when
    /// a result comes back.
    /// </summary>
    private CancellationTokenSource? buildCancel;
    /// <summary>
    /// openPlayer means the next applied sequence starts at frame 0 and may start playing;
    /// playRequested means a click asked for it, which skips the MotionEnabled check.
    /// </summary>
    private bool openPlayer, playRequested;
    /// <summary>
    /// The tick subscription; it is replaced or disposed on every IsPlaying change.
    /// </summary>
    private IDisposable? player;
    /// <summary>
    /// Fractional play position; FrameIndex is its whole part, so slow rates still move forward.
    /// </summary>
    private double playhead;
    /// <summary>
    /// Static cones from the last successful build, passed to the next build as a cache.
    /// </summary>
    private StaticCones? cones;

    public DataAcquisitionViewModel(IScheduler? animationScheduler = null,
        IDiffractometerCalculator? calculator = null, BaseLibrary.IUIThreadServices? ui = null)
    {
        this.animationScheduler = animationScheduler ?? TaskPoolScheduler.Default;
        // An injected calculator wins, then a registered one, and only then a new default
        // instance.
        this.calculator = calculator ?? Locator.ConstantContainer.Resolve<IDiffractometerCalculator>()
            ?? new DiffractometerCalculator();

        this.ui = ui ?? Locator.ConstantContainer.Resolve<BaseLibrary.IUIThreadServices>();
        Mode = GoniometerMode.BraggBrentanoSymmetric;
        Detector = AcquisitionDetector.Point;
        FixedOmegaDeg = 10;
        PlaybackRate = 1;
        PlayText = "Play";
        Caption = EmptyText;
        // A placeholder until a built sequence supplies its own scale note.
        ScaleNote = SceneOptions.ScaleNoteFor(new SceneOptions().EffectiveAngleFactor);
        ConesCamera = new Camera();
        // A fixed viewing direction; Apply only reframes the camera when the static cones change.
        ConesCamera.LookAlong(Vector3.Normalize(new Vector3(1, -0.35f, -0.30f)), Vector3.UnitY);
        ConesScene = Scene.Empty;

        Phases = Array.Empty<string>();
        Chart = new SimulatorChartViewModel();

        // Play is also enabled while a build is pending, because pressing it then requests that
        // build.
        PlayCommand = ReactiveCommand.Create(TogglePlay, this.WhenAnyValue(x => x.HasSequence, x => x.HasPendingBuild)
            .Select(v => v.Property1 || v.Property2));
        StopCommand = ReactiveCommand.Create(Stop);

        // The fixed-angle toggle is offered only for parallel beam and transmission flat plate.
        // UsesFixedOmega asks the frame builder whether the angle actually applies.
        this.WhenAnyValue(x => x.Mode, x => x.HasFixedOmega)
            .Subscribe(v =>
            {
                CanToggleFixedOmega = v.Property1 is GoniometerMode.ParallelBeam or GoniometerMode.TransmissionFlatPlate;
                UsesFixedOmega = AcquisitionFrameBuilder.UsesFixedOmega(v.Property1, v.Property2 ? FixedOmegaDeg : null);
            });
        // A change of geometry, detector or fixed angle is a change of the sequence.
        this.WhenAnyValue(x => x.Mode, x => x.Detector, x => x.HasFixedOmega, x => x.FixedOmegaDeg)
            .Skip(1)
            .Subscribe(_ => Invalidate());
        // Skip(1) drops the value emitted on subscription, so construction itself neither builds
        // nor stops anything.
        this.WhenAnyValue(x => x.IsPageShown, x => x.IsActive)
            .Skip(1)
            .Subscribe(_ => OnVisibility());

        // A FrameIndex set from outside moves the playhead to it. When Advance sets it, the whole
        // part already matches and the fraction is kept: playhead 3.75 gives index 3, and 3.75
        // stays.
        this.WhenAnyValue(x => x.FrameIndex).Skip(1).Subscribe(index =>
        {
            if ((int)playhead != index)
                playhead = index;
            ApplyFrame(index);
        });
        // The label subscription below has no Skip, so the button text is also set at
        // construction.
        this.WhenAnyValue(x => x.IsPlaying).Skip(1).Subscribe(OnPlaying);
        this.WhenAnyValue(x => x.IsPlaying).Subscribe(playing => PlayText = playing ? "Pause" : "Play");
    }

    [Reactive]
    public partial GoniometerMode Mode { get; set; }

    [Reactive]
    public partial AcquisitionDetector Detector { get; set; }

    [Reactive]
    public partial double FixedOmegaDeg { get; set; }

    [Reactive]
    public partial bool HasFixedOmega { get; set; }

    [Reactive]
    public partial bool UsesFixedOmega { get; private set; }

    [Reactive]
    public partial bool CanToggleFixedOmega { get; private set; }

    /// <summary>The phases that can be acquired.</summary>
    [Reactive]
    public partial IReadOnlyList<string> Phases { get; private set; }

    [Reactive]
    public partial bool HasPhaseChoice { get; private set; }

    /// <summary>The phase to acquire.</summary>
    [Reactive]
    public partial string SelectedPhase { get; set; }

    /// <summary>The one camera the cones scene is drawn through. The movie changes what is
    /// drawn, never where you are.</summary>
    public Camera ConesCamera { get; }

    /// <summary>The built sequence, or nothing while none is built.</summary>
    [Reactive]
    public partial AcquisitionSequence? Sequence { get; private set; }

    [Reactive]
    public partial bool HasSequence { get; private set; }

    [Reactive]
    public partial bool HasPendingBuild { get; private set; }

    /// <summary>The frame shown.</summary>
    [Reactive]
    public partial int FrameIndex { get; set; }

    [Reactive]
    public partial int MaxFrameIndex { get; private set; }

    [Reactive]
    public partial bool IsPlaying { get; set; }

    /// <summary>The label of the player's play–pause button.</summary>
    [Reactive]
    public partial string PlayText { get; private set; }

    /// <summary>Frames the player advances per tick, clamped between the minimum and maximum rate.</summary>
    [Reactive]
    public partial double PlaybackRate { get; set; }

    [Reactive]
    public partial bool IsBusy { get; private set; }

    /// <summary>Whether the page is on screen. The player stops when it is not.</summary>
    [Reactive]
    public partial bool IsPageShown { get; set; }

    /// <summary>Whether this module is the one the user is on. Nothing builds or plays while it is not.</summary>
    [Reactive]
    public partial bool IsActive { get; set; }

    [Reactive]
    public partial DiffractometerScene? EquatorialScene { get; private set; }

    [Reactive]
    public partial DiffractometerScene? FrontScene { get; private set; }

    [Reactive]
    public partial Scene ConesScene { get; private set; }

    [Reactive]
    public partial string Caption { get; private set; }

    [Reactive]
    public partial string? ConesNote { get; private set; }

    [Reactive]
    public partial string? IntensityNote { get; private set; }

    [Reactive]
    public partial string? KAlpha2Note { get; private set; }

    [Reactive]
    public partial string ScaleNote { get; private set; }

    [Reactive]
    public partial string? ErrorText { get; private set; }

    [Reactive]
    public partial string? RangeNote { get; private set; }

    [Reactive]
    public partial string? RingsNote { get; private set; }

    public SimulatorChartViewModel Chart { get; }

    public ReactiveCommand<Unit, Unit> PlayCommand { get; }
    public ReactiveCommand<Unit, Unit> StopCommand { get; }

    /// <summary>Whether a built sequence may start playing on its own. A pressed play button
    /// does not ask.</summary>
    public Func<bool>? MotionEnabled { get; set; }

    /// <summary>The running build, for tests to await.</summary>
    internal Task? BuildTask { get; private set; }

    /// <summary>
    /// Stores the pattern and beam settings, offers the single given phase (so HasPhaseChoice ends
    /// up false) and rebuilds.
    /// </summary>
    public void Show(SimulatedPattern pattern, double lambda, AnodeMaterial anode = AnodeMaterial.Mo,
        bool hasKAlpha2 = false, string? phase = null)
    {
        ArgumentNullException.ThrowIfNull(pattern);
        this.pattern = pattern;
        this.lambda = lambda;
        this.anode = anode;
        this.hasKAlpha2 = hasKAlpha2;
        Phases = [phase ?? "Phase"];
        HasPhaseChoice = Phases.Count > 1;
        SelectedPhase = Phases[0];
        Invalidate();
    }

    /// <summary>Cancels a running build and stops the player.</summary>
    public void Stop()
    {
        // Cancelling leaves the build pending when there is a pattern, so the next play click or
        // visibility change starts it again.
        if (buildCancel is not null)
        {
            buildCancel.Cancel();
            buildCancel = null;
            HasPendingBuild = pattern is not null;
        }

        // A plain Stop forgets what a click asked for: a build that lands later must not play.
        openPlayer = false;
        playRequested = false;
        IsBusy = false;
        IsPlaying = false;
        // The playhead is reset before FrameIndex, so the FrameIndex subscription sees them
        // already in agreement.
        playhead = 0;
        FrameIndex = 0;
    }

    /// <summary>
    /// What the detector has shown at <paramref name="frame"/>: the built intensity before the
    /// frame's new bins, those bins scaled by the frame's exposure, and nothing beyond.
    /// </summary>
    internal static double[] RevealedIntensity(double[] built, AcquisitionFrame frame)
    {
        ArgumentNullException.ThrowIfNull(built);
        ArgumentNullException.ThrowIfNull(frame);

        var intensity = new double[built.Length];
        for (var bin = 0; bin < intensity.Length; bin++)
            intensity[bin] = bin < frame.NewFrom ? built[bin] : bin <= frame.RevealedThrough ? built[bin] * frame.Exposure : double.NaN;

        return intensity;
    }

    /// <summary>
    /// Discards the current sequence and rebuilds from the stored pattern.
    /// </summary>
    private void Invalidate()
    {
        if (pattern is null)
            return;

        if (buildCancel is not null)
        {
            buildCancel.Cancel();
            buildCancel = null;
            IsBusy = false;
        }

        HasPendingBuild = true;
        // A fresh sequence restarts at frame 0 and may start playing. A change of settings is not
        // a click, so playRequested is cleared.
        openPlayer = true;
        playRequested = false;
        IsPlaying = false;
        Sequence = null;
        sequencePattern = null;
        HasSequence = false;
        MaxFrameIndex = 0;
        RangeNote = null;
        ConesNote = null;
        IntensityNote = null;
        KAlpha2Note = null;
        ErrorText = null;
        // HasPendingBuild is already true at this point, so ClearFrame shows the empty caption.
        ClearFrame();

        TryBuild();
    }

    /// <summary>
    /// Hiding stops the player but keeps the sequence; showing again starts any build that is still
    /// pending.
    /// </summary>
    private void OnVisibility()
    {
        if (!IsPageShown || !IsActive)
        {
            IsPlaying = false;
            return;
        }

        TryBuild();
    }

    private void TryBuild()
    {
        // Clearing HasPendingBuild before starting means a second call cannot start the same build
        // twice.
        if (!HasPendingBuild || pattern is not { } source || !IsPageShown || !IsActive)
            return;

        HasPendingBuild = false;
        // The fixed angle is passed only when the builder would use it; otherwise it is null.
        // MaxFrames caps the sequence at 400 frames.
        var omega = AcquisitionFrameBuilder.UsesFixedOmega(Mode, HasFixedOmega ? FixedOmegaDeg : null) ? FixedOmegaDeg : (double?)null;
        StartBuild(new AcquisitionInput(source, Mode, Detector, omega, lambda, anode, hasKAlpha2, MaxFrames: 400));
    }

    private void StartBuild(AcquisitionInput input)
    {
        // Replacing buildCancel makes any older build find a different source when it completes,
        // so its result is dropped.
        buildCancel?.Cancel();
        var cancel = new CancellationTokenSource();
        buildCancel = cancel;
        IsBusy = true;
        Caption = BuildingText;

        // The cache is read on the UI thread before the task starts.
        var cache = cones;
        BuildTask = Task.Run(async () =>
        {
            AcquisitionSequence? sequence = null;
            StaticCones? built = null;
            var failed = false;
            try
            {
                // The build runs synchronously on the pool thread and checks the token while it
                // runs.
                sequence = AcquisitionFrameBuilder.Build(input, calculator, cancel.Token);

                // The static cones are drawn once and reused while they still fit the sequence.
                if (sequence.Frames.Count > 0)
                    built = StaticCones.For(input, sequence, cache);
            }
            catch (OperationCanceledException)
            {
                // A cancelled build applies nothing; whoever cancelled it has already set the
                // state.
                return;
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                // Any other failure turns into the failure message. OutOfMemoryException is not
                // caught and faults BuildTask.
                failed = true;
            }

            await OnUi(() =>
            {
                // A later build or a Stop has replaced this source, so this result is stale.
                if (!ReferenceEquals(buildCancel, cancel))
                    return;

                buildCancel = null;
                IsBusy = false;
                if (failed || sequence is null)
                {
                    ShowFailure();
                    return;
                }

                Apply(sequence, input.Pattern, built);
            }).ConfigureAwait(false);
        });
    }

    /// <summary>
    /// HasPendingBuild stays false, so a play click does not retry; a change of settings or a new
    /// Show does. ClearFrame then leaves the caption empty and ErrorText explains.
    /// </summary>
    private void ShowFailure()
    {
        Sequence = null;
        sequencePattern = null;
        HasSequence = false;
        MaxFrameIndex = 0;
        RangeNote = null;
        ErrorText = BuildFailedText;
        ClearFrame();
    }

    private void Apply(AcquisitionSequence sequence, SimulatedPattern built, StaticCones? staticCones)
    {
        // New static cones are new geometry: re-frame the camera once.
        if (staticCones is not null && !ReferenceEquals(staticCones, cones))
            ConesCamera.Frame(new Scene(staticCones.Items));
        // A sequence with no frames builds no cones, so the previous cones are kept.
        cones = staticCones ?? cones;

        sequencePattern = built;
        Sequence = sequence;
        HasSequence = sequence.Frames.Count > 0;
        MaxFrameIndex = Math.Max(0, sequence.Frames.Count - 1);
        ConesNote = sequence.ConesNote;
        IntensityNote = sequence.IntensityNote;
        KAlpha2Note = sequence.KAlpha2Note;
        ScaleNote = sequence.ScaleNote;
        RangeNote = sequence.RangeNote;
        // Build errors, one per line, take precedence over the unsupported note.
        ErrorText = sequence.Errors.Count > 0 ? string.Join(Environment.NewLine, sequence.Errors) : sequence.UnsupportedNote;

        // The flags are read and cleared before FrameIndex and IsPlaying are set, so they apply to
        // this sequence only.
        var openPlayer = this.openPlayer;
        var playRequested = this.playRequested;
        this.openPlayer = false;
        this.playRequested = false;
        // Resets for a fresh sequence, or when the old index is past the new end: index 250
        // against 120 frames (MaxFrameIndex 119) goes back to 0.
        if (openPlayer || FrameIndex > MaxFrameIndex)
        {
            playhead = 0;
            FrameIndex = 0;
        }

        // Called directly because setting FrameIndex to its current value raises no change.
        ApplyFrame(FrameIndex);
        // Autoplay needs a non-empty sequence, a visible and active page, and either a click or
        // MotionEnabled; a missing MotionEnabled counts as allowed.
        if (openPlayer)
            IsPlaying = HasSequence && IsPageShown && IsActive && (playRequested || (MotionEnabled?.Invoke() ?? true));
    }

    private void ApplyFrame(int index)
    {
        // Both the sequence and the pattern it was built from are required to draw a frame.
        if (Sequence is not { Frames.Count: > 0 } sequence || sequencePattern is not { } source)
        {
            ClearFrame();
            return;
        }

        // The index is clamped, so an out-of-range index shows the nearest end frame.
        var frame = sequence.Frames[Math.Clamp(index, 0, sequence.Frames.Count - 1)];
        Caption = frame.Caption;
        RingsNote = frame.RingsNote;
        EquatorialScene = frame.Equatorial;
        FrontScene = frame.Front;

        ConesScene = cones is { } staticCones
            ? AcquisitionConesSceneBuilder.BuildFrame(staticCones.Items, sequence.Cones, frame, staticCones.Distance, SeriesColor, HighlightColor)
            : Scene.Empty;

        // The pattern never moves; what moves is how much of it is revealed and the frame's
        // window along it.
        Chart.Show(source with { Intensity = RevealedIntensity(sequence.BuiltIntensity, frame) }, null, null);
        // Marks the frame's window and its current 2θ on the chart.
        Chart.ShowWindow(frame.WindowStartDeg, frame.WindowEndDeg, frame.TwoThetaDeg);
    }

    private void ClearFrame()
    {
        // The empty caption shows while a build is pending or there is no pattern; otherwise the
        // caption is blank, as after a failure.
        Caption = HasPendingBuild || pattern is null ? EmptyText : string.Empty;
        RingsNote = null;
        EquatorialScene = null;
        FrontScene = null;
        ConesScene = Scene.Empty;
        Chart.Show(null, null, null);
        Chart.ShowWindow(null, null, null);
    }

    /// <summary>
    /// Without a sequence, a click requests a build. If the page is hidden or a build is already
    /// running, TryBuild returns and the flags wait for Apply.
    /// </summary>
    private void TogglePlay()
    {
        if (!HasSequence)
        {
            // Ask for a build: a pressed button plays it once it lands.
            openPlayer = true;
            playRequested = true;
            TryBuild();
            return;
        }

        IsPlaying = !IsPlaying;
    }

    private void OnPlaying(bool playing)
    {
        // Any earlier ticker is disposed first, so at most one runs at a time.
        player?.Dispose();
        player = null;
        if (!playing)
            return;
        // Playing from the last frame restarts from the first.
        if (FrameIndex >= MaxFrameIndex)
            FrameIndex = 0;
        playhead = FrameIndex;

        // Each tick moves the playhead by the playback rate.
        player = Observable.Interval(FrameTick, animationScheduler)
            .Subscribe(_ => OnUi(Advance));
    }

    private void Advance()
    {
        // Ticks already queued when playback stops are ignored.
        if (!IsPlaying)
            return;

        // At rate 1.5 the playhead goes 1.5, 3.0, 4.5, giving frames 1, 3 and 4. Reaching
        // MaxFrameIndex stops playback, which disposes the ticker.
        playhead += Math.Clamp(PlaybackRate, MinimumPlaybackRate, MaximumPlaybackRate);
        var index = Math.Min((int)playhead, MaxFrameIndex);
        FrameIndex = index;
        if (index >= MaxFrameIndex)
            IsPlaying = false;
    }

    /// <summary>
    /// Runs the action on the UI thread when a service is available, otherwise inline with a
    /// completed task.
    /// </summary>
    private Task OnUi(Action action)
    {
        if (ui is null)
        {
            action();
            return Task.CompletedTask;
        }

        return ui.RunOnUIThreadAsync(action);
    }

    /// <summary>
    /// The cones drawn the same in every frame, kept while the pattern, the wavelength, the
    /// detector distance and the number of cones stay the same.
    /// </summary>
    private sealed record StaticCones(SimulatedPattern Pattern, double Lambda, double Distance, int ConeCount,
        IReadOnlyList<SceneItem> Items)
    {
        /// <summary>
        /// Expects at least one frame, because the distance comes from the first frame. The pattern
        /// is compared by reference and the wavelength and distance exactly; any difference builds
        /// new cones. Returning the cache instance lets Apply skip reframing the camera.
        /// </summary>
        public static StaticCones For(AcquisitionInput input, AcquisitionSequence sequence, StaticCones? cache)
        {
            var distance = AcquisitionConesSceneBuilder.DetectorDistance(sequence.Frames[0]);
            if (cache is not null && ReferenceEquals(cache.Pattern, input.Pattern) && cache.Lambda == input.Lambda
                && cache.Distance == distance && cache.ConeCount == sequence.Cones.Count)
                return cache;

            return new StaticCones(input.Pattern, input.Lambda, distance, sequence.Cones.Count,
                AcquisitionConesSceneBuilder.BuildStatic(sequence.Cones, distance, SeriesColor));
        }
    }
}
