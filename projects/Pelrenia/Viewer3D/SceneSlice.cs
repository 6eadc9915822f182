using System.Numerics;

namespace Viewer3D;

/// <summary>
/// Cutting a scene by a plane; the caller applies it when building the scene — a single slice, or a sequence of cuts baked as an animation.
/// </summary>
public static class SceneSlice
{
    /// <summary>
    /// The items that lie within <paramref name="halfThickness"/> either side of the plane through <paramref name="point"/> with unit normal
    /// <paramref name="unitNormal"/>. <paramref name="mode"/> says what to do with the rest: <see cref="SliceMode.Remove"/> takes them out;
    /// <see cref="SliceMode.Fade"/> keeps them with alpha lowered to at most <paramref name="fadedAlpha"/> (labels are taken out).
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="halfThickness"/> is negative.</exception>
    public static Scene Apply(Scene scene, Vector3 point, Vector3 unitNormal, float halfThickness, SliceMode mode, byte fadedAlpha = 60)
    {
        // A zero half-thickness is allowed and keeps only items exactly on the plane.
        ArgumentOutOfRangeException.ThrowIfNegative(halfThickness);
        var list = new List<SceneItem>(scene.Items.Count);
        foreach (var item in scene.Items)
        {
            // The dot product with a unit normal is the signed distance to the plane, so its
            // absolute value is compared against the half-thickness.
            bool Within(Vector3 p) => MathF.Abs(Vector3.Dot(unitNormal, p - point)) <= halfThickness;
            // Meshes, rods and lines must lie fully within the slab; spheres and ellipsoids are
            // tested by their center only. Unknown kinds are always kept.
            bool q = item switch
            {
                MeshItem m => m.Positions.All(Within),
                SphereItem s => Within(s.Center),
                EllipsoidItem el => Within(el.Center),
                RodItem r => Within(r.Start) && Within(r.End),
                LineItem l => Within(l.Start) && Within(l.End),
                LabelItem l => Within(l.Position),
                _ => true
            };
            // Items within the slab are kept as the same objects, so the new scene shares them
            // with the source scene.
            if (q) { list.Add(item); continue; }
            // Faded returns null for kinds it cannot fade, labels among them, so those items are
            // dropped.
            if (mode == SliceMode.Fade) { var f = Faded(item, fadedAlpha); if (f is not null) list.Add(f); }
        }
        return new Scene(list);
    }

    /// <summary>
    /// <paramref name="color"/> with its alpha lowered to at most <paramref name="alpha"/>.
    /// </summary>
    static Rgba Fade(Rgba color, byte alpha) => color with { A = Math.Min(color.A, alpha) };

    /// <summary>
    /// A null color array stays null, so an unused color channel stays unused.
    /// </summary>
    static Rgba[]? Fade(Rgba[]? colors, byte alpha) => colors?.Select(c => Fade(c, alpha)).ToArray();

    /// <summary>
    /// Every property is copied by hand, so a property added to an item class needs a line here
    /// too, or it is lost on fading. The new objects get the same Id as their source.
    /// </summary>
    static SceneItem? Faded(SceneItem item, byte alpha) => item switch
    {
        MeshItem m => new MeshItem
        {
            Id = m.Id, Pickable = m.Pickable, Positions = m.Positions, Indices = m.Indices,
            VertexColors = Fade(m.VertexColors, alpha), FaceColors = Fade(m.FaceColors, alpha), Color = Fade(m.Color, alpha),
            Scalars = m.Scalars, DoubleSided = m.DoubleSided, Lighting = m.Lighting, Edges = m.Edges,
            EdgeColor = m.Edges is null ? m.EdgeColor : Fade(m.EdgeColor ?? m.Color.Shade(0.55f) with { A = 255 }, alpha), EdgeWidth = m.EdgeWidth
        },
        SphereItem s => new SphereItem
        {
            Id = s.Id, Pickable = s.Pickable, Center = s.Center, Radius = s.Radius, Color = Fade(s.Color, alpha),
            Sectors = s.Sectors?.Select(g => g with { Color = Fade(g.Color, alpha) }).ToArray(), Dashed = s.Dashed, Halo = s.Halo is { } h ? Fade(h, alpha) : null
        },
        EllipsoidItem el => new EllipsoidItem
        {
            Id = el.Id, Pickable = el.Pickable, Center = el.Center, Axes = el.Axes, Color = Fade(el.Color, alpha),
            Sectors = el.Sectors?.Select(g => g with { Color = Fade(g.Color, alpha) }).ToArray(), PrincipalEllipses = el.PrincipalEllipses
        },
        RodItem r => new RodItem
        {
            Id = r.Id, Pickable = r.Pickable, Start = r.Start, End = r.End, Radius = r.Radius,
            StartColor = Fade(r.StartColor, alpha), EndColor = Fade(r.EndColor, alpha), StartTrim = r.StartTrim, EndTrim = r.EndTrim
        },
        LineItem l => new LineItem
        {
            Id = l.Id, Pickable = l.Pickable, Start = l.Start, End = l.End, Color = Fade(l.Color, alpha), Width = l.Width, Dash = l.Dash
        },
        _ => null
    };
}
