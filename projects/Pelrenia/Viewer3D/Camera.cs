using System.Numerics;

namespace Viewer3D;

/// <summary>
/// A free 3D orbit camera with a fixed, renderer-independent convention.
///
/// View space is Z-out-of-screen: x right, y up, +z toward the viewer.
///
/// The camera is rigid (the standard arcball), so view-space differences are
/// pixel-isometric. <see cref="Orientation"/> maps world vectors into view space; its
/// inverse maps view vectors back into the world.
/// </summary>
public sealed class Camera
{
    /// <summary>
    /// Orbit radians per pixel of drag. The sensitivity is constant across viewport
    /// heights, so resizing the window never changes how a drag rotates.
    /// </summary>
    public const float OrbitRadiansPerPixel = 0.01f;

    /// <summary>
    /// Perspective eye distance in units of <see cref="ViewRadius"/>: 3 radii out the +z
    /// axis.
    /// </summary>
    public const float PerspectiveDistanceFactor = 3f;

    private Quaternion orientation = Quaternion.Identity;
    private Vector3 target;
    private float viewRadius = 1f;
    private ProjectionKind projection;

    /// <summary>Raised whenever the orientation, target, view volume, or projection changes.</summary>
    public event EventHandler? Changed;

    /// <summary>Unit quaternion mapping world vectors to view space.</summary>
    public Quaternion Orientation
    {
        get => orientation;
        set
        {
            // Renormalizing keeps accumulated drag rotations from drifting off unit length, which
            // would scale view space and break pixel isometry.
            orientation = Quaternion.Normalize(value);
            OnChanged();
        }
    }

    /// <summary>World-space point that projects to the viewport center.</summary>
    public Vector3 Target
    {
        get => target;
        set { target = value; OnChanged(); }
    }

    /// <summary>
    /// Half of the view extent along the viewport's shorter side, in world units.
    /// </summary>
    public float ViewRadius
    {
        get => viewRadius;
        // A floor above zero keeps Scale finite, since it divides by twice the radius.
        set { viewRadius = MathF.Max(value, 1e-9f); OnChanged(); }
    }

    /// <inheritdoc cref="ProjectionKind"/>
    public ProjectionKind Projection
    {
        get => projection;
        set { if (projection != value) { projection = value; OnChanged(); } }
    }

    /// <summary>
    /// Trackball orbit: yaw about the view's vertical axis, then pitch about the
    /// view's horizontal right axis.
    /// </summary>
    public void Orbit(float dx, float dy)
    {
        Quaternion yaw = Quaternion.CreateFromAxisAngle(Vector3.UnitY, dx * OrbitRadiansPerPixel);
        Quaternion pitch = Quaternion.CreateFromAxisAngle(Vector3.UnitX, dy * OrbitRadiansPerPixel);
        // Concatenate applies the current orientation first, then yaw and pitch, so the rotations
        // act about view-space axes, not world axes.
        Orientation = Quaternion.Concatenate(Quaternion.Concatenate(orientation, yaw), pitch);
    }

    /// <summary>Free rotation about an axis given in view space (used for twist).</summary>
    public void Rotate(Vector3 viewAxis, float radians) =>
        Orientation = Quaternion.Concatenate(
            orientation, Quaternion.CreateFromAxisAngle(Vector3.Normalize(viewAxis), radians));

    /// <summary>
    /// Move the target so the given pixel delta shifts the view by exactly the cursor
    /// distance.
    /// </summary>
    public void Pan(float dx, float dy, float width, float height)
    {
        float scale = Scale(width, height);
        // Dividing by scale converts pixels to world units, and dy is negated because screen y
        // runs down; subtracting makes content follow the cursor.
        target -= ToWorld(new Vector3(dx / scale, -dy / scale, 0));
        OnChanged();
    }

    /// <summary>
    /// Zoom by <paramref name="factor"/> (>1 moves closer) while keeping the world
    /// point under the cursor fixed on screen.
    /// </summary>
    public void ZoomAt(float factor, float x, float y, float width, float height)
    {
        // A zero or negative factor would divide by zero or invert the view, so it is ignored.
        if (factor <= 0f) return;
        float scale = Scale(width, height);
        var cursor = new Vector3(
            (x - width / 2f) / scale,
            -(y - height / 2f) / scale,
            0);
        // The cursor's world point moves from cursor to cursor/factor in view space; shifting the
        // target by the difference keeps it fixed. Example: factor 2 at 10 units right of center
        // moves the target 5 units right.
        target += ToWorld(cursor - cursor / factor);
        viewRadius = MathF.Max(viewRadius / factor, 1e-9f);
        OnChanged();
    }

    /// <summary>
    /// Orients the camera for a named standard view: it looks along <paramref name="direction"/>
    /// (from the eye toward the target) and screen-up is
    /// <paramref name="up"/>. Neither needs to be normalized or orthogonal.
    /// </summary>
    public void LookAlong(Vector3 direction, Vector3 up)
    {
        if (direction.LengthSquared() < 1e-20f) return;
        Vector3 viewAxis = -Vector3.Normalize(direction);
        Vector3 right = Vector3.Cross(up, viewAxis);
        if (right.LengthSquared() < 1e-12f)
            right = Vector3.Cross(MathF.Abs(viewAxis.Y) < 0.9f ? Vector3.UnitY : Vector3.UnitX, viewAxis);
        right = Vector3.Normalize(right);
        // Crossing two orthogonal unit vectors yields a unit vector, so this basis is orthonormal
        // without normalizing again.
        Vector3 upAxis = Vector3.Cross(viewAxis, right);
        // The columns are the view basis in world terms, so this matrix maps view to world;
        // Vector3.Transform uses row vectors, so its quaternion maps world vectors into view
        // space.
        var basis = new Matrix4x4(
            right.X, upAxis.X, viewAxis.X, 0,
            right.Y, upAxis.Y, viewAxis.Y, 0,
            right.Z, upAxis.Z, viewAxis.Z, 0,
            0, 0, 0, 1);
        Orientation = Quaternion.CreateFromRotationMatrix(basis);
    }

    /// <summary>Fit a bounding sphere at a standard pad fraction (5 %).</summary>
    public void Frame(Vector3 center, float radius)
    {
        target = center;
        // Example: radius 10 gives a view radius of 10.5, leaving a 5% margin on the shorter side.
        viewRadius = MathF.Max(radius * 1.05f, 1e-9f);
        OnChanged();
    }

    /// <summary>Fit the displayed geometry's world bounding sphere.</summary>
    public void Frame(Scene scene) => Frame(scene.Center, scene.Radius);

    /// <summary>
    /// Snapshot of the view as a whole (<see cref="Orientation"/>,
    /// <see cref="Target"/>, <see cref="ViewRadius"/>) — the unit of camera persistence,
    /// snapshot transport, and viewport synchronization. Excludes <see cref="Projection"/>.
    /// </summary>
    public CameraState State => new(orientation, target, viewRadius);

    /// <summary>
    /// Adopts a snapshot as ONE observable change — a sync partner or preset applies the
    /// view in a single event instead of three, with nothing transiently inconsistent.
    /// </summary>
    public void Set(Quaternion orientation, Vector3 target, float viewRadius)
    {
        // The fields are written directly so that only one Changed event fires.
        this.orientation = Quaternion.Normalize(orientation);
        this.target = target;
        this.viewRadius = MathF.Max(viewRadius, 1e-9f);
        OnChanged();
    }

    /// <inheritdoc cref="Set(Quaternion,Vector3,float)"/>
    public void Set(in CameraState state) => Set(state.Orientation, state.Target, state.ViewRadius);

    /// <summary>An independent camera holding the same view state, with no event wiring.</summary>
    public Camera Clone() => new() { orientation = orientation, target = target, viewRadius = viewRadius, projection = projection };

    /// <summary>Adopt another camera's view state and projection in place, raising one change.</summary>
    public void CopyFrom(Camera other)
    {
        orientation = other.orientation;
        target = other.target;
        viewRadius = other.viewRadius;
        projection = other.projection;
        OnChanged();
    }

    /// <summary>Pixels per world unit for the given viewport.</summary>
    public float Scale(float width, float height) =>
        MathF.Max(MathF.Min(width, height), 1f) / (2f * viewRadius);

    /// <summary>World → view space (screen basis: x right, y up, z toward viewer).</summary>
    public Vector3 ToView(Vector3 world) => Vector3.Transform(world - target, orientation);

    /// <summary>View → world direction (rotation only, without the target offset).</summary>
    public Vector3 ToWorld(Vector3 view) => Vector3.Transform(view, Quaternion.Conjugate(orientation));

    /// <summary>Captures an immutable projection state for pointer unprojection.</summary>
    public Projector CreateProjector(float width, float height) => new(this, width, height);

    private void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
}

/// <summary>
/// Immutable projection state that does not observe the mutable <see cref="Camera"/>
/// it was captured from.
/// </summary>
public readonly struct Projector
{
    private readonly Quaternion orientation;
    private readonly Vector3 target;
    private readonly float scale;
    private readonly float cx;
    private readonly float cy;
    private readonly float eye;
    private readonly bool perspective;

    internal Projector(Camera camera, float width, float height)
    {
        orientation = camera.Orientation;
        target = camera.Target;
        scale = camera.Scale(width, height);
        cx = width / 2f;
        cy = height / 2f;
        perspective = camera.Projection == ProjectionKind.Perspective;
        // The eye distance follows the view radius, so zooming moves the perspective eye in step
        // with the orthographic extent.
        eye = Camera.PerspectiveDistanceFactor * camera.ViewRadius;
    }

    /// <summary>Captured pixels per world unit.</summary>
    public float Scale => scale;

    /// <summary>World → view with the captured target and orientation.</summary>
    public Vector3 ToView(Vector3 world) => Vector3.Transform(world - target, orientation);

    /// <summary>View → world with the captured target and orientation.</summary>
    public Vector3 ToWorld(Vector3 view) => Vector3.Transform(view, Quaternion.Conjugate(orientation)) + target;

    /// <summary>Cursor ray using the captured dimensions and projection mode.</summary>
    public Ray Unproject(float x, float y)
    {
        float u = (x - cx) / scale;
        float v = -(y - cy) / scale;
        Vector3 viewOrigin, viewDir;
        if (perspective)
        {
            viewOrigin = new Vector3(0, 0, eye);
            // The ray passes from the eye through the cursor point on the z = 0 plane, where
            // perspective and orthographic scales agree.
            viewDir = Vector3.Normalize(new Vector3(u, v, -eye));
        }
        else
        {
            // Orthographic rays start at the eye plane so points in front of z = eye are hit with
            // a positive ray parameter.
            viewOrigin = new Vector3(u, v, eye);
            viewDir = -Vector3.UnitZ;
        }
        Quaternion inverse = Quaternion.Conjugate(orientation);
        return new Ray(ToWorld(viewOrigin), Vector3.Normalize(Vector3.Transform(viewDir, inverse)));
    }

    /// <summary>Projects an existing view-space point using the captured scale and projection mode.</summary>
    public bool ProjectView(Vector3 v, out float x, out float y, out float factor)
    {
        factor = 1f;
        if (perspective)
        {
            float dist = eye - v.Z;
            // Points closer than 2% of the eye distance, or behind the eye, are rejected because
            // the factor would blow up or flip sign.
            if (dist < eye * 0.02f) { x = y = 0; return false; }
            // Points nearer than the target plane have factor above 1 and look larger; points on z
            // = 0 project exactly as in orthographic mode.
            factor = eye / dist;
        }
        x = cx + v.X * scale * factor;
        y = cy - v.Y * scale * factor;
        return true;
    }

    /// <summary>Projects a world point using the captured camera state, including foreshortening.</summary>
    public bool Project(Vector3 world, out float x, out float y, out float depth)
    {
        Vector3 v = ToView(world);
        // Depth is the view z before projection, so larger means nearer to the viewer in both
        // modes.
        depth = v.Z;
        return ProjectView(v, out x, out y, out _);
    }
}

/// <summary>Immutable view snapshot: orientation plus target at a view radius.</summary>
public readonly record struct CameraState(Quaternion Orientation, Vector3 Target, float ViewRadius);
