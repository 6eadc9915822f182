using System.Numerics;

namespace Viewer3D;

/// <summary>Builders for line geometry beyond straight segments.</summary>
public static class LineShapes
{
    /// <summary>The segments connecting consecutive points, with one <paramref name="highlight"/> entry colored instead.</summary>
    public static LineItem[] Polyline(
        IReadOnlyList<Vector3> points,
        Rgba color,
        float width,
        int? highlight,
        Rgba highlightColor,
        float highlightWidth,
        bool closed = false,
        int id = 0)
    {
        int count = points.Count;
        // With fewer than two points there is nothing to connect, so no segments are returned.
        if (count < 2)
        {
            return [];
        }

        // A closed polyline adds one more segment, from the last point back to the first, through
        // the modulo below.
        int segments = closed ? count : count - 1;
        LineItem[] result = new LineItem[segments];
        for (int i = 0; i < segments; i++)
        {
            // A highlight index outside the segment range matches no segment, so nothing is
            // highlighted.
            bool highlighted = highlight is int h && h == i;
            result[i] = new LineItem
            {
                Id = id,
                Start = points[i],
                End = points[(i + 1) % count],
                Color = highlighted ? highlightColor : color,
                Width = highlighted ? highlightWidth : width,
            };
        }

        return result;
    }

    /// <summary>A reference circle in the plane through <paramref name="center"/> normal to <paramref name="normal"/>.</summary>
    public static LineItem[] Circle(Vector3 center, Vector3 normal, float radius, Rgba color, int segments = 48, float width = 1f,
        float dash = 0f, int id = 0)
    {
        // Fewer than three segments cannot outline a circle.
        segments = Math.Max(segments, 3);
        // A normal that is zero or near zero falls back to +Z instead of a normalization that
        // would produce NaN.
        Vector3 axis = normal.LengthSquared() > 1e-20f ? Vector3.Normalize(normal) : Vector3.UnitZ;
        // Two vectors spanning the plane: axis x (any vector off it) gives one, axis x that, one more.
        Vector3 seed = MathF.Abs(axis.X) < 0.9f ? Vector3.UnitX : Vector3.UnitY;
        Vector3 u = Vector3.Normalize(Vector3.Cross(axis, seed));
        Vector3 v = Vector3.Cross(axis, u);
        LineItem[] result = new LineItem[segments];
        Vector3 start = center + (radius * u);
        for (int i = 1; i <= segments; i++)
        {
            float theta = ((float)Math.PI * 2f) * i / segments;
            // The last point reuses the exact start point, so the circle closes with no gap from
            // rounding.
            Vector3 end = i == segments ? center + (radius * u) : center + (radius * ((MathF.Cos(theta) * u) + (MathF.Sin(theta) * v)));
            result[i - 1] = new LineItem { Id = id, Start = start, End = end, Color = color, Width = width, Dash = dash, Pickable = false };
            start = end;
        }

        return result;
    }

    /// <summary>Meridians and parallels of a wire sphere.</summary>
    public static LineItem[] WireSphere(Vector3 center, float radius, Rgba color, int meridians = 6, int parallels = 5, int segments = 48,
        float width = 1f, int id = 0)
    {
        List<LineItem> result = [];
        for (int i = 0; i < meridians; i++)
        {
            // Normals in the xy plane over half a turn give meridians through both poles; the
            // other half turn would only repeat those circles.
            float angle = (float)Math.PI * i / meridians;
            result.AddRange(Circle(center, new Vector3(-MathF.Sin(angle), MathF.Cos(angle), 0f), radius, color, segments, width, id: id));
        }

        // Parallels, evenly spaced between the poles.
        for (int i = 1; i <= parallels; i++)
        {
            // Dividing by parallels + 1 leaves out both poles, where the circle would have zero
            // radius.
            float latitude = (float)Math.PI * i / (parallels + 1);
            result.AddRange(Circle(center + (radius * MathF.Cos(latitude) * Vector3.UnitZ), Vector3.UnitZ,
                radius * MathF.Sin(latitude), color, segments, width, id: id));
        }

        return [.. result];
    }
}
