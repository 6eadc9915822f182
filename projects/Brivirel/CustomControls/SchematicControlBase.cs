using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Brivirel.ViewModels.Tools.Diffractometer;
using Brivirel.ViewModels.Tools.Diffractometer.Scene;

namespace Brivirel.CustomControls;

/// <summary>
/// Draws a diffractometer scene as a schematic.
/// Parts are vector shapes that can be hovered and picked; the view zooms and pans,
/// and handles can be dragged.
/// </summary>
public abstract class SchematicControlBase : Control
{
    /// <summary>Margin held around the fitted scene.</summary>
    internal const double FitMargin = 14.0;

    /// <summary>Step of one wheel notch.</summary>
    internal const double WheelZoomStep = 1.2;

    /// <summary>Pointer tolerance of the hit testing.</summary>
    internal const double HitTolerance = 5.0;

    /// <summary>Distance the pointer must travel before a press becomes a pan.</summary>
    internal const double PanThreshold = 4.0;

    /// <summary>Half-length of a labelled tick.</summary>
    internal const double TickHalfLength = 4.0;

    /// <summary>Opacity of the fill of the overflow band.</summary>
    internal const double OverflowFillOpacity = 0.35;

    /// <summary>White space held between a label and the line it names.</summary>
    internal const double LabelGap = 3.0;

    /// <summary>White space held between a label and the edge of the view.</summary>
    internal const double LabelEdge = 2.0;

    /// <summary>Opacity a grip holds while the pointer is away.</summary>
    internal const double HandleRestOpacity = 0.45;

    /// <summary>Text size of a drawn label.</summary>
    private const double LabelFontSize = 11.0;

    /// <summary>Hand cursor shown over a handle, shared by every control.</summary>
    private static Cursor? handleCursor;

    /// <summary>Drawn scene.</summary>
    public static readonly StyledProperty<DiffractometerScene?> SceneProperty =
        AvaloniaProperty.Register<SchematicControlBase, DiffractometerScene?>(nameof(Scene));

    /// <summary>Default stroke of the schematic.</summary>
    public static readonly StyledProperty<IBrush?> OutlineBrushProperty =
        AvaloniaProperty.Register<SchematicControlBase, IBrush?>(nameof(OutlineBrush));

    /// <summary>Stroke overriding a hovered primitive.</summary>
    public static readonly StyledProperty<IBrush?> HighlightBrushProperty =
        AvaloniaProperty.Register<SchematicControlBase, IBrush?>(nameof(HighlightBrush));

    /// <summary>Stroke of the incident beam.</summary>
    public static readonly StyledProperty<IBrush?> IncidentBrushProperty =
        AvaloniaProperty.Register<SchematicControlBase, IBrush?>(nameof(IncidentBrush));

    /// <summary>Fill of the incident side.</summary>
    public static readonly StyledProperty<IBrush?> IncidentFillBrushProperty =
        AvaloniaProperty.Register<SchematicControlBase, IBrush?>(nameof(IncidentFillBrush));

    /// <summary>Stroke of the diffracted beam.</summary>
    public static readonly StyledProperty<IBrush?> DiffractedBrushProperty =
        AvaloniaProperty.Register<SchematicControlBase, IBrush?>(nameof(DiffractedBrush));

    /// <summary>Fill of the diffracted side.</summary>
    public static readonly StyledProperty<IBrush?> DiffractedFillBrushProperty =
        AvaloniaProperty.Register<SchematicControlBase, IBrush?>(nameof(DiffractedFillBrush));

    /// <summary>Stroke of the sample.</summary>
    public static readonly StyledProperty<IBrush?> SampleBrushProperty =
        AvaloniaProperty.Register<SchematicControlBase, IBrush?>(nameof(SampleBrush));

    /// <summary>Fill of the sample.</summary>
    public static readonly StyledProperty<IBrush?> SampleFillBrushProperty =
        AvaloniaProperty.Register<SchematicControlBase, IBrush?>(nameof(SampleFillBrush));

    /// <summary>Stroke of the guides.</summary>
    public static readonly StyledProperty<IBrush?> GuideBrushProperty =
        AvaloniaProperty.Register<SchematicControlBase, IBrush?>(nameof(GuideBrush));

    /// <summary>Stroke and fill of the overflow band.</summary>
    public static readonly StyledProperty<IBrush?> OverflowBrushProperty =
        AvaloniaProperty.Register<SchematicControlBase, IBrush?>(nameof(OverflowBrush));

    /// <summary>Executed with the key of a picked primitive.</summary>
    public static readonly StyledProperty<ICommand?> ElementClickedCommandProperty =
        AvaloniaProperty.Register<SchematicControlBase, ICommand?>(nameof(ElementClickedCommand));

    /// <summary>Pens memoised during one rendering pass.</summary>
    private readonly Dictionary<(IBrush Brush, double Thickness, bool IsDashed), IPen> pens = [];

    /// <summary>Size the current viewport was fitted to.</summary>
    private Size fittedSize;

    /// <summary>Bounds of the fitted scene.</summary>
    private SceneBounds? fittedBounds;

    /// <summary>Viewport fitted to the scene, or driven by the user.</summary>
    private SchematicViewport viewport = SchematicViewport.Identity;

    /// <summary>Whether the viewport was set by the user.</summary>
    private bool isUserView;

    /// <summary>Screen position of the pointer pressed on the control.</summary>
    private Point? pressPoint;

    /// <summary>Viewport at the moment of the press.</summary>
    private SchematicViewport pressViewport;

    /// <summary>Whether the press has become a pan.</summary>
    private bool isPanning;

    /// <summary>Handle under the pressed pointer, null when the drag moves the view.</summary>
    private string? pressedHandleKey;

    /// <summary>Offset between the pointer and the pressed handle.</summary>
    private ScenePoint pressedHandleOffset;

    /// <summary>Tooltip currently set on the control.</summary>
    private string? hoveredTooltip;

    /// <summary>Scene the decoded raster belongs to.</summary>
    private SceneRaster? rasterSource;

    /// <summary>Image of the decoded raster.</summary>
    private WriteableBitmap? rasterBitmap;

    /// <summary>
    /// Register the properties that redraw the control.
    /// </summary>
    static SchematicControlBase()
    {
        AffectsRender<SchematicControlBase>(
            SceneProperty,
            OutlineBrushProperty,
            HighlightBrushProperty,
            IncidentBrushProperty,
            IncidentFillBrushProperty,
            DiffractedBrushProperty,
            DiffractedFillBrushProperty,
            SampleBrushProperty,
            SampleFillBrushProperty,
            GuideBrushProperty,
            OverflowBrushProperty);
    }

    /// <summary>
    /// Initialize a new instance of the schematic control.
    /// </summary>
    protected SchematicControlBase()
    {
        ClipToBounds = true;
        ToolTip.SetPlacement(this, PlacementMode.Pointer);
    }

    /// <summary>
    /// The drawn scene.
    /// </summary>
    public DiffractometerScene? Scene
    {
        get => GetValue(SceneProperty);
        set => SetValue(SceneProperty, value);
    }

    /// <summary>
    /// Default stroke of the schematic.
    /// </summary>
    public IBrush? OutlineBrush
    {
        get => GetValue(OutlineBrushProperty);
        set => SetValue(OutlineBrushProperty, value);
    }

    /// <summary>
    /// Stroke overriding a hovered primitive.
    /// </summary>
    public IBrush? HighlightBrush
    {
        get => GetValue(HighlightBrushProperty);
        set => SetValue(HighlightBrushProperty, value);
    }

    /// <summary>
    /// Stroke of the incident beam.
    /// </summary>
    public IBrush? IncidentBrush
    {
        get => GetValue(IncidentBrushProperty);
        set => SetValue(IncidentBrushProperty, value);
    }

    /// <summary>
    /// Fill of the incident side.
    /// </summary>
    public IBrush? IncidentFillBrush
    {
        get => GetValue(IncidentFillBrushProperty);
        set => SetValue(IncidentFillBrushProperty, value);
    }

    /// <summary>
    /// Stroke of the diffracted beam.
    /// </summary>
    public IBrush? DiffractedBrush
    {
        get => GetValue(DiffractedBrushProperty);
        set => SetValue(DiffractedBrushProperty, value);
    }

    /// <summary>
    /// Fill of the diffracted side.
    /// </summary>
    public IBrush? DiffractedFillBrush
    {
        get => GetValue(DiffractedFillBrushProperty);
        set => SetValue(DiffractedFillBrushProperty, value);
    }

    /// <summary>
    /// Stroke of the sample.
    /// </summary>
    public IBrush? SampleBrush
    {
        get => GetValue(SampleBrushProperty);
        set => SetValue(SampleBrushProperty, value);
    }

    /// <summary>
    /// Fill of the sample.
    /// </summary>
    public IBrush? SampleFillBrush
    {
        get => GetValue(SampleFillBrushProperty);
        set => SetValue(SampleFillBrushProperty, value);
    }

    /// <summary>
    /// Stroke of the guides.
    /// </summary>
    public IBrush? GuideBrush
    {
        get => GetValue(GuideBrushProperty);
        set => SetValue(GuideBrushProperty, value);
    }

    /// <summary>
    /// Stroke and fill of the overflow band.
    /// </summary>
    public IBrush? OverflowBrush
    {
        get => GetValue(OverflowBrushProperty);
        set => SetValue(OverflowBrushProperty, value);
    }

    /// <summary>
    /// Executed with the key of a picked primitive.
    /// </summary>
    public ICommand? ElementClickedCommand
    {
        get => GetValue(ElementClickedCommandProperty);
        set => SetValue(ElementClickedCommandProperty, value);
    }

    /// <summary>
    /// Current viewport.
    /// </summary>
    internal SchematicViewport Viewport => CurrentViewport();

    /// <summary>
    /// Key of the hovered primitive.
    /// </summary>
    internal string? HoveredKey { get; private set; }

    /// <summary>
    /// Key of the hovered handle.
    /// </summary>
    internal string? HoveredHandleKey { get; private set; }

    /// <summary>
    /// Whether a handle is being dragged.
    /// </summary>
    internal bool IsDraggingHandle => isPanning && pressedHandleKey is not null;

    /// <summary>
    /// Whether the current viewport was set by the user.
    /// </summary>
    internal bool IsUserView => isUserView;

    /// <summary>
    /// Discard user zoom and pan, fit again.
    /// </summary>
    public void ResetView()
    {
        isUserView = false;
        fittedBounds = null;
        InvalidateVisual();
    }

    /// <summary>
    /// Draw every primitive and every handle over the bounds of the control.
    /// </summary>
    /// <param name="context">Rendering context.</param>
    public override void Render(DrawingContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // A transparent fill makes the whole bounds receive the pointer.
        context.FillRectangle(Brushes.Transparent, new Rect(Bounds.Size));

        DiffractometerScene? scene = Scene;
        if (scene is null) return;

        SchematicViewport view = CurrentViewport();
        // Pens are memoised for a single pass only. Clearing them here lets a brush change take
        // effect and stops old brushes from piling up.
        pens.Clear();

        foreach (ScenePrimitive primitive in scene.Primitives)
            Draw(context, view, primitive);
        foreach (SceneHandle handle in scene.Handles)
            DrawHandle(context, view, handle);
    }

    /// <summary>
    /// Handle under the pressed pointer dragged to a point, in millimetres.
    ///
    /// Called once the press has become a drag, then at every move of the pointer.
    /// </summary>
    /// <param name="handleKey">Key of the dragged handle.</param>
    /// <param name="pointMm">Point the pointer is dragging the handle to, in millimetres.</param>
    protected virtual void OnHandleDragged(string handleKey, ScenePoint pointMm)
    {
    }

    /// <inheritdoc/>
    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        ArgumentNullException.ThrowIfNull(change);

        base.OnPropertyChanged(change);

        if (change.Property != SceneProperty)
            return;

        // A hover on a primitive or handle the new scene lacks is cleared.
        var hovered = HoveredKey;
        // This check reads Scene after the change, so it compares the hovered keys against the new
        // scene.
        var primitiveMissing = hovered is not null && !Contains(Scene, hovered);

        var handle = HoveredHandleKey;
        var handleMissing = handle is not null && HandleOf(Scene, handle) is null;

        if (primitiveMissing || handleMissing) SetHovered(null, null);
    }

    /// <inheritdoc/>
    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);

        // Release the decoded raster.
        rasterBitmap?.Dispose();
        rasterBitmap = null;
        rasterSource = null;
    }

    /// <inheritdoc/>
    /// <remarks>
    /// Zooms to and from the pointer, the point seen under the pointer stays at the pointer.
    /// </remarks>
    protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        base.OnPointerWheelChanged(e);

        if (Scene is null || e.Delta.Y == 0) return;

        var position = e.GetPosition(this);

        // Example: one notch up (Delta.Y = 1) multiplies the scale by 1.2, one notch down divides
        // it by 1.2, and a fractional delta from a touchpad gives a fractional power.
        viewport = CurrentViewport().ZoomAt(
            new ScreenPoint(position.X, position.Y),
            Math.Pow(WheelZoomStep, e.Delta.Y));
        isUserView = true;
        e.Handled = true;
        InvalidateVisual();
    }

    /// <inheritdoc/>
    /// <remarks>
    /// On a handle, the press drags it; elsewhere it pans. A double click discards any zoom.
    /// </remarks>
    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);

        base.OnPointerPressed(e);
        if (Scene is null || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            return;

        e.Handled = true;

        // A double click only resets the view. pressPoint is cleared, so the release that follows
        // neither picks nor pans.
        if (e.ClickCount == 2)
        {
            pressPoint = null;
            ResetView();
            return;
        }

        Point position = e.GetPosition(this);
        pressPoint = position;
        pressViewport = CurrentViewport();
        isPanning = false;
        pressedHandleKey = null;

        var handle = HandleAt(position);
        if (handle is not null)
        {
            var world = ToWorld(pressViewport, position);
            pressedHandleKey = handle.Key;
            // The offset keeps the grip from jumping so that its centre sits under the pointer
            // when the drag begins.
            pressedHandleOffset = new ScenePoint(
                handle.Center.X - world.X,
                handle.Center.Y - world.Y);
        }

        // Capture keeps the move and release events coming when the pointer leaves the control
        // during a drag.
        e.Pointer.Capture(this);
    }

    /// <inheritdoc/>
    protected override void OnPointerMoved(PointerEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);

        base.OnPointerMoved(e);

        Point position = e.GetPosition(this);

        // Between presses, the pointer hovers.
        if (pressPoint is not { } press)
        {
            SetHovered(HitAt(position), HandleAt(position));
            return;
        }

        Vector delta = position - press;

        // The threshold applies to each axis separately, so a move of 4 px or less on both axes
        // remains a click.
        if (!isPanning && (Math.Abs(delta.X) > PanThreshold || Math.Abs(delta.Y) > PanThreshold))
        {
            isPanning = true;
            var key = pressedHandleKey;

            // While dragging, only the dragged handle stays hovered.
            SetHovered(null, key is null ? null : HandleOf(Scene, key));
        }

        if (!isPanning)
            return;

        var dragged = pressedHandleKey;
        if (dragged is not null)
        {
            // The grip follows the pointer, the grabbed part keeps its offset.
            var point = ToWorld(CurrentViewport(), position);
            OnHandleDragged(dragged, new ScenePoint(
                point.X + pressedHandleOffset.X,
                point.Y + pressedHandleOffset.Y));
            return;
        }

        // The pan always starts from the viewport saved at the press, not the last move, so small
        // per-move errors never add up.
        viewport = pressViewport.Pan(delta.X, delta.Y);
        isUserView = true;
        InvalidateVisual();
    }

    /// <inheritdoc/>
    /// <remarks>
    /// A left press released without moving picks the primitive under the pointer.
    /// </remarks>
    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);

        base.OnPointerReleased(e);
        if (pressPoint is null)
            return;

        var panned = isPanning;
        // The press state is cleared before the capture is released. Releasing the capture raises
        // OnPointerCaptureLost, which then finds nothing to drop.
        pressPoint = null;
        isPanning = false;
        pressedHandleKey = null;
        e.Pointer.Capture(null);
        e.Handled = true;

        Point position = e.GetPosition(this);

        if (panned)
        {
            // After a drag the hover is worked out again, since it was cleared when the drag
            // began.
            SetHovered(HitAt(position), HandleAt(position));
            return;
        }

        // Only the left button picks.
        if (e.InitialPressMouseButton != MouseButton.Left)
            return;

        var primitive = HitAt(position);
        var command = ElementClickedCommand;
        // The key is passed to CanExecute before Execute, and the command does not run if
        // CanExecute refuses it.
        if (primitive is not null && command is not null && command.CanExecute(primitive.Key))
            command.Execute(primitive.Key);
    }

    /// <inheritdoc/>
    /// <remarks>
    /// Drops the press when the capture is lost mid-drag.
    /// </remarks>
    protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
    {
        base.OnPointerCaptureLost(e);

        // Without this reset, a press whose release never arrives would leave later moves treated
        // as part of the drag.
        pressPoint = null;
        isPanning = false;
        pressedHandleKey = null;
    }

    /// <inheritdoc/>
    /// <remarks>
    /// Leaving the control ends the hover of the schematic.
    /// </remarks>
    protected override void OnPointerExited(PointerEventArgs e)
    {
        base.OnPointerExited(e);
        // During a press the pointer is captured, so leaving the bounds keeps the hover of the
        // drag.
        if (pressPoint is null)
            SetHovered(null, null);
    }

    /// <summary>
    /// Viewport to draw with, refreshed when the scene or the dimensions change.
    /// </summary>
    /// <returns>Viewport.</returns>
    private SchematicViewport CurrentViewport()
    {
        DiffractometerScene? scene = Scene;
        if (scene is null)
        {
            return viewport;
        }

        Size size = Bounds.Size;
        // A new scene extent always refits, even over a user view. A resize only refits while the
        // view is still fitted, so the user's zoom and pan survive a resize.
        if (fittedBounds != scene.BoundsMm || (!isUserView && fittedSize != size))
        {
            viewport = SchematicViewport.Fit(scene.BoundsMm, size.Width, size.Height, FitMargin);
            fittedBounds = scene.BoundsMm;
            fittedSize = size;
            // The refit discards the user view, so the next resize refits as well.
            isUserView = false;
        }

        return viewport;
    }

    /// <summary>
    /// Primitive picked under a screen position.
    /// </summary>
    /// <param name="position">Screen position.</param>
    /// <returns>Picked primitive, null when the pointer misses everything.</returns>
    private ScenePrimitive? HitAt(Point position)
    {
        DiffractometerScene? scene = Scene;
        if (scene is null) return null;

        SchematicViewport view = CurrentViewport();

        // The tolerance is 5 screen px turned into millimetres at the current scale, so picking
        // feels the same at any zoom.
        return scene.HitTest(ToWorld(view, position), view.ToWorldLength(HitTolerance));
    }

    /// <summary>
    /// Handle grabbed under a screen position.
    /// </summary>
    /// <param name="position">Screen position.</param>
    /// <returns>Grabbed handle, null when the pointer misses every grip.</returns>
    private SceneHandle? HandleAt(Point position)
    {
        DiffractometerScene? scene = Scene;
        if (scene is null || scene.Handles.Count == 0)
            return null;

        SchematicViewport view = CurrentViewport();

        return scene.HitHandle(ToWorld(view, position), view.ToWorldLength(HitTolerance));
    }

    /// <summary>
    /// Scene point visible under a screen position.
    /// </summary>
    /// <param name="view">Viewport.</param>
    /// <param name="position">Screen position.</param>
    /// <returns>Millimetres point.</returns>
    private static ScenePoint ToWorld(SchematicViewport view, Point position) =>
        view.ScreenToWorld(new ScreenPoint(position.X, position.Y));

    /// <summary>
    /// Hover one primitive, or none, refreshing the drawing on change. The tooltips
    /// of the primitive and of the handle are joined by a line break.
    /// </summary>
    /// <param name="primitive">Hovered primitive, null to clear.</param>
    /// <param name="handle">Hovered handle, null to clear.</param>
    private void SetHovered(ScenePrimitive? primitive, SceneHandle? handle)
    {
        string? first = primitive?.Tooltip;
        string? second = handle?.Tooltip;
        // Example: primitive "A" and handle "B" give "A\nB". An empty or null text on one side
        // leaves only the other, and both empty give no tooltip.
        string? tooltip = first is { Length: > 0 }
            ? (second is { Length: > 0 } ? $"{first}\n{second}" : first)
            : (second is { Length: > 0 } ? second : null);

        // The tooltip is set only when its text changes, which is checked before the early return
        // below, so a change in text alone still updates it.
        if (tooltip != hoveredTooltip)
        {
            hoveredTooltip = tooltip;
            ToolTip.SetTip(this, tooltip);
        }

        if (primitive?.Key == HoveredKey && handle?.Key == HoveredHandleKey)
            return;

        // The cursor shape follows the handle hovered, nothing else.
        if (handle?.Key != HoveredHandleKey)
            Cursor = handle is null ? null : handleCursor ??= new(StandardCursorType.Hand);

        HoveredKey = primitive?.Key;
        HoveredHandleKey = handle?.Key;
        InvalidateVisual();
    }

    /// <summary>
    /// Whether a primitive with this key is drawn.
    /// </summary>
    /// <param name="scene">Drawn scene.</param>
    /// <param name="key">Key sought.</param>
    /// <returns>True when a drawn primitive has it.</returns>
    private static bool Contains(DiffractometerScene? scene, string key)
    {
        if (scene is null)
            return false;

        foreach (ScenePrimitive primitive in scene.Primitives)
        {
            if (primitive.Key == key)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Handle of the scene with this key, null when none.
    /// </summary>
    /// <param name="scene">Drawn scene.</param>
    /// <param name="key">Key sought.</param>
    /// <returns>Matching handle.</returns>
    private static SceneHandle? HandleOf(DiffractometerScene? scene, string key)
    {
        if (scene is null)
            return null;

        foreach (SceneHandle handle in scene.Handles)
        {
            if (handle.Key == key)
                return handle;
        }

        return null;
    }

    /// <summary>
    /// Draw the disc of one grip, brighter over the hovered one.
    /// </summary>
    /// <param name="context">Drawing context.</param>
    /// <param name="view">Viewport in place.</param>
    /// <param name="handle">Handle to draw.</param>
    private void DrawHandle(DrawingContext context, SchematicViewport view, SceneHandle handle)
    {
        var radius = handle.RadiusMm * view.Scale;
        // The check is written this way so that a NaN radius is skipped along with zero and
        // negative radii.
        if (!(radius > 0))
            return;

        var origin = ToPoint(view, handle.Center);

        if (handle.Key == HoveredHandleKey)
        {
            context.DrawEllipse(null,
                PenOf(HighlightBrush ?? OutlineBrush ?? Brushes.Gray, 2, false),
                origin,
                radius,
                radius);
            return;
        }

        // The opacity is popped when the scope ends, so it fades only this grip.
        using var faded = context.PushOpacity(HandleRestOpacity);

        context.DrawEllipse(null,
            PenOf(OutlineBrush ?? Brushes.Gray, 1, false),
            origin,
            radius,
            radius);
    }

    /// <summary>
    /// Draw one primitive, in the geometry of its kind.
    /// </summary>
    /// <param name="context">Drawing context.</param>
    /// <param name="view">Viewport in place.</param>
    /// <param name="primitive">Primitive to draw.</param>
    private void Draw(DrawingContext context, SchematicViewport view, ScenePrimitive primitive)
    {
        var isHovered = primitive.Key == HoveredKey;

        switch (primitive)
        {
            case ScenePolygon polygon:
                DrawPolygon(context, view, polygon, isHovered);
                break;

            case SceneLine line:
                context.DrawLine(StrokePen(line, isHovered, line.IsDashed), ToPoint(view, line.From), ToPoint(view, line.To));
                break;

            case SceneCircle circle:
                var radius = circle.RadiusMm * view.Scale;
                context.DrawEllipse(null,
                    StrokePen(circle, isHovered, circle.IsDashed),
                    ToPoint(view, circle.Center),
                    radius,
                    radius);
                break;

            case SceneArc arc:
                DrawArc(context, view, arc, isHovered);
                break;

            case SceneDimension dimension:
                DrawDimension(context, view, dimension, isHovered);
                break;

            case SceneText text:
                DrawText(context, text.Text, ToPoint(view, text.Position), text.Placement, TextBrush(text));
                break;

            case ScenePolyline polyline:
                DrawPolyline(context, view, polyline, isHovered);
                break;

            case SceneRaster raster:
                DrawRaster(context, view, raster, isHovered);
                break;
        }
    }

    /// <summary>
    /// Draw an open polyline.
    /// </summary>
    /// <param name="context">Drawing context.</param>
    /// <param name="view">Viewport in place.</param>
    /// <param name="polyline">Polyline to draw.</param>
    /// <param name="isHovered">Hover state.</param>
    private void DrawPolyline(
        DrawingContext context,
        SchematicViewport view,
        ScenePolyline polyline,
        bool isHovered)
    {
        if (polyline.Points.Count < 2)
            return;

        var pen = StrokePen(polyline, isHovered, polyline.IsDashed);
        var data = new StreamGeometry();

        using (var stream = data.Open())
        {
            stream.BeginFigure(ToPoint(view, polyline.Points[0]), isFilled: false);

            for (var i = 1; i < polyline.Points.Count; i++)
                stream.LineTo(ToPoint(view, polyline.Points[i]));

            stream.EndFigure(isClosed: false);
        }

        context.DrawGeometry(null, pen, data);
    }

    /// <summary>
    /// Draw a raster image, nearest neighbour to keep each cell visible.
    /// </summary>
    /// <param name="context">Drawing context.</param>
    /// <param name="view">Viewport in place.</param>
    /// <param name="raster">Raster to draw.</param>
    /// <param name="isHovered">Hover state.</param>
    private void DrawRaster(
        DrawingContext context,
        SchematicViewport view,
        SceneRaster raster,
        bool isHovered)
    {
        var bitmap = RasterBitmap(raster);
        if (bitmap is null) return;

        // The scene's Y axis runs up and the screen's runs down, so the top-left on screen is the
        // millimetre corner at the greatest Y.
        Point topLeft = ToPoint(view, new ScenePoint(raster.Origin.X, raster.Origin.Y + raster.HeightMm));
        Point bottomRight = ToPoint(view, new ScenePoint(raster.Origin.X + raster.WidthMm, raster.Origin.Y));
        var target = new Rect(topLeft, bottomRight);

        // Without interpolation, each cell stays a sharp block when the view is zoomed in.
        using (context.PushRenderOptions(new() { BitmapInterpolationMode = BitmapInterpolationMode.None }))
            context.DrawImage(bitmap, new Rect(bitmap.Size), target);

        if (isHovered)
            context.DrawRectangle(null, StrokePen(raster, true, false), target);
    }

    /// <summary>
    /// Colour image of a raster, decoded once per raster: the levels never change.
    /// </summary>
    /// <param name="raster">Raster to decode.</param>
    /// <returns>Colour image.</returns>
    private WriteableBitmap? RasterBitmap(SceneRaster raster)
    {
        // The decode is keyed by reference: a new raster object, even one with equal levels, is
        // decoded again, and the previous bitmap is disposed first.
        if (ReferenceEquals(rasterSource, raster))
            return rasterBitmap;

        rasterBitmap?.Dispose();
        rasterBitmap = null;
        rasterSource = raster;

        // A raster with no rows or columns, or with fewer values than Rows × Columns, yields no
        // image. rasterSource is set before this check, so the raster is not retried on every
        // frame.
        if (raster.Rows <= 0 || raster.Columns <= 0 || raster.Values.Count < raster.Rows * raster.Columns)
            return null;

        var bitmap = new WriteableBitmap(new(raster.Columns, raster.Rows), new(96, 96), PixelFormat.Bgra8888, AlphaFormat.Premul);
        var row = new int[raster.Columns];

        using (ILockedFramebuffer frame = bitmap.Lock())
        {
            // The first row of the image is the top of the panel: the image
            // runs the other way in millimetres.
            for (var imageRow = 0; imageRow < raster.Rows; imageRow++)
            {
                // Example: with 4 rows, image row 0 takes cell row 3 and image row 3 takes cell
                // row 0.
                var cellRow = raster.Rows - 1 - imageRow;

                for (var column = 0; column < raster.Columns; column++)
                {
                    var index = raster.IndexOf(cellRow, column);
                    var value = raster.Values[index];
                    // A cell missing from IsActive, or holding NaN or an infinity, counts as
                    // inactive and is left transparent.
                    var isActive = index < raster.IsActive.Count && raster.IsActive[index] && double.IsFinite(value);
                    SceneColor color = SceneColorMap.At(value, raster.Min, raster.Max);

                    // Active cells are opaque, inactive ones transparent.
                    row[column] = isActive
                        ? unchecked((int)0xFF000000U | color.R << 16 | color.G << 8 | color.B)
                        : 0;
                }

                // Each image row is copied as one run of Columns ints (4 bytes each) to its own
                // offset, since RowBytes can exceed Columns × 4 and the rows need not be packed.
                Marshal.Copy(row, 0, frame.Address + imageRow * frame.RowBytes, raster.Columns);
            }
        }

        rasterBitmap = bitmap;
        return bitmap;
    }

    /// <summary>
    /// Draw a polygon, its fill behind its outline.
    /// </summary>
    /// <param name="context">Drawing context.</param>
    /// <param name="view">Viewport in place.</param>
    /// <param name="polygon">Polygon to draw.</param>
    /// <param name="isHovered">Hover state.</param>
    private void DrawPolygon(
        DrawingContext context,
        SchematicViewport view,
        ScenePolygon polygon,
        bool isHovered)
    {
        if (polygon.Points.Count < 2)
            return;

        var fill = FillBrush(polygon);

        // Beams and the overflow band carry no outline unless hovered.
        var framesOutline = isHovered || polygon.Role is not (SceneRole.Beam or SceneRole.Overflow);

        var data = new StreamGeometry();

        using (var stream = data.Open())
        {
            // A polygon without a fill brush is built unfilled, so only its stroke is drawn and
            // only the stroke counts.
            stream.BeginFigure(ToPoint(view, polygon.Points[0]), isFilled: fill is not null);

            for (var i = 1; i < polygon.Points.Count; i++)
                stream.LineTo(ToPoint(view, polygon.Points[i]));

            stream.EndFigure(isClosed: true);
        }

        // The overflow fill is drawn at 35 % in its own opacity scope. Setting fill to null then
        // keeps the outline, drawn next, at full opacity over it.
        if (fill is not null && polygon.Role == SceneRole.Overflow)
        {
            // Behind the outline without ever washing over it.
            using var faded = context.PushOpacity(OverflowFillOpacity);

            context.DrawGeometry(fill, null, data);
            fill = null;
        }

        context.DrawGeometry(fill, framesOutline ? StrokePen(polygon, isHovered, false) : null, data);
    }

    /// <summary>
    /// Draw an arc, on the circle of its radius.
    /// </summary>
    /// <param name="context">Drawing context.</param>
    /// <param name="view">Viewport in place.</param>
    /// <param name="arc">Arc to draw.</param>
    /// <param name="isHovered">Hover state.</param>
    private void DrawArc(DrawingContext context, SchematicViewport view, SceneArc arc, bool isHovered)
    {
        IPen pen = StrokePen(arc, isHovered, arc.IsDashed);
        var radius = arc.RadiusMm * view.Scale;

        // A sweep of 360° or more is drawn as a full circle, because the start and end points of
        // an ArcTo would coincide and draw nothing.
        if (Math.Abs(arc.SweepDeg) >= 360.0)
        {
            context.DrawEllipse(null, pen, ToPoint(view, arc.Center), radius, radius);
            return;
        }

        if (arc.SweepDeg == 0.0 || !(radius > 0))
            return;

        StreamGeometry data = new();
        using (var stream = data.Open())
        {
            stream.BeginFigure(ToPoint(view, OnCircle(arc.Center, arc.RadiusMm, arc.StartDeg)), isFilled: false);
            stream.ArcTo(
                ToPoint(view, OnCircle(arc.Center, arc.RadiusMm, arc.StartDeg + arc.SweepDeg)),
                new Size(radius, radius),
                0.0,
                Math.Abs(arc.SweepDeg) > 180.0,
                arc.SweepDeg > 0.0 ? SweepDirection.CounterClockwise : SweepDirection.Clockwise);
            stream.EndFigure(isClosed: false);
        }

        context.DrawGeometry(null, pen, data);
    }

    /// <summary>
    /// Draw a labelled distance between two millimetres points, with a tick at
    /// each end and its label standing off the midpoint along the normal.
    /// </summary>
    /// <param name="context">Drawing context.</param>
    /// <param name="view">Viewport in place.</param>
    /// <param name="dimension">Dimension to draw.</param>
    /// <param name="isHovered">Hover state.</param>
    private void DrawDimension(
        DrawingContext context,
        SchematicViewport view,
        SceneDimension dimension,
        bool isHovered)
    {
        // Dimensions are never dashed.
        var pen = StrokePen(dimension, isHovered, false);
        Point from = ToPoint(view, dimension.From);
        Point to = ToPoint(view, dimension.To);

        context.DrawLine(pen, from, to);

        var span = to - from;
        var length = Math.Sqrt((span.X * span.X) + (span.Y * span.Y));
        // The normal is the span turned a quarter turn. For a zero-length span it points up the
        // screen, and no ticks are drawn.
        Vector normal = length > 0 ? new(span.Y / length, -span.X / length) : new(0.0, -1.0);

        if (length > 0)
        {
            context.DrawLine(pen, from - (normal * TickHalfLength), from + (normal * TickHalfLength));
            context.DrawLine(pen, to - (normal * TickHalfLength), to + (normal * TickHalfLength));
        }

        if (string.IsNullOrEmpty(dimension.Text))
            return;

        var brush = TextBrush(dimension);

        if (dimension.TextAnchor is { } anchor)
        {
            DrawText(context, dimension.Text, ToPoint(view, anchor.At), anchor.Placement, brush);
            return;
        }

        // No anchor: the label stands off the midpoint along the normal.
        FormattedText text = Format(dimension.Text, brush);

        Point midpoint = from + span / 2;

        // The clearance grows with the extent of the label along the normal.
        var clearance = TickHalfLength + (Math.Abs(normal.X) * text.Width + (Math.Abs(normal.Y) * text.Height)) / 2;
        Point anchorOfText = midpoint + (normal * clearance);

        DrawLabel(
            context,
            text,
            midpoint,
            new(
                anchorOfText.X - (text.Width / 2),
                anchorOfText.Y - (text.Height / 2)));
    }

    /// <summary>
    /// Draw a text label at an anchor, shifted by its placement.
    /// </summary>
    /// <param name="context">Drawing context.</param>
    /// <param name="content">Text to draw.</param>
    /// <param name="anchor">Anchor position.</param>
    /// <param name="placement">Shift from the anchor.</param>
    /// <param name="brush">Brush of the glyphs.</param>
    private void DrawText(
        DrawingContext context,
        string content,
        Point anchor,
        TextPlacement placement,
        IBrush brush)
    {
        if (string.IsNullOrEmpty(content))
            return;

        FormattedText text = Format(content, brush);

        // Only AboveRight shifts the label to the right of the anchor. Above, Below and any other
        // placement centre it horizontally.
        var x = placement == TextPlacement.Above
            ? anchor.X - (text.Width / 2)
            : placement == TextPlacement.AboveRight
            ? anchor.X + 3.0
            : anchor.X - (text.Width / 2);
        var y = placement switch
        {
            TextPlacement.Above or TextPlacement.AboveRight => anchor.Y - 3.0 - text.Height,
            TextPlacement.Below => anchor.Y + 3.0,
            _ => anchor.Y - (text.Height / 2),
        };

        DrawLabel(context, text, anchor, new(x, y));
    }

    /// <summary>
    /// Draw a label, brought back inside the view when its anchor lies inside it.
    /// </summary>
    /// <param name="context">Drawing context.</param>
    /// <param name="text">Text to draw.</param>
    /// <param name="anchor">Anchor the label refers to.</param>
    /// <param name="origin">Screen origin of the label.</param>
    private void DrawLabel(DrawingContext context, FormattedText text, Point anchor, Point origin)
    {
        Size size = Bounds.Size;

        // A label is pulled back inside the view only when its anchor is visible. Otherwise it
        // goes off-screen along with what it names.
        if (anchor.X >= 0 && anchor.X <= size.Width && anchor.Y >= 0 && anchor.Y <= size.Height)
            origin = new(Inside(origin.X, text.Width, size.Width), Inside(origin.Y, text.Height, size.Height));

        context.DrawText(text, origin);
    }

    /// <summary>
    /// First position of a label of a length which fits it in an available space.
    /// </summary>
    /// <param name="position">Position which would leave the space.</param>
    /// <param name="length">Length of the label.</param>
    /// <param name="available">Available space.</param>
    /// <returns>Position of the label.</returns>
    private static double Inside(double position, double length, double available) =>
        Math.Max(LabelEdge, Math.Min(position, available - LabelEdge - length));

    /// <summary>
    /// Glyphs of a text, under text size, in the theme's face.
    /// </summary>
    /// <param name="content">Text to format.</param>
    /// <param name="brush">Brush of the glyphs.</param>
    /// <returns>Formatted text.</returns>
    private FormattedText Format(string content, IBrush brush) =>
        new(
            content,
            CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight,
            new Typeface(TextElement.GetFontFamily(this)),
            LabelFontSize,
            brush);

    /// <summary>
    /// Stroke pen of a primitive, heavier over the hovered one.
    /// </summary>
    /// <param name="primitive">Primitive drawn.</param>
    /// <param name="isHovered">Hover state.</param>
    /// <param name="isDashed">Dash the stroke.</param>
    /// <returns>Pen in place.</returns>
    private IPen StrokePen(ScenePrimitive primitive, bool isHovered, bool isDashed)
    {
        IBrush brush = (isHovered ? HighlightBrush : null) ?? StrokeBrush(primitive);

        // Hover adds 1 px to the thickness of the role. Example: a Sample stroke goes from 3 to 4.
        return PenOf(brush, Thickness(primitive.Role) + (isHovered ? 1 : 0), isDashed);
    }

    /// <summary>
    /// Memoised pen of one brush, one thickness, one stroke.
    /// </summary>
    /// <param name="brush">Stroke brush.</param>
    /// <param name="thickness">Stroke thickness.</param>
    /// <param name="isDashed">Dash the stroke.</param>
    /// <returns>The pen.</returns>
    private IPen PenOf(IBrush brush, double thickness, bool isDashed)
    {
        // The key compares brushes by reference and thicknesses exactly, so equal colours held in
        // different brush objects get separate pens.
        if (!pens.TryGetValue((brush, thickness, isDashed), out IPen? pen))
        {
            pen = new Pen(brush, thickness)
            {
                DashStyle = isDashed ? DashStyle.Dash : null,
                LineJoin = PenLineJoin.Round,
            };

            pens.Add((brush, thickness, isDashed), pen);
        }

        return pen;
    }

    /// <summary>
    /// Thickness of a stroke, telling apart the parts of the schematic.
    /// </summary>
    /// <param name="role">Role of the stroked primitive.</param>
    /// <returns>Thickness in device-independent pixels.</returns>
    private static double Thickness(SceneRole role) => role switch
    {
        SceneRole.Outline or SceneRole.Fill => 1.5,
        SceneRole.Overflow => 2,
        SceneRole.Illuminated => 3,
        _ => 1,
    };

    /// <summary>
    /// Stroke colour of a primitive, from its role and its pick group.
    /// </summary>
    /// <param name="primitive">Primitive whose stroke is taken.</param>
    /// <returns>Stroke brush.</returns>
    internal IBrush StrokeBrush(ScenePrimitive primitive) =>
        (primitive.Role switch
        {
            SceneRole.Beam => IsDiffractedSide(primitive.Group) ? DiffractedBrush : IncidentBrush,
            SceneRole.Overflow => OverflowBrush,
            SceneRole.Guide => GuideBrush,
            SceneRole.Illuminated => SampleBrush,
            SceneRole.Fill when primitive.Group == OptionGroup.Sample => SampleBrush,
            _ => null,
        })
        ?? OutlineBrush
        ?? Brushes.Gray;

    /// <summary>
    /// Fill colour of a polygon, from its role, null when unfilled.
    /// </summary>
    /// <param name="polygon">Polygon whose fill is taken.</param>
    /// <returns>Fill brush, null for an unfilled polygon.</returns>
    internal IBrush? FillBrush(ScenePolygon polygon) =>
        polygon.Role switch
        {
            SceneRole.Beam => IsDiffractedSide(polygon.Group) ? DiffractedFillBrush : IncidentFillBrush,
            SceneRole.Overflow => OverflowBrush ?? Brushes.Gray,
            SceneRole.Fill => polygon.Group == OptionGroup.Sample ? SampleFillBrush : (IsDiffractedSide(polygon.Group) ? DiffractedFillBrush : IncidentFillBrush),
            SceneRole.Symbol => OutlineBrush ?? Brushes.Gray,
            _ => null,
        };

    /// <summary>
    /// Colour of the text of a primitive, the overflow colour for the overflow.
    /// </summary>
    /// <param name="primitive">Primitive whose text is laid.</param>
    /// <returns>Brush of the letters.</returns>
    internal IBrush TextBrush(ScenePrimitive primitive) =>
        (primitive.Role == SceneRole.Overflow || primitive.Key == "Sample.OverflowAngle"
            ? OverflowBrush
            : null)
        ?? OutlineBrush ?? Brushes.Gray;

    /// <summary>
    /// Whether a group belongs to the diffracted side.
    /// </summary>
    /// <param name="group">Pick group.</param>
    /// <returns>True on the diffracted side.</returns>
    private static bool IsDiffractedSide(OptionGroup group) =>
        group is OptionGroup.DiffractedOptics or OptionGroup.Detector;

    /// <summary>
    /// Scene point as an Avalonia point.
    /// </summary>
    /// <param name="view">Viewport in place.</param>
    /// <param name="point">Scene point.</param>
    /// <returns>Avalonia point.</returns>
    private static Point ToPoint(SchematicViewport view, ScenePoint point)
    {
        ScreenPoint screen = view.WorldToScreen(point);

        return new Point(screen.X, screen.Y);
    }

    /// <summary>
    /// Point on a circle at an angle, in millimetres.
    /// </summary>
    /// <param name="center">Circle centre.</param>
    /// <param name="radiusMm">Circle radius.</param>
    /// <param name="angleDeg">Angle in degrees.</param>
    /// <returns>Point on the circle.</returns>
    private static ScenePoint OnCircle(ScenePoint center, double radiusMm, double angleDeg)
    {
        (double sin, double cos) = Math.SinCos(angleDeg * Math.PI / 180.0);

        // Angles are counter-clockwise from +X in scene millimetres, where Y points up.
        return new ScenePoint(center.X + (radiusMm * cos), center.Y + (radiusMm * sin));
    }
}
