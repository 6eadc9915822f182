using System.Globalization;
using System.Numerics;

namespace Viewer3D;

/// <summary>A projected line of the axes frame in screen coordinates.</summary>
public readonly record struct AxesFrameLine(Vector2 Start, Vector2 End, AxesFrameSegmentKind Kind, int Axis);

/// <summary>A projected tick number or axis title, centered at a screen position.</summary>
public readonly record struct AxesFrameText(Vector2 Center, string Text, int Axis, bool IsTitle);

/// <summary>Tick settings and world geometry of the axes frame.</summary>
public static class AxesFrame
{
    /// <summary>Minimum cosines between viewer direction and a box edge; below this counted as along-view.</summary>
    public const float AlongViewCosine = 0.97f;

    /// <summary>Tick length in world units (relative to the radius of the bounding sphere of the frame).</summary>
    public const float TickLength = 0.035f;

    /// <summary>Distance of the number labels beyond the tick end (relative to the radius of the bounding sphere).</summary>
    public const float NumberOffset = 0.11f;

    /// <summary>Distance of the axis title beyond the bounding sphere (on radius scale).</summary>
    public const float TitleOffset = 0.24f;

    /// <summary>Nice tick spacing for the given extremum, <c>1-2-5</c> sequence times powers of ten.</summary>
    public static AxesFrameLimits NiceLimits(double maxAbs, int maxTicks = 5)
    {
        // A non-finite or non-positive extremum falls back to 1, which gives limits -1 to 1 with
        // step 0.5.
        if (!double.IsFinite(maxAbs) || maxAbs <= 0d)
        {
            maxAbs = 1d;
        }

        // The full span 2*maxAbs is raised to a nice number, then split into maxTicks-1 gaps and
        // rounded. For example, maxAbs 3 with 5 ticks gives 6 raised to 10, then 2.5 rounded to
        // step 2.
        double step = NiceNumber(NiceNumber(2d * maxAbs, false) / Math.Max(1, maxTicks - 1), true);
        // The extent is rounded up to a whole number of steps so the box always encloses maxAbs
        // and stays symmetric. With the numbers above, ceil(3/2)*2 = 4, so the limits are -4 to 4.
        double extent = Math.Ceiling(maxAbs / step) * step;
        return new AxesFrameLimits(-extent, extent, step);
    }

    /// <summary>Largest absolute coordinate of the scene content, radii included; takes meshes, spheres, ellipsoids,
    /// rods and lines of the scene (not text or lights).</summary>
    public static double MaxAbsCoordinate(Scene scene)
    {
        ArgumentNullException.ThrowIfNull(scene);
        float max = 0f;
        // The radius is added to the largest single component, so the bound is conservative for
        // spheres and rods.
        void Add(Vector3 center, float radius) => max = MathF.Max(max, MathF.Max(MathF.Abs(center.X),
            MathF.Max(MathF.Abs(center.Y), MathF.Abs(center.Z))) + radius);

        foreach (SceneItem item in scene.Items)
        {
            switch (item)
            {
                case MeshItem mesh:
                    foreach (Vector3 position in mesh.Positions)
                    {
                        Add(position, 0f);
                    }
                    break;
                case SphereItem sphere:
                    Add(sphere.Center, sphere.Radius);
                    break;
                case EllipsoidItem ellipsoid:
                    Add(ellipsoid.Center, ellipsoid.BoundingRadius);
                    break;
                case RodItem rod:
                    Add(rod.Start, rod.Radius);
                    Add(rod.End, rod.Radius);
                    break;
                case LineItem line:
                    Add(line.Start, 0f);
                    Add(line.End, 0f);
                    break;
            }
        }

        return max;
    }

    /// <summary>Box limits determined by the scene content.</summary>
    public static AxesFrameLimits AutoLimits(Scene scene, int maxTicks = 5)
        => NiceLimits(MaxAbsCoordinate(scene), maxTicks);

    /// <summary>Radius of the sphere enclosing the frame edges and tick ends.</summary>
    public static float FrameRadius(in AxesFrameLimits limits)
    {
        double box = Math.Max(Math.Abs(limits.Min), Math.Abs(limits.Max));
        double extent = limits.Max - limits.Min;
        // The label offsets scale with the full extent and are split evenly over the two axes
        // perpendicular to the edge, hence the division by sqrt 2.
        double numberReach = box + NumberOffset * extent / Math.Sqrt(2d);
        double titleReach = box + TitleOffset * extent / Math.Sqrt(2d);
        // The result covers a number label pushed out on two axes at a box corner, the title
        // reach, and the plain box corner at box*sqrt 3.
        return (float)Math.Max(Math.Max(Math.Sqrt(2d * numberReach * numberReach + box * box), Math.Sqrt(2d) * titleReach), box * Math.Sqrt(3d));
    }

    /// <summary>Number of a tick formatted with precision of its step.</summary>
    public static string FormatTick(double value, double step)
    {
        // Values within a tiny fraction of the step are snapped to zero, so accumulated float
        // error does not print as a signed or nonzero zero.
        if (Math.Abs(value) < step * 1e-9d)
        {
            value = 0d;
        }

        if (Math.Abs(value) >= 1e6d)
        {
            return value.ToString("0.##E+0", CultureInfo.InvariantCulture);
        }

        // The small epsilon keeps an exact power of ten such as step 0.1 at 1 decimal instead of
        // 2. Step 0.05 gives 2 decimals, capped at 6.
        int decimals = step >= 1d ? 0 : Math.Clamp((int)Math.Ceiling(-Math.Log10(step) - 1e-9d), 0, 6);
        return value.ToString("F" + decimals.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
    }

    /// <summary>The frame in world space for a view: the box edges on faces turned away, with the grid on those
    /// faces, go behind the data; the other edges, and the ticks on the silhouette edge lowest on screen for each
    /// axis not running along the view, go before it, with their numbers and the axis titles.</summary>
    public static AxesFrameLayout Layout(AxesFrameOptions options, AxesFrameLimits limits, in AxesFrameView view)
    {
        ArgumentNullException.ThrowIfNull(options);
        float min = (float)limits.Min, max = (float)limits.Max;
        // Offsets are split evenly over the two axes perpendicular to an edge, as FrameRadius counts them.
        float perAxis = (max - min) / MathF.Sqrt(2f);
        Func<double, string> format = options.Format ?? (value => FormatTick(value, limits.Step));
        float Bound(int side) => side < 0 ? min : max;

        List<(int Axis, int Side)> backFaces = [];
        for (int axis = 0; axis < 3; axis++)
            foreach (int side in Sides)
                if (IsBackFace(axis, side, limits, view)) backFaces.Add((axis, side));

        List<AxesFrameSegment> back = [], front = [];
        List<AxesFrameLabel> labels = [];
        var tickEdges = new (int Side1, int Side2)?[3];
        int ticks = limits.TickCount;
        for (int along = 0; along < 3; along++)
        {
            int axis1 = (along + 1) % 3, axis2 = (along + 2) % 3;
            bool alongView = MathF.Abs(Vector3.Dot(Unit(along), view.ViewDirection)) >= AlongViewCosine;
            float lowest = float.PositiveInfinity;
            foreach (int side1 in Sides)
                foreach (int side2 in Sides)
                {
                    var edge = new AxesFrameSegment(Point(along, min, axis1, Bound(side1), axis2, Bound(side2)),
                        Point(along, max, axis1, Bound(side1), axis2, Bound(side2)), AxesFrameSegmentKind.Edge, along);
                    bool back1 = backFaces.Contains((axis1, side1)), back2 = backFaces.Contains((axis2, side2));
                    (back1 || back2 ? back : front).Add(edge);
                    // A silhouette edge lies between a face turned away and one turned to the viewer.
                    float height = view.ScreenHeight((edge.Start + edge.End) / 2);
                    if (!alongView && back1 != back2 && height < lowest)
                    {
                        lowest = height;
                        var key = EdgeKey(along, axis1, side1, axis2, side2);
                        tickEdges[along] = (key.Axis1, key.Axis2);
                    }
                }

            if (tickEdges[along] is not { } tickEdge) continue;
            Vector3 outward = Unit(axis1) * tickEdge.Side1 + Unit(axis2) * tickEdge.Side2;
            for (int i = 0; i < ticks; i++)
            {
                Vector3 start = Point(along, (float)limits.Tick(i), axis1, Bound(tickEdge.Side1), axis2, Bound(tickEdge.Side2));
                front.Add(new AxesFrameSegment(start, start + outward * (TickLength * perAxis), AxesFrameSegmentKind.Tick, along));
                labels.Add(new AxesFrameLabel(start + outward * (NumberOffset * perAxis), format(limits.Tick(i)), along, false));
            }

            if (along < options.AxisTitles.Length && !string.IsNullOrEmpty(options.AxisTitles[along]))
                labels.Add(new AxesFrameLabel(Point(along, (min + max) / 2, axis1, Bound(tickEdge.Side1), axis2, Bound(tickEdge.Side2))
                    + outward * (TitleOffset * perAxis), options.AxisTitles[along], along, true));
        }

        // The grid runs across each face turned away, one line per inner tick of each of its two axes.
        if (options.ShowGrid)
            foreach ((int axis, int side) in backFaces)
                for (int k = 1; k <= 2; k++)
                {
                    int marked = (axis + k) % 3, across = (axis + 3 - k) % 3;
                    for (int i = 1; i < ticks - 1; i++)
                    {
                        float t = (float)limits.Tick(i);
                        back.Add(new AxesFrameSegment(Point(axis, Bound(side), marked, t, across, min),
                            Point(axis, Bound(side), marked, t, across, max), AxesFrameSegmentKind.Grid, marked));
                    }
                }

        return new AxesFrameLayout(limits, backFaces, tickEdges, back, front, labels, options.Title);
    }

    private static readonly int[] Sides = [-1, 1];

    /// <summary>Whether the box face (<paramref name="axis"/>, <paramref name="side"/>) faces away from the viewer:
    /// by the view direction, or with perspective by the eye position relative to the face.</summary>
    public static bool IsBackFace(int axis, int side, in AxesFrameLimits limits, in AxesFrameView view)
    {
        Vector3 outward = Unit(axis) * side;
        // With perspective, a face is turned away when the eye lies on its inner side of the face
        // plane, not by the shared view direction.
        if (view.Eye is { } eye)
        {
            Vector3 outerPoint = Unit(axis) * (float)(side < 0 ? limits.Min : limits.Max);
            return Vector3.Dot(outward, outerPoint - eye) > 0f;
        }

        return Vector3.Dot(outward, view.ViewDirection) > 0f;
    }

    /// <summary>Key of a box edge: the axis it runs along and its sides on the other two axes in cyclic order.</summary>
    private static (int Along, int Axis1, int Axis2) EdgeKey(int along, int axis1, int side1, int axis2, int side2)
        => (along + 1) % 3 != axis1 ? (along, side2, side1) : (along, side1, side2);

    private static Vector3 Unit(int axis) => axis == 0 ? Vector3.UnitX : axis == 1 ? Vector3.UnitY : Vector3.UnitZ;

    private static Vector3 Point(int axis1, float value1, int axis2, float value2, int axis3, float value3)
    {
        // The three axes must be a permutation of 0, 1 and 2, or a coordinate stays zero.
        Span<float> coords = stackalloc float[] { 0f, 0f, 0f };
        coords[axis1] = value1;
        coords[axis2] = value2;
        coords[axis3] = value3;
        return new Vector3(coords[0], coords[1], coords[2]);
    }

    /// <summary>The <c>1-2-5</c> step function: rounds to the nearest nice number or raises to the next one.</summary>
    private static double NiceNumber(double value, bool round)
    {
        // The value must be positive, since Log10 of zero or less is not finite. NiceLimits
        // guarantees this.
        double power = Math.Floor(Math.Log10(value));
        double fraction = value / Math.Pow(10d, power);
        double nice = round
            ? (fraction < 1.5d ? 1d : fraction < 3d ? 2d : fraction < 7d ? 5d : 10d)
            : (fraction <= 1d ? 1d : fraction <= 2d ? 2d : fraction <= 5d ? 5d : 10d);
        return nice * Math.Pow(10d, power);
    }
}
