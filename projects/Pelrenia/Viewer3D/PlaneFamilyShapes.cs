/*
 * Cuts planes through a parallelepiped cell, taking the points p with n·(p − Origin) = offset, and
 * turns the cuts into drawable items. Section finds and orders the convex polygon where one plane
 * meets the box; Build repeats it for planes spaced evenly along the normal and wraps each polygon
 * as a non-pickable, double-sided mesh. GridSection traces one plane across the cell walls of an
 * na×nb×nc block as line items.
 */
using System.Numerics;

namespace Viewer3D;

public readonly record struct CellBox(Vector3 Origin, Vector3 A, Vector3 B, Vector3 C)
{
    /// <summary>
    /// Bit 0 of i adds A, bit 1 adds B, bit 2 adds C; corner 5 (binary 101) is Origin + A + C.
    /// </summary>
    public Vector3[] Corners()
    {
        var c = new Vector3[8];
        for (int i = 0; i < 8; i++)
            c[i] = Origin
                + ((i & 1) != 0 ? A : Vector3.Zero)
                + ((i & 2) != 0 ? B : Vector3.Zero)
                + ((i & 4) != 0 ? C : Vector3.Zero);
        return c;
    }

    /// <summary>
    /// Longest of the four body diagonals, used to scale the distance tolerances.
    /// </summary>
    public float Size => MathF.Max(MathF.Max((A + B + C).Length(), (A + B - C).Length()),
                                   MathF.Max((A - B + C).Length(), (-A + B + C).Length()));
}

public static class PlaneFamilyShapes
{
    /// <summary>
    /// The twelve box edges as corner-index pairs; each pair differs in exactly one bit of the
    /// Corners numbering.
    /// </summary>
    static readonly int[] BoxEdges =
    {
        0,1, 2,3, 4,5, 6,7, 0,2, 1,3, 4,6, 5,7, 0,4, 1,5, 2,6, 3,7,
    };

    public static Vector3[] Section(Vector3 unitNormal, float offset, CellBox box)
    {
        var corners = box.Corners();
        float eps = 1e-5f * box.Size;
        var points = new List<Vector3>(6);
        void AddPoint(Vector3 p)
        {
            foreach (var q in points)
                if (Vector3.Distance(p, q) <= eps) return;
            points.Add(p);
        }

        for (int e = 0; e < BoxEdges.Length; e += 2)
        {
            var a = corners[BoxEdges[e]];
            var b = corners[BoxEdges[e + 1]];
            float sa = Vector3.Dot(unitNormal, a - box.Origin) - offset;
            float sb = Vector3.Dot(unitNormal, b - box.Origin) - offset;
            bool aOn = MathF.Abs(sa) <= eps, bOn = MathF.Abs(sb) <= eps;
            if (aOn) AddPoint(a);
            if (bOn) AddPoint(b);
            // Edge crossing by linear interpolation: sa = 1, sb = −3 gives a + 0.25·(b − a).
            if (!aOn && !bOn && sa * sb < 0)
                AddPoint(a + (b - a) * (sa / (sa - sb)));
        }

        // A touch at a single corner or along one edge gives fewer than three points and no
        // polygon.
        if (points.Count < 3) return Array.Empty<Vector3>();
        return OrderAround(points, unitNormal);
    }

    public static IReadOnlyList<MeshItem> Build(Vector3 unitNormal, float spacing, int first, int last,
        CellBox box, Rgba color, int? highlighted, Rgba highlightColor, int idBase = 0)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(spacing);
        var items = new List<MeshItem>();
        for (int k = first; k <= last; k++)
        {
            // Plane k sits at k·spacing; empty sections are skipped, yet the Id still comes from
            // k, so Ids run idBase + k − first with gaps where a plane misses the box.
            var poly = Section(unitNormal, k * spacing, box);
            if (poly.Length == 0) continue;
            var m = MeshShapes.Polygon(poly, k == highlighted ? highlightColor : color, idBase + k - first);
            items.Add(new MeshItem
            {
                Id = m.Id, Pickable = false, Positions = m.Positions, Indices = m.Indices, Color = m.Color,
                DoubleSided = true, Edges = m.Edges,
            });
        }
        return items;
    }

    public static IReadOnlyList<LineItem> GridSection(Vector3 unitNormal, float offset, CellBox cell,
        int na, int nb, int nc, Rgba color, float width = 1)
    {
        var result = new List<LineItem>();
        var axes = new[] { cell.A, cell.B, cell.C };
        var counts = new[] { na, nb, nc };
        for (int d = 0; d < 3; d++)
        {
            // Walls of direction d are parallelograms at Origin + axes[d]·i for i = 0..counts[d],
            // spanned by the other two axes scaled by their counts.
            int p = (d + 1) % 3, q = (d + 2) % 3;
            var u = axes[p] * counts[p];
            var v = axes[q] * counts[q];
            for (int i = 0; i <= counts[d]; i++)
            {
                var corner = cell.Origin + axes[d] * i;
                float eps = 1e-5f * cell.Size * Math.Max(na, Math.Max(nb, nc));
                if (WallTrace(unitNormal, offset, cell.Origin, corner, u, v, eps) is not (var start, var end)) continue;
                // Drops a segment already present in either direction, as when the plane runs
                // along an edge shared by two walls.
                if (result.Any(l => Vector3.Distance(l.Start, start) <= eps && Vector3.Distance(l.End, end) <= eps
                             || Vector3.Distance(l.Start, end) <= eps && Vector3.Distance(l.End, start) <= eps)) continue;
                result.Add(new LineItem { Start = start, End = end, Color = color, Width = width, Pickable = false });
            }
        }
        return result;
    }

    static (Vector3, Vector3)? WallTrace(Vector3 n, float offset, Vector3 origin, Vector3 corner, Vector3 u, Vector3 v, float eps)
    {
        var c = new[] { corner, corner + u, corner + u + v, corner + v };
        var signed = new float[4];
        for (int i = 0; i < 4; i++)
            signed[i] = Vector3.Dot(n, c[i] - origin) - offset;
        // A wall lying in the plane yields no line.
        if (signed.All(s => MathF.Abs(s) <= eps))
            return null;

        var points = new List<Vector3>(2);
        void Add(Vector3 q)
        {
            foreach (var p in points) if (Vector3.Distance(q, p) <= eps) return;
            points.Add(q);
        }
        for (int i = 0; i < 4; i++)
        {
            int j = (i + 1) % 4;
            bool ai = MathF.Abs(signed[i]) <= eps, aj = MathF.Abs(signed[j]) <= eps;
            if (ai) Add(c[i]);
            if (aj) Add(c[j]);
            if (!ai && !aj && signed[i] * signed[j] < 0)
                Add(c[i] + (c[j] - c[i]) * (signed[i] / (signed[i] - signed[j])));
        }
        // Only exactly two distinct points form a segment; a single touched corner gives none.
        return points.Count == 2 ? (points[0], points[1]) : null;
    }

    static Vector3[] OrderAround(List<Vector3> points, Vector3 normal)
    {
        var centroid = Vector3.Zero;
        foreach (var p in points) centroid += p;
        centroid /= points.Count;
        // The helper axis is kept away from the normal so the cross product is not near zero;
        // Section's polygon is convex, so sorting by angle round the centroid orders its corners.
        var helper = MathF.Abs(normal.X) < 0.9f ? Vector3.UnitX : Vector3.UnitY;
        var tangent = Vector3.Normalize(Vector3.Cross(helper, normal));
        var bitangent = Vector3.Cross(normal, tangent);
        return points.OrderBy(p => MathF.Atan2(
            Vector3.Dot(p - centroid, bitangent),
            Vector3.Dot(p - centroid, tangent))).ToArray();
    }
}
