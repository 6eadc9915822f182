using System.Numerics;

namespace Viewer3D;

/// <summary>One labeled world axis direction, optionally carrying a color.</summary>
public sealed record AxisDirection(Vector3 Direction, string Label, Rgba? Color = null);

/// <summary>
/// A resolved indicator glyph in screen space: the whole segment, the label anchor drawn
/// just past its outer end, whether the axis is (near) perpendicular to the image plane and
/// so shows only <see cref="Start"/>, and <c>Depth</c>, the final view-space z used back to
/// front.
/// </summary>
public readonly record struct AxisGlyph(int Index, Vector2 Start, Vector2 End, Vector2 LabelPosition, bool IsPoint, float Depth);

/// <summary>
/// Lays out the axis indicator glyphs. This is the pure core of the global indicator: it
/// runs the same rigid rotation the camera uses and projects with an orthographic
/// map, so it is deterministic, renderer-independent, and unit-testable across arbitrary
/// orientations.
/// </summary>
public static class AxisIndicator
{
    /// <summary>
    /// An axis whose projected screen-plane length falls below this fraction of the
    /// indicator length is treated as perpendicular to the image plane (pointing at or
    /// away from the viewer) and is drawn as a symbol rather than an unreadably
    /// foreshortened segment.
    /// </summary>
    public const float PointThreshold = 0.08f;

    /// <summary>
    /// Computes the glyphs of the given axes for the current camera
    /// <paramref name="orientation"/>: each axis is rigidly rotated by the camera
    /// orientation and projected orthographically, so clipped or
    /// hidden perspective segments cannot change the indicator's apparent
    /// orientation. Screen conventions follow the viewer: x right, y up (note the 2D
    /// space is y-down, so the screen offset is <c>(V.x, -V.y)</c>). Glyphs come back
    /// sorted back to front so a painter's pass draws nearer ones last.
    /// </summary>
    public static AxisGlyph[] Compute(IReadOnlyList<AxisDirection> axes, Quaternion orientation, Vector2 origin, float length)
    {
        ArgumentNullException.ThrowIfNull(axes);

        var glyphs = new List<AxisGlyph>(axes.Count);
        for (int i = 0; i < axes.Count; i++)
        {
            Vector3 dir = axes[i].Direction;
            // Zero or near-zero directions cannot be normalized, so they produce no glyph; indices
            // of later glyphs still refer to the caller's list.
            if (dir.LengthSquared() < 1e-20f) continue;

            // The shared view convention (Camera.ToView): rigid rotation, y up.
            Vector3 v = Vector3.Transform(Vector3.Normalize(dir), orientation);
            // View y is up but the 2D space is y-down, so y is negated; z is dropped because the
            // map is orthographic.
            var screen = new Vector2(v.X, -v.Y);

            // The input is unit length, so this is the in-plane fraction: 0.08 means the axis lies
            // within about 4.6 degrees of the view axis.
            bool isPoint = screen.Length() < PointThreshold;
            Vector2 end = origin + screen * length;
            Vector2 labelPosition = isPoint
                ? origin + new Vector2(0.18f * length, -0.18f * length)
                : end + Vector2.Normalize(screen) * 0.22f * length;
            glyphs.Add(new AxisGlyph(i, origin, isPoint ? origin : end, labelPosition, isPoint, v.Z));
        }
        // Ascending view z puts the most negative (farthest) first, since +z points toward the
        // viewer.
        glyphs.Sort((p, q) => p.Depth.CompareTo(q.Depth));
        return [.. glyphs];
    }
}
