using Pelrenia.Diffractometer.Inscription;

namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;

/// <summary>One named, draggable point in a diffractometer scene.</summary>
/// <param name="Key">The element (or cone) name.</param>
/// <param name="Center">The handle position, scene millimetres.</param>
/// <param name="RadiusMm">The pick surface for hit-testing.</param>
/// <param name="Tooltip">The handle's tooltip.</param>
public sealed record SceneHandle(string Key, ScenePoint Center, double RadiusMm, string Tooltip = "");

/// <summary>An immutable, renderer-independent diffractometer drawing.</summary>
/// <param name="Primitives">The ordered primitive list.</param>
/// <param name="BoundsMm">The bounds of the drawing, scene millimetres.</param>
/// <param name="AngleFactor">The angle-exaggeration factor; <c>1.0</c> is true scale.</param>
/// <param name="Handles">The draggable handles.</param>
public sealed record DiffractometerScene(IReadOnlyList<ScenePrimitive> Primitives, SceneBounds BoundsMm, double AngleFactor, IReadOnlyList<SceneHandle> Handles)
{
    /// <summary><c>true</c> when the drawing is at true scale (no angle exaggeration applied).</summary>
    public bool IsTrueScale => AngleFactor == 1.0;

    /// <summary>A drawing with nothing in it, at true scale.</summary>
    public static DiffractometerScene Empty { get; } = new([], default, 1.0, []);

    /// <summary>The topmost primitive whose pick envelope contains the scene point, or <c>null</c> on empty space.</summary>
    public ScenePrimitive? HitTest(ScenePoint pointMm, double toleranceMm) => SchematicHitTestMath.Hit(this, pointMm, toleranceMm);

    /// <summary>The topmost handle whose pick circle contains the scene point, or <c>null</c>.</summary>
    public SceneHandle? HitHandle(ScenePoint pointMm, double toleranceMm) => SchematicHitTestMath.HitHandle(this, pointMm, toleranceMm);
}
