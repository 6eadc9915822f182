using System;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using Avalonia.Styling;
using Brivirel.ViewModels.Results;


namespace Brivirel.CustomControls;


/// <summary>
/// One node of the run-history panel: a solid shape in the series colour picked by <c>ColorIndex</c>, plus a
/// <c>!</c> on a filled disc as a warning flag (top-left) and a small pin dot (top-right). An agent node has a thick
/// ring instead of a solid fill. The head node is ringed a fixed gap outside its shape; only nodes on the tree's
/// current path are drawn at full opacity.
/// </summary>
public sealed class RunHistoryMarker : Control
{
    /// <summary>
    /// The base marker diameter, in logical pixels.
    /// </summary>
    internal const double ShapeSize = 16;

    /// <summary>
    /// The smaller diameter the default shape is drawn at.
    /// </summary>
    private const double SmallSize = 9;

    /// <summary>
    /// The gap, in logical pixels, between a marker and the ring around the head node.
    /// </summary>
    private const double HeadRingGap = 4;

    /// <summary>
    /// The thickness of an agent node's ring.
    /// </summary>
    private const double AgentThickness = 2;

    /// <summary>
    /// Identifies the <see cref="Shape"/> property.
    /// </summary>
    public static readonly StyledProperty<RunHistoryShape> ShapeProperty =
        AvaloniaProperty.Register<RunHistoryMarker, RunHistoryShape>(nameof(Shape));

    /// <summary>
    /// Identifies the <see cref="ColorIndex"/> property.
    /// </summary>
    public static readonly StyledProperty<int> ColorIndexProperty =
        AvaloniaProperty.Register<RunHistoryMarker, int>(nameof(ColorIndex));

    /// <summary>
    /// Identifies the <see cref="IsAgent"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> IsAgentProperty =
        AvaloniaProperty.Register<RunHistoryMarker, bool>(nameof(IsAgent));

    /// <summary>
    /// Identifies the <see cref="IsHead"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> IsHeadProperty =
        AvaloniaProperty.Register<RunHistoryMarker, bool>(nameof(IsHead));

    /// <summary>
    /// Identifies the <see cref="IsPinned"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> IsPinnedProperty =
        AvaloniaProperty.Register<RunHistoryMarker, bool>(nameof(IsPinned));

    /// <summary>
    /// Identifies the <see cref="HasWarning"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> HasWarningProperty =
        AvaloniaProperty.Register<RunHistoryMarker, bool>(nameof(HasWarning));

    /// <summary>
    /// Identifies the <see cref="OnCurrentPath"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> OnCurrentPathProperty =
        AvaloniaProperty.Register<RunHistoryMarker, bool>(nameof(OnCurrentPath), true);


    /// <summary>
    /// Defines static styled-property change registrations.
    /// </summary>
    static RunHistoryMarker()
    {
        // Without this, setting any of these properties would not repaint the marker.
        Visual.AffectsRender<RunHistoryMarker>(ShapeProperty,
                                               ColorIndexProperty,
                                               IsAgentProperty,
                                               IsHeadProperty,
                                               IsPinnedProperty,
                                               HasWarningProperty,
                                               OnCurrentPathProperty);
    }


    /// <summary>
    /// Gets or sets which shape is drawn.
    /// </summary>
    public RunHistoryShape Shape
    {
        get => GetValue(ShapeProperty);
        set => SetValue(ShapeProperty, value);
    }

    /// <summary>
    /// Gets or sets the colour index; the marker fills from the matching chart series brush.
    /// </summary>
    public int ColorIndex
    {
        get => GetValue(ColorIndexProperty);
        set => SetValue(ColorIndexProperty, value);
    }

    /// <summary>
    /// Gets or sets whether the node is an agent node (a thick ring in place of the solid fill).
    /// </summary>
    public bool IsAgent
    {
        get => GetValue(IsAgentProperty);
        set => SetValue(IsAgentProperty, value);
    }

    /// <summary>
    /// Gets or sets whether this is the tree's head node (drawn with a surrounding ring).
    /// </summary>
    public bool IsHead
    {
        get => GetValue(IsHeadProperty);
        set => SetValue(IsHeadProperty, value);
    }

    /// <summary>
    /// Gets or sets whether the node is pinned (draws a small dot, top-right).
    /// </summary>
    public bool IsPinned
    {
        get => GetValue(IsPinnedProperty);
        set => SetValue(IsPinnedProperty, value);
    }

    /// <summary>
    /// Gets or sets whether the node flags a warning (draws a <c>!</c> on a filled disc, top-left).
    /// </summary>
    public bool HasWarning
    {
        get => GetValue(HasWarningProperty);
        set => SetValue(HasWarningProperty, value);
    }

    /// <summary>
    /// Gets or sets whether the node lies on the tree's current path (drawn faded when <see langword="false"/>).
    /// </summary>
    public bool OnCurrentPath
    {
        get => GetValue(OnCurrentPathProperty);
        set => SetValue(OnCurrentPathProperty, value);
    }


    /// <summary>
    /// The opacity a node is drawn at — full when it lies on the current path, faded otherwise.
    /// </summary>
    /// <param name="onCurrentPath">Whether the node lies on the tree's current path.</param>
    /// <returns>The drawing opacity.</returns>
    internal static double OpacityOf(bool onCurrentPath) => onCurrentPath ? 1.0 : 0.4;

    /// <summary>
    /// The diameter of a marker's shape — the smaller size for the default shape, the full size for any other.
    /// </summary>
    /// <param name="shape">The shape being drawn.</param>
    /// <returns>The shape's diameter, in logical pixels.</returns>
    internal static double SizeOf(RunHistoryShape shape) => shape != default(RunHistoryShape) ? ShapeSize : SmallSize;


    /// <summary>
    /// Draws the node and its modifier markings.
    /// </summary>
    /// <param name="context">The drawing context.</param>
    public override void Render(DrawingContext context)
    {
        // The base call keeps any rendering the base Control performs before the marker is drawn
        // on top.
        base.Render(context);

        // Every shape below is drawn around the control's visual centre.
        Point center = new(Bounds.Width / 2, Bounds.Height / 2);

        // Read the data colour's brush on every repaint, so a theme switch picks the palette up; fall back to a
        // neutral brush if the chart series resource isn't found.
        object? seriesResource = Resource($"Brivirel.Chart.Series.{((Math.Abs(ColorIndex) % 8) + 1).ToString(CultureInfo.InvariantCulture)}");
        // ColorIndex wraps onto the eight series brushes numbered 1 to 8, so any index maps to one
        // of them: 0 gives 1, 10 gives 3, -3 gives 4.
        IBrush  marker         = seriesResource is IBrush brush ? brush : Brushes.Gray;
        IBrush  text           = Resource("Brivirel.Brush.Text") as IBrush ?? Brushes.Black;
        IBrush  caution        = Resource("Brivirel.Brush.Caution") as IBrush ?? Brushes.Orange;

        // Only the enum's zero value draws at 9px; every other shape draws at 16px. Adding a
        // member as the zero value would shrink it.
        double size = SizeOf(Shape);

        // The shape, head ring and pin dot share this opacity, so an off-path node fades as a
        // whole apart from its warning flag.
        using (context.PushOpacity(OpacityOf(OnCurrentPath)))
        {
            // The solid shape only sits on non-agent nodes; an agent node is rendered by the thick ring alone, in the
            // same colour.
            IBrush? fill       = IsAgent ? null : marker;
            // A pen stroke is centred on the outline, so the 2px agent ring lies 1px outside and
            // 1px inside the shape's edge.
            IPen?   agentRing  = IsAgent ? new Pen(marker, AgentThickness, null, PenLineCap.Flat, PenLineJoin.Miter, 10.0) : null;
            // With a null fill and a null pen, nothing visible is drawn; exactly one of the two is
            // set, depending on IsAgent.
            context.DrawGeometry(fill, agentRing, ShapeGeometry(Shape, center, size));

            // The head node is ringed a fixed gap outside its shape.
            if (IsHead)
            {
                // The ring radius is half the shape plus the 4px gap: 12 for a 16px shape and 8.5
                // for a 9px one. The 2px pen is centred on that radius, so the ring reaches 1px
                // further out.
                context.DrawEllipse(null, new Pen(text, 2, null, PenLineCap.Flat, PenLineJoin.Miter, 10.0), center, size / 2 + HeadRingGap, size / 2 + HeadRingGap);
            }

            // A pinned node carries a small dot at its top-right.
            if (IsPinned)
            {
                // The dot's centre is 2px beyond the shape's box on both axes. For a 16px shape
                // that is (+10, -10) from the centre, with a 3px radius.
                context.DrawEllipse(text, null, new Point(center.X + size / 2 + 2, center.Y - size / 2 - 2), 3, 3);
            }
        }

        // The warning flag at the top-left of the node: a small filled disc in the caution colour with a "!".
        if (HasWarning)
        {
            // The disc sits 3px beyond the shape's box on both axes with a 6px radius. For a 16px
            // shape that puts its centre at (-11, -11) from the node's centre, reaching 17px out.
            // It and the other markings draw outside the shape, so the control's bounds or
            // surrounding layout must leave room for them.
            Point       ringCenter = new(center.X - size / 2 - 3, center.Y - size / 2 - 3);
            context.DrawEllipse(caution, null, ringCenter, 6, 6);
            // The caption size is used only when the resource is a double. Any other type, or a
            // missing resource, falls back to 11.
            FormattedText mark = new("!", CultureInfo.InvariantCulture, FlowDirection.LeftToRight, Typeface.Default, Resource("Brivirel.Font.Caption") switch
                                                                                                          {
                                                                                                              double d => d,
                                                                                                              _        => 11
                                                                                                          }, text);

            // The text is centred using its measured layout box rather than the glyph's ink.
            context.DrawText(mark, new Point(ringCenter.X - mark.Width / 2, ringCenter.Y - mark.Height / 2));
        }
    }


    /// <summary>
    /// Builds the geometry of a marker's shape within a <paramref name="size"/>-wide area centred on
    /// <paramref name="center"/>, to be drawn by <see cref="DrawingContext.DrawGeometry(IBrush?, IPen?, Geometry)"/>.
    /// </summary>
    /// <param name="shape">The shape to build.</param>
    /// <param name="center">The visual centre the shape is drawn at.</param>
    /// <param name="size">The shape's diameter, in logical pixels.</param>
    /// <returns>The shape's geometry.</returns>
    internal static Geometry ShapeGeometry(RunHistoryShape shape, Point center, double size)
    {
        double half = size / 2;

        switch (shape)
        {
            case RunHistoryShape.Square:
            {
                // A filled square.
                return new RectangleGeometry(new Rect(center.X - half, center.Y - half, size, size));
            }

            case RunHistoryShape.Diamond:
            {
                // A filled diamond, overshooting its box by 2px in each direction.
                StreamGeometry geometry = new StreamGeometry();

                using (StreamGeometryContext context = geometry.Open())
                {
                    // Each vertex is half + 2 from the centre: 10px for a 16px shape, so the
                    // diamond spans 20px.
                    context.BeginFigure(new Point(center.X,             center.Y - half - 2), true);
                    context.LineTo(new Point(center.X + half + 2, center.Y), true);
                    context.LineTo(new Point(center.X,             center.Y + half + 2), true);
                    context.LineTo(new Point(center.X - half - 2, center.Y), true);
                    context.EndFigure(true);
                }

                return geometry;
            }

            // Any shape value without its own case, including values outside the declared members,
            // draws as a circle.
            default:
            {
                // A filled circle (and the fallback for a shape with no geometry of its own).
                return new EllipseGeometry(new Rect(center.X - half, center.Y - half, size, size));
            }
        }
    }


    /// <summary>
    /// Looks up a theme resource.
    /// </summary>
    /// <param name="key">The resource key.</param>
    /// <returns>The resource, or <see langword="null"/> if absent.</returns>
    private object? Resource(string key)
    {
        // The current theme variant is passed so that variant-specific dictionaries are searched.
        // That lets a light or dark switch change the colours read in Render.
        return this.TryFindResource(key, ActualThemeVariant, out object? resource) ? resource : null;
    }
}
