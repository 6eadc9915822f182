using System.Numerics;

namespace Viewer3D;

/// Visible bounds along one axis, with the spacing of its tick marks.
public readonly record struct AxesFrameLimits(double Min, double Max, double Step)
{
    /// Number of tick marks, counting both ends of the range.
    public int TickCount => !(Step > 0) || !(Max > Min) ? 0 : (int)Math.Round((Max - Min) / Step) + 1;

    /// Position of the <paramref name="index"/>-th tick.
    public double Tick(int index) => Min + index * Step;
}

/// What an axes frame is drawn from and what it shows.
public sealed record AxesFrameOptions(
    string[] AxisTitles,
    AxesFrameLimits? Limits = null,
    bool ShowGrid = true,
    int MaxTicks = 5,
    Func<double, string>? Format = null,
    string? Title = null);

/// <summary>
/// The camera placement an <see cref="AxesFrame"/> is shaped by: where the viewer stands, which
/// way it looks, and how far before its target it stands.
/// </summary>
public readonly record struct AxesFrameView(Quaternion Orientation, Vector3 Target, float? EyeDistance = null)
{
    /// <summary>
    /// Builds the view from a camera's orientation, target and projection.
    /// </summary>
    public static AxesFrameView FromCamera(Camera camera)
    {
        ArgumentNullException.ThrowIfNull(camera);
        // Only a perspective camera gets an eye, at three view radii before the target (radius 2
        // puts it 6 away). Any other projection leaves it null, so Eye is null and ScreenHeight
        // applies no scaling.
        float? distance = camera.Projection == ProjectionKind.Perspective ? 3 * camera.ViewRadius : null;
        return new AxesFrameView(camera.Orientation, camera.Target, distance);
    }

    /// Where the viewer stands, in world space, or null when the projection has no definite eye.
    public Vector3? Eye => EyeDistance is { } distance ? Target + ToWorld(new Vector3(0, 0, distance)) : null;

    /// Direction the viewer looks in, in world space.
    public Vector3 ViewDirection => ToWorld(-Vector3.UnitZ);

    /// View space (x right, y up, the viewer on +z) of a world point.
    public Vector3 ToView(Vector3 world) => Vector3.Transform(world - Target, Orientation);

    /// View space (x right, y up, the eye on +z) back to world space. Inverting the world-to-view
    /// rotation is the transpose, which for a unit quaternion is its conjugate.
    private Vector3 ToWorld(Vector3 view) => Vector3.Transform(view, Quaternion.Conjugate(Orientation));

    /// Height of a world point above the view centre as it appears on screen. A perspective
    /// projection scales the view height by the eye distance over the point's depth below the eye;
    /// the plain view height is returned when there is no eye or the point is not in front of it.
    public float ScreenHeight(Vector3 world)
    {
        var view = ToView(world);
        // With no eye, heights are not scaled by depth.
        if (EyeDistance is not { } distance) return view.Y;
        // View z grows toward the viewer, so depth below the eye is the eye distance minus z.
        var depth = distance - view.Z;
        // Points at or behind the eye, or within a millionth of the eye distance of its plane,
        // would divide by zero or flip sign, so they keep the plain view height. For example, with
        // distance 6 and view point (0, 1, 3), the depth is 3 and the screen height is 1 × 6 / 3 =
        // 2.
        return depth > 1e-6f * distance ? view.Y * distance / depth : view.Y;
    }
}

/// One drawable line of an <see cref="AxesFrame"/>.
public readonly record struct AxesFrameSegment(Vector3 Start, Vector3 End, AxesFrameSegmentKind Kind, int Axis);
