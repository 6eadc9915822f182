using Viewer3D;

namespace Viewer3D.Crystal;

/// <summary>
/// A bond rule's overlay properties. Every member is optional so a rule names
/// only what it changes — applying <c>bond.C.C { visible off }</c> leaves
/// colour, radius and opacity at their lower values. An absent member falls
/// through to the lower style.
/// </summary>
public sealed record BondStyle
{
    /// <summary>Whether to draw bonds along this key. Absent ⇒ inherit.</summary>
    public bool? Visible { get; init; }

    /// <summary>Bond cylinder colour. Absent ⇒ inherit.</summary>
    public Rgba? Color { get; init; }

    /// <summary>Bond cylinder opacity in [0, 1]. Absent ⇒ inherit.</summary>
    public double? Opacity { get; init; }

    /// <summary>Bond cylinder radius. Absent ⇒ inherit.</summary>
    public double? Radius { get; init; }

    /// <summary>An instance with no property set — the identity of <see cref="Over"/>.</summary>
    public static BondStyle Empty { get; } = new();

    /// <summary>
    /// Overlays this style on <paramref name="lower"/>: each property present
    /// here wins; each property present only in <paramref name="lower"/> is
    /// kept. No alpha blending.
    /// </summary>
    public BondStyle Over(BondStyle lower) =>
        new()
        {
            Visible = Visible ?? lower.Visible,
            Color = Color ?? lower.Color,
            Opacity = Opacity ?? lower.Opacity,
            Radius = Radius ?? lower.Radius,
        };
}

/// <summary>
/// A polyhedron rule's overlay properties. The face and edge component on/off
/// toggles live alongside the component's own properties here. An absent
/// member falls through as in <see cref="BondStyle"/>.
/// </summary>
public sealed record PolyhedronStyle
{
    /// <summary>Whether to draw the polyhedron. Absent ⇒ inherit.</summary>
    public bool? Visible { get; init; }

    /// <summary>Face fill colour. Absent ⇒ inherit.</summary>
    public Rgba? FaceColor { get; init; }

    /// <summary>Face fill opacity in [0, 1]. Absent ⇒ inherit.</summary>
    public double? FaceOpacity { get; init; }

    /// <summary>Whether the face component draws. Absent ⇒ inherit.</summary>
    public bool? ShowFaces { get; init; }

    /// <summary>Edge line colour. Absent ⇒ inherit.</summary>
    public Rgba? EdgeColor { get; init; }

    /// <summary>Edge line width in pixels. Absent ⇒ inherit.</summary>
    public float? EdgeWidth { get; init; }

    /// <summary>Whether the edge component draws. Absent ⇒ inherit.</summary>
    public bool? ShowEdges { get; init; }

    /// <summary>An instance with no property set — the identity of <see cref="Over"/>.</summary>
    public static PolyhedronStyle Empty { get; } = new();

    /// <summary>
    /// Overlays this style on <paramref name="lower"/>: each property present
    /// here wins; each property present only in <paramref name="lower"/> is
    /// kept. No alpha blending.
    /// </summary>
    public PolyhedronStyle Over(PolyhedronStyle lower) =>
        new()
        {
            Visible = Visible ?? lower.Visible,
            FaceColor = FaceColor ?? lower.FaceColor,
            FaceOpacity = FaceOpacity ?? lower.FaceOpacity,
            ShowFaces = ShowFaces ?? lower.ShowFaces,
            EdgeColor = EdgeColor ?? lower.EdgeColor,
            EdgeWidth = EdgeWidth ?? lower.EdgeWidth,
            ShowEdges = ShowEdges ?? lower.ShowEdges,
        };
}
