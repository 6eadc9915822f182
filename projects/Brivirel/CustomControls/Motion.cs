/*
 * Supplies attached properties that animate visuals, each wired by a class handler registered in
 * the static constructor. SmoothOffset installs a composition implicit animation on Offset, so
 * layout moves glide instead of jumping. Pulse runs an endless opacity cycle only while the visual
 * is flagged, visible and under a top level, keeping one cancellation source per visual in a weak
 * table. Enter and toast flyout presenters share TryRise for a one-shot fade-and-rise. Each effect
 * first reads resources: Brivirel.Motion.Enabled set exactly to false switches it off, and
 * SmoothOffset and TryRise also need a positive TimeSpan duration resource.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Rendering.Composition;
using Avalonia.Rendering.Composition.Animations;
using Avalonia.Styling;

namespace Brivirel.CustomControls;

/// <summary>
/// 全局动效钩子,统一挂在附加属性/类处理器上:SmoothOffset 给 Offset 挂
/// composition implicit animation,让重排平滑过渡;Pulse 循环明暗;Enter 与 Toast 入场上浮。
/// 动效闸:资源 Brivirel.Motion.Enabled 为 false 时不挂任何动画。
/// </summary>
public static class Motion
{
    #region SmoothOffset(composition implicit animation)

    public static readonly AttachedProperty<bool> SmoothOffsetProperty =
        AvaloniaProperty.RegisterAttached<Visual, bool>("SmoothOffset", typeof(Motion));

    public static bool GetSmoothOffset(Visual visual) => visual.GetValue(SmoothOffsetProperty);
    public static void SetSmoothOffset(Visual visual, bool value) => visual.SetValue(SmoothOffsetProperty, value);

    static Motion()
    {
        SmoothOffsetProperty.Changed.AddClassHandler<Visual>((visual, e) =>
        {
            // Removing before adding keeps at most one subscription, however often the property is
            // set to true.
            visual.AttachedToVisualTree -= OnAttached;
            if (e.NewValue is true)
            {
                visual.AttachedToVisualTree += OnAttached;

                // A visual already under a top level will not raise AttachedToVisualTree for its
                // current attachment, so the animation is installed immediately.
                if (TopLevel.GetTopLevel(visual) is not null) Attach(visual);
            }
            else
            {
                // Turning off clears the whole implicit collection; if no composition visual
                // exists yet, there is nothing to clear.
                CompositionVisual? elementVisual = ElementComposition.GetElementVisual(visual);
                if(elementVisual is not null)
                    elementVisual.ImplicitAnimations = null;
            }
        });
        PulseProperty.Changed.AddClassHandler<Visual>((visual, e) => OnPulseChanged(visual, e.NewValue is true));
        EnterProperty.Changed.AddClassHandler<Visual>((visual, e) => OnEnterChanged(visual, e.NewValue is true));
    }

    private static void OnAttached(object? sender, VisualTreeAttachmentEventArgs e)
    {
        if (sender is Visual visual) Attach(visual);
    }

    private static void Attach(Visual visual)
    {
        // Without a composition visual nothing is installed; the next AttachedToVisualTree tries
        // again.
        CompositionVisual? element = ElementComposition.GetElementVisual(visual);
        if (element is null) return;

        // The motion switch counts as on unless the resource exists and is exactly false; a
        // missing or non-positive Brivirel.Motion.Normal also disables the animation.
        if (!(visual.TryFindResource("Brivirel.Motion.Enabled", out object? enabled) && enabled is false)
            && visual.TryFindResource("Brivirel.Motion.Normal", out object? normal)
            && normal is TimeSpan normalSpan
            && normalSpan > TimeSpan.Zero)
        {
            Compositor compositor = element.Compositor;
            Vector3KeyFrameAnimation animation =
                compositor.CreateVector3KeyFrameAnimation();
            animation.Target = "Offset";
            // The single keyframe at progress 1 uses this.FinalValue, so the animation runs from
            // the current offset to the new offset that layout assigns. For example, with Normal
            // at 200 ms a row moved by 40 px slides there over 200 ms.
            animation.InsertExpressionKeyFrame(1f, "this.FinalValue");
            animation.Duration = normalSpan;

            ImplicitAnimationCollection collection = compositor.CreateImplicitAnimationCollection();
            collection["Offset"] = animation;
            element.ImplicitAnimations = collection;
        }
        else
        {
            // When the gate is off, any collection installed by an earlier attach is removed, so
            // re-attaching with motion disabled stops the smoothing.
            element.ImplicitAnimations = null;
        }
    }

    #endregion

    #region Pulse(infinite animation)

    public static readonly AttachedProperty<bool> PulseProperty =
        AvaloniaProperty.RegisterAttached<Visual, bool>("Pulse", typeof(Motion));

    public static bool GetPulse(Visual visual) => visual.GetValue(PulseProperty);
    public static void SetPulse(Visual visual, bool value) => visual.SetValue(PulseProperty, value);

    /// <summary>
    /// Reports whether a run is currently active in the table, which can differ from the Pulse
    /// property while the visual is hidden or detached.
    /// </summary>
    public static bool IsPulsing(Visual visual) => pulses.TryGetValue(visual, out _);

    internal static readonly TimeSpan PulsePeriod = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Pulse 按可见树显隐:在卸载/隐藏时取消 RunAsync,重新挂上或复现时再起;
    /// 每个 visual 的取消源记在表里,泵态与状态保持一致。
    /// </summary>
    private static readonly ConditionalWeakTable<Visual, CancellationTokenSource> pulses = new();
    /// <summary>
    /// Built lazily on first use and shared by every pulsing visual; each run is told apart only by
    /// its own cancellation token.
    /// </summary>
    private static Animation? pulseAnimation;

    private static void OnPulseChanged(Visual visual, bool on)
    {
        // The same remove-then-add pattern keeps exactly one subscription per event while on and
        // none while off.
        visual.AttachedToVisualTree -= OnPulseTreeChanged;
        visual.DetachedFromVisualTree -= OnPulseTreeChanged;
        visual.PropertyChanged -= OnPulseVisibilityChanged;
        if (on)
        {
            visual.AttachedToVisualTree += OnPulseTreeChanged;
            visual.DetachedFromVisualTree += OnPulseTreeChanged;
            visual.PropertyChanged += OnPulseVisibilityChanged;
        }
        // Called in both directions, so clearing Pulse cancels a run that is already going.
        UpdatePulse(visual);
    }

    private static void OnPulseTreeChanged(object? sender, VisualTreeAttachmentEventArgs e)
    {
        if (sender is Visual visual) UpdatePulse(visual);
    }

    private static void OnPulseVisibilityChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == Visual.IsVisibleProperty && sender is Visual visual) UpdatePulse(visual);
    }

    private static void UpdatePulse(Visual visual)
    {
        // The gate here only rejects an Enabled resource that is exactly false; unlike
        // SmoothOffset, no duration resource is needed, because PulsePeriod is fixed.
        bool want = GetPulse(visual) && visual.IsVisible && TopLevel.GetTopLevel(visual) is not null &&
                    (!visual.TryFindResource("Brivirel.Motion.Enabled", out object? enabled) ||
                     enabled is not false);

        bool was = pulses.TryGetValue(visual, out CancellationTokenSource? current);
        // When the desired and actual states already agree, repeated attach or visibility events
        // neither start a second run nor cancel the current one.
        if (want == was) return;

        if (!want)
        {
            pulses.Remove(visual);
            // current is non-null here because was is true, meaning the table held an entry;
            // cancelling the token stops the infinite RunAsync before the source is disposed.
            current!.Cancel();
            current.Dispose();
            return;
        }

        CancellationTokenSource cts = new CancellationTokenSource();
        pulses.AddOrUpdate(visual, cts);
        Animation pulse = pulseAnimation ??= CreatePulseAnimation();
        // The returned task is not awaited; the token is the only way this infinite run stops.
        pulse.RunAsync(visual, cts.Token);
    }

    private static Animation CreatePulseAnimation()
    {
        // One-second cycle: opacity starts at 0.6, reaches 1.0 at 0.5 s, and returns to 0.6 at 1
        // s, then repeats.
        Animation pulse = new Animation
        {
            Duration = PulsePeriod,
            IterationCount = IterationCount.Infinite
        };
        pulse.Children.Add(new KeyFrame
        {
            Cue = new Cue(0.0), Setters = { new Setter(Visual.OpacityProperty, 0.6) }
        });
        pulse.Children.Add(new KeyFrame
        {
            Cue = new Cue(0.5), Setters = { new Setter(Visual.OpacityProperty, 1.0) }
        });
        pulse.Children.Add(new KeyFrame
        {
            Cue = new Cue(1.0), Setters = { new Setter(Visual.OpacityProperty, 0.6) }
        });
        return pulse;
    }

    #endregion

    #region Enter(入场微动画)

    public static readonly AttachedProperty<bool> EnterProperty =
        AvaloniaProperty.RegisterAttached<Visual, bool>("Enter", typeof(Motion));

    public static bool GetEnter(Visual visual) => visual.GetValue(EnterProperty);
    public static void SetEnter(Visual visual, bool value) => visual.SetValue(EnterProperty, value);

    private static void OnEnterChanged(Visual visual, bool on)
    {
        visual.AttachedToVisualTree -= OnEnterAttached;
        visual.PropertyChanged -= OnEnterVisibilityChanged;
        // Turning off only removes the handlers; an entrance already running plays to its end.
        if (!on) return;
        visual.AttachedToVisualTree += OnEnterAttached;
        visual.PropertyChanged += OnEnterVisibilityChanged;
    }

    private static void OnEnterAttached(object? sender, VisualTreeAttachmentEventArgs e)
    {
        // Hidden visuals are skipped on attach and animate later, when the visibility handler sees
        // them become visible.
        if (sender is Visual visual && visual.IsVisible) TryEnter(visual);
    }

    // 只翻转可见性、不重建 visual 树时 Attached 不会再来:变为可见时再踢入场。
    private static void OnEnterVisibilityChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // The top-level check stops a detached visual from animating on becoming visible; the
        // attach handler covers it once it joins the tree.
        if (e.Property == Visual.IsVisibleProperty
            && e.NewValue is true
            && sender is Visual visual
            && TopLevel.GetTopLevel(visual) is not null)
            TryEnter(visual);
    }

    private const string EnterEasingKey = "Brivirel.Easing.Enter";
    private const string PopEasingKey = "Brivirel.Easing.Pop";
    public const string ToastClass = "gos-balloon";
    /// <summary>
    /// Starting Y offset used by every rise, for toasts and Enter alike.
    /// </summary>
    public const double ToastRise = 8;

    private static bool toastInstalled;

    /// <summary>
    /// 程序化挂一次 FlyoutPresenter 的 Loaded 类处理器(无 AXAML 接点),
    /// 带 ToastClass 的弹出层加载时入场上浮。
    /// </summary>
    public static void InstallToast()
    {
        if (toastInstalled) return;
        // The flag turns repeated calls into no-ops, so the class handler is registered once.
        toastInstalled = true;
        // Fires for every FlyoutPresenter that loads; TryStartToast filters on the class.
        Control.LoadedEvent.AddClassHandler<FlyoutPresenter>(
            (presenter, _) => TryStartToast(presenter),
            RoutingStrategies.Bubble | RoutingStrategies.Direct);
    }

    /// <summary>含 ToastClass 才起,不影响别处 FlyoutPresenter。</summary>
    public static bool TryStartToast(FlyoutPresenter presenter) =>
        presenter.Classes.Contains(ToastClass) &&
        TryRise(presenter, "Brivirel.Motion.Normal", PopEasingKey);

    /// <summary>共用底:动效闸未关且时长为正 → Opacity 0→1、Y 8→0 单段
    /// Animation;无 TranslateTransform 时补一个。easing 找不到时退 CubicEaseOut。</summary>
    public static bool TryEnter(Visual visual) =>
        TryRise(visual, "Brivirel.Motion.Enter", EnterEasingKey);

    private static bool TryRise(Visual visual, string durationKey, string easingKey)
    {
        if (!(visual.TryFindResource("Brivirel.Motion.Enabled", out object? enabled)
              && enabled is false)
            && visual.TryFindResource(durationKey, out object? duration)
            && duration is TimeSpan span
            && span > TimeSpan.Zero)
        {
            // A render transform of any other type is replaced, so the Y keyframes always have a
            // TranslateTransform to drive.
            if (visual.RenderTransform is not TranslateTransform)
                visual.RenderTransform = new TranslateTransform();

            // For a 300 ms duration, opacity goes 0→1 and Y goes 8→0 over 300 ms, shaped by the
            // resource easing or CubicEaseOut.
            var animation = new Animation
            {
                Duration = span,
                Easing = visual.TryFindResource(easingKey, out object? easing) &&
                         easing is Easing avaloniaEasing
                           ? avaloniaEasing
                           : new CubicEaseOut(),
                Children =
                {
                    new KeyFrame
                    {
                        Cue = new Cue(0), Setters =
                        {
                            new Setter(Visual.OpacityProperty, 0.0),
                            new Setter(TranslateTransform.YProperty, Motion.ToastRise)
                        }
                    },
                    new KeyFrame
                    {
                        Cue = new Cue(1), Setters =
                        {
                            new Setter(Visual.OpacityProperty, 1.0),
                            new Setter(TranslateTransform.YProperty, 0.0)
                        }
                    }
                }
            };

            // A default token means the run cannot be cancelled; true means only that it started,
            // not that it finished.
            animation.RunAsync(visual, default);
            return true;
        }
        // Returned when the gate is off or the duration is missing or not a positive TimeSpan; in
        // that case the visual, including its RenderTransform, is left untouched.
        return false;
    }

    #endregion
}
