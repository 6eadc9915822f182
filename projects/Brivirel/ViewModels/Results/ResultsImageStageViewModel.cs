using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using SolteLin;
using ElmeVex;
using EvroMex;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Unit = ReactiveUI.Primitives.RxVoid;

namespace Brivirel.ViewModels.Results;

/// <summary>State scope for the 3D image stage of one results task.</summary>
/// <remarks>
/// The result task owns one instance and every open results page reports its 3D images
/// to it. Each image has one host at a time: its page, the focus view's A or B slot, or
/// the detach Window. The focus view shows the focused image's siblings in its tray.
/// </remarks>
public sealed partial class ResultsImageStageViewModel : ViewModelPageBase
{
    public ResultsImageStageViewModel()
        : base(((IDialogService?)default), (IGOSNotification?)null, (BaseLibrary.IExceptionServices?)null, (ICopyTextClipboard?)null)
    {
        Tray              = new ObservableCollection<Results3DImageViewModel>();
        SharedLevelScale  = new ObservableCollection<LevelScaleEntry>();
        comparisonLink    = new SerialDisposable();

        var isFocused    = this.WhenAnyValue(static x => x.IsFocused);
        var isComparing  = this.WhenAnyValue(static x => x.IsComparing);

        ExitFocusCommand      = TrackCommand(ReactiveCommand.Create(ExitFocus, isFocused));
        DetachFocusedCommand  = TrackCommand(ReactiveCommand.Create(() => { if (ImageA is not null) Detach(ImageA); }, this.WhenAnyValue(static x => x.ImageA).Select(static a => a is not null)));
        ToggleCompareCommand  = TrackCommand(ReactiveCommand.Create(() => { if (IsComparing) StopCompare(); else StartCompare(); }, isFocused));
        AssignACommand        = TrackCommand(ReactiveCommand.Create<Results3DImageViewModel>(AssignA, isComparing));
        AssignBCommand        = TrackCommand(ReactiveCommand.Create<Results3DImageViewModel>(AssignB, isComparing));

        this.WhenAnyValue(static x => x.ImageA, static x => x.ImageB, static x => x.IsComparing)
            .Subscribe(s => Link(s.Property3 ? s.Property1 : null, s.Property3 ? s.Property2 : null));

        // Skip(1) drops the value WhenAnyValue gives on subscribe, so only a real toggle re-shares
        // the axes.
        this.WhenAnyValue(static x => x.CommonScale).Skip(1).Subscribe(_ => ShareAxes());
    }

    /// <summary>
    /// Locks the colour scale and the slice range across the compared images and lets the
    /// images share data. Off, the comparison is honest, each image on its own scale and
    /// range, nothing shared.
    /// </summary>
    [Reactive] private bool lockScales = true;

    /// <summary>
    /// One shared maximum per range group across every image of the whole results task,
    /// instead of sharing only within the compared pair. Changing it re-shares the axes.
    /// </summary>
    [Reactive] private bool commonScale;

    private readonly Dictionary<ResultsPhaseViewModel, Results3DImageViewModel[]> pageImages = new();
    private readonly Dictionary<ResultsPhaseViewModel, IDisposable> pageImageWatch = new();

    private ImageStageContext? context;
    private readonly SerialDisposable comparisonLink;
    private Results3DImageViewModel? linkedA;
    private Results3DImageViewModel? linkedB;

    /// <summary>The image in the focus view.</summary>
    [Reactive] private Results3DImageViewModel? imageA;

    /// <summary>The second, compared image in the focus view, when comparing.</summary>
    [Reactive] private Results3DImageViewModel? imageB;

    /// <summary>The image in the detach window, once one has been detached.</summary>
    [Reactive] private Results3DImageViewModel? detachedImage;

    /// <summary>True when the toolbar asked the Window to stay up with nothing detached.</summary>
    [Reactive] private bool holdWindow;

    /// <summary>True while the focus view is up.</summary>
    [Reactive] private bool isFocused;

    /// <summary>True while two images are compared in the focus view.</summary>
    [Reactive] private bool isComparing;

    /// <summary>The stage title: the phase label with the focused image, or with both compared images.</summary>
    [Reactive] private string title = string.Empty;

    /// <summary>The chart tray the focus view shows, the focused image's siblings, in page order.</summary>
    public ObservableCollection<Results3DImageViewModel> Tray { get; }

    /// <summary>The one colour scale a compared pair shares: low, half, high, bottom to top.</summary>
    public ObservableCollection<LevelScaleEntry> SharedLevelScale { get; }

    public ReactiveCommand<Unit, Unit> ExitFocusCommand { get; }
    public ReactiveCommand<Unit, Unit> DetachFocusedCommand { get; }
    public ReactiveCommand<Unit, Unit> ToggleCompareCommand { get; }
    public ReactiveCommand<Results3DImageViewModel, Unit> AssignACommand { get; }
    public ReactiveCommand<Results3DImageViewModel, Unit> AssignBCommand { get; }

    /// <summary>
    /// The two compared images share A's camera and, while locked, their range, extent and
    /// max distance. Any previous pair is unlinked first.
    /// </summary>
    private void Link(Results3DImageViewModel? a, Results3DImageViewModel? b)
    {
        if (ReferenceEquals(a, linkedA) && ReferenceEquals(b, linkedB))
        {
            return;
        }

        // Dropping the old subscriptions first stops them from pushing shared values into the
        // images that are being unlinked below.
        comparisonLink.Disposable = null;

        Unlink(linkedA);
        Unlink(linkedB);
        // Only B ever borrows a camera, from A, so only the old B gives its camera back.
        linkedB?.DetachCamera();
        SharedLevelScale.Clear();
        linkedA = a;
        linkedB = b;

        // With fewer than two images there is no pair, but the axes still need sharing again so
        // that the old pair loses its pair maximum.
        if (a is null || b is null)
        {
            ShareAxes();
            return;
        }

        // B takes A's camera, so turning one image turns both.
        b.ShareCamera(a.Camera3D);

        // Every shared value below is combined with the lock, so switching LockScales re-shares or
        // releases the pair.
        var comparable =
            this.WhenAnyValue(x => x.LockScales);

        comparisonLink.Disposable = new CompositeDisposable(
            a.WhenAnyValue(static x => x.MaxDistance)
                .CombineLatest(b.WhenAnyValue(static x => x.MaxDistance), comparable,
                    (ma, mb, locked) => ImageScaleLock.Shared(locked, ma, mb, a.ScaleGroup, b.ScaleGroup))
                .Subscribe(v =>
                {
                    a.SetSharedMaxDistance(v);
                    b.SetSharedMaxDistance(v);
                }),
            a.WhenAnyValue(static x => x.OuterContour)
                .CombineLatest(comparable, (c, locked) => locked && string.Equals(a.ScaleGroup, b.ScaleGroup, StringComparison.Ordinal) ? c : null)
                .Subscribe(c => b.SetOverlayContour(c, a.Label)),
            a.WhenAnyValue(static x => x.Levels)
                .CombineLatest(b.WhenAnyValue(static x => x.Levels), comparable,
                    static (la, lb, l) => (la, lb, l))
                .Subscribe(s => ShareLevels(a, b, s.la, s.lb, s.l && string.Equals(a.ScaleGroup, b.ScaleGroup, StringComparison.Ordinal))),
            a.WhenAnyValue(static x => x.AxesMaxAbs)
                .CombineLatest(b.WhenAnyValue(static x => x.AxesMaxAbs), comparable,
                    static (_, _, _) => 0)
                .Subscribe(_ => ShareAxes()));
    }

    /// <summary>
    /// Every result image of the task keeps its axes in step: the compared pair shares the
    /// larger of its two maxima, and, when the user asks for a common scale, every image
    /// shares one maximum per range group across pages.
    /// </summary>
    internal void SetPageImages(ResultsPhaseViewModel phase, IReadOnlyList<Results3DImageViewModel> images)
    {
        ArgumentNullException.ThrowIfNull(phase);

        // Any earlier watch on this page is disposed before the page's images are replaced, so an
        // image from the old list can no longer trigger ShareAxes.
        if (pageImageWatch.Remove(phase, out var watch))
        {
            watch.Dispose();
        }

        // An empty list takes the page out, and its images stop counting toward the group maxima.
        if (images.Count == 0)
        {
            pageImages.Remove(phase);
        }
        else
        {
            // A copy is kept, so a later change to the caller's list does not change what is
            // shared.
            var copy = images.ToArray();
            pageImages[phase] = copy;
            pageImageWatch[phase] = new CompositeDisposable(copy.Select(
                image => image.WhenAnyValue(static x => x.AxesMaxAbs)
                    .Skip(1)
                    .Subscribe(_ => ShareAxes())));
        }

        ShareAxes();
    }

    private void ShareAxes()
    {
        var all = pageImages.Values.SelectMany(static i => i).ToList();

        // A compared image may come from a page that was never reported. It is added here so the
        // pair is still shared.
        foreach (var image in new[] { linkedA, linkedB })
        {
            if (image is not null && !all.Contains(image))
            {
                all.Add(image);
            }
        }

        // With no common scale the group table is empty, so every image outside the pair gets null
        // and falls back to its own axes.
        var groups = CommonScale
            ? ImageScaleLock.GroupMax(all.Select(static i => (i.ScaleGroup, i.AxesMaxAbs)))
            : new Dictionary<string, double>();

        var shared = (linkedA, linkedB) is (not null, not null)
            ? ImageScaleLock.Shared(LockScales, linkedA.AxesMaxAbs, linkedB.AxesMaxAbs,
                linkedA.ScaleGroup, linkedB.ScaleGroup)
            : default;

        foreach (var image in all)
        {
            var value = groups.TryGetValue(image.ScaleGroup, out var group) ? (double?)group : null;
            // A pair member takes the larger of its group maximum and the pair's value. For
            // example, a group maximum of 3 and a pair value of 5 give 5. With no group, value ??
            // 0 makes it the pair value.
            if (shared is { } s && (ReferenceEquals(image, linkedA) || ReferenceEquals(image, linkedB)))
            {
                value = Math.Max(value ?? 0, s);
            }

            image.SetSharedAxesMaxAbs(value);
        }
    }

    /// <summary>
    /// While the pair is locked the elbow rule holds for both: one scale direction, one
    /// range. The bars on the weak image are then the bars the strong image carries, read
    /// in the same place, and the scale outside the compare reads as the union of the two,
    /// so the number an image shows while it is the one under the cursor is still on it
    /// somewhere. With the lock off the comparison is honest instead, each image on its
    /// own.
    /// </summary>
    private void ShareLevels(
        Results3DImageViewModel a, Results3DImageViewModel b,
        IReadOnlyList<double> levelsA, IReadOnlyList<double> levelsB, bool locked)
    {
        // An unlocked pair, or one where either side has no levels, drops only the level
        // overrides. keepDistance leaves the shared distance, contour and axes to their own
        // subscriptions.
        if (!locked || levelsA.Count == 0 || levelsB.Count == 0)
        {
            Unlink(a, keepDistance: true);
            Unlink(b, keepDistance: true);
            SharedLevelScale.Clear();
            return;
        }

        // The range covers both images. For example, levels 1–4 and 2–6 give (1, 6).
        var range = (Math.Min(levelsA.Min(), levelsB.Min()), Math.Max(levelsA.Max(), levelsB.Max()));
        // A's direction wins. B's is used only when A's cannot be told, and ascending when neither
        // can.
        var descending = LevelScaleMath.IsDescending(levelsA) ?? LevelScaleMath.IsDescending(levelsB) ?? false;

        a.LevelDescendingOverride = descending;
        b.LevelDescendingOverride = descending;
        a.LevelRangeOverride = range;
        b.LevelRangeOverride = range;
        // Each image hides its own scale. SharedLevelScale is shown for the pair instead.
        a.ShowLevelScale = false;
        b.ShowLevelScale = false;

        var merged = levelsA.Concat(levelsB)
                            .DistinctBy(static v => Math.Round(v, 9))
                            .ToList();
        merged = (descending ? merged.OrderByDescending(static v => v) : merged.OrderBy(static v => v)).ToList();

        SharedLevelScale.Clear();
        foreach (var entry in a.BuildLevelScale(merged))
        {
            SharedLevelScale.Add(entry);
        }
    }

    /// <summary>
    /// Resets what an image shows from the comparison, so that it falls back to its own
    /// scale once the comparison is over.
    /// </summary>
    private static void Unlink(Results3DImageViewModel? image, bool keepDistance = false)
    {
        if (image is null)
        {
            return;
        }

        // keepDistance leaves the shared distance, overlay and axes in place. Only the level
        // display is reset.
        if (!keepDistance)
        {
            image.SetSharedMaxDistance(null);
            image.SetOverlayContour(null, null);
            image.SetSharedAxesMaxAbs(null);
        }

        image.LevelRangeOverride = null;
        image.LevelDescendingOverride = null;
        image.ShowLevelScale = true;
    }

    public override void IsClosing()
    {
        // Disposing the SerialDisposable also disposes the pair's current subscriptions, and any
        // later assignment is disposed at once.
        comparisonLink.Dispose();
        foreach (var r in pageImageWatch.Values)
        {
            r.Dispose();
        }
        pageImageWatch.Clear();
        pageImages.Clear();
        base.IsClosing();
    }

    /// <summary>Opens the focus view on an image, taking it off its page, the B slot or the Window.</summary>
    public void Focus(Results3DImageViewModel image, ImageStageContext stageContext)
    {
        ArgumentNullException.ThrowIfNull(image);
        ArgumentNullException.ThrowIfNull(stageContext);

        // Refocusing the image already in A changes nothing, and the tray is kept.
        if (ReferenceEquals(image, ImageA))
        {
            return;
        }

        // A different phase brings a different tray, so the old focus is left first and its images
        // go home.
        if (IsFocused && !ReferenceEquals(context?.Phase, stageContext.Phase))
        {
            ExitFocus();
        }

        // The image is brought back or released from its old host before it takes A, so no image
        // has two hosts.
        if (ReferenceEquals(image, DetachedImage))
        {
            BringBack(image);
        }

        if (ReferenceEquals(image, ImageB))
        {
            ReleaseB();
        }

        var previous = ImageA;
        // The host is set before the previous A is returned. ReturnToPage sends the old image home
        // only if it is still in FocusA.
        image.SetHost(ImageHost.FocusA);
        ImageA = image;
        ReturnToPage(previous, ImageHost.FocusA);

        context = stageContext;
        Tray.Clear();
        foreach (var sibling in stageContext.Siblings)
        {
            Tray.Add(sibling);
        }
        IsFocused = true;
        UpdateTitle();
    }

    /// <summary>Takes the focused image back to its page and clears the tray.</summary>
    public void ExitFocus()
    {
        StopCompare();
        var previous = ImageA;
        ImageA = null;
        ReturnToPage(previous, ImageHost.FocusA);
        IsFocused = false;
        Tray.Clear();
        context = null;
        UpdateTitle();
    }

    /// <summary>
    /// Compares the focused image with another: the first sibling in the tray that is
    /// neither focused nor detached goes into the B slot. Linking the pair happens where
    /// the two images are watched.
    /// </summary>
    public void StartCompare()
    {
        if (!IsFocused || IsComparing)
        {
            return;
        }
        // IsComparing is set before AssignB, because AssignB acts only while comparing.
        IsComparing = true;

        // If no other sibling is free, comparing starts with an empty B slot and the title shows
        // "...".
        var other = Tray.FirstOrDefault(i => !ReferenceEquals(i, ImageA) && !ReferenceEquals(i, DetachedImage));
        if (other is not null)
        {
            AssignB(other);
        }

        UpdateTitle();
    }

    public void StopCompare()
    {
        if (!IsComparing)
        {
            return;
        }
        ReleaseB();
        IsComparing = false;
        UpdateTitle();
    }

    /// <summary>Puts an image into the focus view's A slot. Acts only while comparing.</summary>
    public void AssignA(Results3DImageViewModel? image)
    {
        if (!IsComparing || image is null || ReferenceEquals(image, ImageA) || ReferenceEquals(image, ImageB))
        {
            return;
        }

        if (ReferenceEquals(image, DetachedImage))
        {
            BringBack(image);
        }

        var previous = ImageA;
        image.SetHost(ImageHost.FocusA);
        ImageA = image;
        ReturnToPage(previous, ImageHost.FocusA);
        UpdateTitle();
    }

    /// <summary>Puts an image into the focus view's B slot, the one compared against A. Acts only while comparing.</summary>
    public void AssignB(Results3DImageViewModel? image)
    {
        if (!IsComparing || image is null || ReferenceEquals(image, ImageA) || ReferenceEquals(image, ImageB))
        {
            return;
        }

        if (ReferenceEquals(image, DetachedImage))
        {
            BringBack(image);
        }

        var previous = ImageB;
        image.SetHost(ImageHost.FocusB);
        ImageB = image;
        ReturnToPage(previous, ImageHost.FocusB);
        UpdateTitle();
    }

    /// <summary>Puts an image into the separate Window, sending whatever was there back to its page.</summary>
    public void Detach(Results3DImageViewModel image)
    {
        ArgumentNullException.ThrowIfNull(image);

        if (ReferenceEquals(image, DetachedImage))
        {
            HoldWindow = false;
            return;
        }

        var wasA = ReferenceEquals(image, ImageA);
        var wasB = ReferenceEquals(image, ImageB);
        // The new host is set before ExitFocus, so ReturnToPage finds the host is no longer FocusA
        // and does not send this image home.
        image.SetHost(ImageHost.Window);

        // Taking A out of the focus view leaves the comparison with no A, so the whole focus view goes back
        if (wasA)
        {
            ExitFocus();
        }
        else if (wasB)
        {
            ImageB = null;
            UpdateTitle();
        }

        var previous = DetachedImage;
        DetachedImage = image;
        HoldWindow = false;
        // The image that was in the Window goes home, unless it has since moved to another host.
        ReturnToPage(previous, ImageHost.Window);
    }

    /// <summary>Takes an image back from the Window to its page.</summary>
    public void BringBack(Results3DImageViewModel? image)
    {
        if (image is null || !ReferenceEquals(image, DetachedImage))
        {
            return;
        }

        HoldWindow = false;
        DetachedImage = null;

        image.SetHost(ImageHost.Page);
    }

    /// <summary>Sends every image home and clears the focus view. The Window's toolbar uses this to hold the window up.</summary>
    public void ReleaseAll(bool holdWindow = false)
    {
        ExitFocus();
        var wasDetached = DetachedImage;
        // The hold stays only when asked for and when there was something in the Window or the
        // Window was already held.
        HoldWindow = holdWindow && (wasDetached is not null || HoldWindow);
        DetachedImage = null;
        wasDetached?.SetHost(ImageHost.Page);
    }

    /// <summary>Clears the hold, once the Window has closed.</summary>
    public void ReleaseWindowHold()
    {
        HoldWindow = false;
    }

    private void ReleaseB()
    {
        var previous = ImageB;
        ImageB = null;
        ReturnToPage(previous, ImageHost.FocusB);
    }

    /// <summary>Sends an image that is leaving a slot home, unless it has already moved to another host.</summary>
    private static void ReturnToPage(Results3DImageViewModel? image, ImageHost from)
    {
        // The host check keeps an image that has already moved to another slot or the Window from
        // being pulled back to its page.
        if (image is not null && image.Host == from)
        {
            image.SetHost(ImageHost.Page);
        }
    }

    private void UpdateTitle()
    {
        if (context is null || ImageA is null)
        {
            Title = string.Empty;
            return;
        }

        if (IsComparing)
        {
            Title = $"{context.PhaseLabel}: {ImageA.Label} vs {ImageB?.Label ?? "..."}";
            return;
        }

        Title = context.PhaseLabel + ": " + ImageA.Label;
    }
}
