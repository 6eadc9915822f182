/*
 * Draws a complex amplitude as a chain of coloured arrows on a fitted plane and lets a click pick
 * one of them. Render and OnPointerPressed both call Layout, which builds one world-to-screen
 * mapping from the diagram's extent and the control's bounds, so the arrows drawn and the arrows
 * hit-tested always share the same coordinates. A click writes SelectedIndex, which is bound
 * two-way, and the static constructor's AffectsRender registration then triggers a redraw that
 * thickens the chosen arrow.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Brivirel.ViewModels.Results.Reflection;
using Brivirel.ViewModels.Tools.DiffractionSimulator;

namespace Brivirel.CustomControls;

/// <summary>
/// Renders an Argand diagram: the summed contributions of a simulated amplitude as
/// arrows tip-to-tail, the resultant drawn once from the origin, and the selected
/// contribution highlighted.
/// <para>
/// A pure view of <see cref="Diagram"/>. The fit is derived from the data's own extent.
/// Clicking selects the contribution whose arrow lies nearest to the pointer.
/// </para>
/// </summary>
public sealed class ArgandDiagramControl : Control
{
    public static readonly StyledProperty<ArgandDiagram?> DiagramProperty =
        AvaloniaProperty.Register<ArgandDiagramControl, ArgandDiagram?>(nameof(Diagram));

    public static readonly StyledProperty<int> SelectedIndexProperty =
        AvaloniaProperty.Register<ArgandDiagramControl, int>(
            nameof(SelectedIndex),
            defaultValue: -1,
            defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    public static readonly StyledProperty<IBrush?> AxisBrushProperty =
        AvaloniaProperty.Register<ArgandDiagramControl, IBrush?>(nameof(AxisBrush));

    public static readonly StyledProperty<IBrush?> ResultantBrushProperty =
        AvaloniaProperty.Register<ArgandDiagramControl, IBrush?>(nameof(ResultantBrush));

    /// <summary>
    /// Pixel gap kept on every side of the fitted extent; bounds no larger than twice this yield no
    /// layout.
    /// </summary>
    internal const double FitMargin = 12.0;
    internal const double HeadLength = 7.0;

    /// <summary>
    /// Radians, added to the reversed arrow direction in DrawArrow to splay each wing.
    /// </summary>
    private const double HeadHalfAngle = 0.45;
    private const double TermThickness = 1.5;
    private const double ResultantThickness = 2.5;
    private const double SelectedThickness = 4.0;

    static ArgandDiagramControl()
    {
        // Changing any of these properties invalidates the visual, so Render runs again without an
        // explicit call.
        AffectsRender<ArgandDiagramControl>(
            DiagramProperty, AxisBrushProperty, ResultantBrushProperty, SelectedIndexProperty);
    }

    public ArgandDiagram? Diagram
    {
        get => GetValue(DiagramProperty);
        set => SetValue(DiagramProperty, value);
    }

    public IBrush? AxisBrush
    {
        get => GetValue(AxisBrushProperty);
        set => SetValue(AxisBrushProperty, value);
    }

    public IBrush? ResultantBrush
    {
        get => GetValue(ResultantBrushProperty);
        set => SetValue(ResultantBrushProperty, value);
    }

    /// <summary>
    /// The default of -1 matches no segment index, so no arrow is thickened until something selects
    /// one.
    /// </summary>
    public int SelectedIndex
    {
        get => GetValue(SelectedIndexProperty);
        set => SetValue(SelectedIndexProperty, value);
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        // Without a diagram or a usable layout the press is left unhandled so it can bubble on.
        if (Diagram is not { } diagram || Layout(diagram, Bounds) is not { } layout)
        {
            return;
        }

        var point = e.GetPosition(this);
        // Segments are projected with the same mapping Render uses, so hit-testing works in screen
        // pixels.
        var segments = new (double, double, double, double)[diagram.Segments.Count];
        for (var index = 0; index < segments.Length; index++)
        {
            var segment = diagram.Segments[index];
            var a = layout(segment.StartRe, segment.StartIm);
            var b = layout(segment.EndRe, segment.EndIm);
            segments[index] = (a.X, a.Y, b.X, b.Y);
        }

        // The 6 is passed in the same pixel units as the pointer position.
        SelectedIndex = ArgandHitTestMath.Nearest(segments, point.X, point.Y, 6);
        e.Handled = true;
    }

    /// <summary>Fits the data's own extent into the bounds: margin on each side, equal
    /// unit scale on both axes, centred. Null when the control is too small or the
    /// extent is empty.</summary>
    private static Func<double, double, Point>? Layout(ArgandDiagram diagram, Rect bounds)
    {
        if (bounds.Width <= 2 * FitMargin || bounds.Height <= 2 * FitMargin)
        {
            return null;
        }

        var (minRe, maxRe, minIm, maxIm) = Extent(diagram);
        var xSpan = maxRe - minRe;
        var ySpan = maxIm - minIm;
        var span = Math.Max(xSpan, ySpan);
        // The negated comparison also rejects NaN, and the finite check rejects infinite extents.
        if (!(span > 0) || !double.IsFinite(span))
        {
            return null;
        }

        // The divisor is floored at a thousandth of the larger span, so an extent that is flat on
        // one axis does not divide by zero. For example, in 224×124 bounds the usable area is
        // 200×100. With Re from -1 to 3 and Im from 0 to 1, scale is min(200/4, 100/1) = 50.
        var scale = Math.Min(
            (bounds.Width - 2 * FitMargin) / Math.Max(xSpan, span * 1e-3),
            (bounds.Height - 2 * FitMargin) / Math.Max(ySpan, span * 1e-3));
        var centerRe = (minRe + maxRe) / 2.0;
        var centerIm = (minIm + maxIm) / 2.0;
        // Im is subtracted because screen Y grows downward. In the example above, the centre is
        // (1, 0.5), so (3, 1) maps to (112 + 100, 62 - 25) = (212, 37).
        return (re, im) => new Point(
            bounds.Width / 2.0 + (re - centerRe) * scale,
            bounds.Height / 2.0 - (im - centerIm) * scale);
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);
        var bounds = Bounds;
        if (Diagram is not { } diagram || Layout(diagram, bounds) is not { } layout)
        {
            return;
        }

        // Cardinal axes through the origin.
        if (AxisBrush is { } axisBrush)
        {
            var pen = new Pen(axisBrush, 1.0);
            var origin = layout(0, 0);
            // The axes span the full bounds and cross where the origin maps, which Extent keeps
            // inside the fit.
            context.DrawLine(pen, new Point(0, origin.Y), new Point(bounds.Width, origin.Y));
            context.DrawLine(pen, new Point(origin.X, 0), new Point(origin.X, bounds.Height));
        }

        for (var index = 0; index < diagram.Segments.Count; index++)
        {
            var segment = diagram.Segments[index];
            var pen = new Pen(
                new SolidColorBrush(Color.FromUInt32(segment.Argb)),
                index == SelectedIndex ? SelectedThickness : TermThickness);
            DrawArrow(context, pen, layout(segment.StartRe, segment.StartIm), layout(segment.EndRe, segment.EndIm));
        }

        // The resultant from the origin, once, ending at the diagram's own Re/Im.
        if (ResultantBrush is { } resultantBrush)
        {
            DrawArrow(
                context,
                new Pen(resultantBrush, ResultantThickness),
                layout(0, 0),
                layout(diagram.Re, diagram.Im));
        }
    }

    private static (double MinRe, double MaxRe, double MinIm, double MaxIm) Extent(ArgandDiagram diagram)
    {
        // Starting every bound at zero keeps the origin inside the extent. Only segment end points
        // widen it; start points and the diagram's own Re/Im do not.
        var minRe = 0.0;
        var maxRe = 0.0;
        var minIm = 0.0;
        var maxIm = 0.0;
        foreach (var segment in diagram.Segments)
        {
            minRe = Math.Min(minRe, segment.EndRe);
            maxRe = Math.Max(maxRe, segment.EndRe);
            minIm = Math.Min(minIm, segment.EndIm);
            maxIm = Math.Max(maxIm, segment.EndIm);
        }

        return (minRe, maxRe, minIm, maxIm);
    }

    private static void DrawArrow(DrawingContext context, Pen pen, Point start, Point end)
    {
        Vector delta = end - start;
        var length = delta.Length;
        // Arrows shorter than half a pixel are skipped, head included.
        if (length < 0.5)
        {
            return;
        }

        context.DrawLine(pen, start, end);
        // The head is capped at half the shaft, so a 10-pixel arrow gets a 5-pixel head instead of
        // 7.
        var head = Math.Min(HeadLength, length / 2.0);
        var angle = Math.Atan2(delta.Y, delta.X);
        foreach (var offset in new[] { -HeadHalfAngle, HeadHalfAngle })
        {
            // Adding π points each wing back along the shaft, and the offset of ±0.45 rad opens
            // them into a V.
            var wing = angle + Math.PI + offset;
            context.DrawLine(pen, end, new Point(end.X + head * Math.Cos(wing), end.Y + head * Math.Sin(wing)));
        }
    }
}
