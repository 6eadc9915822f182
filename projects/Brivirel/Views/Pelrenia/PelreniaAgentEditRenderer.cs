/*
 * Paints a full-width background band over a range of document lines in an AvaloniaEdit TextView.
 * SetLines clamps the requested range, stores it as one segment tied to the current document and
 * invalidates the background layer. Draw then fills the visible part of that segment with a themed
 * brush. Switching the view's document discards the mark, and Marked exposes the stored span.
 */
using System;
using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Brivirel.ViewModels.Pelrenia;

namespace Brivirel.Views.Pelrenia;

internal sealed class PelreniaAgentEditRenderer : IBackgroundRenderer
{
    private readonly TextView _textView;
    private TextSegmentCollection<TextSegment> _segments;
    /// <summary>
    /// The document the segment was built for. Draw compares it by reference, so a mark never
    /// paints onto a different document.
    /// </summary>
    private TextDocument _segmentsDocument;

    public PelreniaAgentEditRenderer(TextView textView)
    {
        ArgumentNullException.ThrowIfNull(textView);

        _textView = textView;
        _textView.DocumentChanged += (_, _) => Clear();
    }

    public KnownLayer Layer => KnownLayer.Background;

    internal (int Offset, int Length)? Marked
    {
        get
        {
            var segments = _segments;
            if (segments is null || segments.Count == 0)
            {
                return null;
            }

            var first = segments.FirstSegment;
            return first is not null ? (first.StartOffset, first.Length) : null;
        }
    }

    public void SetLines(EditorLineRange lines)
    {
        Clear();

        var document = _textView.Document;
        if (document is not null
            && lines is not null
            && document.LineCount > 0
            && lines.First <= document.LineCount)
        {
            // Example with 10 lines: 0..20 becomes 1..10 and 5..3 becomes 5..5. A range starting
            // past the last line leaves nothing marked, but the layer is still repainted, which
            // erases the old band.
            var first = Math.Max(1, lines.First);
            var last = Math.Min(document.LineCount, Math.Max(first, lines.Last));
            var firstLine = document.GetLineByNumber(first);
            var lastLine = document.GetLineByNumber(last);

            // A collection bound to the document has its segment offsets moved by AvaloniaEdit as
            // the text is edited, so Marked follows edits.
            _segments = new TextSegmentCollection<TextSegment>(document);
            _segments.Add(new TextSegment
            {
                StartOffset = firstLine.Offset,
                EndOffset = lastLine.EndOffset
            });
            _segmentsDocument = document;
        }

        _textView.InvalidateLayer(Layer);
    }

    private void Clear()
    {
        _segments = null;
        _segmentsDocument = null;
    }

    public void Draw(TextView textView, DrawingContext drawingContext)
    {
        if (textView is null || drawingContext is null || textView.Document is null)
        {
            return;
        }
        if (!textView.VisualLinesValid)
        {
            return;
        }
        if (_segments is null || _segments.Count == 0 || !ReferenceEquals(_segmentsDocument, textView.Document))
        {
            return;
        }
        if (textView.VisualLines.Count == 0)
        {
            return;
        }
        // No band is drawn if the theme lacks this resource or it is not a brush.
        if (!textView.TryFindResource("Brivirel.Brush.AccentContainer", textView.ActualThemeVariant, out var resource)
            || resource is not IBrush brush)
        {
            return;
        }

        // Only segments overlapping the visible document span are drawn. Each rect supplies just
        // the vertical extent; the band runs across the whole view width from x 0.
        int visibleStart = textView.VisualLines[0].FirstDocumentLine.Offset;
        int visibleEnd = textView.VisualLines[^1].LastDocumentLine.EndOffset;

        foreach (var segment in _segments.FindOverlappingSegments(visibleStart, visibleEnd - visibleStart))
        {
            var rects = BackgroundGeometryBuilder.GetRectsForSegment(textView, segment, extendToFullWidthAtLineEnd: true);
            foreach (var rect in rects)
            {
                drawingContext.FillRectangle(brush, new Rect(0, rect.Top, textView.Bounds.Width, rect.Height));
            }
        }
    }
}
