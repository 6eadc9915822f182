using System.Numerics;

namespace Viewer3D;

/// <summary>
/// An immutable list of items drawn together, with a bounding sphere for camera fitting (<see cref="Center"/>, <see cref="Radius"/>).
/// Items have identity semantics: two items are the same thing exactly when they are the same object.
/// </summary>
public sealed class Scene
{
    /// <summary>
    /// Creates a scene from <paramref name="items"/>. They must not be mutated afterwards, and two items must not be the same object (each object has
    /// identity semantics); the same object in two scenes would share its viewer state.
    /// </summary>
    public Scene(IEnumerable<SceneItem> items)
    {
        // Copying into a private list means later changes to the caller's collection never reach
        // the scene; only the read-only wrapper is exposed.
        var list = new List<SceneItem>();
        list.AddRange(items);
        Items = list.AsReadOnly();
        (Center, Radius) = ComputeBounds(Items);
    }

    /// <summary>The items, in the order passed to the constructor.</summary>
    public IReadOnlyList<SceneItem> Items { get; }

    /// <summary>Center of the bounding sphere.</summary>
    public Vector3 Center { get; }

    /// <summary>Radius of the bounding sphere; always positive, so camera setup never divides by zero.</summary>
    public float Radius { get; }

    /// <summary>
    /// Two passes: the first takes the axis-aligned box of every item's extent and uses its middle
    /// as the center, the second finds the farthest extent from that center. For a sphere of radius
    /// 1 at the origin and a line end at (4,0,0), the box spans -1..4 on x, the center is
    /// (1.5,0,0), and the radius is 2.5.
    /// </summary>
    static (Vector3, float) ComputeBounds(IReadOnlyList<SceneItem> items)
    {
        // Starting at the extreme floats makes the first Add replace both corners; with no Add at
        // all the box stays inverted, which the any flag guards.
        var min = new Vector3(float.MaxValue);
        var max = new Vector3(float.MinValue);
        bool any = false;
        // Every item kind is treated as a sphere around a point; points with no size use radius 0.
        void Add(Vector3 c, float r) { min = Vector3.Min(min, c - new Vector3(r)); max = Vector3.Max(max, c + new Vector3(r)); any = true; }
        foreach (var item in items)
        {
            // Items of kinds not listed here add nothing to the bounds.
            switch (item)
            {
                // A mesh with no positions adds nothing and leaves any unset.
                case MeshItem m: foreach (var p in m.Positions) Add(p, 0); break;
                case SphereItem s: Add(s.Center, s.Radius); break;
                // The longest semi-axis encloses the whole ellipsoid, so its sphere bounds the
                // shape.
                case EllipsoidItem e: Add(e.Center, e.BoundingRadius); break;
                // The rod's tube is covered by spheres at both ends, since every point of the
                // segment lies between them.
                case RodItem r: Add(r.Start, r.Radius); Add(r.End, r.Radius); break;
                case LineItem l: Add(l.Start, 0); Add(l.End, 0); break;
                case LabelItem l: Add(l.Position, 0); break;
            }
        }
        // No items with extent gives a unit sphere at the origin, so the camera still has a
        // positive size to fit.
        if (!any) return (Vector3.Zero, 1f);
        // The box middle is not the tightest center, but the second pass makes the radius cover
        // every extent about it.
        var center = (min + max) / 2;
        float radius = 0;
        foreach (var item in items)
            switch (item)
            {
                // Each case must match the first pass, or an item could widen the box yet lie
                // outside the sphere.
                case MeshItem m: foreach (var p in m.Positions) radius = MathF.Max(radius, Vector3.Distance(p, center)); break;
                case SphereItem s: radius = MathF.Max(radius, Vector3.Distance(s.Center, center) + s.Radius); break;
                case EllipsoidItem e: radius = MathF.Max(radius, Vector3.Distance(e.Center, center) + e.BoundingRadius); break;
                case RodItem r: radius = MathF.Max(radius, Vector3.Distance(r.Start, center) + r.Radius); radius = MathF.Max(radius, Vector3.Distance(r.End, center) + r.Radius); break;
                case LineItem l: radius = MathF.Max(radius, Vector3.Distance(l.Start, center)); radius = MathF.Max(radius, Vector3.Distance(l.End, center)); break;
                case LabelItem l: radius = MathF.Max(radius, Vector3.Distance(l.Position, center)); break;
            }
        // A single point or a zero-radius item would give radius 0; the floor keeps Radius
        // positive as documented.
        return (center, MathF.Max(radius, 1e-6f));
    }

    /// <summary>The empty scene.</summary>
    public static Scene Empty { get; } = new([]);
}

/// <summary>
/// A drawable object with identity semantics; its <see cref="Id"/> is the identifier reported when it is picked.
/// <see cref="Pickable"/> is whether picking may report it. Deriving further from this type is not supported.
/// </summary>
public abstract class SceneItem
{
    /// <summary>User identifier reported when this item is picked; 0 by default.</summary>
    public int Id { get; init; }

    /// <summary>Whether picking may report this item; <see langword="true"/> by default.</summary>
    public bool Pickable { get; init; } = true;

    /// <summary>
    /// A protected constructor keeps instances to derived types; the switches in this code only
    /// know the listed kinds.
    /// </summary>
    protected SceneItem() { }
}

/// <summary>
/// A triangle mesh drawn with per‑vertex, per‑face or constant color, optional scalar coloring, and optional outlined edges.
/// </summary>
public sealed class MeshItem : SceneItem
{
    /// <summary>Vertex positions.</summary>
    public required Vector3[] Positions { get; init; }

    /// <summary>Triangle‑list indices — three per triangle, into <see cref="Positions"/>.</summary>
    public required int[] Indices { get; init; }

    /// <summary>Per‑vertex colors, one per position; <see langword="null"/> when not used.</summary>
    public Rgba[]? VertexColors { get; init; }

    /// <summary>Per‑triangle colors, one per triangle; <see langword="null"/> when not used.</summary>
    public Rgba[]? FaceColors { get; init; }

    /// <summary>Constant color for the whole mesh.</summary>
    public Rgba Color { get; init; } = Rgba.Gray;

    /// <summary>
    /// Per-vertex scalars (length = vertex count) mapped to color through a colormap; <see langword="null"/> when not used.
    /// </summary>
    public float[]? Scalars { get; init; }

    /// <summary>Mesh is drawn without back‑face culling.</summary>
    public bool DoubleSided { get; init; }

    /// <summary>Lighting model for this mesh.</summary>
    public MeshLighting Lighting { get; init; }

    /// <summary>
    /// Edges to outline (vertex index pairs, length even), drawn in <see cref="EdgeColor"/> over shaded faces.
    /// </summary>
    public int[]? Edges { get; init; }

    /// <summary>Edge color; <see langword="null"/> derives a dark shade of the <see cref="Color"/>.</summary>
    public Rgba? EdgeColor { get; init; }

    /// <summary>Edge width in pixels.</summary>
    public float EdgeWidth { get; init; } = 1.5f;

    /// <summary>Number of triangles.</summary>
    public int TriangleCount => Indices.Length / 3;
}

/// <summary>
/// A sphere, optionally split into colored <see cref="Sectors"/>; <see cref="Dashed"/> draws it dashed.
/// </summary>
public sealed class SphereItem : SceneItem
{
    /// <summary>Sphere center.</summary>
    public Vector3 Center { get; init; }

    /// <summary>Radius (positive); the bounding radius of the scene includes this.</summary>
    public float Radius { get; init; } = 0.5f;

    /// <summary>Fill color.</summary>
    public Rgba Color { get; init; } = Rgba.Gray;

    /// <summary>Colored sectors of the sphere; <see langword="null"/> or empty means a single sphere in <see cref="Color"/>.</summary>
    public IReadOnlyList<SphereSector>? Sectors { get; init; }

    /// <summary>Whether the sphere is drawn dashed.</summary>
    public bool Dashed { get; init; }

    /// <summary>Halo color of a dashed sphere; <see langword="null"/> when not set.</summary>
    public Rgba? Halo { get; init; }
}

/// <summary>
/// A solid ellipsoid given by its <see cref="Center"/> and three semi‑axis vectors (<see cref="Axes"/>), optionally split into colored
/// <see cref="Sectors"/>.
/// </summary>
public sealed class EllipsoidItem : SceneItem
{
    /// <summary>Center.</summary>
    public Vector3 Center { get; init; }

    /// <summary>The three semi‑axis vectors from <see cref="Center"/> (length 3).</summary>
    public required Vector3[] Axes { get; init; }

    /// <summary>Colored sectors, each up to its <see cref="SphereSector.Fraction"/>; <see langword="null"/> or empty means a single color.</summary>
    public IReadOnlyList<SphereSector>? Sectors { get; init; }

    /// <summary>Fill color when the shape is not split into sectors.</summary>
    public Rgba Color { get; init; } = Rgba.Gray;

    /// <summary>Length of the longest semi‑axis; used for the scene's bounding sphere.</summary>
    public float BoundingRadius => MathF.Max(Axes[0].Length(), MathF.Max(Axes[1].Length(), Axes[2].Length()));

    /// <summary>Whether the principal ellipses are drawn; <see langword="true"/> by default.</summary>
    public bool PrincipalEllipses { get; init; } = true;
}

/// <summary>
/// A colored sector of a <see cref="SphereItem"/> or <see cref="EllipsoidItem"/>, reaching up to <see cref="Fraction"/>.
/// </summary>
public readonly record struct SphereSector(float Fraction, Rgba Color);

/// <summary>
/// A tube between two points, colored from <see cref="StartColor"/> to <see cref="EndColor"/> and optionally trimmed at its ends.
/// </summary>
public sealed class RodItem : SceneItem
{
    /// <summary>One endpoint.</summary>
    public Vector3 Start { get; init; }

    /// <summary>The other endpoint.</summary>
    public Vector3 End { get; init; }

    /// <summary>Radius, in scene units.</summary>
    public float Radius { get; init; } = 0.1f;

    /// <summary>Color at <see cref="Start"/>.</summary>
    public Rgba StartColor { get; init; } = Rgba.Gray;

    /// <summary>Color at <see cref="End"/>.</summary>
    public Rgba EndColor { get; init; } = Rgba.Gray;

    /// <summary>
    /// Fraction of the rod's length trimmed off at <see cref="Start"/>.
    /// </summary>
    public float StartTrim { get; init; } = 0;

    /// <summary>Fraction trimmed off at <see cref="End"/>; see <see cref="StartTrim"/>.</summary>
    public float EndTrim { get; init; } = 0;
}

/// <summary>
/// A flat (screen‑facing) segment with constant pixel width (<see cref="Width"/>).
/// </summary>
public sealed class LineItem : SceneItem
{
    /// <summary>One endpoint.</summary>
    public Vector3 Start { get; init; }

    /// <summary>The other endpoint.</summary>
    public Vector3 End { get; init; }

    /// <summary>Line color; black by default.</summary>
    public Rgba Color { get; init; } = Rgba.Black;

    /// <summary>Line width in pixels; 1 by default (a hairline).</summary>
    public float Width { get; init; } = 1f;

    /// <summary>Dash length in pixels; 0 (the default) draws a solid line.</summary>
    public float Dash { get; init; } = 0;
}

/// <summary>
/// A text label, billboarded at a 3D position. <see cref="Offset"/> is in pixels.
/// </summary>
public sealed class LabelItem : SceneItem
{
    /// <summary>Anchor position in space.</summary>
    public Vector3 Position { get; init; }

    /// <summary>Text (one line).</summary>
    public required string Text { get; init; }

    /// <summary>Font size in pixels.</summary>
    public float Size { get; init; } = 12f;

    /// <summary>Text color; <see langword="null"/> means a default color.</summary>
    public Rgba? Color { get; init; }

    /// <summary>
    /// Offset of the drawn text from the anchor's screen position, in pixels.
    /// </summary>
    public Vector2 Offset { get; init; }
}
