using System;
using System.Collections.Generic;
using BaseLibrary.Math;
using Pelrenia.Math;
using Pelrenia.Analysis;
using Pelrenia.Results;
using Pelrenia.Results.Microstructure;
using System.Numerics;
using Viewer3D;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Turns a results cell's crystal frame into crystal-axis marks, plane normals and the reference-plane axes.
/// The plane geometry is delegated to Pelrenia's <see cref="IResultsPlaneGeometryResolver"/>.
/// </summary>
internal static class CrystalAxesResolver
{
    private static readonly IResultsPlaneGeometryResolver PlaneGeometry = new ResultsPlaneGeometryResolver();

    internal static CrystalFrame Resolve(ResultsCell cell)
    {
        MicrostructureCrystalFrame frame = MicrostructureCrystalFrame.Resolve(cell);
        return new CrystalFrame(frame.G, frame.Lattice, frame.HasCell);
    }

    /// <summary>A point given in lattice-vector fractions, expressed in Cartesian coordinates.</summary>
    internal static Point3D ToCartesian(CrystalFrame frame, Point3D lattice)
    {
        return new Point3D(CrystallographyMethods.PointFromLatticeToCartesian(
                               lattice.PointToArray(),
                               frame.G,
                               frame.Lattice));
    }

    /// <summary>The a, b, c directions, tipped with their letters.</summary>
    internal static IReadOnlyList<AxisDirection> AxisDirections(CrystalFrame frame)
    {
        // Without a cell there is no lattice to map, so no marks are drawn rather than marks from
        // a meaningless frame.
        if (!frame.HasCell)
        {
            return Array.Empty<AxisDirection>();
        }

        return new[]
        {
            new AxisDirection(ToVector(ToCartesian(frame, new Point3D(1, 0, 0))), "a"),
            new AxisDirection(ToVector(ToCartesian(frame, new Point3D(0, 1, 0))), "b"),
            new AxisDirection(ToVector(ToCartesian(frame, new Point3D(0, 0, 1))), "c")
        };
    }

    /// <summary>The (hkl) plane's normal, or <c>null</c> when the resolver rejects (hkl).</summary>
    internal static Point3D? PlaneNormal(CrystalFrame frame, double[] hkl)
    {
        // A rejected (hkl), such as one the resolver cannot turn into a plane, reports as no
        // normal instead of ending the caller's work.
        try
        {
            return PlaneGeometry.Resolve(hkl, frame.G, frame.Lattice).Normal;
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    /// <summary>The smallest integers behind the plane normal.</summary>
    internal static int[] NormalDirection(CrystalFrame frame, double[] hkl)
    {
        // The 12 is passed to the resolver as its bound when reducing the normal to small
        // integers.
        return PlaneGeometry.NormalDirection(hkl, frame.G, 12);
    }

    /// <summary>
    /// The plane basis as a vector pair: the resolver returns <c>Point3D</c>, the reference-plane code
    /// works with <c>System.Numerics</c>.
    /// </summary>
    internal static (System.Numerics.Vector3 X, System.Numerics.Vector3 Y)? PlaneBasis(
        CrystalFrame frame,
        Point3D axisXLattice,
        Point3D axisYLattice)
    {
        if (PlaneGeometry.BasisFromLattice(frame.G, frame.Lattice, axisXLattice, axisYLattice) is not { } basis)
        {
            return null;
        }

        // The resolver's basis comes back as a tuple of points; both are narrowed to float here,
        // which is the precision the camera works in.
        return (ToVector(basis.Item1), ToVector(basis.Item2));
    }

    /// <summary>
    /// Points the camera along the plane normal, with the plane's Y axis as the screen's up direction.
    ///
    /// <para>A null, non-finite or zero-length normal falls back to the face the plane's own axes give.</para>
    /// </summary>
    internal static void LookAlongPlane(
        Camera camera,
        System.Numerics.Vector3 x,
        System.Numerics.Vector3 y,
        System.Numerics.Vector3? normal)
    {
        // The face the plane's own axes give, x cross y; it becomes the view only when no usable
        // normal is supplied.
        System.Numerics.Vector3 view = System.Numerics.Vector3.Cross(x, y);

        // The 1e-20 floor on the squared length rejects vectors too short to normalize into a
        // meaningful direction.
        if (normal is { } n && IsFinite(n) && n.LengthSquared() > 1e-20f)
        {
            n = System.Numerics.Vector3.Normalize(n);

            // When the axes' own face points against the normal, flip up so the view stays consistent.
            if (System.Numerics.Vector3.Dot(view, n) < 0f)
            {
                y = -y;
            }

            view = n;
        }

        // The camera looks along the negated view, so it sits on the normal's side of the plane
        // looking back at it.
        camera.LookAlong(-view, y);
    }

    private static bool IsFinite(System.Numerics.Vector3 v)
    {
        return float.IsFinite(v.X) && float.IsFinite(v.Y) && float.IsFinite(v.Z);
    }

    /// <summary>Converts a <c>Point3D</c> to a <c>System.Numerics.Vector3</c>.</summary>
    internal static System.Numerics.Vector3 ToVector(Point3D p)
    {
        // Narrowing to float can lose precision on large coordinates; the viewer works in single
        // precision.
        return new System.Numerics.Vector3((float)p.X, (float)p.Y, (float)p.Z);
    }
}
