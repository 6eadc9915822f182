using BaseLibrary.Math;
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator.Acquisition;

/// <summary>
/// Pure geometry of the acquisition animation, in the diffractometer's world frame.
///
/// The incident beam travels along +Z and the 2θ arm turns about +X, so every scattered
/// direction of the arm lies in the Y–Z plane: the zero-2θ scattered direction is (0, 0, 1)
/// and at 2θ it is (0, sin 2θ, cos 2θ).
/// </summary>
internal static class AcquisitionSceneMath
{
    /// <summary>Tessellation of the cone circle where it meets the detector plane.</summary>
    public const int IntersectionSamples = 360;

    /// <summary>
    /// The in-plane scattered direction for a given 2θ (degrees), unit length:
    /// (0, sin 2θ, cos 2θ), which is (0, 0, 1) at zero 2θ.
    /// </summary>
    public static Point3D InPlaneDirection(double twoThetaDeg)
    {
        double tt = MathMethods.Radians(twoThetaDeg);
        return new Point3D(0, System.Math.Sin(tt), System.Math.Cos(tt));
    }

    /// <summary>
    /// The unit direction in the scattering plane perpendicular to the in-plane scattered
    /// direction: (0, cos 2θ, −sin 2θ).
    /// </summary>
    public static Point3D InPlaneTangent(double twoThetaDeg)
    {
        double tt = MathMethods.Radians(twoThetaDeg);
        return new Point3D(0, System.Math.Cos(tt), -System.Math.Sin(tt));
    }

    /// <summary>
    /// A vector given in the equatorial reference — <paramref name="x"/> along (0, 0, 1) and
    /// <paramref name="y"/> along (0, 1, 0) — posed at omega by a rotation about X:
    ///     (x, y) → (0, x·sin ω + y·cos ω, x·cos ω − y·sin ω).
    /// A rotation, so it preserves norms and right angles; ω = 0 is the identity.
    /// </summary>
    public static Point3D FromEquatorial(double x, double y, double omegaDeg)
    {
        double wr = MathMethods.Radians(omegaDeg);
        double sw = System.Math.Sin(wr), cw = System.Math.Cos(wr);
        return new Point3D(0, x * sw + y * cw, x * cw - y * sw);
    }

    /// <summary>
    /// The sample's face normal for a given omega: the equatorial (0, 1, 0) reference posed at omega.
    /// </summary>
    public static Point3D SampleNormal(double omegaDeg)
    {
        return FromEquatorial(0, 1, omegaDeg);
    }

    /// <summary>The sample's in-plane axis (the equatorial (0, 0, 1) reference posed at omega).</summary>
    public static Point3D SampleSurface(double omegaDeg)
    {
        return FromEquatorial(1, 0, omegaDeg);
    }

    /// <summary>
    /// Unit scattering vector of a reflection: the in-plane scattered direction minus the
    /// incident direction (0, 0, 1), normalised; zero when 2θ is zero.
    /// </summary>
    public static Point3D ScatteringDirection(double twoThetaDeg)
    {
        Point3D d = InPlaneDirection(twoThetaDeg) - new Point3D(0.0, 0.0, 1.0);
        double len = d.Length();
        return len > 0.0 ? (1.0 / len) * d : default;
    }

    /// <summary>
    /// The flat-area detector's active plane in world coordinates at the arm's 2θ. The panel
    /// faces along the in-plane scattered direction at the detector distance; its centre is
    /// shifted from where that direction crosses it by the offset between the active-area centre
    /// and the calibrated PONI, carried along the tangent or X axis depending on the arm plane.
    /// </summary>
    public static DetectorPlane FlatAreaPlane(FlatAreaDetector detector, double armTwoThetaDeg)
    {
        ArgumentNullException.ThrowIfNull(detector);
        // Unit length, so the panel centre lies at DistanceMm from the origin along the arm and
        // the plane's distance equals that projection.
        Point3D u = InPlaneDirection(armTwoThetaDeg);
        Point3D tangent = InPlaneTangent(armTwoThetaDeg);
        Point3D axisX = new Point3D(1, 0, 0);
        bool horizontal = detector.ArmPlane == DiffractionPlane.Horizontal;
        // Half-extents pick width or height by arm plane: in the horizontal plane the tangent axis
        // runs along the panel height, otherwise along its width.
        double halfT = horizontal ? detector.ActiveHeightMm : detector.ActiveWidthMm;
        double halfX = horizontal ? detector.ActiveWidthMm : detector.ActiveHeightMm;
        // Offset of the active-area centre from the PONI; e.g. a 100 mm high panel with PONI1 at
        // 40 mm gives +10 mm along the tangent.
        double centreOffsetT = detector.ActiveHeightMm / 2 - detector.EffectivePoni1Mm;
        double centreOffsetX = detector.ActiveWidthMm / 2 - detector.EffectivePoni2Mm;
        double offsetT = horizontal ? centreOffsetT : centreOffsetX;
        double offsetX = horizontal ? centreOffsetX : centreOffsetT;
        // The width or height is halved here; halfT and halfX still hold full sizes above.
        return new DetectorPlane(detector.DistanceMm * u + offsetT * tangent + offsetX * axisX, u, tangent, axisX, halfT / 2, halfX / 2);
    }

    /// <summary>
    /// A scattering cone's rays where they meet the detector plane, sampled around the beam axis
    /// (0, 0, 1) and clipped to the panel. A ray x meets normal·p = distance at
    /// p = (distance / normal·x)·x; rays running parallel to or away from the plane are dropped.
    /// Returned as one polyline per contiguous visible run — the closed circle when the whole cone
    /// lies on the panel, several arcs otherwise.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<IReadOnlyList<Point3D>> ConeOnPlane(double twoThetaDeg, DetectorPlane plane, int samples = IntersectionSamples)
    {
        ArgumentNullException.ThrowIfNull(plane);
        double tt = MathMethods.Radians(twoThetaDeg);
        double s = System.Math.Sin(tt), c = System.Math.Cos(tt);
        double d = plane.Distance;
        // At least 8 samples, so a tiny or zero count still yields a polygon rather than a
        // degenerate run.
        int n = System.Math.Max(samples, 8);
        Point3D?[] hits = new Point3D?[n];
        for (int k = 0; k < n; k++)
        {
            double t = 2 * System.Math.PI * k / n;
            // Cone of half-angle 2θ about the beam axis: every ray is unit length with z = cos 2θ,
            // so at 2θ = 0 all rays coincide with (0, 0, 1).
            Point3D ray = new Point3D(s * System.Math.Cos(t), s * System.Math.Sin(t), c);
            double proj = GeometryMethods.Dot(ray, plane.Normal);
            // Rays with no positive component along the normal never reach the plane in front of
            // the origin, and the 1e-12 margin avoids dividing by a near-zero projection.
            Point3D? hit = proj > 1e-12 ? d / proj * ray : null;
            hits[k] = hit.HasValue && plane.Contains(hit.Value) ? hit.Value : null;
        }
        // Scan from a clipped sample so that no run straddles the wrap-around.
        System.Collections.Generic.List<IReadOnlyList<Point3D>> runs = new System.Collections.Generic.List<IReadOnlyList<Point3D>>();
        int start = System.Array.FindIndex(hits, h => !h.HasValue);
        // Every sample lies on the panel, so the circle is closed by repeating the first point.
        if (start < 0)
        {
            runs.Add([.. hits.Select(h => h.Value), hits[0].Value]);
            return runs;
        }
        List<Point3D> run = null;
        // Starting one past a clipped sample and ending on it, the final step always reaches a
        // null, so no open run is left unflushed.
        for (int step = 1; step <= n; step++)
        {
            Point3D? h = hits[(start + step) % n];
            if (h.HasValue)
            {
                (run ??= new List<Point3D>()).Add(h.Value);
            }
            else if (run != null)
            {
                runs.Add(run);
                run = null;
            }
        }
        return runs;
    }

    internal sealed record DetectorPlane(Point3D Center, Point3D Normal, Point3D AxisT, Point3D AxisX, double HalfT, double HalfX)
    {
        /// <summary>The plane's offset d along its (unit) normal: normal·p = d everywhere on it.</summary>
        public double Distance => GeometryMethods.Dot(Center, Normal);

        /// <summary>Frame coordinates (t, x) along the plane's two in-plane axes.</summary>
        public (double T, double X) Local(Point3D point)
        {
            Point3D offset = point - Center;
            return (GeometryMethods.Dot(offset, AxisT), GeometryMethods.Dot(offset, AxisX));
        }

        public bool Contains(Point3D point)
        {
            (double t, double x) = Local(point);
            // Relative slack keeps points lying exactly on an edge, which rounding could push just
            // outside, counted as on the panel.
            const double slack = 1.0 + 1e-12;
            return System.Math.Abs(t) <= HalfT * slack && System.Math.Abs(x) <= HalfX * slack;
        }

        /// <summary>The panel's four corners, in winding order.</summary>
        public Point3D[] Corners()
        {
            // Corners go round +T+X, −T+X, −T−X, +T−X, so consecutive entries share an edge.
            return [Center + HalfT * AxisT + HalfX * AxisX, Center - HalfT * AxisT + HalfX * AxisX, Center - HalfT * AxisT - HalfX * AxisX, Center + HalfT * AxisT - HalfX * AxisX];
        }
    }
}
