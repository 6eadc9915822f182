using System.Globalization;
using System.Numerics;
using BaseLibrary.Math;
using Brivirel.ViewModels.Tools.Diffractometer.Scene;
using Pelrenia.Diffractometer;
using Pelrenia.SearchMatch;
using Viewer3D;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator.Acquisition;

/// <summary>
/// Two scene layers of the acquisition graphic.
/// <para>Static — beam arrow and the full-circle diffraction cones — is built once and shared by every
/// frame, so the scene swap on each point is cheap.</para>
/// <para>Per point — sample plate, detector, its cut of the cone, the current reflection and the
/// scattering vector — is rebuilt, like the rest of the suite's positional scenes.</para>
/// <para>All lengths derive from one diffractometer distance.</para>
/// </summary>
internal static class AcquisitionConesSceneBuilder
{
    /// <summary>Generatrices of one diffraction cone.</summary>
    public const int Generatrices = 12;

    /// <summary>Half the sample plate size, as a fraction of the distance.</summary>
    public const double SampleHalfFraction = 0.12;

    /// <summary>Beam arrow length, as a fraction of the distance.</summary>
    public const double BeamFraction = 0.6;

    /// <summary>Half-size of the piece of a point detector, as a fraction of the distance.</summary>
    public const double PointHalfFraction = 0.04;

    /// <summary>Half-width of the linear-detector strip across the cone, as a fraction of the distance.</summary>
    public const double LinearHalfWidthFraction = 0.03;

    /// <summary>Scattering-vector arrow length, as a fraction of the distance.</summary>
    public const double ScatteringVectorFraction = 0.5;

    /// <summary>Ids of the scene layers.</summary>
    public const int BeamId = 1;
    public const int SampleId = 2;
    public const int DetectorId = 3;
    public const int ScatteringVectorId = 4;
    public const int LabelId = 5;
    public const int ConeIdBase = 100;
    public const int CurrentConeIdBase = 1000;
    public const int IntersectionIdBase = 2000;

    private static readonly Rgba BeamColor = new(110, 110, 110, 255);
    private static readonly Rgba SampleColor = new(176, 190, 197, 200);
    private static readonly Rgba DetectorColor = new(96, 125, 139, 110);
    private static readonly Rgba ScatteringColor = new(216, 67, 21, 255);
    private static readonly Rgba IntersectionColor = new(229, 57, 53, 255);

    /// <summary>
    /// The working distance under any detector type: the flat panel's own distance, otherwise the
    /// horizontal distance to the detector position at the frame's point.
    /// </summary>
    public static double DetectorDistance(AcquisitionFrame frame)
    {
        ArgumentNullException.ThrowIfNull(frame);

        // A flat panel defines its own distance; other detectors use the horizontal distance in X
        // and Y to their position, with Z left out.
        if (frame.Setup.Detector is FlatAreaDetector flat)
            return flat.DistanceMm;

        var position = DiffractometerSceneBuilder.DetectorPositionOf(frame.Setup, frame.Point);
        return Math.Sqrt(position.X * position.X + position.Y * position.Y);
    }

    /// <summary>The per-point-invariant layers: beam arrow and every cone.</summary>
    public static IReadOnlyList<SceneItem> BuildStatic(
        IReadOnlyList<SimulatedReflection> cones,
        double distance,
        Rgba color)
    {
        ArgumentNullException.ThrowIfNull(cones);

        // Capacity estimate: per cone, the base circle's segments plus the generatrices, plus one
        // beam arrow.
        var items = new List<SceneItem>(cones.Count * (Generatrices * 4 + Generatrices) + 1);

        var L = (float)distance;
        var beam = BeamFraction * distance;
        // The beam arrives along +Z and ends at the sample at the origin; arrow sizes scale with
        // the distance, so the scene looks the same at any distance.
        items.Add(Arrow(new Vector3(0, 0, -(float)beam), Vector3.Zero, 0.006f * L, 0.02f * L, 0.05f * L, BeamColor, BeamId));

        for (var i = 0; i < cones.Count; i++)
            items.AddRange(Cone(cones[i].TwoTheta, distance, color, 4f, 1f, ConeIdBase + i));

        return items;
    }

    /// <summary>Per-point scene; the cached <paramref name="staticItems"/> are added unchanged.</summary>
    public static Scene BuildFrame(
        IReadOnlyList<SceneItem> staticItems,
        IReadOnlyList<SimulatedReflection> cones,
        AcquisitionFrame frame,
        double distance,
        Rgba color,
        Rgba highlight)
    {
        ArgumentNullException.ThrowIfNull(staticItems);
        ArgumentNullException.ThrowIfNull(cones);
        ArgumentNullException.ThrowIfNull(frame);

        // Static items are copied first, so they stay drawn under the per-point items; 256 is only
        // a capacity hint.
        var items = new List<SceneItem>(staticItems.Count + 256);
        items.AddRange(staticItems);

        var L = (float)distance;

        // Sample plate after the point, its direction in the lab.
        var normal = AcquisitionSceneMath.SampleSurface(frame.OmegaDeg);
        // The plate spans the sample-surface normal and the lab X axis, each ±half; with distance
        // 200 that is a 48 × 48 square.
        var tangent = new Point3D(1, 0, 0);
        var half = SampleHalfFraction * distance;
        items.Add(Polygon(
            [
                half * normal + half * tangent,
                -half * normal + half * tangent,
                -half * normal - half * tangent,
                half * normal - half * tangent
            ],
            SampleColor,
            SampleId));

        // Detector plane with this point's cut of the cone.
        var plane = DetectorOf(frame, distance);
        items.Add(Polygon(plane.Corners(), DetectorColor, DetectorId));
        // Numbers every arc across all cuts, so each piece gets its own id from
        // IntersectionIdBase.
        var piece = 0;
        foreach (var cut in Intersections(cones, plane))
        {
            // each cut may come in several pieces
            foreach (var arc in cut.Arcs)
            {
                // Each arc is drawn as a polyline of consecutive point pairs; an arc with fewer
                // than two points draws nothing but still takes an id.
                for (var i = 1; i < arc.Count; i++)
                    items.Add(new LineItem { Id = IntersectionIdBase + piece, Start = ToVector(arc[i - 1]), End = ToVector(arc[i]), Color = IntersectionColor, Width = 2.5f, Pickable = false });
                piece++;
            }
        }

        for (var i = 0; i < frame.Crossings.Count; i++)
            items.AddRange(Cone(frame.Crossings[i].TwoTheta, distance, highlight, 0f, 2f, CurrentConeIdBase + i));

        // Label of the current reflection along its in-plane direction; without crossings there is none.
        var current = Current(frame);
        if (current is not null)
            items.Add(new LabelItem { Id = LabelId, Position = ToVector(distance * AcquisitionSceneMath.InPlaneDirection(current.TwoTheta)), Text = LabelOf(current), Size = 14f, Offset = new Vector2(6, -6), Pickable = false });

        // Scattering vector from the sample, its length proportional to sin θ.
        var hit = 0.5 * distance * Math.Sin(MathMethods.Radians(frame.TwoThetaDeg / 2)) * AcquisitionSceneMath.ScatteringDirection(frame.TwoThetaDeg);
        items.Add(Arrow(Vector3.Zero, ToVector(hit), 0.006f * L, 0.02f * L, 0.05f * L, ScatteringColor, ScatteringVectorId));

        return new Scene(items);
    }

    /// <summary>The detector plane of a frame: the flat panel's own plane at its arm 2θ, otherwise a plate
    /// at the distance along the frame's 2θ direction, as wide as the linear coverage.</summary>
    internal static AcquisitionSceneMath.DetectorPlane DetectorOf(AcquisitionFrame frame, double distance)
    {
        ArgumentNullException.ThrowIfNull(frame);

        if (frame.Setup.Detector is FlatAreaDetector panel)
            return AcquisitionSceneMath.FlatAreaPlane(panel, panel.ArmTwoThetaDeg);

        var display = AcquisitionSceneMath.InPlaneDirection(frame.TwoThetaDeg);
        var tangent = AcquisitionSceneMath.InPlaneTangent(frame.TwoThetaDeg);
        var up = new Point3D(1, 0, 0);

        var coverage = AcquisitionFrameBuilder.LinearCoverageDeg(frame.Setup, frame.Point);
        // A linear detector is as wide across as its angular coverage seen at the distance, e.g.
        // 10° at 200 gives 200 · tan 5° ≈ 17.5; without coverage it is a small square.
        var halfAcross = coverage is { } degrees
            ? distance * Math.Tan(MathMethods.Radians(degrees / 2))
            : PointHalfFraction * distance;

        return new AcquisitionSceneMath.DetectorPlane(
            distance * display,
            display,
            tangent,
            up,
            halfAcross,
            coverage is null ? PointHalfFraction * distance : LinearHalfWidthFraction * distance);
    }

    /// <summary>Every cone meeting the detector plane, with the pieces of its cut; cones that miss it
    /// are left out.</summary>
    internal static IReadOnlyList<(SimulatedReflection Reflection, IReadOnlyList<IReadOnlyList<Point3D>> Arcs)> Intersections(
        IReadOnlyList<SimulatedReflection> cones,
        AcquisitionSceneMath.DetectorPlane plane)
    {
        var result = new List<(SimulatedReflection, IReadOnlyList<IReadOnlyList<Point3D>>)>();
        foreach (var cone in cones)
        {
            // The cone is sampled at 360 points; an empty result means it misses the plane.
            var circle = AcquisitionSceneMath.ConeOnPlane(cone.TwoTheta, plane, 360);
            if (circle.Count > 0)
                result.Add((cone, circle));
        }
        return result;
    }

    /// <summary>The reflection shown as current: the strongest of this point's crossings.</summary>
    internal static SimulatedReflection? Current(AcquisitionFrame frame)
        => frame.Crossings.Count == 0 ? null : frame.Crossings.MaxBy(r => r.Intensity);

    internal static string LabelOf(SimulatedReflection reflection)
        => string.Create(CultureInfo.InvariantCulture, $"({reflection.H} {reflection.K} {reflection.L}) 2θ = {reflection.TwoTheta:0.00}°");

    private static IEnumerable<LineItem> Cone(double twoThetaDeg, double distance, Rgba color, float dash, float width, int id)
    {
        // The 2θ value is used as the opening angle from the beam axis, so the base circle sits at
        // distance · cos 2θ along Z with radius distance · sin 2θ; every generatrix therefore has
        // the length of the distance.
        var theta = MathMethods.Radians(twoThetaDeg);
        var radius = (float)(distance * Math.Sin(theta));
        var axial = (float)(distance * Math.Cos(theta));

        // base circle of the cone
        foreach (var line in LineShapes.Circle(new Vector3(0, 0, axial), Vector3.UnitZ, radius, color, Generatrices * 4, width, dash, id))
            yield return line;

        // generatrices from the sample to the base circle
        for (var i = 0; i < Generatrices; i++)
        {
            var phi = 2 * Math.PI * i / Generatrices;
            yield return new LineItem { Id = id, Start = Vector3.Zero, End = new Vector3(radius * (float)Math.Cos(phi), radius * (float)Math.Sin(phi), axial), Color = color, Width = width, Dash = dash, Pickable = false };
        }
    }

    private static Vector3 ToVector(Point3D p) => new((float)p.X, (float)p.Y, (float)p.Z);

    private static MeshItem Polygon(IReadOnlyList<Point3D> corners, Rgba color, int id)
    {
        var list = new List<Vector3>();
        list.AddRange(corners.Select(ToVector));
        var source = MeshShapes.Polygon(list, color, id);
        // Copied so the item can be made non-pickable; properties not listed here keep their
        // defaults.
        return new MeshItem
        {
            Id = source.Id,
            Positions = source.Positions,
            Indices = source.Indices,
            Color = source.Color,
            DoubleSided = source.DoubleSided,
            Edges = source.Edges,
            EdgeColor = source.EdgeColor,
            Pickable = false,
        };
    }

    private static MeshItem Arrow(Vector3 start, Vector3 end, float shaft, float head, float headLength, Rgba color, int id)
    {
        var source = MeshShapes.Arrow(start, end, shaft, head, headLength, color, 16, id);
        return new MeshItem
        {
            Id = source.Id,
            Positions = source.Positions,
            Indices = source.Indices,
            Color = source.Color,
            Lighting = source.Lighting,
            Pickable = false,
        };
    }
}
