using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brivirel.Models.Results;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure;

/// Playback and animation frames of <see cref="CrystalStructureViewModel"/>
/// — the thermal-motion <see cref="SceneSequence"/> shown in the structure viewer's player
/// bar, the frame caption and repeat mode that player shows, and saving the animation's
/// frames to a folder.
///
/// The caption, available frames, playback rate and repeat mode are observable properties so
/// any UI can bind to them; the commands below are what a view binds to.
public partial class CrystalStructureViewModel : ViewModelPageBase, IBondDrawingTarget
{
    /// The repeat modes, in <see cref="RepeatIndex"/> order.
    private static readonly SequenceRepeat[] Repeats = [SequenceRepeat.Once, SequenceRepeat.PingPong, SequenceRepeat.Loop];

    private static readonly Rgba VoidColor;

    /// The animation shown as the mesh, with the repeat mode in effect, or null.
    private SceneSequence meshSequence;

    /// Cancels saving the frames.
    private CancellationTokenSource framesCancel;

    /// The structure this tool follows its frame from, or null for a free-standing one.
    /// The tool adopts the leader's current frame and stays paused.
    private readonly CrystalStructureViewModel frameLeader;

    private string framesNotice;
    private IStructureAppearanceStore appearanceStore;
    private bool syncingAppearance;
    private (string, string)? loadedAppearance;
    private bool resetToBase;
    private bool carryViewChoices;
    private CrystalAppearance previousBaseAppearance;
    private IReadOnlyList<int> rowsFromList;
    private ICoordinationShellSource coordination;
    private CoordinationSphere coordinationSphere;
    private int? coordinationCenter;
    private CameraState? cameraBeforeCoordination;
    private SceneItem[] coordinationOverlay;
    private CrystalStructure structure;
    private Func<IReadOnlyList<CrystalBond>> bondCandidates;
    private CrystalStructure drawnStructure;
    private ICrystalStructureDescriber describer;
    private StructureDisplacements displacements;
    private CrystalScene crystalScene;
    private int attachedViews;
    private bool cameraFramed;
    private bool settingStructure;
    private bool retainedSceneClosed;
    private CameraState? pendingViewCamera;
    private bool polyhedronChoiceMade;
    private FramesRequest framesRequest;
    private SceneSequence framesSequence;
    private CrystalItemInfo draggedItem;
    private SceneItem[] measureOverlay;
    private Scene crystalLowDetail;
    private Scene meshScene;
    private bool suppressExtentRebuild;
    private bool lastFellBack;
    private CancellationTokenSource motionCancel;
    private int canceledBuilds;
    private bool suppressMotionRebuild;
    private ViewChoicesSnapshot firstViewChoices;
    private bool forgetViewChoices;
    private bool fitViewOnNextScene;

    public static IReadOnlyList<double> PlaybackRates { get; }

    public static IReadOnlyList<string> SpeedOptions { get; }

    public static IReadOnlyList<string> RepeatOptions { get; }

    /// The animation shown, or null.
    [Reactive]
    public partial SceneSequence Sequence { get; private set; }

    /// The number of the frame shown.
    [Reactive]
    public partial int FrameIndex { get; set; }

    /// Whether the frames play as an animation.
    [Reactive]
    public partial bool IsPlaying { get; set; }

    /// The playback rate as a multiplier over realtime.
    [Reactive]
    public partial double PlaybackRate { get; set; } = 1;

    /// The <see cref="Repeats"/> entry in effect.
    [Reactive]
    public partial int RepeatIndex { get; set; }

    [Reactive]
    public partial bool HasSequence { get; private set; }

    [Reactive]
    public partial string FrameCaption { get; private set; }

    /// The widest caption the sequence shows, for sizing the caption.
    [Reactive]
    public partial string FrameCaptionWidest { get; private set; }

    [Reactive]
    public partial string PlayText { get; private set; }

    [Reactive]
    public partial int LastFrameIndex { get; private set; }

    [Reactive]
    public partial bool IsRepeatEnabled { get; private set; }

    [Reactive]
    public partial string SequenceRepeatTip { get; private set; }

    [Reactive]
    public partial bool IsSavingFrames { get; private set; }

    [Reactive]
    public partial bool IsPlayerBarVisible { get; private set; }

    /// The structure this tool follows its frame from.
    public CrystalStructureViewModel FrameLeader
    {
        init
        {
            frameLeader = value;
            // Runs when the object initializer sets the leader, after the constructor, so the
            // subscriptions here are added to RUIDisposables at that point.
            FollowLeader();
        }
    }

    /// The <see cref="PlaybackRates"/> entry the rate is; for a rate set elsewhere, the third entry.
    public int SpeedIndex
    {
        get
        {
            // A rate set outside the list, such as 1.3, has no exact entry and falls back to the
            // third one.
            int exact = PlaybackRates.ToList().IndexOf(PlaybackRate);
            return exact >= 0 ? exact : 2;
        }
        // An out-of-range index sets the rate to 1 rather than throwing.
        set => PlaybackRate = value >= 0 && value < PlaybackRates.Count ? PlaybackRates[value] : 1;
    }

    /// Whether a shown animation starts playing; null means it does.
    public Func<bool> MotionEnabled { get; set; }

    public Func<double, (int, Func<int, byte[]>)?> CreateFrameRenderer { get; set; }

    private string FramesNotice
    {
        set => framesNotice = value;
    }

    private Task FramesTask
    {
        set => framesTask = value;
    }

    public ReactiveCommand<Unit, Unit> PlayCommand { get; private set; }

    public ReactiveCommand<Unit, Unit> SaveFramesCommand { get; private set; }

    public ReactiveCommand<Unit, Unit> StopSavingFramesCommand { get; private set; }

    private void CreateAnimation()
    {
        IObservable<bool> hasSequence = this.WhenAnyValue(x => x.HasSequence);
        PlayCommand = TrackCommand(ReactiveCommand.Create(() => { IsPlaying = !IsPlaying; }, hasSequence));
        // Saving is allowed only while there is a sequence and no save is already running.
        SaveFramesCommand = TrackCommand(ReactiveCommand.Create(
            () => { FramesTask = SaveFramesAsync(); },
            this.WhenAnyValue(x => x.HasSequence, x => x.IsSavingFrames).Select(v => v.Property1 && !v.Property2)));
        StopSavingFramesCommand = TrackCommand(ReactiveCommand.Create(
            () => { framesCancel?.Cancel(); },
            this.WhenAnyValue(x => x.IsSavingFrames)));

        RUIDisposables.Add(this.WhenAnyValue(x => x.Sequence, x => x.FrameIndex).Subscribe(v =>
        {
            SceneSequence sequence = v.Property1;
            HasSequence = sequence is not null;
            // A follower never shows its own player bar, because its frame comes from the leader.
            IsPlayerBarVisible = sequence is not null && frameLeader is null;
            LastFrameIndex = sequence is null ? 0 : sequence.Frames.Count - 1;
            // Only a caller's mesh animation or the frames sequence can change its repeat mode.
            // Any other sequence loops on its own, which the tip explains.
            bool repeatable = meshSequence is not null || ReferenceEquals(sequence, framesSequence);
            IsRepeatEnabled = sequence is not null && repeatable;
            SequenceRepeatTip = sequence is not null && !repeatable
                ? "The thermal motion always loops."
                : "What the animation does at its last frame: start again, stop, or play back to the first frame.";
            // The index is clamped and made one-based, so index 4 of 10 frames reads "Frame 5 of
            // 10". An index past the end still shows the last frame.
            FrameCaption = sequence is not null
                ? string.Create(CultureInfo.InvariantCulture, $"Frame {Math.Clamp(v.Property2, 0, sequence.Frames.Count - 1) + 1} of {sequence.Frames.Count}")
                : string.Empty;
            // The frame count on both sides gives the longest caption, such as "Frame 10 of 10",
            // so the caption's width stays fixed during playback.
            FrameCaptionWidest = sequence is not null
                ? string.Create(CultureInfo.InvariantCulture, $"Frame {sequence.Frames.Count} of {sequence.Frames.Count}")
                : string.Empty;
        }));
        RUIDisposables.Add(this.WhenAnyValue(x => x.IsPlaying).Subscribe(playing => PlayText = playing ? "Pause" : "Play"));
        // Skip(1) drops the value emitted on subscribing; only later rate changes notify the
        // derived SpeedIndex.
        RUIDisposables.Add(this.WhenAnyValue(x => x.PlaybackRate).Skip(1).Subscribe(_ => this.RaisePropertyChanged(nameof(SpeedIndex))));
        // Skip(1) keeps the initial index from reapplying a repeat mode at construction. Only
        // changes made after that take effect.
        RUIDisposables.Add(this.WhenAnyValue(x => x.RepeatIndex).Skip(1).Subscribe(index =>
        {
            RepeatFrames(Repeats[Math.Clamp(index, 0, Repeats.Length - 1)]);
            if (meshSequence is null)
                return;
            meshSequence = meshSequence.WithRepeat(Repeats[Math.Clamp(index, 0, Repeats.Length - 1)]);
            // The repeated sequence becomes visible only while a view is attached. Otherwise
            // meshSequence keeps it until it is shown.
            if (attachedViews > 0)
                Sequence = meshSequence;
        }));
    }

    /// Keeps a following tool paused and on its leader's frame.
    private void FollowLeader()
    {
        if (frameLeader is null)
            return;
        IsPlaying = false;
        // Any attempt to start playing, including from a binding, is immediately turned back off,
        // so a follower stays paused.
        RUIDisposables.Add(this.WhenAnyValue(x => x.IsPlaying).Where(playing => playing).Subscribe(_ => IsPlaying = false));
        // WhenAnyValue emits the leader's current frame on subscribing, so the follower syncs at
        // once as well as on every later change.
        RUIDisposables.Add(frameLeader.WhenAnyValue(x => x.FrameIndex).Subscribe(_ => SyncWithLeader()));
    }

    private void SyncWithLeader()
    {
        if (frameLeader is null)
            return;
        SceneSequence sequence = Sequence;
        // The leader's frame is clamped to this sequence's own length, because the two sequences
        // can differ in frame count. With no sequence, the frame is 0.
        FrameIndex = sequence is not null ? Math.Clamp(frameLeader.FrameIndex, 0, sequence.Frames.Count - 1) : 0;
    }

    /// Shows a sequence from a caller as the mesh, starting at its first frame.
    public void ShowAnimation(SceneSequence sequence, string caption)
    {
        ArgumentNullException.ThrowIfNull(sequence);
        ArgumentNullException.ThrowIfNull(caption);
        SupersedeBackground();
        // Indexing the first frame throws for an empty sequence. The caller must pass at least one
        // frame.
        meshScene = sequence.Frames[0];
        // The current repeat choice applies to the new sequence, so it persists across animations.
        meshSequence = sequence.WithRepeat(Repeats[Math.Clamp(RepeatIndex, 0, Repeats.Length - 1)]);
        MeshCaption = caption;
        IsMeshShown = true;
        this.RaisePropertyChanged(nameof(MeshShownReason));
        // The frame is reset before publishing so the mesh opens on its first frame.
        // SyncWithLeader then overrides it for a follower.
        FrameIndex = 0;
        PublishMesh();
        SyncWithLeader();
        // A follower never plays. A free-standing tool plays unless MotionEnabled says otherwise.
        IsPlaying = frameLeader is null && (MotionEnabled?.Invoke() ?? true);
        if (!FollowsCamera)
            Camera.Frame(sequence.Center, sequence.Radius);
    }

    /// The scene options and appearance the animation frames are composed with.
    public (CrystalSceneOptions, CrystalAppearance) AnimationSceneInput()
    {
        // MaxCost at int.MaxValue places no cost limit on the frame scenes. Labels are always
        // included.
        return (new CrystalSceneOptions
        {
            Style = default,
            MaxCost = int.MaxValue,
            ShowBoundaryAtoms = ShowBoundaryAtoms,
            CompleteCoordination = CompleteCoordination,
            IncludeLabels = true,
            BallScale = double.IsFinite(BallScale) && BallScale > 0 ? BallScale : 0.4,
        }, appearance.Current);
    }

    /// A folder for the saved frames that does not exist yet, or null when no target was chosen.
    private string FramesFolder()
    {
        (string, string)? target = ExportTarget(" frames");
        if (target is null)
            return null;
        (string directory, string name) = target.Value;
        string folder = Path.Combine(directory, name);
        // Tries "name", then "name (2)", "name (3)" and so on. An existing file with the same name
        // also counts as taken, so the result never collides with either a folder or a file.
        for (int copy = 2; Directory.Exists(folder) || File.Exists(folder); copy++)
            folder = Path.Combine(directory, string.Create(CultureInfo.InvariantCulture, $"{name} ({copy})"));
        return folder;
    }
}
