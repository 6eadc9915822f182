using BaseLibrary.Math;
using Viewer3D;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Pure <see cref="Surface3DInput"/> → <see cref="MeshItem"/> build: wires the shared library builders
/// (<see cref="SurfaceBuilder.Spherical"/> for the radius-carrying surface;
/// <see cref="SurfaceBuilder.Recolor"/> for the height colouring) and the pure heights /
/// colour-map / hex-parse steps, so a build is testable with no renderer.
/// </summary>
internal static class Results3DSurfaceBuilder
{
    /// <summary>
    /// The colour for an unparseable level colour — and the default colour when a mesh carries no
    /// level map at all.
    /// </summary>
    internal static readonly Rgba NoLevelColor = Rgba.Gray;

    /// <summary>The full input → scene build: radius-carrying grid, then height colouring.</summary>
    internal static MeshItem Build(Surface3DInput input, int id = 0)
    {
        System.ArgumentNullException.ThrowIfNull(input);
        MeshItem mesh = SurfaceBuilder.Spherical(
            Radii(input.Grid), input.N, null, null, id, MeshLighting.Headlight);
        // Heights are taken from the built mesh positions, so colouring follows the shape the
        // radii produced.
        return Recolor(mesh, input.Normal, input.Levels, input.LevelColorsHex);
    }

    /// <summary>
    /// Recolours a surface: each vertex's height is the projection of its own position onto
    /// <paramref name="normal"/>, coloured by the levels. A null normal uses each vertex's 3D length
    /// instead (see <see cref="Heights"/>).
    /// </summary>
    internal static MeshItem Recolor(
        MeshItem mesh, System.Nullable<Point3D> normal,
        System.Collections.Generic.IReadOnlyList<double> levels,
        System.Collections.Generic.IReadOnlyList<string> colorsHex)
    {
        System.ArgumentNullException.ThrowIfNull(mesh);
        return SurfaceBuilder.Recolor(mesh, Heights(mesh, normal), Map(levels, colorsHex));
    }

    /// <summary>
    /// The scalar-grid → per-sample radius conversion.
    /// Non-finite or non-positive values become 0.
    /// </summary>
    internal static double[][] Radii(PointSpherical[][] grid)
    {
        System.ArgumentNullException.ThrowIfNull(grid);
        var radii = new double[grid.Length][];
        for (var ring = 0; ring < grid.Length; ring++)
        {
            PointSpherical[] row = grid[ring];
            // A fresh array per ring, so ragged rings keep their own lengths and the input grid is
            // never written.
            var copy = new double[row.Length];
            for (var sample = 0; sample < row.Length; sample++)
            {
                var radius = row[sample].Radius;
                // NaN, infinities, zero and negative radii all collapse the sample onto the centre
                // instead of folding it through it.
                copy[sample] = System.Double.IsFinite(radius) && radius > 0 ? radius : 0;
            }

            radii[ring] = copy;
        }

        return radii;
    }

    /// <summary>
    /// The vertices' heights: the projection onto <paramref name="normal"/> when given; otherwise
    /// the vertex's own 3D length.
    /// </summary>
    internal static float[] Heights(MeshItem mesh, System.Nullable<Point3D> normal)
    {
        var heights = new float[mesh.Positions.Length];
        for (var index = 0; index < heights.Length; index++)
        {
            var position = mesh.Positions[index];
            // A dot product with the raw normal, so a non-unit normal scales every height by its
            // length; levels must be on the same scale.
            heights[index] = normal is { } direction
                ? (float)(position.X * direction.X + position.Y * direction.Y + position.Z * direction.Z)
                : position.Length();
        }

        return heights;
    }

    /// <summary>
    /// Parallel levels + '#rrggbb' colours → a banded <see cref="LevelColorMap"/> (colours
    /// span the pairs; unparseable hex falls back to <see cref="NoLevelColor"/>). An empty level
    /// pair yields a constant <see cref="NoLevelColor"/> map instead.
    /// </summary>
    internal static IColorMap Map(
        System.Collections.Generic.IReadOnlyList<double> levels,
        System.Collections.Generic.IReadOnlyList<string> colorsHex)
    {
        // Only full level/colour pairs count, so the longer list is cut short; a null list counts
        // as zero and gives the grey map.
        var pairs = System.Math.Min(levels?.Count ?? 0, colorsHex?.Count ?? 0);
        if (pairs == 0)
            return new FuncColorMap(_ => NoLevelColor);

        var colors = new Rgba[pairs];
        var values = new double[pairs];
        for (var index = 0; index < pairs; index++)
        {
            values[index] = levels[index];
            colors[index] = ParseHex(colorsHex[index]);
        }

        return new LevelColorMap(values, colors);
    }

    /// <summary>
    /// '#rrggbb' → <see cref="Rgba"/> (case-insensitive, invariant culture);
    /// <see cref="NoLevelColor"/> for anything else.
    /// </summary>
    internal static Rgba ParseHex(string hex)
    {
        // Exactly '#' plus six hex digits; "#abc", a missing '#', or non-hex text all fall to
        // NoLevelColor. HexNumber allows no sign or prefix, so "#-12345" fails too.
        if (hex is { Length: 7 } && hex[0] == '#' &&
            System.UInt32.TryParse(hex[1..], System.Globalization.NumberStyles.HexNumber,
                System.Globalization.CultureInfo.InvariantCulture, out var packed))
        {
            // Packed 0xRRGGBB: shift 16 gives red, 8 gives green, and the byte cast keeps the low
            // eight bits. For "#1A2B3C", packed is 0x1A2B3C, giving red 0x1A, green 0x2B, blue
            // 0x3C, alpha always opaque.
            return new Rgba((byte)(packed >> 16), (byte)(packed >> 8), (byte)packed, 255);
        }

        return NoLevelColor;
    }
}
