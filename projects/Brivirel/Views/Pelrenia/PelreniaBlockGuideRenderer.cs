/*
 * Draws indentation guides and an active-block highlight behind AvaloniaEdit text for a list of
 * PelreniaBlock ranges. The owner pushes blocks with UpdateBlocks and colours with ApplyColors.
 * The caret line and the two visibility switches are read through delegates on every Draw, so
 * changes show on the next repaint. Draw paints the active block's background first, then a
 * vertical guide at each block's GuideColumn on visible lines below its header, ending in a
 * horizontal bracket on the block's last line. Columns become pixels through the view's wide-space
 * width minus the scroll offset.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using AvaloniaEdit.Rendering;
using Brivirel.Services;

namespace Brivirel.Views.Pelrenia;

internal sealed class PelreniaBlockGuideRenderer : IBackgroundRenderer
{
    private readonly System.Func<int> _caretLineProvider;
    private readonly System.Func<bool> _showGuidesProvider;
    private readonly System.Func<bool> _showBackgroundProvider;

    /// <summary>
    /// Never null: UpdateBlocks turns null into an empty list, which makes Draw return at once.
    /// </summary>
    private IReadOnlyList<PelreniaBlock> _blocks = System.Array.Empty<PelreniaBlock>();

    /// <summary>
    /// Defaults are a 1-pixel semi-transparent grey guide and a faint white fill. ApplyColors
    /// replaces either one only when given a non-null value.
    /// </summary>
    private IPen _guidePen = new ImmutablePen(new ImmutableSolidColorBrush(Color.FromArgb(96, 150, 150, 150)), 1);
    private IBrush _activeBlockBrush = new ImmutableSolidColorBrush(Color.FromArgb(28, 255, 255, 255));

    public PelreniaBlockGuideRenderer(
        System.Func<int> caretLineProvider,
        System.Func<bool> showGuidesProvider,
        System.Func<bool> showBackgroundProvider)
    {
        _caretLineProvider = caretLineProvider
            ?? throw new System.ArgumentNullException(nameof(caretLineProvider));
        _showGuidesProvider = showGuidesProvider
            ?? throw new System.ArgumentNullException(nameof(showGuidesProvider));
        _showBackgroundProvider = showBackgroundProvider
            ?? throw new System.ArgumentNullException(nameof(showBackgroundProvider));
    }

    public KnownLayer Layer => KnownLayer.Background;

    public void UpdateBlocks(IReadOnlyList<PelreniaBlock> blocks)
    {
        _blocks = blocks ?? System.Array.Empty<PelreniaBlock>();
    }

    public void ApplyColors(IPen guidePen, IBrush activeBlockBrush)
    {
        _guidePen = guidePen ?? _guidePen;
        _activeBlockBrush = activeBlockBrush ?? _activeBlockBrush;
    }

    public void Draw(TextView textView, DrawingContext drawingContext)
    {
        if (textView is null
            || drawingContext is null
            || _blocks.Count == 0)
        {
            return;
        }

        if (!textView.VisualLinesValid || textView.VisualLines.Count == 0)
        {
            return;
        }

        var showGuides = _showGuidesProvider();
        var showBackground = _showBackgroundProvider();

        if (!showGuides && !showBackground)
        {
            return;
        }

        var wide = textView.WideSpaceWidth;
        var scroll = textView.ScrollOffset;
        var viewportRight = textView.Bounds.Width;

        if (showBackground)
        {
            DrawActiveBlockBackground(textView, drawingContext, wide, scroll, viewportRight);
        }

        if (!showGuides)
        {
            return;
        }

        // Only the first document line of each visual line is tested against the blocks.
        foreach (var line in textView.VisualLines)
        {
            var lineNumber = line.FirstDocumentLine.LineNumber;
            var top = line.VisualTop - scroll.Y;
            var bottom = top + line.Height;

            foreach (var block in _blocks)
            {
                // The header line itself gets no guide; the lines after it, up to and including
                // LastLineNumber, do.
                if (lineNumber <= block.HeaderLineNumber
                    || lineNumber > block.LastLineNumber)
                {
                    continue;
                }

                // Example: GuideColumn 4, wide 8 and scroll.X 0 give 32, which snaps to 32.5.
                var x = SnapX((block.GuideColumn * wide) - scroll.X);

                if (lineNumber == block.LastLineNumber)
                {
                    var bottomY = SnapY(bottom);

                    drawingContext.DrawLine(_guidePen,
                        new Point(x, top),
                        new Point(x, bottomY));

                    // The bracket runs along the bottom of the last line from the guide to
                    // LastLineColumn. It is skipped when that point is not to the right of the
                    // guide.
                    var bracketEnd = (block.LastLineColumn * wide) - scroll.X;
                    if (bracketEnd > x)
                    {
                        drawingContext.DrawLine(_guidePen,
                            new Point(x, bottomY),
                            new Point(bracketEnd, bottomY));
                    }
                }
                else
                {
                    drawingContext.DrawLine(_guidePen,
                        new Point(x, top),
                        new Point(x, bottom));
                }
            }
        }
    }

    private void DrawActiveBlockBackground(
        TextView textView,
        DrawingContext drawingContext,
        double wide,
        Vector scroll,
        double viewportRight)
    {
        if (!TryGetActiveBlock(out var active))
        {
            return;
        }

        // The left edge is clamped to 0 when scrolled past, and nothing is drawn when the guide
        // lies right of the viewport. The fill always reaches the viewport's right edge.
        var left = SnapX((active.GuideColumn * wide) - scroll.X);

        if (left < 0)
        {
            left = 0;
        }

        if (left >= viewportRight)
        {
            return;
        }

        var width = viewportRight - left;

        foreach (var line in textView.VisualLines)
        {
            var lineNumber = line.FirstDocumentLine.LineNumber;

            // Unlike the guides, the background includes the header line.
            if (lineNumber < active.HeaderLineNumber || lineNumber > active.LastLineNumber)
            {
                continue;
            }

            var top = line.VisualTop - scroll.Y;
            drawingContext.FillRectangle(_activeBlockBrush,
                new Rect(left, top, width, line.Height));
        }
    }

    /// <summary>
    /// Among blocks whose header-to-last-line range contains the caret line, picks the one with the
    /// largest GuideColumn; on a tie the earlier block is kept. Returns false when no block
    /// contains the caret.
    /// </summary>
    private bool TryGetActiveBlock(out PelreniaBlock active)
    {
        active = default;

        var caretLine = _caretLineProvider();
        var found = false;

        foreach (var block in _blocks)
        {
            if (caretLine < block.HeaderLineNumber || caretLine > block.LastLineNumber)
            {
                continue;
            }

            if (!found || block.GuideColumn > active.GuideColumn)
            {
                active = block;
                found = true;
            }
        }

        return found;
    }

    /// <summary>
    /// Floor plus 0.5 centres a 1-pixel vertical line on a pixel column so it draws crisply: 12.3
    /// and 12.9 both give 12.5.
    /// </summary>
    private static double SnapX(double x)
    {
        return System.Math.Floor(x) + 0.5;
    }

    /// <summary>
    /// Rounds to the line boundary and steps half a pixel up, so the horizontal bracket sits in the
    /// last line's bottom pixel row: 40.2 gives 39.5.
    /// </summary>
    private static double SnapY(double y)
    {
        return System.Math.Round(y) - 0.5;
    }
}
