/*
 * Draws the editor's text selection as its own control layer. Each render first runs background
 * renderers registered for the selection layer, then merges all selection segments into one
 * geometry filled with the text area's selection brush and border. It redraws whenever visual
 * lines or the scroll offset change.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using AvaloniaEdit.Editing;
using AvaloniaEdit.Rendering;

namespace Brivirel.Views.Pelrenia;

/// <summary>
/// Draws SelectionBrush behind PelreniaHighlighter text layer.
/// </summary>
internal sealed class PelreniaSelectionLayer : Control
{
    private readonly TextArea _textArea;
    private readonly AvaloniaEdit.Rendering.TextView _textView;

    public PelreniaSelectionLayer(AvaloniaEdit.Editing.TextArea textArea)
    {
        _textArea = textArea;
        _textView = textArea.TextView;
        // Pointer input passes through to the text area underneath, so clicking and dragging still
        // select text.
        IsHitTestVisible = false;
        Focusable = false;

        _textView.VisualLinesChanged += (_, _) => InvalidateVisual();
        _textView.ScrollOffsetChanged += (_, _) => InvalidateVisual();
    }

    public override void Render(DrawingContext drawingContext)
    {
        // Segment geometry is placed from visual lines, so drawing is skipped while they are being
        // rebuilt.
        if (!_textView.VisualLinesValid)
            return;

        // Step 1: Background renderers registered on the selection layer
        foreach (var renderer in _textView.BackgroundRenderers)
        {
            if (renderer.Layer == KnownLayer.Selection)
                renderer.Draw(_textView, drawingContext);
        }

        // Step 2: Draw selection geometry with SelectionBrush and SelectionBorder
        var border = _textArea.SelectionBorder;
        var geometryBuilder = new BackgroundGeometryBuilder
        {
            AlignToWholePixels = true,
            BorderThickness = border?.Thickness ?? 0,
            ExtendToFullWidthAtLineEnd = _textArea.Selection.EnableVirtualSpace,
            CornerRadius = _textArea.SelectionCornerRadius
        };

        foreach (var segment in _textArea.Selection.Segments)
        {
            geometryBuilder.AddSegment(_textView, segment);
        }

        Geometry? geometry = geometryBuilder.CreateGeometry();
        // An empty selection yields no geometry, so nothing is drawn.
        if (geometry is not null)
        {
            drawingContext.DrawGeometry(_textArea.SelectionBrush, border, geometry);
        }
    }
}
