/*
 * Draws red wavy underlines under invalid tokens on the editor's text layer. For each visible
 * line, Draw passes the whole document text and the line bounds to two passes. One marks the
 * digit-led identifiers found by the completion context helper. The other marks the line's first
 * word when it does not start with a digit, is not followed by a variable declaration and is
 * rejected by the presenter for its block context. Both passes turn offsets into rectangles and
 * share DrawWavyUnderline.
 */
using AvaloniaEdit.Rendering;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Brivirel.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brivirel.Views.Pelrenia;

/// <summary>
/// 高亮自动补全菜单中找不到的首词（波浪红线）。
/// </summary>
internal sealed class PelreniaFirstWordErrorRenderer : IBackgroundRenderer
{
    /// <summary>
    /// The brush and pen are static, so every renderer instance strokes with the same 1-pixel red
    /// pen.
    /// </summary>
    private static readonly ImmutableSolidColorBrush _errorBrush =
        new(Colors.Red, 1, null);
    private static readonly Pen _errorPen = new(_errorBrush, 1, null, PenLineCap.Flat);
    private const double WaveDx = 4;   // 每段水平长度
    private const double WaveDy = 2;   // 波峰高度

    private readonly IReadOnlyList<PelreniaCompletionData> _entries;

    public PelreniaFirstWordErrorRenderer(IEnumerable<PelreniaCompletionData> entries)
    {
        ArgumentNullException.ThrowIfNull(entries);
        // ToArray takes a snapshot, so later changes to the source sequence do not affect which
        // first words are accepted.
        _entries = entries.ToArray();
    }

    public KnownLayer Layer => KnownLayer.Text;

    public void Draw(TextView textView, DrawingContext drawingContext)
    {
        if (textView == null || drawingContext == null || textView.Document == null)
        {
            return;
        }
        // Nothing is drawn until the visual lines have been rebuilt, so rectangles never come from
        // stale layout.
        if (!textView.VisualLinesValid)
        {
            return;
        }

        var text = textView.Document.Text;
        foreach (var visualLine in textView.VisualLines)
        {
            // Only the first document line of each visual line is checked, so a visual line
            // spanning several document lines gets squiggles on its first line alone.
            var docLine = visualLine.FirstDocumentLine;
            var lineStart = docLine.Offset;
            var lineEnd = docLine.EndOffset;
            // Empty lines and lines that end past the document text are skipped.
            if (lineStart >= lineEnd || lineEnd > text.Length)
            {
                continue;
            }

            DrawDigitIdentifierSquiggles(textView, drawingContext, text, lineStart, lineEnd);
            DrawFirstWordSquiggle(textView, drawingContext, text, lineStart, lineEnd);
        }
    }

    /// <summary>
    /// 以数字开头且后面跟字母/下划线的标识符（如 <c>1a</c>），
    /// 按照 Pelrenia 的词法是非法的。
    /// </summary>
    private void DrawDigitIdentifierSquiggles(
        TextView textView, DrawingContext drawingContext,
        string text, int lineStart, int lineEnd)
    {
        foreach (var (start, end) in PelreniaCodeCompletionContextHelper.FindInvalidDigitIdentifiers(text, lineStart, lineEnd))
        {
            foreach (var rect in BackgroundGeometryBuilder.GetRectsForSegment(textView, new AvaloniaEdit.Document.TextSegment { StartOffset = start, EndOffset = end }))
            {
                DrawWavyUnderline(drawingContext, rect);
            }
        }
    }

    /// <summary>
    /// 在补全菜单中找不到的首词下面画红色波浪线。
    /// </summary>
    private void DrawFirstWordSquiggle(
        TextView textView, DrawingContext drawingContext,
        string text, int lineStart, int lineEnd)
    {
        if (!PelreniaCodeCompletionContextHelper.TryGetFirstWordSpan(text, lineStart, out var start, out var end, out var word))
        {
            return;
        }
        // A first-word span that runs past lineEnd is ignored instead of being underlined on this
        // line.
        if (end > lineEnd)
        {
            return;
        }

        // 第一词以数字开头(形如 1x)：由 FindInvalidDigitIdentifiers 统一负责红线，避免重复。
        if (char.IsDigit(word[0]))
        {
            return;
        }

        // 跳过变量声明：word + 空格 + identifier + "=" 或 ";"，例如 "int x = 5"
        if (PelreniaCodeCompletionContextHelper.IsVariableDeclaration(text, end))
        {
            return;
        }

        // Any exception from the block-context parse is swallowed, and that line simply gets no
        // first-word squiggle.
        PelreniaBlockContext blockContext;
        try
        {
            blockContext = PelreniaCodeCompletionContextHelper.GetBlockContext(text, start);
        }
        catch
        {
            // 静默失败：上下文解析出错不影响编辑体验
            return;
        }
        if (PelreniaCompletionPresenter.IsFirstWordValidInContext(word, _entries, blockContext))
        {
            return;
        }

        foreach (var rect in BackgroundGeometryBuilder.GetRectsForSegment(textView, new AvaloniaEdit.Document.TextSegment { StartOffset = start, EndOffset = end }))
        {
            DrawWavyUnderline(drawingContext, rect);
        }
    }

    /// <summary>
    /// 用 "呈阶梯波浪状的路径"在下方画红线。
    /// 路径： Bottom -> (dx/2,-dy) -> (dx,0) -> 重复 ... 直到右边界。
    /// </summary>
    private static void DrawWavyUnderline(DrawingContext drawingContext, Rect rect)
    {
        // The wave starts on the rectangle's bottom edge and its peaks rise WaveDy above it.
        var y = rect.Bottom;
        var xStart = rect.Left;
        var xEnd = rect.Right;

        var geom = new StreamGeometry();
        using (var ctx = geom.Open())
        {
            ctx.BeginFigure(new Point(xStart, y), isFilled: false);
            // For a rect from 0 to 10 the points are
            // (2,peak),(4,base),(6,peak),(8,base),(10,peak),(10,base), since the last segment is
            // clamped to xEnd.
            for (double x = xStart; x < xEnd; x += WaveDx)
            {
                var xm = System.Math.Min(x + WaveDy, xEnd);   // 波峰横坐标
                var xe = System.Math.Min(x + WaveDx, xEnd);   // 此段终点横坐标
                ctx.LineTo(new Point(xm, y - WaveDy));         // 上一峰
                ctx.LineTo(new Point(xe, y));                 // 回到基线（不扩展到一周）
            }
            ctx.EndFigure(isClosed: false);
        }

        // A null brush leaves the open path unfilled, so only the stroke is drawn.
        drawingContext.DrawGeometry(null, _errorPen, geom);
    }

}
