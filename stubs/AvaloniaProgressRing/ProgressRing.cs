// Stand-in for AvaloniaProgressRing.ProgressRing (package AvaloniaProgressRing, not served): a busy indicator that
// turns an arc in its Foreground while IsActive.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace AvaloniaProgressRing;

/// <summary>Spinning ring shown while <see cref="IsActive"/>; nothing is drawn otherwise.</summary>
public class ProgressRing : TemplatedControl
{
    public static readonly StyledProperty<bool> IsActiveProperty =
        AvaloniaProperty.Register<ProgressRing, bool>(nameof(IsActive), true);

    private static readonly TimeSpan Turn = TimeSpan.FromSeconds(1.2);
    private readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

    static ProgressRing()
    {
        AffectsRender<ProgressRing>(IsActiveProperty, ForegroundProperty);
    }

    public bool IsActive { get => GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }

    public override void Render(DrawingContext context)
    {
        base.Render(context);
        if (!IsActive || !IsEffectivelyVisible)
            return;
        var size = Math.Min(Bounds.Width, Bounds.Height);
        if (size <= 0)
            return;
        var thickness = Math.Max(2, size / 10);
        var radius = (size - thickness) / 2;
        var center = new Point(Bounds.Width / 2, Bounds.Height / 2);
        // A three-quarter arc whose start follows the clock: one turn per Turn.
        var start = 2 * Math.PI * (clock.Elapsed.TotalMilliseconds % Turn.TotalMilliseconds) / Turn.TotalMilliseconds;
        var end = start + 1.5 * Math.PI;
        var geometry = new StreamGeometry();
        using (var g = geometry.Open())
        {
            g.BeginFigure(center + new Vector(Math.Cos(start), Math.Sin(start)) * radius, false);
            g.ArcTo(center + new Vector(Math.Cos(end), Math.Sin(end)) * radius, new Size(radius, radius), 0, true, SweepDirection.Clockwise);
            g.EndFigure(false);
        }
        context.DrawGeometry(null, new Pen(Foreground ?? Brushes.Gray, thickness, lineCap: PenLineCap.Round), geometry);
        // The next frame turns the ring on.
        TopLevel.GetTopLevel(this)?.RequestAnimationFrame(_ => InvalidateVisual());
    }
}
