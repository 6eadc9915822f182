/*
 * Finds what lies under screen point (x, y) in a DrawList by testing its commands from last to
 * first against packed screen-space arrays for triangles, circles, segments and ellipses, skipping
 * items whose scene entry is not Pickable. An opaque triangle or any other hit shape ends the
 * search, but the first translucent triangle hit is kept and returned in place of whatever is
 * found behind it. Triangle results carry a source index and barycentric weights, other shapes -1
 * and default weights; null means no scene or no hit.
 */
using System.Numerics;

namespace Viewer3D;

public static class Picker
{
    /// <summary>
    /// Extra screen-space slack added to half a segment's width, so thin lines are easy to hit.
    /// </summary>
    public const float SegmentTolerance = 2.0f;

    public static PickResult? Pick(DrawList list, float x, float y)
    {
        ArgumentNullException.ThrowIfNull(list);
        if (list.Scene is null) return null;

        var items = list.Scene.Items;
        var commands = list.Commands;
        // The first translucent triangle hit and its item index; coveringItem stays -1 until one
        // is found.
        PickResult? coveringTranslucent = null;
        int coveringItem = -1;
        for (int i = commands.Length - 1; i >= 0; i--)
        {
            int idx = DrawList.IndexOf(commands[i]);
            switch (DrawList.KindOf(commands[i]))
            {
                case DrawKind.Triangle:
                    int to = idx * 6;
                    if (items[list.TriItem[idx]].Pickable
                        && HitTriangle(list.TriXY, to, x, y, out var weights))
                    {
                        // A back-facing triangle of the remembered item is that item's far side,
                        // so the search stops with the front hit.
                        if (list.TriItem[idx] == coveringItem
                            && FacesAway(list.TriXY, to))
                            return coveringTranslucent;   // back face of the item in front

                        var result = new PickResult(list.Scene.Items[list.TriItem[idx]],
                            list.TriSource[idx], weights);
                        // A top byte of 255 in the first colour entry is full alpha in 0xAARRGGBB
                        // packing, so this triangle hides everything behind it.
                        if ((list.TriColor[idx * 3] >> 24) == 255)
                            return coveringTranslucent ?? result;
                        if (coveringTranslucent is null)
                        {
                            coveringTranslucent = result;
                            coveringItem = list.TriItem[idx];
                        }
                    }
                    break;
                case DrawKind.Circle:
                    // Three floats per circle: centre x, centre y, radius.
                    float dx = x - list.CircleData[idx * 3], dy = y - list.CircleData[idx * 3 + 1];
                    float r = list.CircleData[idx * 3 + 2];
                    if (dx * dx + dy * dy <= r * r && items[list.CircleItem[idx]].Pickable)
                        return coveringTranslucent ?? new PickResult(list.Scene.Items[list.CircleItem[idx]], -1, default);
                    break;
                case DrawKind.Segment:
                    if (items[list.SegItem[idx]].Pickable
                        && HitSegment(list.SegData, idx * 5, x, y))
                    {
                        if (list.SegItem[idx] != coveringItem)
                            return coveringTranslucent ?? new PickResult(list.Scene.Items[list.SegItem[idx]], -1, default);
                        return coveringTranslucent;
                    }
                    break;
                case DrawKind.Ellipse:
                    if (items[list.EllipseItem[idx]].Pickable
                        && HitEllipse(list.EllipseData, idx * 21, x, y))
                        return coveringTranslucent ?? new PickResult(list.Scene.Items[list.EllipseItem[idx]], -1, default);
                    break;
            }
        }
        return coveringTranslucent;
    }

    // A positive signed double area of the screen-space triangle at xy[o..o+5] is a back face.
    private static bool FacesAway(float[] xy, int o)
        => (xy[o + 2] - xy[o]) * (xy[o + 5] - xy[o + 1])
         - (xy[o + 3] - xy[o + 1]) * (xy[o + 4] - xy[o]) > 0;

    // xy holds 6 floats at o: x0, y0, x1, y1, x2, y2, in screen space.
    private static bool HitTriangle(float[] xy, int o, float x, float y, out Vector3 weights)
    {
        float x0 = xy[o], y0 = xy[o + 1], x1 = xy[o + 2], y1 = xy[o + 3], x2 = xy[o + 4], y2 = xy[o + 5];
        float det = (y1 - y2) * (x0 - x2) + (x2 - x1) * (y0 - y2);
        weights = default;
        if (det == 0) return false;
        // For (0,0),(1,0),(0,1) and point (0.25,0.25): det = 1, a = 0.5, b = 0.25, c = 0.25, and
        // 0.5·v0 + 0.25·v1 + 0.25·v2 gives the point back; the small negative eps lets points on
        // an edge count.
        float a = ((y1 - y2) * (x - x2) + (x2 - x1) * (y - y2)) / det;
        float b = ((y2 - y0) * (x - x2) + (x0 - x2) * (y - y2)) / det;
        float c = 1 - a - b;
        const float eps = -1e-5f;
        if (a < eps || b < eps || c < eps) return false;
        weights = new Vector3(a, b, c);
        return true;
    }

    private static bool HitEllipse(float[] data, int o, float x, float y)
    {
        float dx = x - data[o], dy = y - data[o + 1];
        float xu = data[o + 2], xv = data[o + 3], yu = data[o + 4], yv = data[o + 5];
        float det = xu * yv - yu * xv;
        if (det == 0) return false;
        // Solves (dx, dy) = u·(xu, yu) + v·(xv, yv) and tests the unit disc, reading only the
        // first six floats of each 21-float record; axes (3,0), (0,2) with offset (3,0) give det
        // 6, u = 1, v = 0, on the rim.
        float u = (yv * dx - xv * dy) / det;
        float v = (-yu * dx + xu * dy) / det;
        return u * u + v * v <= 1;
    }

    private static bool HitSegment(float[] seg, int o, float x, float y)
    {
        float x0 = seg[o], y0 = seg[o + 1], x1 = seg[o + 2], y1 = seg[o + 3];
        // Segment (0,0) to (10,0) of width 2 and point (5,3): hw = 1 + 2 = 3, t = 0.5, distance 3,
        // a hit; a zero-length segment is tested against its first endpoint.
        float hw = seg[o + 4] / 2 + SegmentTolerance;
        float vx = x1 - x0, vy = y1 - y0, len2 = vx * vx + vy * vy;
        float t = len2 > 0 ? Math.Clamp(((x - x0) * vx + (y - y0) * vy) / len2, 0, 1) : 0;
        float px = x0 + t * vx - x, py = y0 + t * vy - y;
        return px * px + py * py <= hw * hw;
    }
}
