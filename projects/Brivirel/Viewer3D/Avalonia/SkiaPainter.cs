using System;
using System.Numerics;
using SkiaSharp;

namespace Viewer3D.Avalonia;

/// <summary>
/// Replays a <see cref="DrawList"/> onto a SkiaSharp canvas using
/// Skia's native primitives: per-vertex-colored triangle meshes for runs of opaque triangles, shaded
/// discs for spheres, transformed discs for ellipsoids and antialiased lines for segments. The axes box,
/// labels and the orientation arrows are painted over the data.
/// </summary>
internal static class SkiaPainter
{
    // The gizmo's length and the screen margin below it.
    internal const float AxisLength = 34f;
    internal const float AxisMargin = 14f;

    // Widths: HaloWidth for the selection halo, FrameNumberSize for the cube-face tick numbers and
    // FrameTitleSize for the axis names. Bold in FrameTitleSize.
    internal const float HaloWidth = 3f;
    internal const float FrameNumberSize = 11f;
    internal const float FrameTitleSize = 13f;

    /// <summary>
    /// The gizmo's origin in screen space: a fixed inset from the bottom-left corner of the viewport.
    /// </summary>
    internal static Vector2 AxisOrigin(float height) => new(48f, height - AxisMargin - AxisLength);

    public static void Paint(SKCanvas canvas, DrawList list, PaintOptions options)
    {
        var width = list.Width;
        var height = list.Height;
        canvas.Save();
        // The clip and every canvas change are undone by the Restore at the end, so the caller's
        // canvas state is unchanged.
        canvas.ClipRect(new SKRect(0, 0, width, height), SKClipOperation.Intersect);
        canvas.Clear(options.Background);

        // Each Paint* method sets colour, width, cap or shader on these shared paints itself
        // before drawing, because the previous draw leaves its state behind.
        using var fill = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill };
        using var stroke = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke };
        using var mesh = new SKPaint { Color = SKColors.White };

        var scene = list.Scene;

        // The far faces of the axes cube, behind the data.
        if (list.AxesFrame is { } frame)
            PaintFrameBack(canvas, frame, options.Label, stroke);

        var commands = list.Commands;
        var i = 0;
        while (i < commands.Length)
        {
            var kind = DrawList.KindOf(commands[i]);

            // A run of opaque primitives is one indexed triangle mesh.
            if (kind == DrawKind.Triangle)
            {
                var end = i;
                while (end < commands.Length && DrawList.KindOf(commands[end]) == DrawKind.Triangle) end++;
                PaintTriangles(canvas, list, commands[i..end], mesh);
                // i already points past the run, so the loop skips the i++ at its end.
                i = end;
                continue;
            }

            int index = DrawList.IndexOf(commands[i]);
            switch (kind)
            {
                case DrawKind.Circle:
                {
                    var selected = IsSelected(scene, list.CircleItems[index], options.Selected);
                    // Without a scene, or for an item that is not a sphere, the circle draws
                    // plain: no slices, no dash and no halo.
                    var sphere = scene?.Items[list.CircleItems[index]] as SphereItem;
                    PaintCircle(canvas, list, index, sphere?.Sectors, sphere?.Dashed ?? false, sphere?.Halo, fill, stroke, selected ? options.Selection : null, options.OutlineWidth);
                    break;
                }
                case DrawKind.Ellipse:
                {
                    var selected = IsSelected(scene, list.EllipseItems[index], options.Selected);
                    var sectors = (scene?.Items[list.EllipseItems[index]] as EllipsoidItem)?.Sectors;
                    PaintEllipse(canvas, list, index, sectors, fill, stroke, selected ? options.Selection : null, options.OutlineWidth);
                    break;
                }
                default:
                {
                    var selected = IsSelected(scene, list.SegmentItems[index], options.Selected);
                    PaintSegment(canvas, list, index, stroke, selected ? options.Selection : null);
                    break;
                }
            }
            i++;
        }

        // The near faces and the tick numbers last, over all of the data.
        if (list.AxesFrame is { } frameFront)
            PaintFrameFront(canvas, frameFront, width, options.Label, fill, stroke);

        if (options.ShowLabels && list.LabelCount > 0)
            PaintLabels(canvas, list, options.Label, fill);

        // The orientation gizmo is drawn LAST so it isn't hidden behind the opaque data.
        if (options.ShowAxisIndicator && options.Axes is { Count: > 0 })
            PaintAxes(canvas, height, options, fill, stroke);

        canvas.Restore();
    }

    /// <summary>
    /// Selection is keyed by item Id, not by position in Items. An empty or null set, or a null
    /// scene, selects nothing.
    /// </summary>
    private static bool IsSelected(Scene scene, int itemIndex, System.Collections.Generic.IReadOnlySet<int> selected)
        => selected is { Count: > 0 } && scene is not null && selected.Contains(scene.Items[itemIndex].Id);

    /// <summary>Replays a run of triangle commands as one per-vertex-colored triangle list.</summary>
    private static void PaintTriangles(SKCanvas canvas, DrawList list, ReadOnlySpan<uint> commands, SKPaint paint)
    {
        var points = new SKPoint[3 * commands.Length];
        var colors = new SKColor[3 * commands.Length];
        var positions = list.TrianglePositions;
        var triangleColors = list.TriangleColors;
        for (var c = 0; c < commands.Length; c++)
        {
            var t = DrawList.IndexOf(commands[c]);
            // Each triangle takes six floats in TrianglePositions (three x,y pairs) and three
            // colours in TriangleColors, while d is the slot in this run's own arrays. For t = 2
            // and c = 0, p = 12, k = 6 and d = 0.
            var p = 6 * t;
            var k = 3 * t;
            var d = 3 * c;
            points[d] = new SKPoint(positions[p], positions[p + 1]);
            points[d + 1] = new SKPoint(positions[p + 2], positions[p + 3]);
            points[d + 2] = new SKPoint(positions[p + 4], positions[p + 5]);
            colors[d] = triangleColors[k];
            colors[d + 1] = triangleColors[k + 1];
            colors[d + 2] = triangleColors[k + 2];
        }
        using var vertices = SKVertices.CreateCopy(SKVertexMode.Triangles, points, null, colors);
        // With SKBlendMode.Dst the per-vertex colours are kept and the white paint colour does not
        // tint them.
        canvas.DrawVertices(vertices, SKBlendMode.Dst, paint);
    }

    /// <summary>
    /// The body (or a dashed ring in a darker shade of the body colour), then the outline ring, then the
    /// halo, then the selection ring.
    /// </summary>
    private static void PaintCircle(SKCanvas canvas, DrawList list, int i, System.Collections.Generic.IReadOnlyList<SphereSector> sectors, bool dashed, Rgba? halo, SKPaint fill, SKPaint stroke, SKColor? outline, float? outlineWidth)
    {
        var data = list.Circles;
        float x = data[3 * i], y = data[3 * i + 1], r = data[3 * i + 2];
        // Circles with zero or negative radius are skipped before any paint state changes.
        if (r <= 0f) return;
        var color = Rgba.FromArgb(list.CircleColors[i]);

        if (dashed)
        {
            // Dashes of 4 px on, 3 px off, starting at the path start.
            using var gap = SKPathEffect.CreateDash([4f, 3f], 0);
            // The paints are shared by every draw in a frame, so the dash is cleared right after
            // use. Otherwise later strokes would come out dashed.
            stroke.PathEffect = gap;
            stroke.Color = new SKColor(color.Shade(0.6f).ToArgb());
            stroke.StrokeWidth = 1.5f;
            stroke.StrokeCap = SKStrokeCap.Butt;
            canvas.DrawCircle(x, y, r, stroke);
            stroke.PathEffect = null;
        }
        else
        {
            PaintDisc(canvas, x, y, r, color, sectors, fill, stroke, 1f);

            // A null, zero or negative width leaves a circle without an outline.
            if (outlineWidth is > 0f)
            {
                stroke.Color = new SKColor(color.Shade(0.45f).ToArgb());
                stroke.StrokeWidth = outlineWidth.Value;
                stroke.StrokeCap = SKStrokeCap.Butt;
                canvas.DrawCircle(x, y, r, stroke);
            }
        }

        // The halo sits just outside, and the selection ring outside that again, so neither overdraws the body.
        if (halo is { } border)
        {
            stroke.Color = new SKColor(border.ToArgb());
            stroke.StrokeWidth = HaloWidth;
            stroke.StrokeCap = SKStrokeCap.Butt;
            // The 3 px halo centred at r + 2 covers r + 0.5 to r + 3.5. The 2 px selection ring at
            // r + 1.5 covers r + 0.5 to r + 2.5 and is painted after it.
            canvas.DrawCircle(x, y, r + 0.5f + 1.5f, stroke);
        }

        if (outline is { } selection)
        {
            stroke.Color = selection;
            stroke.StrokeWidth = 2;
            stroke.StrokeCap = SKStrokeCap.Butt;
            canvas.DrawCircle(x, y, r + 1.5f, stroke);
        }
    }

    /// <summary>
    /// A shaded disc at (<paramref name="x"/>, <paramref name="y"/>), split into circular slices when it
    /// carries them: each slice keeps the full shading of its own colour.
    /// </summary>
    private static void PaintDisc(SKCanvas canvas, float x, float y, float r, Rgba baseColor, System.Collections.Generic.IReadOnlyList<SphereSector> sectors, SKPaint fill, SKPaint stroke, float strokeScale)
    {
        if (sectors is { Count: > 0 })
        {
            PaintSectors(canvas, x, y, r, baseColor, sectors, fill, stroke, strokeScale);
            return;
        }

        // Screen space puts +Y pointing down, so the light comes from above.
        using var shader = SphereShader(x, y, r, baseColor);
        fill.Shader = shader;
        canvas.DrawCircle(x, y, r, fill);
        fill.Shader = null;
    }

    /// <summary>The projected ellipsoid: its shaded body, then its outline, then its three feature arcs.</summary>
    private static void PaintEllipse(SKCanvas canvas, DrawList list, int i, System.Collections.Generic.IReadOnlyList<SphereSector> sectors, SKPaint fill, SKPaint stroke, SKColor? outline, float? outlineWidth)
    {
        // Each ellipse takes 21 floats: the centre at 0–1, the body's 2×2 map at 2–5, then three
        // groups of five from 6 (four map entries and a start angle) for the feature arcs.
        var data = list.Ellipses.Slice(21 * i, 21);
        float centerX = data[0], centerY = data[1];
        // SKMatrix takes row-major arguments, so x' = d2·x + d3·y + cx and y' = d4·x + d5·y + cy.
        var map = new SKMatrix(data[2], data[3], centerX, data[4], data[5], centerY, 0, 0, 1);
        // A zero determinant flattens the disc to a line or point, so nothing is drawn.
        var determinant = MathF.Abs(data[2] * data[5] - data[3] * data[4]);
        if (determinant <= 0f) return;

        var color = Rgba.FromArgb(list.EllipseColors[i]);

        // The body is a unit disc under the ellipse's affine map; the sector remainder stroke is scaled
        // back by the map's area factor.
        canvas.Save();
        canvas.Concat(in map);
        // Under the map, stroke widths grow by about √det, so the scale cancels it. For det = 400
        // the factor is 1/20, and the 1.5 remainder stroke becomes 0.075 map units, about 1.5 px
        // on screen.
        PaintDisc(canvas, 0, 0, 1, color, sectors, fill, stroke, 1f / MathF.Sqrt(determinant));
        canvas.Restore();

        // The outline and the feature arcs are transformed paths, so their strokes keep screen-space widths.
        using var outlinePath = new SKPath();
        outlinePath.AddCircle(0, 0, 1);
        outlinePath.Transform(map);

        stroke.StrokeCap = SKStrokeCap.Butt;
        stroke.Color = new SKColor(color.Shade(0.45f).ToArgb());
        // Unlike a circle, an ellipse gets a 1 px outline when no width is given. Only an explicit
        // zero or negative width turns it off.
        var ringWidth = outlineWidth ?? 1f;
        if (ringWidth > 0f)
        {
            stroke.StrokeWidth = ringWidth;
            canvas.DrawPath(outlinePath, stroke);
        }

        if (list.EllipseHasArcs[i])
        {
            // Each feature is half an ellipse, starting at its stored angle and mapped by its own matrix.
            var oval = new SKRect(-1, -1, 1, 1);
            stroke.StrokeWidth = 1.2f;
            for (var axis = 0; axis < 3; axis++)
            {
                var offset = 6 + 5 * axis;
                using var half = new SKPath();
                // Stored angles are in radians, and AddArc takes degrees. A 180° sweep gives the
                // half ellipse.
                half.AddArc(oval, data[offset + 4] * 180f / MathF.PI, 180f);

                // The arc maps have their entries in a different order from the body's map: x' =
                // d[o]·x + d[o+2]·y + cx and y' = d[o+1]·x + d[o+3]·y + cy.
                var plane = new SKMatrix(data[offset], data[offset + 2], centerX, data[offset + 1], data[offset + 3], centerY, 0, 0, 1);
                half.Transform(plane);
                canvas.DrawPath(half, stroke);
            }
        }

        if (outline is { } selection)
        {
            stroke.Color = selection;
            stroke.StrokeWidth = 2;
            canvas.DrawPath(outlinePath, stroke);
        }
    }

    /// <summary>
    /// A radial gradient from a lightened highlight up and left of the centre, through <paramref name="color"/>,
    /// to a darker shade at the rim.
    /// </summary>
    private static SKShader SphereShader(float x, float y, float r, Rgba color)
    {
        var highlight = Rgba.Lerp(color, Rgba.White, 0.55f);
        // The lerp toward white would change alpha, so the highlight keeps the body's opacity.
        highlight = highlight with { A = color.A };
        var shadow = color.Shade(0.45f);
        // The gradient centre is 0.35r up and left, and its radius is 1.35r. The far rim lies
        // about 1.49r from that centre, so it is clamped to the shadow colour.
        return SKShader.CreateRadialGradient(
            new SKPoint(x - 0.35f * r, y - 0.35f * r), 1.35f * r,
            [new SKColor(highlight.ToArgb()), new SKColor(color.ToArgb()), new SKColor(shadow.ToArgb())],
            [0, 0.45f, 1],
            SKShaderTileMode.Clamp);
    }

    /// <summary>
    /// Draws <paramref name="sectors"/> as circular slices clockwise from twelve o'clock, each shaded as the
    /// whole disc would be in its own colour. When the slices leave part of the disc uncovered, the circle
    /// is outlined in a shade of the base colour.
    /// </summary>
    private static void PaintSectors(SKCanvas canvas, float x, float y, float r, Rgba baseColor, System.Collections.Generic.IReadOnlyList<SphereSector> sectors, SKPaint fill, SKPaint stroke, float strokeScale)
    {
        var bounds = new SKRect(x - r, y - r, x + r, y + r);
        var start = -90f;
        var drawn = 0f;

        foreach (var sector in sectors)
        {
            // Third-party data may push the total above 1; clamp so no sector drags the next one off the circle.
            var fraction = MathF.Min(MathF.Max(sector.Fraction, 0), 1 - drawn);
            if (fraction <= 0) continue;

            var sweep = 360f * fraction;
            using var slice = new SKPath();
            // Sums within 1e-6 of a full turn count as the whole circle, so a one-slice disc is
            // not drawn as a wedge with a seam at twelve o'clock.
            if (fraction >= 1f - 1e-6f)
            {
                // A full sweep is drawn as the whole circle.
                slice.AddCircle(x, y, r);
            }
            else
            {
                // Screen space puts -90 degrees at twelve o'clock and increases toward three.
                slice.MoveTo(x, y);
                // forceMoveTo is false, so the arc joins the line from the centre and the path
                // closes into a wedge.
                slice.ArcTo(bounds, start, sweep, false);
                slice.Close();
            }

            using var shader = SphereShader(x, y, r, sector.Color);
            fill.Shader = shader;
            canvas.DrawPath(slice, fill);
            fill.Shader = null;

            start += sweep;
            drawn += fraction;
        }

        // The ring marks the part of the disc no slice covered. The same epsilon keeps rounding
        // from drawing it on a full disc.
        if (drawn < 1f - 1e-6f)
        {
            stroke.Color = new SKColor(baseColor.Shade(0.45f).ToArgb());
            stroke.StrokeWidth = 1.5f * strokeScale;
            stroke.StrokeCap = SKStrokeCap.Butt;
            canvas.DrawCircle(x, y, r, stroke);
        }
    }

    /// <summary>
    /// Strokes one segment, over a wider selection stroke when selected. An undashed rod wider than three
    /// pixels gets a lighter stripe along its middle.
    /// </summary>
    private static void PaintSegment(SKCanvas canvas, DrawList list, int i, SKPaint stroke, SKColor? outline)
    {
        var offset = 5 * i;
        var data = list.Segments;
        float x0 = data[offset], y0 = data[offset + 1], x1 = data[offset + 2], y1 = data[offset + 3], width = data[offset + 4];
        var bits = list.SegmentColors[i];
        var isRod = list.SegmentIsRod[i];
        stroke.StrokeCap = isRod ? SKStrokeCap.Round : SKStrokeCap.Butt;

        if (outline is { } selection)
        {
            stroke.Color = selection;
            // The selection stroke is 4 px wider, so it shows 2 px on each side of the segment
            // drawn over it.
            stroke.StrokeWidth = width + 4;
            canvas.DrawLine(x0, y0, x1, y1, stroke);
        }

        stroke.Color = new SKColor(bits);
        // Widths below 0.5, zero included, are raised so the segment stays visible.
        stroke.StrokeWidth = MathF.Max(width, 0.5f);
        var dash = list.SegmentDashes[i];
        if (dash > 0)
        {
            using var segmentDash = SKPathEffect.CreateDash([dash, dash], list.SegmentDashOffsets[i]);
            stroke.PathEffect = segmentDash;
            canvas.DrawLine(x0, y0, x1, y1, stroke);
            stroke.PathEffect = null;
            // Dashed segments return here and never get the rod stripe.
            return;
        }

        canvas.DrawLine(x0, y0, x1, y1, stroke);

        if (isRod && width > 3)
        {
            var highlight = Rgba.Lerp(Rgba.FromArgb(bits), Rgba.White, 0.35f);
            stroke.Color = new SKColor(highlight.ToArgb());
            // The stripe is 35% of the rod width, e.g. 2.1 px on a 6 px rod, in a colour 35%
            // toward white.
            stroke.StrokeWidth = width * 0.35f;
            canvas.DrawLine(x0, y0, x1, y1, stroke);
        }
    }

    /// <summary>
    /// Screen text in the per-string colour when one was given, else in <paramref name="defaultColor"/>.
    /// </summary>
    private static void PaintLabels(SKCanvas canvas, DrawList list, SKColor defaultColor, SKPaint fill)
    {
        using var font = new SKFont(SKTypeface.Default, 12);
        var texts = list.LabelTexts;
        var array = list.Labels;
        for (var l = 0; l < texts.Length; l++)
        {
            float lx = array[3 * l], ly = array[3 * l + 1], lsize = array[3 * l + 2];
            font.Size = lsize;
            fill.Color = list.LabelColorAt(l) is { } labelColor ? new SKColor(labelColor) : defaultColor;
            // Label positions are top-left corners, and DrawText takes a baseline, so the text is
            // moved down by its size.
            canvas.DrawText(texts[l], lx, ly + lsize, SKTextAlign.Left, font, fill);
        }
    }

    // The back lines of the axes box, drawn faintly in the label colour before the data.

    private static void PaintFrameBack(SKCanvas canvas, PreparedAxesFrame frame, SKColor label, SKPaint stroke)
    {
        stroke.StrokeCap = SKStrokeCap.Butt;
        stroke.PathEffect = null;
        foreach (var line in frame.Back)
        {
            var major = line.Kind == AxesFrameSegmentKind.Grid;
            // Major lines are fainter than minor ones: alpha 40 against 110.
            stroke.Color = label.WithAlpha(major ? (byte)40 : (byte)110);
            stroke.StrokeWidth = major ? 0.75f : 1f;
            canvas.DrawLine(line.Start.X, line.Start.Y, line.End.X, line.End.Y, stroke);
        }
    }

    /// <summary>
    /// The front lines, then the tick numbers and the bold axis names centred on their positions, and the
    /// frame's title centred at the top.
    /// </summary>
    private static void PaintFrameFront(SKCanvas canvas, PreparedAxesFrame frame, float width, SKColor label, SKPaint fill, SKPaint stroke)
    {
        stroke.Color = label;
        stroke.StrokeWidth = 1;
        stroke.StrokeCap = SKStrokeCap.Butt;
        foreach (var line in frame.Front)
            canvas.DrawLine(line.Start.X, line.Start.Y, line.End.X, line.End.Y, stroke);

        using var numberFont = new SKFont(SKTypeface.Default, FrameNumberSize);
        using var titleFont = new SKFont(SKTypeface.Default, FrameTitleSize) { Embolden = true };
        fill.Color = label;
        foreach (var item in frame.Texts)
        {
            var font = item.IsTitle ? titleFont : numberFont;
            // Dropping the baseline by 0.36 × size roughly centres the glyphs vertically on the
            // point.
            canvas.DrawText(item.Text, item.Center.X, item.Center.Y + 0.36f * font.Size, SKTextAlign.Center, font, fill);
        }
        if (!string.IsNullOrEmpty(frame.Title))
            canvas.DrawText(frame.Title, width / 2, 21, SKTextAlign.Center, titleFont, fill);
    }

    private static void PaintAxes(SKCanvas canvas, float height, PaintOptions options, SKPaint fill, SKPaint stroke)
    {
        var axes = options.Axes;
        var glyphs = AxisIndicator.Compute(axes, options.Orientation, AxisOrigin(height), AxisLength);
        using var font = new SKFont(SKTypeface.Default, FrameTitleSize) { Embolden = true };
        stroke.StrokeCap = SKStrokeCap.Round;
        stroke.StrokeWidth = 2.5f;
        foreach (var glyph in glyphs)
        {
            var color = AxisColor(axes[glyph.Index], glyph.Index, options.AxisColors);
            stroke.Color = color;
            fill.Color = color;

            // An axis pointing at the camera has no on-screen direction: it is a dot the size of the
            // arrowhead, carrying the label beside it.
            if (glyph.IsPoint)
            {
                canvas.DrawCircle(glyph.Start.X, glyph.Start.Y, 3.5f, fill);
            }
            else
            {
                canvas.DrawLine(glyph.Start.X, glyph.Start.Y, glyph.End.X, glyph.End.Y, stroke);

                // A filled arrowhead.
                var direction = Vector2.Normalize(glyph.End - glyph.Start);
                // side is direction turned 90°. The head is 7 px long and 8 px across at its base.
                var side = new Vector2(-direction.Y, direction.X);
                var tip = glyph.End;
                var head = tip - direction * 7f;
                var barb = head + side * 4f;
                var other = head - side * 4f;
                using var arrow = new SKPath();
                arrow.MoveTo(tip.X, tip.Y);
                arrow.LineTo(barb.X, barb.Y);
                arrow.LineTo(other.X, other.Y);
                arrow.Close();
                canvas.DrawPath(arrow, fill);
            }

            // The baseline is lowered by 4.5 px so the label roughly centres on its position.
            canvas.DrawText(axes[glyph.Index].Label, glyph.LabelPosition.X, glyph.LabelPosition.Y + 4.5f, SKTextAlign.Center, font, fill);
        }
    }

    /// <summary>An axis's own colour when given, else its colour from the fixed <paramref name="palette"/>.</summary>
    private static SKColor AxisColor(AxisDirection axis, int index, SKColor[] palette)
        => axis.Color is { } color ? new SKColor(color.ToArgb()) : palette.Length == 0 ? SKColors.Gray : palette[index % palette.Length];
}
