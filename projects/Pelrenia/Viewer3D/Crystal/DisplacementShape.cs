using System.Numerics;

namespace Viewer3D.Crystal;

/// <summary>
/// The glyph drawn at one atom for its anisotropic thermal displacement.
/// A Cartesian tensor is an ellipsoid, a tensor that is not positive definite a cube, an isotropic
/// one a sphere; the factor converts the displacement into a drawn radius, and the marker size is the
/// fixed radius used where no ellipsoid can be drawn.
/// </summary>
/// <param name="Kind">Which glyph this atom shows.</param>
/// <param name="Radius">
/// The drawn size: the radius for a sphere, the largest semi-axis for an ellipsoid, the marker size
/// for a cube or a missing tensor.
/// </param>
/// <param name="Axes">
/// Only for an ellipsoid: the three semi-axes, each a principal direction scaled to its length.
/// </param>
/// <param name="Color">The atom's color, kept so the glyph can be colored by it.</param>
/// <param name="Element">The element symbol, as given; may be <c>null</c>.</param>
internal sealed record DisplacementShape(
    DisplacementShapeKind Kind,
    float Radius,
    Vector3[]? Axes,
    Rgba Color,
    string? Element)
{
    /// <summary>
    /// The glyph of one atom from its Cartesian tensor, in Å². A tensor that cannot be read - wrong
    /// length, or containing a number that is not finite - is drawn as missing, at the marker size, so
    /// one bad value never hides the structure around it.
    /// </summary>
    public static DisplacementShape From(
        double[] cartesian6, double factor, double markerSize, Rgba color, string? element)
    {
        // A null array fails the length pattern too, so null, short, long and NaN or infinite
        // tensors all end here before the solver runs.
        if (cartesian6 is not { Length: 6 } t || t.Any(v => !double.IsFinite(v)))
            return new DisplacementShape(DisplacementShapeKind.Missing, (float)markerSize, null, color, element);

        // Layout u11, u22, u33, u12, u13, u23, in Å².
        (double[] values, double[,] vectors) = SymmetricEigen3.Solve(new[,]
        {
            { t[0], t[3], t[4] },
            { t[3], t[1], t[5] },
            { t[4], t[5], t[2] }
        });
        // Values come back ascending, so checking the smallest is enough: any zero or negative
        // principal value means no real ellipsoid exists.
        if (values[0] <= 0)
            return new DisplacementShape(DisplacementShapeKind.Cube, (float)markerSize, null, color, element);

        double largest = values[2];
        // Relative test: when the largest and smallest values agree to nine digits the axes are
        // too ill-defined to draw, so a sphere of the middle value stands in.
        if (largest - values[0] <= 1e-9 * largest)
            return new DisplacementShape(DisplacementShapeKind.Sphere,
                (float)(factor * Math.Sqrt(values[1])), null, color, element);

        // Each column is a unit eigenvector, so factor·√values[i]·vectors[:,i] is the semi-axis along it.
        var axes = new Vector3[3];
        for (int i = 0; i < 3; i++)
        {
            // A factor of 1 and a value of 0.04 Å² give a semi-axis of 0.2 Å.
            double scale = factor * Math.Sqrt(values[i]);
            axes[i] = new Vector3(
                (float)(vectors[0, i] * scale),
                (float)(vectors[1, i] * scale),
                (float)(vectors[2, i] * scale));
        }

        // Radius is the longest semi-axis, so a bounding test against it covers the whole
        // ellipsoid.
        return new DisplacementShape(DisplacementShapeKind.Ellipsoid,
            (float)(factor * Math.Sqrt(largest)), axes, color, element);
    }

    /// <summary>
    /// How far the ellipsoid reaches along a unit direction, or the plain radius for any other
    /// glyph, whose drawn size is the same in every direction.
    /// </summary>
    public float Reach(Vector3 direction) => Kind == DisplacementShapeKind.Ellipsoid
        ? EllipseProjection.SurfaceDistance(Axes!, direction)
        : Radius;
}
