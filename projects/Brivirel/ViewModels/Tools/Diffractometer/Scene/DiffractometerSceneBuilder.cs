using Pelrenia.Diffractometer;
using Pelrenia.Math;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;

/// <summary>
/// Builds the true-scale scene of a diffractometer.
///
/// The builder turns a setup and a point on its scan into the drawing of the instrument, in
/// millimetres, so that the drawn spacings are the figures of the calculation. It draws the
/// source, the incident and diffracted optics, the sample, the detector, the beams between
/// them and their dimensions, in the equatorial plane (reflection and transmission), in the
/// axial plane and on the front of an area detector.
/// </summary>
internal static partial class DiffractometerSceneBuilder
{
    /// <summary>The length of the scattering arrow at sin θ = 1, as a part of the goniometer radius of the setup.</summary>
    public const double ScatteringVectorRadii = 0.5;

    private const string TwoTheta = "2θ";
    private const string Omega = "ω";
    private const string Alpha = "α";
    private const string Theta = "θ";
    private const string Mu = "μ";

    /// <summary>The tooltip of the primary arm of the goniometer.</summary>
    private const string PrimaryRadiusTooltip = "Primary radius: from the focus to the goniometer axis";

    /// <summary>The tooltip of the secondary arm of the goniometer.</summary>
    private const string SecondaryRadiusTooltip = "Secondary radius: from the goniometer axis to the detector";

    /// <summary>Soller slits of the axial drawing have this many blades.</summary>
    public const int SollerBladeCount = 7;

    /// <summary>The number of segments of the contour of a component with a round edge.</summary>
    public const int CircleSegments = 96;

    /// <summary>The most channel ticks drawn along a linear detector (several thousand channels are not).</summary>
    public const int MaxChannelTicks = 512;

    /// <summary>Returns the scene with the scattering vector of the given point of the scan.</summary>
    /// <param name="scene">The scene of the setup, from <see cref="BuildEquatorial"/>.</param>
    /// <param name="setup">The setup the scene was built from.</param>
    /// <param name="point">The point on the scan, whose measured 2θ and ω drew the arrow.</param>
    /// <param name="lambda">The wavelength of the radiation of the scan, in Å.</param>
    /// <remarks>
    /// The arrow starts at the sample and points the way of the scattering vector Q; its length is
    /// <see cref="ScatteringVectorRadii"/> times the goniometer radius times sin θ, so that it cannot
    /// be mistaken for a dimension of the instrument. The arrow is added to a copy of the primitives;
    /// the given scene is not changed.
    /// </remarks>
    public static DiffractometerScene WithScatteringVector(DiffractometerScene scene, DiffractometerSetup setup,
        DiffractometerPointResult point, double lambda)
    {
        ArgumentNullException.ThrowIfNull(scene);
        ArgumentNullException.ThrowIfNull(setup);
        ArgumentNullException.ThrowIfNull(point);

        (double qx, double qz) = global::Pelrenia.Math.DiffractionMethods.ScatteringVector(point.TwoThetaDeg, point.OmegaDeg,
            lambda);
        double modulus = System.Math.Sqrt(qx * qx + qz * qz);
        // A zero or non-finite |Q| gives no direction to divide by, so the scene is returned
        // unchanged rather than with a NaN arrow.
        if (!double.IsFinite(modulus) || modulus <= 0d)
            return scene;

        // A missing or non-positive radius falls back to the radius of a default goniometer, as
        // SceneDraft does for R1. The arrow is then sized like the rest of the drawing.
        double radius = IsPositive(setup.Goniometer.PrimaryRadiusMm)
            ? setup.Goniometer.PrimaryRadiusMm
            : new Goniometer().PrimaryRadiusMm;
        // |Q| is 4π sin θ / λ, so multiplying it by λ / 4π leaves sin θ, and the arrow is
        // ScatteringVectorRadii × radius × sin θ long. For example, with a radius of 240 mm at 2θ
        // = 90°, sin θ ≈ 0.7071 and the arrow is 0.5 × 240 × 0.7071 ≈ 84.9 mm.
        double length = ScatteringVectorRadii * radius * modulus * lambda / (4d * System.Math.PI);
        double ux = qx / modulus;
        double uz = qz / modulus;

        // The tail of the arrow is at the sample; the arrow points the way of Q.
        ScenePoint tail = new(0d, 0d);
        ScenePoint tip = new(ux * length, uz * length);
        // The head is 4% of the radius but never more than 40% of the arrow, so a short arrow
        // still shows a shaft behind its head. At sin θ = 0.1 with R = 240 mm the arrow is 12 mm,
        // and the head is min(9.6, 4.8) = 4.8 mm.
        double headLength = System.Math.Min(0.04 * radius, 0.4 * length);
        ScenePoint neck = new(tip.X - ux * headLength, tip.Y - uz * headLength);
        // (-uz, ux) is the unit normal to the arrow, so the two barbs sit on either side of the
        // neck, each 0.4 of the head length away. The head is therefore 0.8 head lengths wide.
        ScenePoint head1 = new(neck.X - uz * headLength * 0.4, neck.Y + ux * headLength * 0.4);
        ScenePoint head2 = new(neck.X + uz * headLength * 0.4, neck.Y - ux * headLength * 0.4);

        string tooltip =
            $"Q = k_f − k_i, |Q| = {modulus.ToString("0.000", CultureInfo.InvariantCulture)} Å⁻¹, " +
            $"ψ = {(global::Pelrenia.Math.DiffractionMethods.PsiDeg(point.TwoThetaDeg, point.OmegaDeg).ToString("0.00", CultureInfo.InvariantCulture))}°";

        // The primitives are copied before anything is added, so the scene passed in keeps its own
        // list and stays unchanged.
        List<ScenePrimitive> primitives = [..scene.Primitives];
        // The shaft stops at the neck, so the line does not run through the filled head.
        primitives.Add(new SceneLine("Goniometer.ScatteringVector", OptionGroup.Geometry, SceneRole.Guide, tooltip, tail, neck));
        primitives.Add(new ScenePolygon("Goniometer.ScatteringVector", OptionGroup.Geometry, SceneRole.Guide, tooltip, [tip, head1, head2]));

        // A with-expression copies the record with only the primitives replaced; bounds and factor
        // stay those of the original scene.
        return scene with { Primitives = primitives };
    }

    /// <summary>
    /// Returns the scene of the equatorial geometry of the setup, with the detector window of
    /// the openings shown in 2θ around the arm.
    /// </summary>
    /// <param name="scene">The scene of the setup, from <see cref="BuildEquatorial"/>.</param>
    /// <param name="setup">The setup the scene was built from.</param>
    /// <param name="point">The point of the scan, whose exit angle points the detector.</param>
    /// <param name="coverageDeg">
    /// The whole opening the window is to draw in 2θ. When not given, the opening is the
    /// coverage of the widths of the point.
    /// </param>
    /// <remarks>
    /// The window is an arc at the distance of the detector, centred on the detector arm of the
    /// scene (the exit angle in reflection, 2θ in transmission); its sweep is the opening times
    /// the angle factor of the scene.
    /// </remarks>
    public static DiffractometerScene WithDetectorWindow(DiffractometerScene scene, DiffractometerSetup setup,
        DiffractometerPointResult point, double? coverageDeg = null)
    {
        ArgumentNullException.ThrowIfNull(scene);
        ArgumentNullException.ThrowIfNull(setup);
        ArgumentNullException.ThrowIfNull(point);

        // The opening requested, or else the one of the widths of the point. No opening, nothing drawn.
        double? angle = coverageDeg ?? point.Widths.CoverageDeg;
        // A null or non-positive opening draws nothing. A requested opening takes precedence over
        // the coverage of the point, even when the coverage exists.
        if (angle is null || angle.Value <= 0d)
            return scene;

        ScenePoint detector = DetectorPositionOf(setup, point);
        // The arc radius is the straight distance from the sample to the detector position, so the
        // window passes through the detector.
        double distance = System.Math.Sqrt(detector.X * detector.X + detector.Y * detector.Y);

        // The opening is drawn with the angle factor of the scene, as its angles are.
        double factor = scene.AngleFactor > 1d ? scene.AngleFactor : 1d;
        // For example, a 10° window at a factor of 3 sweeps 30°, centred on the detector arm from
        // -15° to +15° of it.
        double span = angle.Value * factor;
        // A transmission scene draws the detector arm at 2θ, a reflection scene at the exit angle.
        double armDeg = IsTransmission(setup) ? point.TwoThetaDeg : point.ExitAngleDeg;

        string tooltip =
            $"Detector window: {angle.Value.ToString("0.00", CultureInfo.InvariantCulture)}° in 2θ around the arm";

        List<ScenePrimitive> primitives = [..scene.Primitives];
        primitives.Add(new SceneArc("Detector.Window", OptionGroup.Detector, SceneRole.Guide, tooltip,
            new ScenePoint(0d, 0d), distance, armDeg - span / 2d, span));

        return scene with { Primitives = primitives };
    }

    /// <summary>Returns the position of the detector of the point, in millimetres, in the scene frame.</summary>
    /// <param name="setup">The setup the point belongs to.</param>
    /// <param name="point">The point of the scan, with the exit angle (2θ in transmission) pointing the arm.</param>
    public static ScenePoint DetectorPositionOf(DiffractometerSetup setup, DiffractometerPointResult point)
    {
        // The distance is measured along the detector arm at the exit angle, or at 2θ in
        // transmission; the offset across the arm is zero.
        double distance = DetectorDistanceOf(setup, point);
        return ArmFrame.Detector(IsTransmission(setup) ? point.TwoThetaDeg : point.ExitAngleDeg).At(distance, 0d);
    }

    /// <summary>Returns the distance of the detector of the point from the sample, in millimetres.</summary>
    /// <remarks>
    /// Of an area detector the pixel distance of the point when it is on the detector, else its
    /// own distance or radius; otherwise the detector distance of the focusing result, the
    /// secondary radius or the goniometer radius.
    /// </remarks>
    public static double DetectorDistanceOf(DiffractometerSetup setup, DiffractometerPointResult point)
    {
        ArgumentNullException.ThrowIfNull(setup);
        ArgumentNullException.ThrowIfNull(point);

        // This is the last fallback of the switch, and it is always positive because a default
        // goniometer stands in for a missing radius.
        double goniometerRadius = IsPositive(setup.Goniometer.PrimaryRadiusMm)
            ? setup.Goniometer.PrimaryRadiusMm
            : new Goniometer().PrimaryRadiusMm;

        double arm = setup.Goniometer.EffectiveSecondaryRadiusMm;

        // The order matters. A pixel distance of an area detector the point lands on wins over the
        // detector's own nominal distance or radius. Only detectors that are not area detectors,
        // or whose sizes are not positive, fall through to the focusing result, then the secondary
        // radius, then the goniometer radius.
        return setup.Detector switch
        {
            FlatAreaDetector or CurvedAreaDetector when point.AreaDetector is { IsOnDetector: true } area && IsPositive(area.Pixel.DistanceMm)
                => area.Pixel.DistanceMm,
            FlatAreaDetector flat when IsPositive(flat.DistanceMm) => flat.DistanceMm,
            CurvedAreaDetector curved when IsPositive(curved.RadiusMm) => curved.RadiusMm,
            _ => point.Focusing is { } focusing && IsPositive(focusing.DetectorDistanceMm)
                ? focusing.DetectorDistanceMm
                : IsPositive(arm) ? arm : goniometerRadius,
        };
    }

    /// <summary>Returns the scene of the equatorial geometry of the setup.</summary>
    /// <param name="request">The setup, the lengths per exit angle and the options of the scene.</param>
    public static DiffractometerScene BuildEquatorial(SceneRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Both plate and capillary samples count as transmission; every other sample is drawn in
        // reflection.
        return IsTransmission(request.Setup)
            ? new TransmissionDraft(request).Build()
            : new EquatorialDraft(request).Build();
    }

    /// <summary>Returns the scene of the axial geometry of the setup.</summary>
    /// <param name="request">The setup, the lengths per exit angle and the options of the scene.</param>
    public static DiffractometerScene BuildAxial(SceneRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        return new AxialDraft(request).Build();
    }

    /// <summary>The factor applied to a physical size.</summary>
    internal static double EffectiveFactor(SceneOptions options) => options.EffectiveAngleFactor;

    /// <summary>
    /// NaN, infinities, zero and negatives all count as not positive. Every "given or not" test in
    /// this file relies on that.
    /// </summary>
    private static bool IsPositive(double value) => double.IsFinite(value) && value > 0d;

    /// <summary>
    /// A null value is treated like a missing one, not like zero.
    /// </summary>
    private static bool IsPositive(double? value) => value.HasValue && IsPositive(value.Value);

    /// <summary>Returns the scene of the drawing of a detector front map.</summary>
    /// <param name="request">The setup, the lengths per angle and the options of the scene.</param>
    /// <param name="data">The map, the scale and the rings of the front of the detector.</param>
    /// <param name="current">The Debye ring of the point of the scan, when there is one.</param>
    public static DiffractometerScene BuildDetectorFront(SceneRequest request, DetectorFrontData data,
        FrontRing? current = null)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(data);
        return new FrontDraft(request, data, current).Build();
    }

    /// <summary>The gaps of a detector along one of its axes, as the ranges of cells they occupy.</summary>
    /// <param name="module">The number of cells of a module along the axis, when the modules are regular.</param>
    /// <param name="gap">The number of cells of a gap between the modules along the axis.</param>
    /// <param name="count">The number of cells along the axis.</param>
    /// <returns>The gaps, as the first cell and the one after the last one of each of them.</returns>
    /// <remarks>
    /// A module is as long as the setup says it is, and the gap as well: without a module size or
    /// a gap there are no gaps.
    /// </remarks>
    internal static IReadOnlyList<(int From, int To)> Gaps(int? module, int gap, int count)
    {
        // A missing module size, a non-positive module size or a non-positive gap gives no gaps.
        // This also keeps the loop below from stepping by zero or less.
        if (module is not > 0 || gap <= 0)
            return Array.Empty<(int, int)>();

        var gaps = new List<(int From, int To)>();
        // The first gap starts right after the first module; each step covers a module plus its
        // gap. For example, module 10, gap 2 and count 30 give (10, 12) and (22, 24); the next
        // start would be 34, which is past the count.
        for (int from = module.Value; from < count; from += module.Value + gap)
            gaps.Add((from, System.Math.Min(from + gap, count)));

        return gaps;
    }

    /// <summary>
    /// Keep this test in step with the cases of SampleExtents, which treats the same two types as
    /// transmission samples.
    /// </summary>
    private static bool IsTransmission(DiffractometerSetup setup)
        => setup.Sample is TransmissionPlateSample or CapillarySample;

    /// <summary>The scene of the axial geometry.</summary>
    private sealed class AxialDraft : SceneDraft
    {
        private readonly AxialResult axial;
        private readonly double r2;
        private readonly double cap;

        private readonly bool isCircular;
        private readonly double sampleAxialExtentMm;
        private readonly string sampleOutline;
        private readonly double sampleHalf;
        private readonly double sampleLengthHalf;
        private readonly double sourceHalf;
        private readonly double receiverHalf;
        private readonly double onSampleHalf;
        private readonly double illuminatedHalf;
        private readonly double atDetectorHalf;

        /// <summary>The edge of the incident beam, from the source (at x = -R1) to the sample (at x = 0).</summary>
        private readonly ScenePoint[] incidentEdge;

        /// <summary>
        /// In the axial view both arms lie at angle 0: the source is at negative x and the detector
        /// at positive x on one straight line.
        /// </summary>
        private readonly ArmFrame sourceArm = ArmFrame.Source(0d);
        private readonly ArmFrame detectorArm = ArmFrame.Detector(0d);

        public AxialDraft(SceneRequest request) : base(request)
        {
            axial = Point.Axial;
            // r2 is the detector distance of the point, not the secondary radius, so the axial
            // beam ends where the equatorial scene puts the detector.
            r2 = DetectorDistance;

            (double extentMm, double footprintMm, string outline) = SampleExtents();
            sampleAxialExtentMm = extentMm;
            sampleOutline = outline;
            sampleHalf = Half(sampleAxialExtentMm);
            // A sample is drawn as a circle only when it is a flat sample with a circular shape.
            // Plates and capillaries are always rectangles here.
            isCircular = Setup.Sample is FlatSample && Sample.Shape == FlatSampleShape.Circular;
            // A sample with no footprint along the beam is still drawn, 1.5 units each way, so
            // that it does not collapse into a line.
            sampleLengthHalf = IsPositive(footprintMm) ? Half(footprintMm) : 1.5 * Unit;

            double sourceLengthHalf = Half(axial.SourceLengthMm);
            // NaN here means there is no receiver length. The code below tests for NaN rather than
            // for zero, because a receiver of zero length would still be a receiver.
            receiverHalf = IsPositive(axial.ReceiverLengthMm) ? Half(axial.ReceiverLengthMm) : double.NaN;
            double maskHalf = Setup.IncidentOptics.Mask is { } mask ? Half(mask.AxialWidthMm) : 0d;

            // The drawing is sized to the largest of the sample, the source, the mask, the receiver
            // and an area detector.
            double largest = System.Math.Max(System.Math.Max(sampleHalf, sourceLengthHalf),
                System.Math.Max(maskHalf, double.IsNaN(receiverHalf) ? 0d : receiverHalf));
            if (AreaExtent(inPlane: false) is { } area)
                largest = System.Math.Max(largest, System.Math.Max(-area.Low, area.High));

            // The cap bounds every beam width drawn across the axis. It is at least a quarter of
            // the radius and leaves 25% of room beyond the largest part. For example, R = 240 mm
            // and a largest half of 10 give max(60, 12.5) = 60.
            cap = System.Math.Max(0.25 * Radius, 1.25 * largest);
            // Extent draws a non-finite width at the cap, so an unlimited beam fills the drawing
            // rather than vanishing.
            onSampleHalf = Extent(axial.ExtentOnSampleMm / 2d, cap);
            illuminatedHalf = Extent(axial.IlluminatedSampleWidthMm / 2d, cap);
            atDetectorHalf = Extent(axial.ExtentAtDetectorMm / 2d, cap);
            // A synchrotron beam is drawn leaving the source as wide as it reaches the sample, so
            // its edges run parallel.
            sourceHalf = Setup.Source is SynchrotronSource ? onSampleHalf : sourceLengthHalf;
            // This must come after sourceHalf and onSampleHalf are set, because the edge is built
            // from both of them.
            incidentEdge = BuildIncidentEdge(maskHalf);
        }

        /// <summary>
        /// Sizes that are not given, or are non-positive, draw as zero, not as NaN.
        /// </summary>
        private double Half(double sizeMm) => IsPositive(sizeMm) ? Factor * sizeMm / 2d : 0d;

        /// <summary>The axial extent of the sample, its length along the beam and its description.</summary>
        /// <remarks>
        /// On a plate in transmission the length along the beam is its projection at the incidence
        /// angle; on a capillary the axial extent is its length and the length along the beam its
        /// diameter.
        /// </remarks>
        private (double ExtentMm, double FootprintMm, string Outline) SampleExtents()
        {
            switch (Setup.Sample)
            {
                case TransmissionPlateSample plate:
                    double omega = Point.OmegaDeg;
                    // The length along the beam is the projection of the tilted plate, L·|cos ω| +
                    // t·|sin ω|. For example, L = 10 mm, t = 1 mm at ω = 30° give 8.66 + 0.5 =
                    // 9.16 mm.
                    double footprint = double.IsFinite(omega)
                        ? plate.LengthMm * System.Math.Abs(System.Math.Cos(omega * System.Math.PI / 180d))
                            + plate.ThicknessMm * System.Math.Abs(System.Math.Sin(omega * System.Math.PI / 180d))
                        : plate.ThicknessMm;
                    return (plate.AxialWidthMm, footprint,
                        $"flat plate in transmission, {SceneNumberFormat.Mm(plate.LengthMm)} long, {SceneNumberFormat.Mm(plate.AxialWidthMm)} wide along the goniometer axis, {SceneNumberFormat.Mm(plate.ThicknessMm)} thick");

                case CapillarySample capillary:
                    return (capillary.LengthMm, capillary.DiameterMm,
                        $"capillary, {SceneNumberFormat.Mm(capillary.DiameterMm)} in diameter, {SceneNumberFormat.Mm(capillary.LengthMm)} long along the goniometer axis");

                default:
                    string description = Sample.Shape == FlatSampleShape.Circular
                        ? "circular, " + SceneNumberFormat.Mm(Sample.DiameterMm) + " in diameter"
                        : SceneNumberFormat.Mm(Sample.LengthMm) + " long, " + SceneNumberFormat.Mm(Sample.AxialWidthMm) + " wide along the goniometer axis";

                    // Any other sample is read through Sample, which is a default flat sample when
                    // the setup holds none.
                    return (Sample.AxialExtentMm, Sample.EquatorialExtentMm, description);
            }
        }

        /// <summary>
        /// Whether the axial beam is wider than the sample: the fraction of a transmission result
        /// when there is one, else the axial result.
        /// </summary>
        private bool OverflowsSample => Point.Transmission is { } transmission
            ? transmission.AxialBeamFractionOnSample < 1d
            : axial.OverflowsSample;

        /// <summary>The edge of the incident beam, narrowed by the mask where it stands between the source and the sample.</summary>
        private ScenePoint[] BuildIncidentEdge(double maskHalf)
        {
            // The edge runs from the source at x = -R1 toward the sample at x = 0, in increasing
            // x; HalfWidthAt relies on that order.
            var edge = new List<ScenePoint> { new ScenePoint(-R1, sourceHalf) };
            // The mask counts only when it lies strictly between the source and the axis and has
            // an opening.
            if (Setup.IncidentOptics.Mask is { } mask && maskHalf > 0d && mask.DistanceToAxisMm > 0d && mask.DistanceToAxisMm < R1)
            {
                // This is the beam half-width at the mask, interpolated on a straight line from
                // the sample (distance 0) to the source (distance R1). For example, with
                // sourceHalf 3, onSampleHalf 1 and a mask halfway, the width is 1 + 2 × 0.5 = 2.
                double beam = onSampleHalf + (sourceHalf - onSampleHalf) * mask.DistanceToAxisMm / R1;
                // The mask can only narrow the edge there, never widen it.
                edge.Add(new ScenePoint(-mask.DistanceToAxisMm, System.Math.Min(maskHalf, beam)));
            }

            edge.Add(new ScenePoint(0d, onSampleHalf));
            return edge.ToArray();
        }

        public DiffractometerScene Build()
        {
            // Beams are added first and the optics and dimensions later, so the outlines are
            // listed after the fills they lie over.
            AddIncidentBeam();
            AddDiffractedBeam();
            AddAxis();
            AddSample();
            AddSource();
            AddIncidentOptics();
            AddDiffractedOptics();
            AddReceiver();
            AddDimensions();

            // The bounds must hold the source at -R1 and the detector, with a 30% margin, and a
            // long sample along the beam if it reaches farther.
            double extentX = System.Math.Max(1.3 * Radius, 1.1 * sampleLengthHalf);
            var bounds = new SceneBounds(-extentX, -1.3 * cap, extentX, 1.3 * cap);

            return new DiffractometerScene(Primitives, bounds, Factor, []);
        }

        /// <summary>The edge with its offsets across the beam multiplied by <paramref name="fraction"/>.</summary>
        private static ScenePoint[] Scale(ScenePoint[] edge, double fraction)
            => edge.Select(point => new ScenePoint(point.X, fraction * point.Y)).ToArray();

        /// <summary>The band from <paramref name="from"/> to <paramref name="to"/>, as one closed contour.</summary>
        private static ScenePoint[] Band(ScenePoint[] from, ScenePoint[] to)
        {
            var band = new List<ScenePoint>();
            band.AddRange(from);
            // The second edge is reversed, so the two edges join end to end into one closed
            // outline instead of crossing.
            band.AddRange(to.Reverse());
            return band.ToArray();
        }

        private static string WidthText(double widthMm)
            => double.IsInfinity(widthMm) ? "width not limited" : SceneNumberFormat.Mm(widthMm) + " wide";

        private void AddIncidentBeam()
        {
            // With no width at the sample there is no beam to draw.
            if (onSampleHalf <= 0d)
                return;

            string tooltip =
                "Incident beam (axial): " + WidthText(axial.ExtentOnSampleMm) +
                " at the sample, divergence " + SceneNumberFormat.Deg(axial.IncidentDivergenceDeg);

            // The wings beyond the edge of the sample are the overflow of the axial beam.
            bool overflows = OverflowsSample && sampleHalf < onSampleHalf;
            // The fill is scaled down to the sample width, and the wings are drawn as overflow.
            // For example, a sample half of 4 under a beam half of 10 keeps 40% of the band in the
            // beam colour.
            double cutBack = overflows ? sampleHalf / onSampleHalf : 1d;

            Polygon("IncidentOptics.Beam", OptionGroup.IncidentOptics, SceneRole.Beam, tooltip,
                Band(Scale(incidentEdge, cutBack), Scale(incidentEdge, -cutBack)));

            // The tooltip is built once and shared by both wings.
            string overflow = OverflowTooltip();
            foreach (double fraction in new[] { 1d, -1d })
            {
                var edge = Scale(incidentEdge, fraction);
                if (overflows)
                {
                    Polygon("Sample.Overflow", OptionGroup.Sample, SceneRole.Overflow, overflow,
                        Band(edge, Scale(incidentEdge, fraction * cutBack)));
                }

                // The last segment of the edge, the one that reaches the sample, is drawn with the
                // overflow of the sample, the rest with the incident beam.
                for (int i = 0; i + 1 < edge.Length; i++)
                {
                    // Only the last segment, the one that reaches x = 0, belongs to the overflow;
                    // segments before it stay part of the beam.
                    if (overflows && i + 2 == edge.Length)
                    {
                        Line("Sample.Overflow", OptionGroup.Sample, SceneRole.Overflow, overflow, edge[i], edge[i + 1]);
                    }
                    else
                    {
                        Line("IncidentOptics.Beam", OptionGroup.IncidentOptics, SceneRole.Beam, tooltip,
                            edge[i], edge[i + 1]);
                    }
                }
            }
        }

        private string OverflowTooltip()
        {
            // The transmission fraction takes precedence when there is one, matching
            // OverflowsSample.
            double fraction = Point.Transmission?.AxialBeamFractionOnSample ?? axial.FractionOnSample;
            // A fraction that is not finite leaves the percentage out instead of printing NaN.
            string percent = double.IsFinite(fraction) ? ", " + SceneNumberFormat.Number(100d * fraction) + "% of it on the sample" : string.Empty;
            return $"The beam is wider than the sample: {WidthText(axial.ExtentOnSampleMm)} on a {SceneNumberFormat.Mm(sampleAxialExtentMm)} wide sample{percent}";
        }

        private void AddDiffractedBeam()
        {
            // The diffracted beam runs from the illuminated width to its width at the detector.
            if (illuminatedHalf <= 0d || atDetectorHalf <= 0d)
                return;

            string tooltip =
                "Diffracted beam (axial): " + WidthText(axial.ExtentAtDetectorMm) +
                " at the detector, divergence " + SceneNumberFormat.Deg(axial.DiffractedDivergenceDeg);

            var edge = new[] { new ScenePoint(0d, illuminatedHalf), new ScenePoint(r2, atDetectorHalf) };
            // receiverHalf is NaN when there is no receiver. Any comparison with NaN is false, so
            // a missing receiver never shows overflow.
            bool overflows = axial.OverflowsReceiver && receiverHalf < atDetectorHalf;
            // For example, a receiver half of 5 under a beam half of 8 at the detector keeps 62.5%
            // of the band in the beam colour.
            double cutBack = overflows ? receiverHalf / atDetectorHalf : 1d;
            Polygon("DiffractedOptics.Beam", OptionGroup.DiffractedOptics, SceneRole.Beam, tooltip,
                Band(Scale(edge, cutBack), Scale(edge, -cutBack)));

            string overflow = $"The diffracted beam is wider than the receiver: {WidthText(axial.ExtentAtDetectorMm)} on a {SceneNumberFormat.Mm(axial.ReceiverLengthMm)} long receiver";
            foreach (double fraction in new[] { 1d, -1d })
            {
                var line = Scale(edge, fraction);
                if (overflows)
                {
                    Polygon("Detector.Overflow", OptionGroup.Detector, SceneRole.Overflow, overflow,
                        Band(line, Scale(edge, fraction * cutBack)));
                    // When the beam overflows, the whole outer edge of the diffracted beam is
                    // drawn as overflow, because this edge has a single segment.
                    Line("Detector.Overflow", OptionGroup.Detector, SceneRole.Overflow, overflow, line[0], line[1]);
                }
                else
                {
                    Line("DiffractedOptics.Beam", OptionGroup.DiffractedOptics, SceneRole.Beam, tooltip, line[0], line[1]);
                }
            }
        }

        private void AddAxis()
        {
            var sample = new ScenePoint(0d, 0d);
            // The central rays are drawn after the beams, so the dashed axis stays visible on top
            // of the fills.
            Line("IncidentOptics.CentralRay", OptionGroup.IncidentOptics, SceneRole.Beam,
                "Beam axis, from the source to the sample: " + SceneNumberFormat.Mm(R1),
                sourceArm.At(R1, 0d), sample, isDashed: true);
            Line("DiffractedOptics.CentralRay", OptionGroup.DiffractedOptics, SceneRole.Beam,
                "Beam axis, from the sample to the detector: " + SceneNumberFormat.Mm(r2),
                sample, detectorArm.At(r2, 0d), isDashed: true);
        }

        private void AddSample()
        {
            Polygon("Sample", OptionGroup.Sample, SceneRole.Fill,
                "Sample: " + sampleOutline, SampleOutline());

            // On a transmission sample the illuminated region is the rectangle of the illuminated
            // width over the length of the sample along the beam; otherwise the illuminated area.
            double reportedWidth = axial.IlluminatedSampleWidthMm;
            // A transmission result changes the figure of the width as well as the shape of the
            // illuminated region.
            if (Point.Transmission is { } transmission)
            {
                reportedWidth = transmission.AxialIlluminatedLengthMm;
                if (illuminatedHalf > 0d)
                {
                    Polygon("Sample.IlluminatedArea", OptionGroup.Sample, SceneRole.Fill,
                        "Illuminated region of the sample: " + SceneNumberFormat.Mm(reportedWidth) + " along the goniometer axis",
                        [
                            new ScenePoint(-sampleLengthHalf, -illuminatedHalf),
                            new ScenePoint(-sampleLengthHalf, illuminatedHalf),
                            new ScenePoint(sampleLengthHalf, illuminatedHalf),
                            new ScenePoint(sampleLengthHalf, -illuminatedHalf),
                        ]);
                }
            }
            else
            {
                AddIlluminatedArea();
            }

            // The illuminated width is also drawn as a vertical line through the sample.
            if (illuminatedHalf > 0d)
                Line("Sample.IlluminatedWidth", OptionGroup.Sample, SceneRole.Illuminated,
                    "Illuminated width of the sample: " + SceneNumberFormat.Mm(reportedWidth),
                    new ScenePoint(0d, -illuminatedHalf), new ScenePoint(0d, illuminatedHalf));

            // The beam is wider than the sample: the wings beyond its edges are the overflow.
            if (!OverflowsSample || sampleHalf >= onSampleHalf)
                return;

            string tooltip = OverflowTooltip();
            Line("Sample.Overflow", OptionGroup.Sample, SceneRole.Overflow, tooltip,
                new ScenePoint(0d, sampleHalf), new ScenePoint(0d, onSampleHalf));
            Line("Sample.Overflow", OptionGroup.Sample, SceneRole.Overflow, tooltip,
                new ScenePoint(0d, -sampleHalf), new ScenePoint(0d, -onSampleHalf));
        }

        /// <summary>
        /// The contour of the sample: a rectangle of the length of the sample along the beam and its
        /// width along the goniometer axis, or the circle of a circular sample.
        /// </summary>
        private ScenePoint[] SampleOutline()
        {
            if (!isCircular)
            {
                return
                [
                    new ScenePoint(-sampleLengthHalf, -sampleHalf),
                    new ScenePoint(-sampleLengthHalf, sampleHalf),
                    new ScenePoint(sampleLengthHalf, sampleHalf),
                    new ScenePoint(sampleLengthHalf, -sampleHalf),
                ];
            }

            // A circle with CircleSegments vertices; the closing vertex is not repeated.
            var outline = new ScenePoint[CircleSegments];
            for (int i = 0; i < CircleSegments; i++)
            {
                (double sin, double cos) = System.Math.SinCos(2d * System.Math.PI * i / CircleSegments);
                outline[i] = new ScenePoint(sampleHalf * cos, sampleHalf * sin);
            }

            return outline;
        }

        /// <summary>
        /// The illuminated area of a flat sample, from the footprint on the source side and on the
        /// opposite side and the illuminated width.
        /// </summary>
        /// <remarks>
        /// On a rectangular sample the area is the footprint over the illuminated width; on a
        /// circular sample each side of it stops at the outline of the circle.
        /// </remarks>
        private void AddIlluminatedArea()
        {
            // Without an illumination result, or with no illuminated width or sample width, there
            // is nothing to bound the area.
            if (Point.Illumination is not { } value ||
                illuminatedHalf <= 0d ||
                sampleHalf <= 0d)
                return;

            double farHalf = Factor * value.SourceSideMm;
            double nearHalf = Factor * value.OppositeSideMm;
            // A NaN side would give NaN vertices, so the area is left out. An infinite side is
            // clamped by Min below.
            if (double.IsNaN(farHalf) || double.IsNaN(nearHalf))
                return;

            // A rectangle needs only its two corners per edge, so one segment. A circle is
            // followed in 48 steps.
            int segments = isCircular ? 48 : 1;
            // The meaning of angle depends on the shape. For a circle it is the half-angle at
            // which the illuminated width meets the outline, asin(w/r), clamped so a width larger
            // than the sample gives 90°. For a rectangle it is simply the half-width, and "along"
            // below is then an offset, not an angle.
            double angle = isCircular
                ? System.Math.Asin(System.Math.Min(1d, illuminatedHalf / sampleHalf))
                : illuminatedHalf;
            var nearEdge = new List<ScenePoint>(segments + 1);
            var farEdge = new List<ScenePoint>(segments + 1);

            for (int i = 0; i <= segments; i++)
            {
                double along = -angle + 2d * angle * i / segments;
                double at;
                double nearAt;
                if (!isCircular)
                {
                    at = along;
                    nearAt = sampleLengthHalf;
                }
                else
                {
                    // On a circle, the illuminated width is the chord height r·sin, and the edge
                    // of the sample along the beam at that height is r·cos.
                    at = sampleHalf * System.Math.Sin(along);
                    nearAt = sampleHalf * System.Math.Cos(along);
                }

                // Each side stops at the footprint on that side or at the edge of the sample,
                // whichever is nearer.
                nearEdge.Add(new ScenePoint(System.Math.Min(nearHalf, nearAt), at));
                farEdge.Add(new ScenePoint(-System.Math.Min(farHalf, nearAt), at));
            }

            // The far edge is reversed so that the near edge, then the far edge, run around the
            // area as one closed outline.
            farEdge.Reverse();
            Polygon("Sample.IlluminatedArea", OptionGroup.Sample, SceneRole.Fill,
                "Illuminated area of the sample: " + SceneNumberFormat.Number(value.IlluminatedAreaMm2) + " mm²",
                [..nearEdge, ..farEdge]);
        }

        private void AddSource()
        {
            string focus = (Setup.Source is SynchrotronSource ? "Beam size along the goniometer axis" : "Source length along the goniometer axis") +
                           ": " + SceneNumberFormat.Mm(axial.SourceLengthMm);

            // The undulator of a synchrotron, the tube head of an X-ray tube.
            if (Setup.Source is SynchrotronSource)
                AddUndulator(sourceArm, SourceBodyHalf);
            else
                SourceTubeBody(sourceArm, R1, R1 + 14d * Unit, SourceBodyHalf);

            // The focus line is drawn on top of the body, at the distance R1.
            Line("Source.Focus", OptionGroup.Source, SceneRole.Outline, focus,
                sourceArm.At(R1, -sourceHalf), sourceArm.At(R1, sourceHalf));
        }

        /// <summary>
        /// The drawn half-height of the source body: the source size along the axis, or a body of
        /// its own when that is smaller.
        /// </summary>
        private double SourceBodyHalf => System.Math.Max(sourceHalf,
            (Setup.Source is SynchrotronSource ? 2.5d : 3d) * Unit);

        private void AddIncidentOptics()
        {
            IncidentOptics optics = Setup.IncidentOptics;
            // A mask without a positive width draws no jaws, unlike the equatorial views, which
            // draw a mask box whenever there is one.
            if (optics.Mask is { } mask && IsPositive(mask.AxialWidthMm))
            {
                Jaws("IncidentOptics.Mask", OptionGroup.IncidentOptics,
                    "Beam mask: " + SceneNumberFormat.Mm(mask.AxialWidthMm) + " wide along the goniometer axis" + Position(mask.DistanceToAxisMm),
                    sourceArm, mask.DistanceToAxisMm, -Half(mask.AxialWidthMm), Half(mask.AxialWidthMm));
            }

            if (optics.Soller is { } soller)
            {
                // Without a given distance, the Soller slit is placed at 0.66 of R1 from the axis.
                double at = Place(soller.DistanceToAxisMm, 0.66, R1);
                double length = IsPositive(soller.LengthMm) ? soller.LengthMm!.Value : 10d * Unit;
                // The incident edge is indexed by negative x on the source side, so the distance
                // is negated. The stack stands 2 units beyond the beam edge.
                double height = HalfWidthAt(incidentEdge, -at) + 2d * Unit;
                AddSoller("IncidentOptics.Soller", OptionGroup.IncidentOptics,
                    SollerTooltip("incident", soller, axial.IncidentSollerApertureDeg), sourceArm, at,
                    length, height);

                // Its aperture, when the result gives it: the angle between its first and its last plate.
                if (Options.ShowSollerAperture && axial.IncidentSollerApertureDeg is { } aperture)
                    AddApertureMark("Dimension.IncidentSollerAperture", OptionGroup.IncidentOptics, "incident", "αI",
                        sourceArm, at + length / 2d, at - length / 2d, aperture, height);
            }
        }

        private void AddDiffractedOptics()
        {
            if (Setup.DiffractedOptics.Soller is not { } soller)
                return;

            double at = Place(soller.DistanceToAxisMm, 0.66, r2);
            double length = IsPositive(soller.LengthMm) ? soller.LengthMm!.Value : 10d * Unit;
            // The diffracted beam edge runs from x = 0 to x = r2, so the positive distance is used
            // here.
            double height = HalfWidthAt([new ScenePoint(0d, illuminatedHalf), new ScenePoint(r2, atDetectorHalf)], at) + 2d * Unit;
            AddSoller("DiffractedOptics.Soller", OptionGroup.DiffractedOptics,
                SollerTooltip("diffracted", soller, axial.DiffractedSollerApertureDeg), detectorArm, at, length, height);

            if (Options.ShowSollerAperture && axial.DiffractedSollerApertureDeg is { } aperture)
                AddApertureMark("Dimension.DiffractedSollerAperture", OptionGroup.DiffractedOptics, "diffracted", "αD",
                    detectorArm, at - length / 2d, at + length / 2d, aperture, height);
        }

        /// <summary>The half-width of the beam edge at the distance <paramref name="x"/> along the arm.</summary>
        private static double HalfWidthAt(ScenePoint[] edge, double x)
        {
            for (int i = 0; i + 1 < edge.Length; i++)
            {
                ScenePoint from = edge[i], to = edge[i + 1];
                // Segments that do not hold x are skipped, and so is a vertical one, to avoid
                // dividing by zero. The edge is expected to be sorted by increasing X.
                if (x < from.X || x > to.X || to.X == from.X)
                    continue;
                // Linear interpolation: for example, from (0, 1) to (10, 3), the value at x = 5 is
                // 2.
                return from.Y + (x - from.X) / (to.X - from.X) * (to.Y - from.Y);
            }
            // Beyond either end, the width is held at the end value instead of extrapolated.
            return x < edge[0].X ? edge[0].Y : edge[^1].Y;
        }

        private void AddSoller(string key, OptionGroup group, string tooltip, ArmFrame arm, double at, double length, double height)
        {
            // The blades run across the goniometer axis, so this view shows them as parallel lines.
            Box(key, group, SceneRole.Outline, tooltip, arm, at - length / 2d, at + length / 2d, -height, height);
            // The blades are spaced evenly inside the box and do not touch its walls.
            for (int i = 1; i <= SollerBladeCount; i++)
            {
                // Seven blades divide the height 2h into eight gaps. For example, h = 8 gives
                // offsets -6, -4, -2, 0, 2, 4, 6.
                double offset = -height + i * (2d * height) / (SollerBladeCount + 1);
                Line(key, group, SceneRole.Outline, tooltip,
                    arm.At(at - length / 2d, offset), arm.At(at + length / 2d, offset));
            }
        }

        /// <summary>
        /// The aperture of a Soller slit: two lines from the middle of its entrance to its exit,
        /// spread by the aperture angle and stopped at the height of the stack, with the angle
        /// written below it.
        /// </summary>
        private void AddApertureMark(string key, OptionGroup group, string side, string symbol, ArmFrame arm,
            double entrance, double exit, double apertureDeg, double height)
        {
            string tooltip = "Aperture of the " + side + " Soller slit (total angle)";
            // The spread is the half-width the half-aperture covers over the length of the stack,
            // multiplied by Factor. For example, a 10 mm stack at 2.3°, with a factor of 1, gives
            // 10 × tan(1.15°) ≈ 0.20.
            double spread = Factor * System.Math.Abs(entrance - exit) * System.Math.Tan(apertureDeg / 2d * System.Math.PI / 180d);
            // The lines are stopped at the height of the stack, so a wide aperture does not run
            // outside it.
            double reach = System.Math.Min(spread, height);
            // A zero or non-finite spread draws only the label, not the lines.
            if (double.IsFinite(reach) && reach > 0d)
            {
                Line(key, group, SceneRole.Dimension, tooltip, arm.At(entrance, 0d), arm.At(exit, reach));
                Line(key, group, SceneRole.Dimension, tooltip, arm.At(entrance, 0d), arm.At(exit, -reach));
            }

            Primitives.Add(new SceneText(key, group, SceneRole.Dimension, tooltip,
                arm.At((entrance + exit) / 2d, -(height + Unit)), symbol + " = " + SceneNumberFormat.Deg(apertureDeg), TextPlacement.Below));
        }

        private void AddReceiver()
        {
            // The face of an area detector.
            if (AreaExtent(inPlane: false) is { Low: var low, High: var high })
            {
                // The key follows the detector type, so the face can be shown or hidden with the
                // other parts of the same detector.
                string face = Setup.Detector is FlatAreaDetector ? "Detector.FlatArea" : "Detector.CurvedArea";
                Box(face, OptionGroup.Detector, SceneRole.Fill, AreaDetectorTooltip(),
                    detectorArm, r2, r2 + 1.5 * Unit, low, high);
                return;
            }

            bool linear = Setup.Detector is LinearDetector;
            if (!double.IsNaN(receiverHalf))
            {
                if (linear)
                {
                    Box("Detector.Linear", OptionGroup.Detector, SceneRole.Fill,
                        "1D detector: " + SceneNumberFormat.Mm(axial.ReceiverLengthMm) + " high along the goniometer axis",
                        detectorArm, r2, r2 + 1.5 * Unit, -receiverHalf, receiverHalf);
                }
                else
                {
                    Line("DiffractedOptics.ReceivingSlit", OptionGroup.DiffractedOptics, SceneRole.Outline,
                        "Receiving slit: " + SceneNumberFormat.Mm(axial.ReceiverLengthMm) + " long along the goniometer axis",
                        detectorArm.At(r2, -receiverHalf), detectorArm.At(r2, receiverHalf));
                }
            }

            // A linear detector is drawn by its own box above, or not at all when there is no
            // receiver length. It never gets a point detector behind it.
            if (linear)
                return;

            // Without a receiver, the point detector gets a body 5 units high. With one, it is at
            // least 3 units high, and never lower than the receiver.
            double half = double.IsNaN(receiverHalf) ? 5d * Unit : System.Math.Max(receiverHalf, 3d * Unit);
            Box("Detector.Point", OptionGroup.Detector, SceneRole.Fill, "Point detector",
                detectorArm, r2 + 3d * Unit, r2 + 13d * Unit, -half, half);
        }

        private void AddDimensions()
        {
            // The radius dimensions sit below the beams, at 1.1 times the cap, inside the bounds
            // at 1.3 times the cap.
            double below = -1.1 * cap;
            if (Options.ShowR1)
                Primitives.Add(new SceneDimension("Dimension.R1", OptionGroup.Geometry, SceneRole.Dimension, PrimaryRadiusTooltip,
                    new ScenePoint(0d, below), new ScenePoint(-R1, below), "R1 = " + SceneNumberFormat.Mm(R1)));

            if (Options.ShowR2)
                Primitives.Add(new SceneDimension("Dimension.R2", OptionGroup.Geometry, SceneRole.Dimension, SecondaryRadiusTooltip,
                    new ScenePoint(r2, below), new ScenePoint(0d, below), "R2 = " + SceneNumberFormat.Mm(r2)));

            // The labels go above the highest of the beam, the sample and the source body, with a
            // margin of one unit.
            double above = System.Math.Max(onSampleHalf, System.Math.Max(sampleHalf, SourceBodyHalf)) + Unit;

            // The length of the source along the goniometer axis, placed beside the source.
            if (Options.ShowApparentFocus && sourceHalf > 0d && IsPositive(axial.SourceLengthMm))
            {
                bool tube = Setup.Source is not SynchrotronSource;
                Primitives.Add(new SceneDimension("Dimension.SourceLength", OptionGroup.Source, SceneRole.Dimension,
                    tube ? "Length of the source along the goniometer axis" : "Beam size along the goniometer axis",
                    sourceArm.At(R1 - 4d * Unit, -sourceHalf), sourceArm.At(R1 - 4d * Unit, sourceHalf),
                    (tube ? "source" : "beam") + " = " + SceneNumberFormat.Mm(axial.SourceLengthMm),
                    new SceneTextAnchor(new ScenePoint(-R1, above), TextPlacement.Above)));
            }

            // The illuminated width along the goniometer axis, beside the sample.
            if (Options.ShowIlluminatedLength && illuminatedHalf > 0d)
            {
                Primitives.Add(new SceneDimension("Dimension.IlluminatedWidth", OptionGroup.Sample, SceneRole.Dimension,
                    "Illuminated width of the sample, along the goniometer axis",
                    new ScenePoint(-4d * Unit, -illuminatedHalf), new ScenePoint(-4d * Unit, illuminatedHalf),
                    "W = " + SceneNumberFormat.Mm(axial.IlluminatedSampleWidthMm),
                    new SceneTextAnchor(new ScenePoint(0d, above), TextPlacement.Above)));
            }

        }
    }

    /// <summary>The common part of the scene drafts: the setup, the point, the scale and the primitives.</summary>
    private abstract class SceneDraft
    {
        protected readonly DiffractometerSetup Setup;
        protected readonly DiffractometerPointResult Point;
        protected readonly SceneOptions Options;
        protected readonly FlatSample Sample;
        protected readonly double Factor;

        /// <summary>The goniometer radius the drawing uses (a setup without one gets the program default).</summary>
        protected readonly double R1;

        /// <summary>The radius the drawing is sized to: the larger arm gives the field of view of both.</summary>
        protected readonly double Radius;

        /// <summary>One hundredth of the drawing radius, the unit placing the marks.</summary>
        protected readonly double Unit;

        /// <summary>The distance of the detector from the sample at the point of the scan, in millimetres.</summary>
        protected readonly double DetectorDistance;

        protected readonly List<ScenePrimitive> Primitives = [];

        protected SceneDraft(SceneRequest request)
        {
            Setup = request.Setup;
            Point = request.Point;
            Options = request.Options;
            // A setup without a flat sample gets a default one, so Sample is never null in the
            // drafts.
            Sample = Setup.Sample as FlatSample ?? new FlatSample();
            // Factor multiplies every physical size across the beam before it is drawn. Distances
            // along the arms (R1, R2 and the optic positions) are not multiplied.
            Factor = DiffractometerSceneBuilder.EffectiveFactor(request.Options);
            R1 = IsPositive(Setup.Goniometer.PrimaryRadiusMm)
                ? Setup.Goniometer.PrimaryRadiusMm
                : new Goniometer().PrimaryRadiusMm;
            double secondary = Setup.Goniometer.EffectiveSecondaryRadiusMm;
            // The field of view follows the longer arm, so a secondary radius larger than R1 is
            // not cut off.
            Radius = IsPositive(secondary) ? System.Math.Max(R1, secondary) : R1;
            // All margins and mark sizes are in units, so the drawing looks the same at any
            // radius. For example, R = 240 mm gives a unit of 2.4 mm.
            Unit = Radius / 100d;
            // This goes through DetectorDistanceOf, so the equatorial, axial and detector-face
            // drafts all put the detector at the same place.
            DetectorDistance = DiffractometerSceneBuilder.DetectorDistanceOf(Setup, Point);
        }

        /// <summary>The extent of a 2D detector along one drawing direction, in millimetres (sign along the axis).</summary>
        /// <param name="inPlane">True for the equatorial direction, false for the axial one.</param>
        protected (double Low, double High)? AreaExtent(bool inPlane) => Setup.Detector switch
        {
            // A flat detector extends from its PONI to the edges of its active area.
            FlatAreaDetector flat
                => flat.ArmPlane == DiffractionPlane.Vertical == inPlane
                    ? (-flat.EffectivePoni1Mm, flat.ActiveHeightMm - flat.EffectivePoni1Mm)
                    : (-flat.EffectivePoni2Mm, flat.ActiveWidthMm - flat.EffectivePoni2Mm),

            // A curved detector spans its arc in the plane and its height across it.
            CurvedAreaDetector curved
                => inPlane
                    ? (curved.RadiusMm * curved.AngularStartDeg * System.Math.PI / 180d,
                       curved.RadiusMm * curved.AngularEndDeg * System.Math.PI / 180d)
                    : (-curved.HeightMm / 2d, curved.HeightMm / 2d),

            _ => null,
        };

        /// <summary>The tooltip of a two-dimensional detector, with the tilt of its module when there is one.</summary>
        protected string AreaDetectorTooltip()
        {
            switch (Setup.Detector)
            {
                case FlatAreaDetector flat:
                {
                    // The tilt is shown only when one of the three rotations is not zero.
                    string tilt = flat.Rot1Deg != 0d || flat.Rot2Deg != 0d || flat.Rot3Deg != 0d
                        ? $", rot1 {SceneNumberFormat.Deg(flat.Rot1Deg)}, rot2 {SceneNumberFormat.Deg(flat.Rot2Deg)}, rot3 {SceneNumberFormat.Deg(flat.Rot3Deg)}"
                        : string.Empty;
                    return $"Flat area detector: {SceneNumberFormat.Mm(flat.ActiveWidthMm)} x {SceneNumberFormat.Mm(flat.ActiveHeightMm)}, {flat.ColumnCount} x {flat.RowCount} pixels, {SceneNumberFormat.Mm(flat.DistanceMm)} from the sample, arm at {SceneNumberFormat.Deg(flat.ArmTwoThetaDeg)} ({PlaneText(flat.ArmPlane)} plane){tilt}";
                }
                case CurvedAreaDetector curved:
                    return $"Curved area detector: radius {SceneNumberFormat.Mm(curved.RadiusMm)}, from {SceneNumberFormat.Deg(curved.AngularStartDeg)} to {SceneNumberFormat.Deg(curved.AngularEndDeg)} " +
                           $"({PlaneText(curved.ArcPlane)} plane), {SceneNumberFormat.Mm(curved.HeightMm)} high, {curved.ColumnCount} x {curved.RowCount} pixels";
                default:
                    return string.Empty;
            }
        }

        private static string PlaneText(DiffractionPlane plane)
            => plane == DiffractionPlane.Vertical ? "vertical" : "horizontal";

        /// <summary>The drawn size of a length, clamped to the cap; a length that is not finite is drawn at the cap.</summary>
        protected double Extent(double sizeMm, double cap)
            => double.IsFinite(sizeMm) ? System.Math.Clamp(Factor * sizeMm, 0d, cap) : cap;

        /// <summary>The tooltip of the source, with the parameters of the model that drew it.</summary>
        protected string SourceTooltip() => Setup.Source switch
        {
            SynchrotronSource synchrotron =>
                $"Synchrotron beam: {SceneNumberFormat.Number(Point.Source.WavelengthA)} Å ({SceneNumberFormat.Number(Point.Source.EnergyKeV)} keV), {SceneNumberFormat.Number(synchrotron.BeamHorizontalMm)} x {SceneNumberFormat.Mm(synchrotron.BeamVerticalMm)} at the sample",
            TubeSource tube =>
                $"X-ray tube: {tube.Anode} anode, {(tube.Focus == FocusShape.Line ? "line" : "point")} focus {SceneNumberFormat.Number(tube.FocusWidthMm)} x {SceneNumberFormat.Mm(tube.FocusLengthMm)}, take-off {SceneNumberFormat.Deg(tube.TakeOffAngleDeg)}",
            _ => "X-ray source",
        };

        /// <summary>A line in the scene, with the tooltip the mouse pointer reads.</summary>
        protected void Line(string key, OptionGroup group, SceneRole role, string tooltip, ScenePoint from, ScenePoint to, bool isDashed = false)
            => Primitives.Add(new SceneLine(key, group, role, tooltip, from, to, isDashed));

        /// <summary>A region in the scene; the caller gives the contour in order.</summary>
        protected void Polygon(string key, OptionGroup group, SceneRole role, string tooltip, params ScenePoint[] points)
        {
            // Repeated points and a closing point are dropped; fewer than three points draw nothing.
            var ring = new List<ScenePoint>(points.Length);
            foreach (ScenePoint point in points)
            {
                if (ring.Count == 0 || ring[^1] != point)
                    ring.Add(point);
            }

            // A closing point equal to the first is dropped, because the contour is closed
            // implicitly.
            if (ring.Count > 1 && ring[0] == ring[^1])
                ring.RemoveAt(ring.Count - 1);

            // Fewer than three distinct points would be a line or a point, so nothing is added.
            if (ring.Count >= 3)
                Primitives.Add(new ScenePolygon(key, group, role, tooltip, ring));
        }

        /// <summary>An axis-aligned box along the arm, between two distances along it and two offsets across it.</summary>
        protected void Box(string key, OptionGroup group, SceneRole role, string tooltip, ArmFrame arm,
            double from, double to, double low, double high)
        {
            Polygon(key, group, role, tooltip,
                arm.At(from, low), arm.At(from, high), arm.At(to, high), arm.At(to, low));
        }

        /// <summary>The jaws of a slit: two short lines at a distance along the arm, outward from its opening.</summary>
        protected void Jaws(string key, OptionGroup group, string tooltip, ArmFrame arm,
            double distance, double low, double high)
        {
            // The jaws point outward from the opening, 5 units long, so the gap between their
            // inner ends is the opening of the slit.
            Line(key, group, SceneRole.Outline, tooltip, arm.At(distance, high), arm.At(distance, high + 5d * Unit));
            Line(key, group, SceneRole.Outline, tooltip, arm.At(distance, low), arm.At(distance, low - 5d * Unit));
        }

        /// <summary>A crystal, drawn as a flat plate tilted on the arm.</summary>
        protected void Crystal(string key, OptionGroup group, string tooltip, ArmFrame arm, double distance)
        {
            // The crystal is drawn tilted by 25 degrees to the arm.
            const double tilt = 25d * System.Math.PI / 180d;
            (double sin, double cos) = System.Math.SinCos(tilt);
            double length = 5d * Unit;
            double thickness = 0.8d * Unit;
            // The corner is rotated by the tilt in the arm frame, then placed around the distance
            // along the arm.
            ScenePoint Corner(double along, double across) => arm.At(
                distance + along * cos - across * sin, along * sin + across * cos);

            Polygon(key, group, SceneRole.Fill, tooltip,
                Corner(-length, -thickness), Corner(length, -thickness), Corner(length, thickness), Corner(-length, thickness));
        }

        /// <summary>The undulator of a synchrotron source: a box with six poles.</summary>
        protected void AddUndulator(ArmFrame arm, double halfHeight)
        {
            string tooltip = SourceTooltip();
            Box("Source.Synchrotron", OptionGroup.Source, SceneRole.Fill, tooltip,
                arm, R1 + 2d * Unit, R1 + 24d * Unit, -halfHeight, halfHeight);
            for (int i = 1; i <= 6; i++)
            {
                // The six poles divide the 22-unit body into seven equal parts; the poles are the
                // inner dividers only.
                double at = R1 + 2d * Unit + i * (22d * Unit) / 7d;
                Line("Source.Synchrotron", OptionGroup.Source, SceneRole.Outline, tooltip,
                    arm.At(at, -halfHeight), arm.At(at, halfHeight));
            }
        }

        /// <summary>An X-ray tube body with a trefoil in its middle.</summary>
        protected void SourceTubeBody(ArmFrame arm, double from, double to, double half)
        {
            string tooltip = SourceTooltip();
            Box("Source.Tube", OptionGroup.Source, SceneRole.Fill, tooltip,
                arm, from, to, -half, half);

            // The trefoil is sized to the body, so it stays inside it.
            Trefoil(tooltip, arm.At((from + to) / 2d, 0d), 0.8 * System.Math.Min((to - from) / 2d, half));
        }

        /// <summary>
        /// The radiation trefoil: a small circle in the middle and three petals around it.
        /// </summary>
        /// <remarks>
        /// <paramref name="radius"/> is the outer radius of the petals; a radius that is not positive draws nothing.
        /// </remarks>
        private void Trefoil(string tooltip, ScenePoint center, double radius)
        {
            ScenePoint At(double r, double deg)
            {
                (double sin, double cos) = System.Math.SinCos(deg * System.Math.PI / 180d);
                return new ScenePoint(center.X + r * cos, center.Y + r * sin);
            }

            // A zero or non-finite radius, from a body of no size, draws no trefoil.
            if (!IsPositive(radius))
                return;

            // The radius of the middle circle and the inner radius of the petals.
            double neck = radius / 5d;
            double outer = 1.5 * neck;

            // The small circle in the middle.
            var circle = new ScenePoint[24];
            for (int i = 0; i < 24; i++)
                circle[i] = At(neck, 360d * i / 24d);
            Polygon("Source.Tube", OptionGroup.Source, SceneRole.Symbol, tooltip, circle);

            // Each petal, a 60-degree sector between the inner and the outer radius.
            foreach (double direction in new[] { 90d, 210d, 330d })
            {
                var petal = new ScenePoint[26];
                // Thirteen points along the outer arc and thirteen along the inner one, in reverse
                // (index 25 - i), make one closed sector of 26 points.
                for (int i = 0; i <= 12; i++)
                {
                    // Each petal spans 60°, from 30° before its direction to 30° after it.
                    double beam = direction - 30d + 60d * i / 12d;
                    petal[i] = At(radius, beam);
                    petal[25 - i] = At(outer, beam);
                }
                Polygon("Source.Tube", OptionGroup.Source, SceneRole.Symbol, tooltip, petal);
            }
        }

        /// <summary>The distance of a component from the axis, or a schematic fraction of the radius when the setup gives none.</summary>
        protected static double Place(double? distanceMm, double fraction, double radiusMm)
            => IsPositive(distanceMm) ? distanceMm!.Value : fraction * radiusMm;

        protected static string Position(double? distanceMm)
            => IsPositive(distanceMm) ? ", " + SceneNumberFormat.Mm(distanceMm!.Value) + " from the axis" : " (distance to the axis not given: schematic position)";

        protected static string SollerTooltip(string side, SollerSlit soller, double? apertureDeg)
            => $"Soller slit ({side}){(apertureDeg is { } aperture ? ": aperture " + SceneNumberFormat.Deg(aperture) : string.Empty)}{(IsPositive(soller.SpacingMm) && IsPositive(soller.LengthMm) ? $", blades {SceneNumberFormat.Mm(soller.SpacingMm!.Value)} apart and {SceneNumberFormat.Mm(soller.LengthMm!.Value)} long" : string.Empty)}{Position(soller.DistanceToAxisMm)}";
    }

    /// <summary>The common part of the scenes in the equatorial plane: the detector arm, the diffracted optics and the detector.</summary>
    private abstract class EquatorialPlaneDraft : SceneDraft
    {
        protected readonly double DetectorAngleDeg;
        protected readonly ArmFrame DetectorArm;
        protected readonly double R2;

        /// <param name="request">The setup and the lengths per exit angle of the scan.</param>
        /// <param name="detectorAngleDeg">The angle of the detector arm in the scene.</param>
        protected EquatorialPlaneDraft(SceneRequest request, double detectorAngleDeg) : base(request)
        {
            DetectorAngleDeg = detectorAngleDeg;
            DetectorArm = ArmFrame.Detector(detectorAngleDeg);
            R2 = DetectorDistance;
        }

        protected void AddSoller(string key, OptionGroup group, string tooltip, ArmFrame arm, double at, double length)
        {
            // In the equatorial plane the stack is drawn at a fixed 5 units each way, independent
            // of the beam width.
            Box(key, group, SceneRole.Outline, tooltip, arm, at - length / 2d, at + length / 2d, -5d * Unit, 5d * Unit);

            // The blades lie in this plane, so along the arm they appear as parallel lines.
            Line(key, group, SceneRole.Outline, tooltip,
                arm.At(at - length / 2d, -2.5d * Unit), arm.At(at + length / 2d, -2.5d * Unit));
            Line(key, group, SceneRole.Outline, tooltip,
                arm.At(at - length / 2d, 2.5d * Unit), arm.At(at + length / 2d, 2.5d * Unit));
        }

        /// <summary>The devices between the sample and the detector: anti-scatter slit, Soller slit, filter, analyzer, receiving slit, monochromator.</summary>
        protected void AddDiffractedOptics()
        {
            DiffractedOptics diffracted = Setup.DiffractedOptics;

            if (diffracted.AntiScatterSlit is { } antiScatter)
            {
                // A slit without a positive width is drawn with its jaws meeting on the axis.
                double half = IsPositive(antiScatter.WidthMm) ? Factor * antiScatter.WidthMm / 2d : 0d;

                // The tooltip gives the angle the slit allows, when the result has it.
                Jaws("DiffractedOptics.AntiScatterSlit", OptionGroup.DiffractedOptics,
                    "Anti-scatter slit: " + SceneNumberFormat.Mm(antiScatter.WidthMm) + (Point.Widths.AntiScatterSlitDeg is { } antiMew ? " (" + SceneNumberFormat.Deg(antiMew) + ")" : string.Empty) + Position(antiScatter.DistanceToAxisMm),
                    DetectorArm, antiScatter.DistanceToAxisMm, -half, half);
            }

            if (diffracted.Soller is { } soller)
            {
                double at = Place(soller.DistanceToAxisMm, 0.66, R2);
                double length = IsPositive(soller.LengthMm) ? soller.LengthMm!.Value : 10d * Unit;
                AddSoller("DiffractedOptics.Soller", OptionGroup.DiffractedOptics,
                    SollerTooltip("diffracted", soller, Point.Axial.DiffractedSollerApertureDeg), DetectorArm, at, length);
            }

            if (diffracted.Filter is { } filter)
            {
                double at = Place(filter.DistanceToAxisMm, 0.94, R2);
                Box("DiffractedOptics.Filter", OptionGroup.DiffractedOptics, SceneRole.Fill,
                    $"K-beta filter (diffracted beam): {filter.Material}, {SceneNumberFormat.Mm(filter.ThicknessMm)}" + Position(filter.DistanceToAxisMm),
                    DetectorArm, at - 0.4 * Unit, at + 0.4 * Unit, -5d * Unit, 5d * Unit);
            }

            if (diffracted.Analyzer is { } analyzer)
            {
                // The analyzer is always placed at 0.85 R2, whatever the setup gives.
                Crystal("DiffractedOptics.Analyzer", OptionGroup.DiffractedOptics,
                    $"Analyzer crystal: {analyzer.Crystal}, acceptance {SceneNumberFormat.Deg(analyzer.AcceptanceDeg)} (schematic position)", DetectorArm, 0.85 * R2);
            }

            if (diffracted.ReceivingSlit is { } receiving)
            {
                double half = IsPositive(receiving.WidthMm) ? Factor * receiving.WidthMm / 2d : 0d;

                // The tooltip gives the angle the slit allows, when the result has it.
                Jaws("DiffractedOptics.ReceivingSlit", OptionGroup.DiffractedOptics,
                    $"Receiving slit: {SceneNumberFormat.Mm(receiving.WidthMm)}{(Point.Widths.ReceivingSlitDeg is { } recMew ? " (" + SceneNumberFormat.Deg(recMew) + ")" : string.Empty)}, {SceneNumberFormat.Mm(receiving.AxialLengthMm)} long in the axial direction",
                    DetectorArm, R2, -half, half);
            }

            if (diffracted.Monochromator is { } monochromator)
            {
                // The secondary monochromator angle of the source result appears in the tooltip
                // only when it is given.
                double? voltage = Point.Source.SecondaryMonochromatorTwoThetaDeg;
                Crystal("DiffractedOptics.Monochromator", OptionGroup.DiffractedOptics,
                    "Diffracted-beam monochromator: " + monochromator.Crystal + (voltage is { } two ? ", 2θ = " + SceneNumberFormat.Deg(two) : string.Empty) + Position(monochromator.DistanceToAxisMm),
                    DetectorArm, Place(monochromator.DistanceToAxisMm, 1.08, R2));
            }

        }

        /// <summary>The signed angle of the direct beam from the detector arm, in the scene plane.</summary>
        protected double BeamAngleDeg => double.IsFinite(Point.TwoThetaDeg) ? DetectorAngleDeg - Point.TwoThetaDeg : 0d;

        /// <summary>Whether the direct beam is drawn through the sample, so a cone along its way has to be drawn on both sides of it.</summary>
        protected virtual bool BeamCrossesTheSample => false;

        protected void AddDetector()
        {
            if (Setup.Detector is FlatAreaDetector or CurvedAreaDetector)
            {
                AddAreaDetector();
                return;
            }

            // Any detector that is neither an area detector nor a linear one is drawn as a point
            // detector.
            if (Setup.Detector is not LinearDetector linear)
            {
                // The point detector at the end of the arm.
                Box("Detector.Point", OptionGroup.Detector, SceneRole.Fill, "Point detector",
                    DetectorArm, R2 + 3d * Unit, R2 + 13d * Unit, -5d * Unit, 5d * Unit);
                return;
            }

            int channels = ChannelCount(linear);
            // A linear detector without a positive length gets zero length. It still gets its
            // outline, but its ticks collapse onto the arm.
            double length = IsPositive(linear.ActiveLengthMm) ? Factor * linear.ActiveLengthMm : 0d;
            string read = linear.UsedWindowMm is { } used ? $", {SceneNumberFormat.Mm(used)} used" : string.Empty;
            string covered = Point.Widths.CoverageDeg is { } coverage ? $", covers {SceneNumberFormat.Deg(coverage)}" : string.Empty;
            string tooltip =
                $"1D detector ({(linear.IsCurved ? "curved" : "flat")}): {SceneNumberFormat.Mm(linear.ActiveLengthMm)} active length{read}, {channels} channels{covered}";

            double depth = 1.5 * Unit;
            if (linear.IsCurved)
            {
                // A curved detector is an arc of the arm radius with its active length.
                double angular = length / R2 * 180d / System.Math.PI;
                Primitives.Add(new SceneArc("Detector.Linear", OptionGroup.Detector, SceneRole.Outline, tooltip,
                    new ScenePoint(0d, 0d), R2, DetectorAngleDeg - angular / 2d, angular));
                Primitives.Add(new SceneArc("Detector.Linear", OptionGroup.Detector, SceneRole.Outline, tooltip,
                    new ScenePoint(0d, 0d), R2 + depth, DetectorAngleDeg - angular / 2d, angular));
            }
            else
            {
                Box("Detector.Linear", OptionGroup.Detector, SceneRole.Fill, tooltip,
                    DetectorArm, R2, R2 + depth, -length / 2d, length / 2d);
            }

            // Without a known channel count, no ticks are drawn.
            if (channels <= 0)
                return;

            // This is ceiling division, so at most MaxChannelTicks ticks are drawn. For example,
            // 3000 channels give a stride of 6 and 500 ticks.
            int stride = (channels + MaxChannelTicks - 1) / MaxChannelTicks;

            // One tick per channel, at most MaxChannelTicks of them: the others are stepped over.
            for (int channel = 0; channel < channels; channel += stride)
            {
                // Each tick sits at the centre of its channel. With 4 channels over 40 mm, the
                // offsets are -15, -5, 5 and 15.
                double offset = length * ((channel + 0.5d) / channels - 0.5d);
                Line("Detector.Linear.Channels", OptionGroup.Detector, SceneRole.Outline, tooltip,
                    OnSensor(offset, 0d), OnSensor(offset, depth));
            }

            // The note is added only when channels were skipped.
            if (stride > 1)
            {
                Primitives.Add(new SceneText("Detector.Linear.Channels", OptionGroup.Detector, SceneRole.Label, tooltip,
                    DetectorArm.At(R2 + 8d * Unit, 0d), $"{channels} channels, 1 of {stride} drawn", TextPlacement.Centered));
            }

            // A position on the detector, along its flat face or its arc, and behind it by the given depth.
            ScenePoint OnSensor(double offset, double behind)
            {
                if (!linear.IsCurved)
                    return DetectorArm.At(R2 + behind, offset);

                // On a curved detector an offset along the face is an arc length, so it is turned
                // into an angle from the arm, offset / R2 in radians.
                return ArmFrame.Detector(DetectorAngleDeg + offset / R2 * 180d / System.Math.PI).At(R2 + behind, 0d);
            }
        }

        private void AddAreaDetector()
        {
            (double low, double high) = AreaExtent(inPlane: true)!.Value;

            string tooltip = AreaDetectorTooltip();
            double depth = 1.5 * Unit;
            ScenePoint center = new(0d, 0d);

            double poniAngle;
            double distance;
            ScenePoint near, far;
            Func<double, double> onFace;

            if (Setup.Detector is FlatAreaDetector flat)
            {
                // The flat face is turned by its arm angle and by its tilt in this plane.
                double tilt = flat.ArmPlane == DiffractionPlane.Vertical ? -flat.Rot2Deg : flat.Rot1Deg;
                // The angle of the PONI normal in the scene is measured from the direct beam, not
                // from the detector arm of this scene.
                poniAngle = BeamAngleDeg + flat.ArmTwoThetaDeg + tilt;
                ArmFrame armFrame = ArmFrame.Detector(poniAngle);
                distance = flat.DistanceMm;
                Box("Detector.FlatArea", OptionGroup.Detector, SceneRole.Fill, tooltip,
                    armFrame, distance, distance + depth, low, high);

                near = armFrame.At(distance, low);
                far = armFrame.At(distance, high);
                onFace = (angle) =>
                {
                    double across = System.Math.Cos((angle - poniAngle) * System.Math.PI / 180d);
                    // At 90° or more from the PONI normal, a ray never meets the flat face, so NaN
                    // is returned instead of dividing by a cosine near zero.
                    if (across <= 1e-9d)
                        return double.NaN;
                    double offset = distance * System.Math.Tan((angle - poniAngle) * System.Math.PI / 180d);
                    // Along a ray at angle φ from the normal, the face is reached at D / cos φ,
                    // and only where the offset D·tan φ falls within the extent. For example, D =
                    // 100 mm at φ = 20° gives an offset of 36.4 mm at a range of 106.4 mm.
                    return offset >= low && offset <= high ? distance / across : double.NaN;
                };
            }
            else
            {
                // A curved detector is an arc of its own circle.
                var curved = (CurvedAreaDetector)Setup.Detector;
                double radius = curved.RadiusMm;
                // The arc of a curved detector is also measured from the direct beam.
                double start = BeamAngleDeg + curved.AngularStartDeg;
                double sweep = curved.AngularEndDeg - curved.AngularStartDeg;
                Primitives.Add(new SceneArc("Detector.CurvedArea", OptionGroup.Detector, SceneRole.Outline, tooltip,
                    center, radius, start, sweep));
                Primitives.Add(new SceneArc("Detector.CurvedArea", OptionGroup.Detector, SceneRole.Outline, tooltip,
                    center, radius + depth, start, sweep));
                near = ArmFrame.Detector(start).At(radius, 0d);
                far = ArmFrame.Detector(start + sweep).At(radius, 0d);
                // Only rays inside the swept arc meet a curved face; every other ray gets NaN.
                onFace = (angle) => angle >= start && angle <= start + sweep ? radius : double.NaN;
            }

            // The extent of the detector in this plane, as the angles 2θ of its two edges
            // read from the sample.
            double half2Theta = System.Math.Atan2(near.Y, near.X) * 180d / System.Math.PI - BeamAngleDeg;
            double half2ThetaOther = System.Math.Atan2(far.Y, far.X) * 180d / System.Math.PI - BeamAngleDeg;
            string coverage =
                $"Coverage of the area detector in this plane: from {SceneNumberFormat.Deg(System.Math.Min(half2Theta, half2ThetaOther))} to {SceneNumberFormat.Deg(System.Math.Max(half2Theta, half2ThetaOther))} {TwoTheta}";
            Line("Detector.Area.Coverage", OptionGroup.Detector, SceneRole.Guide, coverage, center, near, isDashed: true);
            Line("Detector.Area.Coverage", OptionGroup.Detector, SceneRole.Guide, coverage, center, far, isDashed: true);

            double twoTheta = Point.TwoThetaDeg;
            // Without a finite 2θ, the Debye cone has no direction, so only the detector and its
            // coverage are drawn.
            if (!double.IsFinite(twoTheta))
                return;

            bool onDetector = Point.AreaDetector?.IsOnDetector ?? false;
            string fraction = Point.AreaDetector is { } area && double.IsFinite(area.ChiCoverage)
                ? ", " + SceneNumberFormat.Number(100d * area.ChiCoverage) + "% of the ring on the detector"
                : string.Empty;
            string coneTooltip =
                $"Debye cone at {TwoTheta} = {SceneNumberFormat.Deg(twoTheta)}: {(onDetector ? "on" : "off")} the detector{fraction}";

            var cone = (double sign) =>
            {
                double angle = BeamAngleDeg + sign * twoTheta;
                double range = onFace(angle);
                Line("Detector.Area.Cone", OptionGroup.Detector, SceneRole.Guide, coneTooltip, center,
                    ArmFrame.Detector(angle).At(double.IsFinite(range) ? range : DetectorDistance, 0d),
                    isDashed: true);
            };

            // In reflection only the side of the arm is drawn; in transmission the mirror line at
            // -2θ is drawn as well.
            foreach (double sign in BeamCrossesTheSample ? new[] { 1d, -1d } : new[] { 1d })
                cone(sign);
        }

        /// <summary>The number of channels of a linear detector (0 when unknown).</summary>
        private static int ChannelCount(LinearDetector linear)
        {
            if (linear.ChannelCount is { } stated)
                return System.Math.Max(stated, 0);

            // A zero or non-finite pitch makes the quotient non-finite, and then the count is 0
            // instead of an overflowing cast.
            double quotient = linear.ActiveLengthMm / linear.EffectiveChannelPitchMm;
            return double.IsFinite(quotient) && quotient >= 1d
                ? (int)System.Math.Min(System.Math.Round(quotient), int.MaxValue)
                : 0;
        }
    }

    /// <summary>The drawing of a detector front map, in millimetres over the face.</summary>
    private sealed class FrontDraft(SceneRequest request, DetectorFrontData data, FrontRing? current) : SceneDraft(request)
    {
        public DiffractometerScene Build()
        {
            // The map comes first, so gaps, outline, rings and the beam center are listed after it
            // and drawn over it.
            AddMap();
            AddGaps();
            AddFace();
            AddRings();
            AddCurrentRing();
            AddBeamCenter();

            // The face is drawn in millimetres as they are, with a factor of 1, because the map
            // cells are already true size.
            return new DiffractometerScene(Primitives, FrontBounds(), 1d, []);
        }

        private void AddMap()
        {
            FrontMap? map = data.Map;
            // A map without rows or columns is not drawn.
            if (map is null || map.Rows <= 0 || map.Columns <= 0)
                return;

            FrontMapQuantity quantity = Options.FrontMapQuantity;
            IReadOnlyList<double> values = map.ValuesOf(quantity);

            double low = double.PositiveInfinity, high = double.NegativeInfinity;
            for (int i = 0; i < values.Count; i++)
            {
                double value = values[i];
                // Inactive cells and non-finite values are left out of the range, so a masked or
                // NaN pixel does not stretch the colour scale.
                if (!map.IsActive[i] || !double.IsFinite(value))
                    continue;

                low = System.Math.Min(low, value);
                high = System.Math.Max(high, value);
            }

            // If no active cell held a finite value, low is still +∞ and high -∞, so there is no
            // range to colour.
            if (low > high)
                return;

            // Every map quantity other than χ is labelled as 2θ.
            string symbol = quantity == FrontMapQuantity.Chi ? "χ" : TwoTheta;
            string tooltip =
                $"{symbol} map over the detector: from {SceneNumberFormat.Deg(low)} (dark) to {SceneNumberFormat.Deg(high)} (light)";

            Primitives.Add(new SceneRaster("Detector.Area.Map", OptionGroup.Detector, SceneRole.Fill, tooltip,
                new ScenePoint(0d, 0d), map.CellWidthMm, map.CellHeightMm, map.Rows, map.Columns, values, map.IsActive, low, high));
        }

        private void AddGaps()
        {
            // The dead gaps between the modules of a flat detector, drawn over the cells.
            if (Setup.Detector is not FlatAreaDetector detector)
                return;

            // The ranges are counted in pixels and turned into millimetres by the pixel size. Each
            // gap spans the full other side of the face.
            int columns = detector.ColumnCount;
            int rows = detector.RowCount;
            foreach ((int first, int last) in DiffractometerSceneBuilder.Gaps(detector.ModuleColumns, detector.GapColumns, columns))
                Rectangle("Detector.Area.Gap", "Dead gap between detector modules",
                    first * detector.PixelWidthMm, last * detector.PixelWidthMm, 0d, data.HeightMm);

            foreach ((int first, int last) in DiffractometerSceneBuilder.Gaps(detector.ModuleRows, detector.GapRows, rows))
                Rectangle("Detector.Area.Gap", "Dead gap between detector modules",
                    0d, data.WidthMm, first * detector.PixelHeightMm, last * detector.PixelHeightMm);
        }

        private void AddFace()
        {
            string key = data.IsCurved ? "Detector.CurvedArea" : "Detector.FlatArea";
            // A curved face is shown unrolled, so its width is the arc length.
            string unroll = data.IsCurved ? " (unrolled: the width is the arc length)" : string.Empty;
            string tooltip = $"{AreaDetectorTooltip()}{unroll}. Seen from the sample; the rings cover {SceneNumberFormat.Deg(data.TwoThetaMinDeg)} to {SceneNumberFormat.Deg(data.TwoThetaMaxDeg)}";
            Polygon(key, OptionGroup.Detector, SceneRole.Outline, tooltip,
                new ScenePoint(0d, 0d), new ScenePoint(data.WidthMm, 0d), new ScenePoint(data.WidthMm, data.HeightMm), new ScenePoint(0d, data.HeightMm));
        }

        private void AddRings()
        {
            foreach (FrontRing ring in data.Rings)
            {
                string tooltip = RingTooltip("Debye ring", ring);
                foreach (IReadOnlyList<ScenePoint> segment in ring.Segments)
                    Primitives.Add(new ScenePolyline("Detector.Area.Ring", OptionGroup.Detector, SceneRole.Guide, tooltip, segment, IsDashed: true));

                // The ring of the current point is labelled by its own label instead.
                if (current is { Segments.Count: > 0 } && System.Math.Abs(current.TwoThetaDeg - ring.TwoThetaDeg) < 1e-9)
                    continue;

                if (LabelAnchor(ring, data.BeamCenter) is { } anchor)
                    Primitives.Add(new SceneText("Detector.Area.Ring", OptionGroup.Detector, SceneRole.Label, tooltip,
                        anchor, SceneNumberFormat.Deg(ring.TwoThetaDeg), TextPlacement.Above));
            }
        }

        private static string RingTooltip(string name, FrontRing ring)
        {
            string fraction = double.IsFinite(ring.ChiCoverage)
                ? ", " + SceneNumberFormat.Number(100d * ring.ChiCoverage) + "% of the ring on active pixels"
                : string.Empty;
            return $"{name}: {TwoTheta} = {SceneNumberFormat.Deg(ring.TwoThetaDeg)}{fraction}";
        }

        /// <summary>
        /// The anchor of a ring's label: its point most nearly straight above the beam center, or
        /// else the highest point of its longest segment.
        /// </summary>
        private static ScenePoint? LabelAnchor(FrontRing ring, ScenePoint? beamCenter)
        {
            if (beamCenter is { } center)
            {
                ScenePoint? best = null;
                double highest = double.NegativeInfinity;
                foreach (IReadOnlyList<ScenePoint> segment in ring.Segments)
                {
                    foreach (ScenePoint point in segment)
                    {
                        double dx = point.X - center.X, dy = point.Y - center.Y;
                        double length = System.Math.Sqrt(dx * dx + dy * dy);
                        // A point on the beam center itself has no direction and is skipped.
                        if (length <= 0d)
                            continue;

                        // dy / length is the sine of the direction from the beam center, so the
                        // largest value is the point most nearly straight above it, whatever the
                        // ring radius.
                        double toward = dy / length;
                        if (toward <= highest)
                            continue;

                        highest = toward;
                        best = point;
                    }
                }

                // A ring whose points all lie on the beam center falls through to the longest
                // segment.
                if (best is not null)
                    return best;
            }

            IReadOnlyList<ScenePoint>? longest = null;
            foreach (IReadOnlyList<ScenePoint> segment in ring.Segments)
            {
                if (longest is null || segment.Count > longest.Count)
                    longest = segment;
            }

            // A ring with no points gets no label.
            if (longest is null || longest.Count <= 0)
                return null;

            ScenePoint label = longest[0];
            foreach (ScenePoint point in longest)
            {
                if (point.Y > label.Y)
                    label = point;
            }

            return label;
        }

        private void AddCurrentRing()
        {
            if (current is null)
                return;

            string tooltip = RingTooltip("Current point", current);
            foreach (IReadOnlyList<ScenePoint> segment in current.Segments)
                Primitives.Add(new ScenePolyline("Detector.Area.CurrentRing", OptionGroup.Detector, SceneRole.Beam, tooltip, segment));

            if (LabelAnchor(current, data.BeamCenter) is { } anchor)
                Primitives.Add(new SceneText("Detector.Area.CurrentRing", OptionGroup.Detector, SceneRole.Label, tooltip,
                    anchor, "2θ = " + SceneNumberFormat.Deg(current.TwoThetaDeg), TextPlacement.Above));
        }

        private void AddBeamCenter()
        {
            if (data.BeamCenter is not { } center)
                return;

            // The cross is 3% of the larger side of the face, and the circle has half that radius.
            double half = 0.03 * System.Math.Max(data.WidthMm, data.HeightMm);
            string where = data.BeamOnDetector ? "on an active pixel" : "outside the active area";
            string tooltip =
                $"Direct beam center ({where}): x {SceneNumberFormat.Mm(center.X)}, y {SceneNumberFormat.Mm(center.Y)} from the corner of pixel (0, 0)";
            Line("Detector.Area.BeamCenter", OptionGroup.Detector, SceneRole.Outline, tooltip,
                new ScenePoint(center.X - half, center.Y), new ScenePoint(center.X + half, center.Y));
            Line("Detector.Area.BeamCenter", OptionGroup.Detector, SceneRole.Outline, tooltip,
                new ScenePoint(center.X, center.Y - half), new ScenePoint(center.X, center.Y + half));
            Primitives.Add(new SceneCircle("Detector.Area.BeamCenter", OptionGroup.Detector, SceneRole.Outline, tooltip,
                center, half / 2d));
        }

        /// <summary>The bounds of the drawing, with a margin and the beam center kept inside when it is close.</summary>
        private SceneBounds FrontBounds()
        {
            double x0 = 0d, y0 = 0d, x1 = data.WidthMm, y1 = data.HeightMm;
            double maximum = System.Math.Max(data.WidthMm, data.HeightMm);
            // A beam center within one face size of the face centre is kept in view, so a center
            // just off the face is still drawn. A center farther away does not stretch the bounds.
            if (data.BeamCenter is { } center
                && System.Math.Abs(center.X - data.WidthMm / 2d) <= maximum
                && System.Math.Abs(center.Y - data.HeightMm / 2d) <= maximum)
            {
                x0 = System.Math.Min(x0, center.X); y0 = System.Math.Min(y0, center.Y);
                x1 = System.Math.Max(x1, center.X); y1 = System.Math.Max(y1, center.Y);
            }

            // The margin is 8% of the larger side, on every edge.
            double margin = 0.08 * maximum;
            return new SceneBounds(x0 - margin, y0 - margin, x1 + margin, y1 + margin);
        }

        private void Rectangle(string key, string tooltip, double x0, double x1, double y0, double y1)
        {
            Polygon(key, OptionGroup.Detector, SceneRole.Fill, tooltip,
                new ScenePoint(x0, y0), new ScenePoint(x1, y0), new ScenePoint(x1, y1), new ScenePoint(x0, y1));
        }
    }

    /// <summary>The scene of the transmission geometry: a flat plate or a capillary.</summary>
    private sealed class TransmissionDraft : EquatorialPlaneDraft
    {
        /// <summary>The number of the vertices of the outline of a capillary.</summary>
        private const int CapillarySegments = 96;

        private readonly ArmFrame sourceArm = ArmFrame.Source(0d);
        private readonly TransmissionResult? transmission;
        private readonly TransmissionPlateSample? plate;
        private readonly CapillarySample? capillary;
        private readonly TransmissionBeamKind kind;

        /// <summary>The centre of the sample in the scene frame, moved toward the source by its displacement.</summary>
        private readonly ScenePoint center;

        /// <summary>Half of the equatorial width of the beam at the axis, in millimetres.</summary>
        private readonly double beamHalf;

        /// <summary>The distance from the axis rearward to the drawn starting point of the beam, in millimetres.</summary>
        private readonly double start;

        private readonly double convergenceDistance;

        /// <summary>The directions along the plate and normal to it, at the incidence angle ω.</summary>
        private readonly (double, double) along;

        private readonly (double, double) normal;
        private readonly double half;
        private readonly double thickness;

        /// <summary>The edges of the beam where it meets the sample.</summary>
        private ScenePoint onSampleLow, onSampleHigh;
        private bool hasBeam;

        /// <summary>
        /// In transmission, the detector arm lies at 2θ from the direct beam, not at the exit
        /// angle.
        /// </summary>
        public TransmissionDraft(SceneRequest request) : base(request, request.Point.TwoThetaDeg)
        {
            transmission = Point.Transmission;
            plate = Setup.Sample as TransmissionPlateSample;
            capillary = Setup.Sample as CapillarySample;
            kind = transmission?.Beam.Kind ?? TransmissionBeamKind.Undefined;

            double alongBeamMm = plate?.DisplacementAlongBeamMm ?? capillary?.DisplacementAlongBeamMm ?? 0d;
            double acrossBeamMm = capillary?.DisplacementAcrossBeamMm ?? 0d;
            // The sample centre moves to negative x by its displacement along the beam, on the
            // side of the source at -R1, and across the beam by the capillary displacement. A
            // non-finite displacement counts as zero.
            center = new ScenePoint(-Factor * Finite(alongBeamMm), -Factor * Finite(acrossBeamMm));

            double widthMm = transmission?.Beam.EquatorialWidthMm ?? double.NaN;
            // With no positive beam width, beamHalf stays at 0 and AddIncidentBeam draws nothing.
            beamHalf = IsPositive(widthMm) ? Factor * widthMm / 2d : 0d;

            start = kind switch
            {
                TransmissionBeamKind.Parallel when Setup.IncidentOptics.Mirror is { } mirror
                    => System.Math.Min(Place(mirror.DistanceToAxisMm, 0.75, R1), R1),
                TransmissionBeamKind.Convergent => FocusingDistance,
                _ => R1,
            };

            // With a focusing optic but no positive focus distance, the beam converges at R2, that
            // is, at the detector.
            convergenceDistance = Setup.IncidentOptics.Focusing is not { } focusing
                ? double.NaN
                : focusing.FocusDistanceMm is { } focus && IsPositive(focus) ? focus : R2;

            (double sin, double cos) = System.Math.SinCos((double.IsFinite(Point.OmegaDeg) ? Point.OmegaDeg : 90d) * System.Math.PI / 180d);
            // along lies in the plate surface at -ω from the beam, and normal is perpendicular to
            // it, so OnPlate rotates plate coordinates into the scene.
            along = (cos, -sin);
            normal = (sin, cos);
            half = plate is null ? 0d : Factor * plate.LengthMm / 2d;
            thickness = plate is null ? 0d : Factor * plate.ThicknessMm;
        }

        protected override bool BeamCrossesTheSample => true;

        public DiffractometerScene Build()
        {
            AddGuides();
            AddIncidentBeam();
            AddDiffractedBeam();
            AddCentralRays();
            // The plate or capillary is drawn after the beams, so it lies over them.
            if (plate is not null) AddPlate();
            else AddCapillary();
            AddSource();
            AddIncidentOptics();
            AddDiffractedOptics();
            AddDetector();
            AddDimensions();
            AddAngles();

            var bounds = new SceneBounds(-1.3 * Radius, -0.45 * Radius, 1.3 * Radius, 1.3 * Radius);
            return new DiffractometerScene(Primitives, bounds, Factor, []);
        }

        private static double Finite(double value) => double.IsFinite(value) ? value : 0d;

        /// <summary>Where the focusing optic is drawn: at 0.6 of the goniometer radius.</summary>
        private double FocusingDistance => 0.6 * R1;

        private ScenePoint Mid(double u) => new(center.X + u * along.Item1, center.Y + u * along.Item2);

        /// <summary>A point on the scene of the plate, along it by <paramref name="u"/> and normal to it by <paramref name="v"/>.</summary>
        private ScenePoint OnPlate(double u, double v)
            => new(center.X + u * along.Item1 + v * normal.Item1, center.Y + u * along.Item2 + v * normal.Item2);

        private double BeamHalfAt(double x) => kind switch
        {
            TransmissionBeamKind.Divergent => beamHalf * (R1 + x) / R1,
            TransmissionBeamKind.Convergent when IsPositive(convergenceDistance) =>
                beamHalf * (convergenceDistance - x) / convergenceDistance,
            _ => beamHalf,
        };

        /// <summary>The point the beam through <paramref name="target"/> is drawn from.</summary>
        private ScenePoint RayStart(ScenePoint target)
        {
            if (kind == TransmissionBeamKind.Convergent && IsPositive(convergenceDistance) &&
                target.X < convergenceDistance)
            {
                // The ray through the focus and the target, drawn back to the start of the beam.
                double t = (-start - target.X) / (target.X - convergenceDistance);
                // For example, with a focus at f = 100, a target (0, 2) and start = 60, t = 0.6
                // and the ray starts at (-60, 3.2).
                return new ScenePoint(target.X + t * (target.X - convergenceDistance), target.Y + t * target.Y);
            }

            return kind switch
            {
                TransmissionBeamKind.Divergent => new ScenePoint(-R1, 0d),
                _ => new ScenePoint(-start, target.Y),
            };
        }

        private void AddGuides()
        {
            var sample = new ScenePoint(0d, 0d);
            Primitives.Add(new SceneCircle("Goniometer.Circle", OptionGroup.Geometry, SceneRole.Guide,
                "Goniometer circle: R1 = " + SceneNumberFormat.Mm(R1), sample, R1, IsDashed: true));
            double secondary = Setup.Goniometer.EffectiveSecondaryRadiusMm;
            // The secondary circle is drawn only when it differs from R1, so a single circle is
            // not drawn twice.
            if (IsPositive(secondary) && secondary != R1)
            {
                Primitives.Add(new SceneCircle("Goniometer.Circle", OptionGroup.Geometry, SceneRole.Guide,
                    "Secondary circle: R2 = " + SceneNumberFormat.Mm(secondary), sample, secondary, IsDashed: true));
            }
        }

        /// <summary>The tooltip of the incident beam, with its form and what sets it.</summary>
        private string BeamTooltip()
        {
            // Only called after AddIncidentBeam has checked that transmission is not null.
            TransmissionBeam beam = Point.Transmission!.Beam;
            string form = kind switch
            {
                TransmissionBeamKind.Parallel => "parallel",
                TransmissionBeamKind.Divergent => "divergent",
                TransmissionBeamKind.Convergent => "convergent, focused " + SceneNumberFormat.Mm(convergenceDistance) + " past the axis",
                _ => "undefined",
            };
            return $"Incident beam ({form}, set by {DefinitionText(beam.DefinedBy)}): {SceneNumberFormat.Mm(beam.EquatorialWidthMm)} wide at the axis, " +
                   $"local divergence {SceneNumberFormat.Deg(beam.LocalDivergenceDeg)}";
        }

        private static string DefinitionText(TransmissionBeamDefinition definition) => definition switch
        {
            TransmissionBeamDefinition.Focusing => "the focusing optic",
            TransmissionBeamDefinition.Synchrotron => "the synchrotron beam",
            TransmissionBeamDefinition.Mirror => "the mirror",
            TransmissionBeamDefinition.Collimator => "the collimator",
            TransmissionBeamDefinition.DivergenceSlit => "the divergence slit",
            _ => "no optics",
        };

        private string OverflowTooltip()
        {
            double fraction = transmission!.BeamFractionOnSample;
            string what = plate is not null
                ? "the " + SceneNumberFormat.Mm(plate.LengthMm) + " plate"
                : "the " + SceneNumberFormat.Mm(capillary!.DiameterMm) + " capillary";
            return $"The beam is wider than {what}: {SceneNumberFormat.Number(100d * fraction)}% of it meets the sample";
        }

        private bool Overflows => transmission is not null && transmission.BeamFractionOnSample < 1d;

        private void AddIncidentBeam()
        {
            // An undefined beam or one without width draws neither the incident nor the diffracted
            // beam, because hasBeam stays false.
            if (transmission is null || kind == TransmissionBeamKind.Undefined || beamHalf <= 0d)
                return;

            hasBeam = true;
            string tooltip = BeamTooltip();
            string overflow = OverflowTooltip();

            // Where the beam meets the sample: along the plate by its footprint, or across the
            // capillary by the width of the beam.
            ScenePoint low, high;
            IlluminationResult? illumination;
            double span;
            double sourceHalf;
            double opposite;
            if (plate is not null && (illumination = Point.Illumination) is not null)
            {
                // The footprint along the plate is clamped to the larger of 1.25 plate lengths and
                // 20 units, so a grazing beam does not run off the drawing.
                span = System.Math.Max(1.25 * half, 20d * Unit);
                sourceHalf = Extent(illumination.SourceSideMm, span);
                opposite = Extent(illumination.OppositeSideMm, span);
                low = Mid(-sourceHalf);
                high = Mid(opposite);
                // Where a side overflows, the part that meets the sample stops at the plate edge,
                // and the rest is drawn as overflow.
                onSampleLow = Overflows && sourceHalf > half ? Mid(-half) : low;
                onSampleHigh = Overflows && opposite > half ? Mid(half) : high;
            }
            else
            {
                // Without a plate footprint, the beam is cut straight across at the sample centre,
                // at the width it has there.
                double meetsAt = BeamHalfAt(center.X);
                double capillaryHalf = capillary is null ? 0d : Factor * capillary.DiameterMm / 2d;
                low = new ScenePoint(center.X, -meetsAt);
                high = new ScenePoint(center.X, meetsAt);
                onSampleLow = Overflows
                    ? new ScenePoint(center.X, System.Math.Clamp(center.Y - capillaryHalf, -meetsAt, meetsAt)) : low;
                onSampleHigh = Overflows
                    ? new ScenePoint(center.X, System.Math.Clamp(center.Y + capillaryHalf, -meetsAt, meetsAt)) : high;
            }

            AddIncomingSection(tooltip);

            // The part of the beam that meets the sample, and the parts beside it that miss it.
            ScenePoint endLow = RayStart(onSampleLow), endHigh = RayStart(onSampleHigh);
            Polygon("IncidentOptics.Beam", OptionGroup.IncidentOptics, SceneRole.Beam, tooltip,
                endLow, endHigh, onSampleHigh, onSampleLow);
            // The points are the same unless clipping moved them, so this comparison means that
            // this side overflows.
            if (onSampleLow != low)
            {
                Polygon("Sample.Overflow", OptionGroup.Sample, SceneRole.Overflow, overflow,
                    RayStart(low), endLow, onSampleLow, low);
            }
            if (onSampleHigh != high)
            {
                Polygon("Sample.Overflow", OptionGroup.Sample, SceneRole.Overflow, overflow,
                    endHigh, RayStart(high), high, onSampleHigh);
            }

            // Each outer edge is drawn as overflow where its side missed the sample, and as beam
            // otherwise.
            foreach ((ScenePoint meets, bool overflows) in new[] { (low, onSampleLow != low), (high, onSampleHigh != high) })
            {
                if (overflows)
                    Line("Sample.Overflow", OptionGroup.Sample, SceneRole.Overflow, overflow, RayStart(meets), meets);
                else
                    Line("IncidentOptics.Beam", OptionGroup.IncidentOptics, SceneRole.Beam, tooltip, RayStart(meets), meets);
            }

            if (kind == TransmissionBeamKind.Convergent && IsPositive(convergenceDistance))
                AddConvergence(low, high);
        }

        /// <summary>The piece of the incident beam between the source and the optic the beam is drawn from.</summary>
        private void AddIncomingSection(string tooltip)
        {
            // A beam drawn from the source itself needs no extra piece.
            if (start >= R1)
                return;

            // A focussed beam has its own width at the optic; the others keep the width they have
            // at the axis.
            double half = kind == TransmissionBeamKind.Convergent ? BeamHalfAt(-start) : beamHalf;
            var source = sourceArm.At(R1, 0d);
            Polygon("IncidentOptics.Beam", OptionGroup.IncidentOptics, SceneRole.Beam, tooltip,
                [source, new ScenePoint(-start, half), new ScenePoint(-start, -half)]);
        }

        /// <summary>The focus of a convergent beam, with its edges, placed where the setup puts it.</summary>
        private void AddConvergence(ScenePoint low, ScenePoint high)
        {
            var focus = new ScenePoint(convergenceDistance, 0d);
            string tooltip = "Focus of the convergent beam: " + SceneNumberFormat.Mm(convergenceDistance) + " past the axis, along the direct beam";
            Line("IncidentOptics.Focusing", OptionGroup.IncidentOptics, SceneRole.Guide, tooltip, low, focus, isDashed: true);
            Line("IncidentOptics.Focusing", OptionGroup.IncidentOptics, SceneRole.Guide, tooltip, high, focus, isDashed: true);
            Primitives.Add(new SceneCircle("IncidentOptics.Focusing", OptionGroup.IncidentOptics, SceneRole.Guide, tooltip,
                focus, 1.2d * Unit));
        }

        private void AddDiffractedBeam()
        {
            if (!hasBeam)
                return;

            // The edge farther across the detector arm first.
            ScenePoint low = onSampleLow, high = onSampleHigh;
            // The edges are swapped so that low is the one farther across the detector arm. This
            // keeps the polygon below from crossing itself.
            if (DetectorArm.Across(low) < DetectorArm.Across(high))
                (low, high) = (high, low);

            // A parallel beam keeps its width up to the detector; otherwise a point detector reads
            // it through the width of its receiving slit, and any other detector at one point.
            ScenePoint farthest;
            ScenePoint nearest;
            if (kind == TransmissionBeamKind.Parallel)
            {
                // A parallel beam keeps its offsets across the arm up to the detector.
                farthest = DetectorArm.At(R2, DetectorArm.Across(low));
                nearest = DetectorArm.At(R2, DetectorArm.Across(high));
            }
            else
            {
                // Only a point detector with a positive receiving slit gives a width at the
                // detector. Any other detector closes the beam to a point.
                double half = Setup.Detector is PointDetector && Setup.DiffractedOptics.ReceivingSlit is { } slit && IsPositive(slit.WidthMm)
                    ? Factor * slit.WidthMm / 2d
                    : 0d;
                farthest = DetectorArm.At(R2, -half);
                nearest = DetectorArm.At(R2, half);
            }

            string tooltip = "Diffracted beam: " + TwoTheta + " = " + SceneNumberFormat.Deg(Point.TwoThetaDeg);
            Polygon("DiffractedOptics.Beam", OptionGroup.DiffractedOptics, SceneRole.Beam, tooltip, low, high, nearest, farthest);
            Line("DiffractedOptics.Beam", OptionGroup.DiffractedOptics, SceneRole.Beam, tooltip, low, farthest);
            Line("DiffractedOptics.Beam", OptionGroup.DiffractedOptics, SceneRole.Beam, tooltip, high, nearest);
        }

        /// <summary>The central rays of the incident and the diffracted beam, and the direct beam past the sample.</summary>
        private void AddCentralRays()
        {
            var sample = new ScenePoint(0d, 0d);

            // The incident central ray runs from the source along the direct beam.
            Line("IncidentOptics.CentralRay", OptionGroup.IncidentOptics, SceneRole.Beam,
                "Incident central ray, along the direct beam: " + SceneNumberFormat.Mm(R1) + " from the source", sourceArm.At(R1, 0d), sample, isDashed: true);
            Line("DiffractedOptics.CentralRay", OptionGroup.DiffractedOptics, SceneRole.Beam,
                "Diffracted central ray: " + TwoTheta + " = " + SceneNumberFormat.Deg(Point.TwoThetaDeg), sample, DetectorArm.At(R2, 0d), isDashed: true);

            string prolonged = Point.Transmission?.Plate?.DirectBeamTransmission is { } through
                ? ": " + SceneNumberFormat.Number(100d * through) + "% of it crosses the plate"
                : string.Empty;
            Line("IncidentOptics.DirectBeam", OptionGroup.IncidentOptics, SceneRole.Guide,
                "Direct beam, past the sample" + prolonged, sample, new ScenePoint(0.9 * R2, 0d), isDashed: true);
        }

        /// <summary>The flat plate of the transmission mode, with its paths and its illuminated length.</summary>
        private void AddPlate()
        {
            var plate = this.plate!;
            var result = Point.Transmission?.Plate;

            string thick = SceneNumberFormat.Mm(plate.ThicknessMm) + " thick";
            string tilt = double.IsFinite(Point.OmegaDeg)
                ? "; " + Omega + " = " + SceneNumberFormat.Deg(Point.OmegaDeg) + " between the beam and the surface"
                : string.Empty;
            string thickened = result?.MuT is { } muT ? "; " + Mu + "t = " + SceneNumberFormat.Number(muT) : string.Empty;
            Polygon("Sample.Plate", OptionGroup.Sample, SceneRole.Fill,
                $"Flat plate in transmission: {SceneNumberFormat.Mm(plate.LengthMm)} long, {SceneNumberFormat.Mm(plate.AxialWidthMm)} wide, {thick}{tilt}{thickened}",
                OnPlate(-half, -thickness / 2d), OnPlate(half, -thickness / 2d), OnPlate(half, thickness / 2d), OnPlate(-half, thickness / 2d));

            // The paths inside the plate, along the incident and the diffracted directions.
            if (result is not null)
            {
                // (1, 0) is the direction of the direct beam, and the diffracted direction is at
                // 2θ from it.
                AddPath((1d, 0d), "Incident path through the plate: " + SceneNumberFormat.Mm(result.IncidentPathMm) + " (" +
                    SceneNumberFormat.Deg(result.IncidenceFromNormalDeg) + " from the normal)");
                (double sin, double cos) = System.Math.SinCos(Point.TwoThetaDeg * System.Math.PI / 180d);
                AddPath((cos, sin), "Diffracted path through the plate: " + SceneNumberFormat.Mm(result.DiffractedPathMm) + " (" +
                    SceneNumberFormat.Deg(result.ExitFromNormalDeg) + " from the normal)");
            }

            if (!hasBeam || Point.Illumination is null)
                return;

            Line("Sample.IlluminatedLength", OptionGroup.Sample, SceneRole.Illuminated,
                $"Illuminated length of the plate: {SceneNumberFormat.Mm(Point.Illumination.OnSampleMm)} (beam footprint {SceneNumberFormat.Mm(Point.Illumination.TotalMm)})",
                onSampleLow, onSampleHigh);

            AddEccentricity(plate.DisplacementAlongBeamMm, 0d);
        }

        /// <summary>A path through the plate along a direction in its plane, through its middle.</summary>
        private void AddPath((double X, double Y) direction, string tooltip)
        {
            double normal = direction.X * this.normal.Item1 + direction.Y * this.normal.Item2;
            // A direction lying in the plate never crosses it, so no path is drawn.
            if (System.Math.Abs(normal) < 1e-9d)
                return;

            // Over half the thickness, the distance along the direction is (t/2) / (direction ·
            // normal), so the line spans the plate from face to face.
            double stretch = thickness / 2d / normal;
            Line("Sample.Plate.Path", OptionGroup.Sample, SceneRole.Guide, tooltip,
                new ScenePoint(center.X - stretch * direction.X, center.Y - stretch * direction.Y),
                new ScenePoint(center.X + stretch * direction.X, center.Y + stretch * direction.Y));
        }

        /// <summary>The capillary, with the part of its section the beam meets.</summary>
        private void AddCapillary()
        {
            var capillary = this.capillary!;
            double radius = Factor * capillary.DiameterMm / 2d;
            string thickened = Point.Transmission?.Capillary?.MuR is { } muR ? "; " + Mu + "R = " + SceneNumberFormat.Number(muR) : string.Empty;
            var outline = new ScenePoint[CapillarySegments];
            for (int i = 0; i < CapillarySegments; i++)
            {
                (double sin, double cos) = System.Math.SinCos(2d * System.Math.PI * i / CapillarySegments);
                outline[i] = new ScenePoint(center.X + radius * cos, center.Y + radius * sin);
            }
            Polygon("Sample.Capillary", OptionGroup.Sample, SceneRole.Fill,
                $"Capillary: {SceneNumberFormat.Mm(capillary.DiameterMm)} in diameter, {SceneNumberFormat.Mm(capillary.LengthMm)} long{thickened}", outline);

            // The chord of the section the beam meets.
            if (hasBeam && Point.Transmission is { } result)
            {
                double meetsAt = BeamHalfAt(center.X);
                // The chord is the overlap of the beam with the section of the capillary; if they
                // do not overlap, nothing is drawn.
                double from = System.Math.Max(-meetsAt, center.Y - radius), to = System.Math.Min(meetsAt, center.Y + radius);
                if (to > from)
                {
                    Line("Sample.IlluminatedLength", OptionGroup.Sample, SceneRole.Illuminated,
                        "Illuminated part of the capillary section: " + SceneNumberFormat.Number(100d * result.SampleFractionIlluminated) + "% of it",
                        new ScenePoint(center.X, from), new ScenePoint(center.X, to));
                }

                // The part of the beam that passes beside the capillary.
                if (Overflows)
                {
                    string overflow = OverflowTooltip();
                    // The passing beam is drawn only on a side where the beam reaches past the
                    // capillary.
                    if (center.Y + radius < meetsAt)
                        Line("Sample.Overflow", OptionGroup.Sample, SceneRole.Overflow, overflow,
                            new ScenePoint(center.X, System.Math.Max(center.Y + radius, -meetsAt)),
                            new ScenePoint(center.X, meetsAt));
                    if (center.Y - radius > -meetsAt)
                        Line("Sample.Overflow", OptionGroup.Sample, SceneRole.Overflow, overflow,
                            new ScenePoint(center.X, -meetsAt),
                            new ScenePoint(center.X, System.Math.Min(center.Y - radius, meetsAt)));
                }
            }

            AddEccentricity(capillary.DisplacementAlongBeamMm, capillary.DisplacementAcrossBeamMm);
        }

        /// <summary>The displacement dimension, from the axis to the sample, when the sample is off the axis.</summary>
        private void AddEccentricity(double alongBeamMm, double acrossBeamMm)
        {
            // A sample on the axis has no displacement to show.
            if (center == new ScenePoint(0d, 0d))
                return;

            // The label gives the total displacement, √(along² + across²), while the tooltip gives
            // the two parts. For example, 3 mm and 4 mm give e = 5 mm.
            double global = System.Math.Sqrt(Finite(alongBeamMm) * Finite(alongBeamMm) + Finite(acrossBeamMm) * Finite(acrossBeamMm));
            string across = capillary is not null ? ", " + SceneNumberFormat.Mm(acrossBeamMm) + " across it" : string.Empty;
            Primitives.Add(new SceneDimension("Sample.Eccentricity", OptionGroup.Sample, SceneRole.Dimension,
                "Sample displacement from the goniometer axis: " + SceneNumberFormat.Mm(alongBeamMm) + " along the beam (toward the source)" + across,
                new ScenePoint(0d, 0d), center, "e = " + SceneNumberFormat.Mm(global)));
        }

        private void AddSource()
        {
            // The size of the source in this plane: the beam of a synchrotron, the apparent focus of a tube.
            double sizeMm = Point.Source.EquatorialSizeMm;
            double half = IsPositive(sizeMm) ? Factor * sizeMm / 2d : 0d;

            if (Setup.Source is SynchrotronSource)
            {
                AddUndulator(sourceArm, 2.5 * Unit);
                Line("Source.Focus", OptionGroup.Source, SceneRole.Outline,
                    "Beam size in this plane: " + SceneNumberFormat.Mm(sizeMm), sourceArm.At(R1, half), sourceArm.At(R1, -half));
                return;
            }

            SourceTubeBody(sourceArm, R1, R1 + 14d * Unit, 5d * Unit);
            Line("Source.Focus", OptionGroup.Source, SceneRole.Outline,
                "Apparent focus: " + SceneNumberFormat.Mm(sizeMm), sourceArm.At(R1, half), sourceArm.At(R1, -half));
        }

        private void AddIncidentOptics()
        {
            // The half-width of the beam at a distance from the axis, with a margin for the outline.
            double HalfAt(double distance) => System.Math.Max(BeamHalfAt(-distance), 0d) + 0.5 * Unit;

            // The half-width of a divergent beam narrowed to the aperture of a slit, when that is
            // not the aperture the beam has.
            double ApertureHalfAt(double distance, double apertureDeg)
            {
                double effective = Point.Illumination?.EffectiveApertureDeg ?? double.NaN;
                // The aperture of a slit is only drawn at its own width when the beam is
                // divergent, both apertures are positive and they differ. Otherwise the slit
                // follows the beam.
                if (kind != TransmissionBeamKind.Divergent || !IsPositive(apertureDeg) || !IsPositive(effective) ||
                    !double.IsFinite(apertureDeg) || !double.IsFinite(effective) || apertureDeg == effective)
                    return HalfAt(distance);

                // This is the ratio of the tangents of the half-angles, since π/360 turns degrees
                // into the radians of half the angle. For example, 1° against 0.5° gives about
                // 2.0.
                double ratio = System.Math.Tan(apertureDeg * System.Math.PI / 360d) / System.Math.Tan(effective * System.Math.PI / 360d);
                return System.Math.Max(BeamHalfAt(-distance), 0d) * ratio + 0.5 * Unit;
            }

            IncidentOptics optics = Setup.IncidentOptics;

            if (optics.Filter is { } filter)
            {
                double at = Place(filter.DistanceToAxisMm, 0.9, R1);
                Box("IncidentOptics.Filter", OptionGroup.IncidentOptics, SceneRole.Fill,
                    $"K-beta filter: {filter.Material}, {SceneNumberFormat.Mm(filter.ThicknessMm)}" + Position(filter.DistanceToAxisMm),
                    sourceArm, at - 0.4 * Unit, at + 0.4 * Unit, -5d * Unit, 5d * Unit);
            }

            if (optics.Monochromator is { } primary)
            {
                var voltage = Point.Source.PrimaryMonochromatorTwoThetaDeg;
                Crystal("IncidentOptics.Monochromator", OptionGroup.IncidentOptics,
                    "Incident monochromator: " + primary.Crystal + (voltage is { } two ? ", 2θ = " + SceneNumberFormat.Deg(two) : string.Empty) + Position(primary.DistanceToAxisMm),
                    sourceArm, Place(primary.DistanceToAxisMm, 0.82, R1));
            }

            if (optics.Focusing is { } focusing)
            {
                double at = FocusingDistance;
                double meetingAt = HalfAt(at);
                Box("IncidentOptics.Focusing", OptionGroup.IncidentOptics, SceneRole.Fill,
                    $"Focusing optic: {SceneNumberFormat.Mm(focusing.BeamWidthAtSampleMm)} wide at the sample, focal spot {SceneNumberFormat.Mm(focusing.FocalSpotSizeMm)} {SceneNumberFormat.Mm(convergenceDistance)} past the axis (schematic position)",
                    sourceArm, at - 6d * Unit, at + 6d * Unit, -(meetingAt + 2.5d * Unit), -meetingAt);
            }

            if (optics.Mirror is { } mirror)
            {
                double at = System.Math.Min(Place(mirror.DistanceToAxisMm, 0.75, R1), R1);
                double meetingAt = HalfAt(at);
                Box("IncidentOptics.Mirror", OptionGroup.IncidentOptics, SceneRole.Fill,
                    $"Parallel-beam mirror: exit width {SceneNumberFormat.Mm(mirror.ExitWidthMm)}, residual divergence {SceneNumberFormat.Deg(mirror.ResidualDivergenceDeg)}" + Position(mirror.DistanceToAxisMm),
                    sourceArm, at - 6d * Unit, at + 6d * Unit, -(meetingAt + 2.5d * Unit), -meetingAt);
            }

            if (optics.Soller is { } soller)
            {
                double at = Place(soller.DistanceToAxisMm, 0.66, R1);
                double length = IsPositive(soller.LengthMm) ? soller.LengthMm!.Value : 10d * Unit;
                AddSoller("IncidentOptics.Soller", OptionGroup.IncidentOptics, SollerTooltip("incident", soller, Point.Axial.IncidentSollerApertureDeg),
                    sourceArm, at, length);
            }

            if (optics.DivergenceSlit is FixedDivergenceSlit divergence)
            {
                double at = divergence.DistanceToAxisMm;
                double half = ApertureHalfAt(at, divergence.ApertureDeg) - 0.5d * Unit;
                Jaws("IncidentOptics.DivergenceSlit", OptionGroup.IncidentOptics,
                    $"Divergence slit: {"α"} = {SceneNumberFormat.Deg(divergence.ApertureDeg)}" + Position(divergence.DistanceToAxisMm),
                    sourceArm, at, -half, half);
            }

            if (optics.AntiScatterSlit is { } antiScatter)
            {
                double at = Place(antiScatter.DistanceToAxisMm, 0.4, R1);
                double half = ApertureHalfAt(at, antiScatter.ApertureDeg) - 0.5d * Unit;
                Jaws("IncidentOptics.AntiScatterSlit", OptionGroup.IncidentOptics,
                    "Incident anti-scatter slit: " + SceneNumberFormat.Deg(antiScatter.ApertureDeg) + Position(antiScatter.DistanceToAxisMm),
                    sourceArm, at, -half, half);
            }

            if (optics.Mask is { } mask)
            {
                Box("IncidentOptics.Mask", OptionGroup.IncidentOptics, SceneRole.Outline,
                    "Beam mask: " + SceneNumberFormat.Mm(mask.AxialWidthMm) + " wide in the axial direction" + Position(mask.DistanceToAxisMm),
                    sourceArm, mask.DistanceToAxisMm - 0.5 * Unit, mask.DistanceToAxisMm + 0.5 * Unit, -7d * Unit, 7d * Unit);
            }

            if (optics.Collimator is { } collimator)
            {
                double at = Place(collimator.DistanceToAxisMm, 0.3, R1);
                // The collimator never reaches past the source, but is always at least one unit
                // long, even when it starts near R1.
                double to = System.Math.Min(at + (IsPositive(collimator.LengthMm) ? collimator.LengthMm : 20d * Unit), System.Math.Max(R1, at + Unit));
                // The walls stand 0.6 units outside the bore, so a missing diameter still leaves a
                // visible channel.
                double half = (IsPositive(collimator.DiameterMm) ? Factor * collimator.DiameterMm / 2d : 0d) + 0.6d * Unit;
                var collimatorDivergence = Point.Source.CollimatorDivergenceDeg;
                string tooltip = $"Collimator: {SceneNumberFormat.Mm(collimator.DiameterMm)} bore, {SceneNumberFormat.Mm(collimator.LengthMm)} long" + (collimatorDivergence is { } slope ? ", divergence " + SceneNumberFormat.Deg(slope) : string.Empty) + Position(collimator.DistanceToAxisMm);
                Box("IncidentOptics.Collimator", OptionGroup.IncidentOptics, SceneRole.Outline, tooltip, sourceArm, at, to, half, half + Unit);
                Box("IncidentOptics.Collimator", OptionGroup.IncidentOptics, SceneRole.Outline, tooltip, sourceArm, at, to, -half - Unit, -half);
            }
        }

        private void AddDimensions()
        {
            var sample = new ScenePoint(0d, 0d);
            if (Options.ShowR1)
                Primitives.Add(new SceneDimension("Dimension.R1", OptionGroup.Geometry, SceneRole.Dimension, PrimaryRadiusTooltip, sample, sourceArm.At(R1, 0d), "R1 = " + SceneNumberFormat.Mm(R1)));
            if (Options.ShowR2)
                Primitives.Add(new SceneDimension("Dimension.R2", OptionGroup.Geometry, SceneRole.Dimension, SecondaryRadiusTooltip, sample, DetectorArm.At(R2, 0d), "R2 = " + SceneNumberFormat.Mm(R2)));

            if (!Options.ShowIlluminatedLength || plate is null || !hasBeam || Point.Illumination is not { } illumination)
                return;

            // The footprint of the beam along the plate, below it.
            double offset = -(thickness / 2d + 6d * Unit);
            double span = System.Math.Max(1.25 * half, 20d * Unit);
            Primitives.Add(new SceneDimension("Dimension.IlluminatedLength", OptionGroup.Sample, SceneRole.Dimension,
                "Beam footprint along the plate",
                OnPlate(Extent(illumination.OppositeSideMm, span), offset), OnPlate(-Extent(illumination.SourceSideMm, span), offset),
                "L = " + SceneNumberFormat.Mm(illumination.TotalMm)));
        }

        /// <summary>The scattering angle from the direct beam, and on a plate the angle ω to its surface.</summary>
        private void AddAngles()
        {
            var sample = new ScenePoint(0d, 0d);
            double two = Point.TwoThetaDeg;
            if (!double.IsFinite(two))
                return;

            double radius = 30d * Unit;
            string tooltip = $"Scattering angle {TwoTheta} = {SceneNumberFormat.Deg(two)}: from the direct beam to the diffracted beam";
            if (Options.ShowThetaAngle)
            {
                Primitives.Add(new SceneArc("Goniometer.TwoThetaAngle", OptionGroup.Geometry, SceneRole.Dimension, tooltip,
                    sample, radius, 0d, two));
                (double sin, double cos) = System.Math.SinCos(two / 2d * System.Math.PI / 180d);
                Primitives.Add(new SceneText("Goniometer.TwoThetaAngle", OptionGroup.Geometry, SceneRole.Dimension, tooltip,
                    new ScenePoint((radius + 8d * Unit) * cos, (radius + 8d * Unit) * sin), "2θ = " + SceneNumberFormat.Deg(two), TextPlacement.Centered));
            }

            double omega = Point.OmegaDeg;
            // ω is drawn only on a plate, where it is measured to the surface.
            if (plate is null || !double.IsFinite(omega) || !Options.ShowOmegaAngle)
                return;

            radius = 22d * Unit;
            tooltip = "Angle " + Omega + " between the incident beam and the plate surface";
            Primitives.Add(new SceneArc("Goniometer.OmegaAngle", OptionGroup.Geometry, SceneRole.Dimension, tooltip,
                sample, radius, -omega, omega));
            (double omegaSin, double omegaCos) = System.Math.SinCos(-omega / 2d * System.Math.PI / 180d);
            Primitives.Add(new SceneText("Goniometer.OmegaAngle", OptionGroup.Geometry, SceneRole.Dimension, tooltip,
                new ScenePoint((radius + 8d * Unit) * omegaCos, (radius + 8d * Unit) * omegaSin), "ω = " + SceneNumberFormat.Deg(omega), TextPlacement.Centered));
        }
    }

    /// <summary>The scene of the reflection geometry on a flat sample.</summary>
    private sealed partial class EquatorialDraft : EquatorialPlaneDraft
    {
        private readonly ArmFrame sourceArm;
        private readonly double half;
        private readonly double thickness;
        private readonly double displacement;
        private readonly double tiltSin;
        private readonly double tiltCos;
        private readonly ScenePoint focus;
        private readonly ScenePoint detector;

        private IlluminationResult? illumination;
        private bool isParallel;
        private double beamHalf;
        private double footprintLow;
        private double footprintHigh;
        private double onSampleLow;
        private double onSampleHigh;
        private bool overflowsLow;
        private bool overflowsHigh;

        /// <summary>The edges of the incident beam, from the source or the mirror to the sample surface.</summary>
        private ScenePoint[] upperEdge = Array.Empty<ScenePoint>();
        private ScenePoint[] lowerEdge = Array.Empty<ScenePoint>();

        public EquatorialDraft(SceneRequest request) : base(request, request.Point.ExitAngleDeg)
        {
            // The source arm turns with ω, so the incident beam meets the sample at the incidence
            // angle.
            sourceArm = ArmFrame.Source(Point.OmegaDeg);
            half = Factor * Sample.EquatorialExtentMm / 2d;
            // Without a given thickness, the sample is drawn 4 units thick.
            thickness = IsPositive(Sample.ThicknessMm) ? Factor * Sample.ThicknessMm!.Value : 4d * Unit;
            displacement = double.IsFinite(Sample.HeightDisplacementMm) ? Factor * Sample.HeightDisplacementMm : 0d;
            (tiltSin, tiltCos) = System.Math.SinCos((double.IsFinite(Sample.TiltDeg) ? Sample.TiltDeg : 0d) * System.Math.PI / 180d);
            focus = sourceArm.At(R1, 0d);
            detector = DetectorArm.At(R2, 0d);
        }

        public DiffractometerScene Build()
        {
            // Beams first, the sample and its illuminated part over them, then the optics, the
            // dimensions, the angles and the overflow label on top.
            AddGuides();
            AddIncidentBeam();
            AddDiffractedBeam();
            AddCentralRays();
            AddSample();
            AddIllumination();
            AddSource();
            AddIncidentOptics();
            AddDiffractedOptics();
            AddDetector();
            AddDimensions();
            AddAngles();
            AddOverflowLabel();

            var bounds = new SceneBounds(-1.3 * Radius, Bottom, 1.3 * Radius, 1.3 * Radius);
            return new DiffractometerScene(Primitives, bounds, Factor, []);
        }

        /// <summary>The middle of the source body.</summary>
        private ScenePoint SourceGrip => sourceArm.At(R1 + 7d * Unit, 0d);

        private double GripRadius => 8d * Unit;

        /// <summary>The bottom of the drawing.</summary>
        private double Bottom => -0.45 * Radius;

        /// <summary>A point on the sample surface at <paramref name="x"/> along it, <paramref name="depth"/> below it, with its displacement and tilt.</summary>
        private ScenePoint Surface(double x, double depth = 0d)
        {
            // Depth and displacement go downward from the axis. The point is then turned by the
            // sample tilt about the axis.
            double y = -(displacement + depth);
            // For example, x = 10 and y = 0 at a 5° tilt give (9.96, 0.87).
            return new ScenePoint(x * tiltCos - y * tiltSin, x * tiltSin + y * tiltCos);
        }

        private void AddGuides()
        {
            var sample = new ScenePoint(0d, 0d);
            Primitives.Add(new SceneCircle("Goniometer.Circle", OptionGroup.Geometry, SceneRole.Guide,
                "Goniometer circle: R1 = " + SceneNumberFormat.Mm(R1), sample, R1, IsDashed: true));
            double secondary = Setup.Goniometer.EffectiveSecondaryRadiusMm;
            if (IsPositive(secondary) && secondary != R1)
            {
                Primitives.Add(new SceneCircle("Goniometer.Circle", OptionGroup.Geometry, SceneRole.Guide,
                    "Secondary circle: R2 = " + SceneNumberFormat.Mm(secondary), sample, secondary, IsDashed: true));
            }

            if (Point.Focusing is not { } focusing)
                return;

            if (IsPositive(focusing.FocusingCircleRadiusMm))
            {
                Primitives.Add(new SceneCircle("Goniometer.FocusingCircle", OptionGroup.Geometry, SceneRole.Guide,
                    "Focusing circle: radius " + SceneNumberFormat.Mm(focusing.FocusingCircleRadiusMm),
                    new ScenePoint(0d, focusing.FocusingCircleRadiusMm), focusing.FocusingCircleRadiusMm, IsDashed: true));
            }

            if (IsPositive(focusing.DiffractedFocusDistanceMm))
            {
                Primitives.Add(new SceneCircle("Goniometer.DiffractedFocus", OptionGroup.Geometry, SceneRole.Guide,
                    $"Focus of the diffracted beam: {SceneNumberFormat.Mm(focusing.DiffractedFocusDistanceMm)} from the axis; the detector is {SceneNumberFormat.Mm(focusing.DefocusMm)} beyond it",
                    DetectorArm.At(focusing.DiffractedFocusDistanceMm, 0d), 1.2 * Unit));
            }
        }

        private void AddIncidentBeam()
        {
            if (Point.Illumination is not { } result)
                return;

            illumination = result;
            // A NaN beam width means a divergent beam; any other value means a parallel one.
            isParallel = !double.IsNaN(result.BeamWidthMm);
            // The footprint is clamped to R1 or to 1.25 sample halves, whichever is larger.
            double cap = System.Math.Max(R1, 1.25 * half);
            footprintLow = Extent(result.SourceSideMm, cap);
            footprintHigh = Extent(result.OppositeSideMm, cap);
            double sampleHalfMm = Sample.EquatorialExtentMm / 2d;
            // Overflow is decided on each side separately, in physical millimetres, so a beam may
            // overflow on one side only.
            overflowsLow = result.Overflows && result.SourceSideMm > sampleHalfMm;
            overflowsHigh = result.Overflows && result.OppositeSideMm > sampleHalfMm;
            onSampleLow = overflowsLow ? -half : -footprintLow;
            onSampleHigh = overflowsHigh ? half : footprintHigh;
            // A divergent beam starts from the point focus, so its half-width at the start is 0.
            beamHalf = isParallel && IsPositive(result.BeamWidthMm) ? Factor * result.BeamWidthMm / 2d : 0d;

            // A parallel beam starts at its mirror; every other beam at the focus.
            double startAt = isParallel && Setup.IncidentOptics.Mirror is { } mirror ? MirrorDistance(mirror) : R1;
            ScenePoint upperStart = sourceArm.At(startAt, beamHalf);
            ScenePoint lowerStart = sourceArm.At(startAt, -beamHalf);
            ScenePoint upperEnd = Surface(footprintHigh);
            ScenePoint lowerEnd = Surface(-footprintLow);
            bool fromMirror = startAt < R1;
            // A beam from a mirror gets a first segment from the focus to the mirror, drawn as
            // beam even when the last segment is overflow.
            upperEdge = fromMirror ? new[] { focus, upperStart, upperEnd } : new[] { upperStart, upperEnd };
            lowerEdge = fromMirror ? new[] { focus, lowerStart, lowerEnd } : new[] { lowerStart, lowerEnd };

            // An anti-scatter slit before the divergence slit that narrows the beam bends its edges there.
            double? step = isParallel ? null : AntiScatterStep(result);
            if (step is { } stepAt)
            {
                double ratio = ApertureRatio(result.DivergenceSlitApertureDeg);
                // Behind the anti-scatter slit, the edge follows the wider aperture of the
                // divergence slit; in front of it, the narrower beam.
                upperEdge = new[] { focus, OnRay(upperEnd, stepAt, ratio), OnRay(upperEnd, stepAt), upperEnd };
                lowerEdge = new[] { focus, OnRay(lowerEnd, stepAt, ratio), OnRay(lowerEnd, stepAt), lowerEnd };
            }

            double span = footprintLow + footprintHigh;
            ScenePoint Start(double x)
            {
                if (step is { } stepDistance)
                    return OnRay(Surface(x), stepDistance);

                // Without a step, the start of a point on the sample is interpolated between the
                // two starts by its place on the footprint. For example, x at the middle of the
                // footprint starts halfway between them.
                double fraction = span > 0d ? (x + footprintLow) / span : 0.5;
                return new ScenePoint(lowerStart.X + fraction * (upperStart.X - lowerStart.X),
                    lowerStart.Y + fraction * (upperStart.Y - lowerStart.Y));
            }

            ScenePoint upperOuter = step is null ? upperStart : upperEdge[2];
            ScenePoint lowerOuter = step is null ? lowerStart : lowerEdge[2];
            string tooltip = isParallel
                ? "Incident beam: parallel, " + SceneNumberFormat.Mm(result.BeamWidthMm) + " wide; footprint " + SceneNumberFormat.Mm(result.TotalMm)
                : $"Incident beam: divergence {Alpha} = {SceneNumberFormat.Deg(result.EffectiveApertureDeg)}; footprint {SceneNumberFormat.Mm(result.TotalMm)}";
            string overflow = OverflowTooltip(result);

            if (fromMirror)
                Polygon("IncidentOptics.Beam", OptionGroup.IncidentOptics, SceneRole.Beam, tooltip, focus, upperStart, lowerStart);
            if (step is not null)
                Polygon("IncidentOptics.Beam", OptionGroup.IncidentOptics, SceneRole.Beam, tooltip, focus, upperEdge[1], lowerEdge[1]);

            Polygon("IncidentOptics.Beam", OptionGroup.IncidentOptics, SceneRole.Beam, tooltip,
                Start(onSampleLow), Start(onSampleHigh), Surface(onSampleHigh), Surface(onSampleLow));
            // The overflow band lies between the outer edge and the ray that reaches the sample
            // edge.
            if (overflowsLow)
                Polygon("Sample.Overflow", OptionGroup.Sample, SceneRole.Overflow, overflow,
                    lowerOuter, Start(-half), Surface(-half), lowerEnd);
            if (overflowsHigh)
                Polygon("Sample.Overflow", OptionGroup.Sample, SceneRole.Overflow, overflow,
                    Start(half), upperOuter, upperEnd, Surface(half));

            AddEdge(upperEdge, overflowsHigh, tooltip, overflow);
            AddEdge(lowerEdge, overflowsLow, tooltip, overflow);
        }

        /// <summary>The distance of the incident anti-scatter slit when it narrows the beam before the divergence slit.</summary>
        private double? AntiScatterStep(IlluminationResult result)
        {
            IncidentOptics optics = Setup.IncidentOptics;
            if (!result.LimitedByAntiScatter || optics.AntiScatterSlit is not { } antiScatter || optics.DivergenceSlit is not { } divergence)
                return null;

            double at = AntiScatterDistance(antiScatter);
            // The step is drawn only when the anti-scatter slit is nearer the axis than the
            // divergence slit.
            return at < divergence.DistanceToAxisMm ? at : null;
        }

        private double AntiScatterDistance(IncidentAntiScatterSlit antiScatter)
            => Place(antiScatter.DistanceToAxisMm, 0.4, R1);

        /// <summary>The ratio of the half-opening of an aperture to the one of the effective aperture of the beam.</summary>
        private double ApertureRatio(double apertureDeg)
        {
            double effective = illumination?.EffectiveApertureDeg ?? double.NaN;
            if (!IsPositive(apertureDeg) || !IsPositive(effective) || !double.IsFinite(apertureDeg) || !double.IsFinite(effective) || apertureDeg == effective)
                return 1d;

            return System.Math.Tan(apertureDeg * System.Math.PI / 360d) / System.Math.Tan(effective * System.Math.PI / 360d);
        }

        /// <summary>The point at a distance along the source arm on the ray from the focus to <paramref name="end"/>, its offset scaled by the ratio.</summary>
        private ScenePoint OnRay(ScenePoint end, double distance, double ratio = 1d)
        {
            // This is the ratio of similar triangles from the focus at R1. For example, with R1 =
            // 240, the end at 0 and the distance at 120, the offset is half that of the end.
            double fraction = (R1 - distance) / (R1 - sourceArm.Along(end));
            return sourceArm.At(distance, ratio * fraction * sourceArm.Across(end));
        }

        /// <summary>The offsets across the source arm where a slit at <paramref name="distance"/> cuts the beam edges.</summary>
        private (double Low, double High) JawsAt(double distance, double apertureDeg)
        {
            // A parallel beam, or no beam, is cut where its edges cross the slit.
            if (illumination is null || isParallel)
            {
                // Where the edge does not reach the slit, the jaws close to 1.5 units each way.
                double? crossing = CrossAt(lowerEdge, sourceArm, distance);
                double low = crossing ?? -1.5 * Unit;
                crossing = CrossAt(upperEdge, sourceArm, distance);
                return (low, crossing ?? 1.5 * Unit);
            }

            // A divergent beam is cut where the rays of the slit's own aperture cross it.
            double ratio = ApertureRatio(apertureDeg);
            ScenePoint highEnd = upperEdge[^1], lowEnd = lowerEdge[^1];
            // With a different aperture, each end is scaled across the arm by the tangent ratio,
            // so the jaws match that slit's own aperture.
            ScenePoint[] highRay = ratio == 1d ? [focus, highEnd] : [focus, sourceArm.At(sourceArm.Along(highEnd), ratio * sourceArm.Across(highEnd))];
            ScenePoint[] lowRay = ratio == 1d ? [focus, lowEnd] : [focus, sourceArm.At(sourceArm.Along(lowEnd), ratio * sourceArm.Across(lowEnd))];
            double? located = CrossAt(lowRay, sourceArm, distance);
            double lowAt = located ?? -1.5 * Unit;
            located = CrossAt(highRay, sourceArm, distance);
            return (lowAt, located ?? 1.5 * Unit);
        }

        private string OverflowTooltip(IlluminationResult result)
        {
            return $"The beam overflows the sample: footprint {SceneNumberFormat.Mm(result.TotalMm)} on a {SceneNumberFormat.Mm(Sample.EquatorialExtentMm)} sample, {SceneNumberFormat.Mm(result.OnSampleMm)} of it on the sample";
        }

        /// <summary>One edge of the incident beam, its last segment drawn with the overflow when it misses the sample.</summary>
        private void AddEdge(ScenePoint[] edge, bool overflows, string tooltip, string overflowTooltip)
        {
            for (int i = 0; i + 1 < edge.Length; i++)
            {
                // Only the last segment, the one that reaches the surface, can be overflow.
                bool beyondSample = i + 2 == edge.Length;
                if (overflows && beyondSample)
                    Line("Sample.Overflow", OptionGroup.Sample, SceneRole.Overflow, overflowTooltip, edge[i], edge[i + 1]);
                else
                    Line("IncidentOptics.Beam", OptionGroup.IncidentOptics, SceneRole.Beam, tooltip, edge[i], edge[i + 1]);
            }
        }

        private void AddDiffractedBeam()
        {
            if (illumination is null)
                return;

            // The two ends of the illuminated length on the surface.
            ScenePoint low = Surface(onSampleLow), high = Surface(onSampleHigh);

            ScenePoint farAt, nearAt;
            if (isParallel)
            {
                // A parallel beam carries the offsets across the arm of the two ends of the
                // illuminated length to the detector.
                farAt = AlongDetectorArm(low);
                nearAt = AlongDetectorArm(high);
            }
            else
            {
                // A point detector reads the beam through its receiving slit, so the diffracted
                // beam shows the width of that slit at the detector; any other detector is reached
                // at one point.
                double half = Setup.Detector is PointDetector && Setup.DiffractedOptics.ReceivingSlit is { } slit && IsPositive(slit.WidthMm)
                    ? Factor * slit.WidthMm / 2d
                    : 0d;
                farAt = DetectorArm.At(R2, half);
                nearAt = DetectorArm.At(R2, -half);
            }

            string tooltip = "Diffracted beam: " + TwoTheta + " = " + SceneNumberFormat.Deg(Point.TwoThetaDeg) +
                ", leaving the sample at " + SceneNumberFormat.Deg(Point.ExitAngleDeg);
            Polygon("DiffractedOptics.Beam", OptionGroup.DiffractedOptics, SceneRole.Beam, tooltip, low, high, nearAt, farAt);
            Line("DiffractedOptics.Beam", OptionGroup.DiffractedOptics, SceneRole.Beam, tooltip, low, farAt);
            Line("DiffractedOptics.Beam", OptionGroup.DiffractedOptics, SceneRole.Beam, tooltip, high, nearAt);
        }

        /// <summary>The point at the detector distance along the arm, with the offset across it of <paramref name="from"/>.</summary>
        private ScenePoint AlongDetectorArm(ScenePoint from)
            => DetectorArm.At(R2, DetectorArm.Across(from));

        /// <summary>The central rays: from the focus to the sample and from the sample to the detector.</summary>
        private void AddCentralRays()
        {
            var sample = new ScenePoint(0d, 0d);
            Line("IncidentOptics.CentralRay", OptionGroup.IncidentOptics, SceneRole.Beam,
                "Incident central ray: " + Omega + " = " + SceneNumberFormat.Deg(Point.OmegaDeg),
                focus, sample, isDashed: true);
            Line("DiffractedOptics.CentralRay", OptionGroup.DiffractedOptics, SceneRole.Beam,
                "Diffracted central ray: " + TwoTheta + " = " + SceneNumberFormat.Deg(Point.TwoThetaDeg),
                sample, detector, isDashed: true);
        }

        private void AddSample()
        {
            // The holder extends 3 units beyond the sample on each side, and 2 units below it.
            double height = half + 3 * Unit;
            string cavity = Sample.HolderCavityDepthMm > 0d ? ": cavity " + SceneNumberFormat.Mm(Sample.HolderCavityDepthMm) + " deep" : string.Empty;
            Polygon("Sample.Holder", OptionGroup.Sample, SceneRole.Outline, "Sample holder" + cavity,
                Surface(-height, 0), Surface(height, 0), Surface(height, thickness + 2 * Unit), Surface(-height, thickness + 2 * Unit));

            string depth = IsPositive(Sample.ThicknessMm) ? ", " + SceneNumberFormat.Mm(Sample.ThicknessMm!.Value) + " thick" : ", thickness not given (schematic)";
            string displaced = Sample.HeightDisplacementMm != 0d ? "; surface " + SceneNumberFormat.Mm(Sample.HeightDisplacementMm) + " below the axis" : string.Empty;
            string tilt = Sample.TiltDeg != 0d ? "; tilted by " + SceneNumberFormat.Deg(Sample.TiltDeg) : string.Empty;
            string shape = Sample.Shape == FlatSampleShape.Circular
                ? "circular, " + SceneNumberFormat.Mm(Sample.DiameterMm) + " in diameter"
                : SceneNumberFormat.Mm(Sample.LengthMm) + " long, " + SceneNumberFormat.Mm(Sample.AxialWidthMm) + " wide";
            Polygon("Sample", OptionGroup.Sample, SceneRole.Fill,
                $"Sample: {shape}{depth}{displaced}{tilt}", Surface(-half), Surface(half), Surface(half, thickness), Surface(-half, thickness));
        }

        /// <summary>The illuminated length on the sample, with the parts of the footprint beyond its edges.</summary>
        private void AddIllumination()
        {
            if (illumination is not { } result)
                return;

            Line("Sample.IlluminatedLength", OptionGroup.Sample, SceneRole.Illuminated,
                $"Illuminated length on the sample: {SceneNumberFormat.Mm(result.OnSampleMm)} (beam footprint {SceneNumberFormat.Mm(result.TotalMm)})",
                Surface(onSampleLow), Surface(onSampleHigh));

            string overflow = OverflowTooltip(result);
            if (overflowsLow)
                Line("Sample.Overflow", OptionGroup.Sample, SceneRole.Overflow, overflow, Surface(-footprintLow), Surface(-half));
            if (overflowsHigh)
                Line("Sample.Overflow", OptionGroup.Sample, SceneRole.Overflow, overflow, Surface(half), Surface(footprintHigh));
        }

        private void AddSource()
        {
            // The size of the source in this plane: the beam of a synchrotron, the apparent focus of a tube.
            double sizeMm = Point.Source.EquatorialSizeMm;
            double half = IsPositive(sizeMm) ? Factor * sizeMm / 2d : 0d;

            if (Setup.Source is SynchrotronSource)
            {
                AddUndulator(sourceArm, 2.5 * Unit);
                Line("Source.Focus", OptionGroup.Source, SceneRole.Outline,
                    "Beam size in this plane: " + SceneNumberFormat.Mm(sizeMm), sourceArm.At(R1, half), sourceArm.At(R1, -half));
            }
            else
            {
                SourceTubeBody(sourceArm, R1, R1 + 14 * Unit, 5 * Unit);
                Line("Source.Focus", OptionGroup.Source, SceneRole.Outline,
                    "Apparent focus: " + SceneNumberFormat.Mm(sizeMm), sourceArm.At(R1, half), sourceArm.At(R1, -half));
            }
        }

        /// <summary>The distance of the parallel-beam mirror, at 0.75 of the goniometer radius when the setup gives none, never beyond the radius.</summary>
        private double MirrorDistance(ParallelBeamMirror mirror)
            => System.Math.Min(Place(mirror.DistanceToAxisMm, 0.75, R1), R1);

        private void AddIncidentOptics()
        {
            IncidentOptics optics = Setup.IncidentOptics;
            double r1 = R1;

            if (optics.Filter is { } filter)
            {
                double at = Place(filter.DistanceToAxisMm, 0.9, r1);
                Box("IncidentOptics.Filter", OptionGroup.IncidentOptics, SceneRole.Fill,
                    $"K-beta filter: {filter.Material}, {SceneNumberFormat.Mm(filter.ThicknessMm)}" + Position(filter.DistanceToAxisMm),
                    sourceArm, at - 0.4 * Unit, at + 0.4 * Unit, -5d * Unit, 5d * Unit);
            }

            if (optics.Monochromator is { } primary)
            {
                var voltage = Point.Source.PrimaryMonochromatorTwoThetaDeg;
                Crystal("IncidentOptics.Monochromator", OptionGroup.IncidentOptics,
                    "Incident monochromator: " + primary.Crystal + (voltage is { } two ? ", 2θ = " + SceneNumberFormat.Deg(two) : string.Empty) + Position(primary.DistanceToAxisMm),
                    sourceArm, Place(primary.DistanceToAxisMm, 0.82, r1));
            }

            if (optics.Mirror is { } mirror)
            {
                double at = MirrorDistance(mirror);
                // The mirror is drawn below the beam, from 1 unit to 2.5 units below its edge.
                double meetingAt = beamHalf + 2.5 * Unit;
                Box("IncidentOptics.Mirror", OptionGroup.IncidentOptics, SceneRole.Fill,
                    $"Parallel-beam mirror: exit width {SceneNumberFormat.Mm(mirror.ExitWidthMm)}, residual divergence {SceneNumberFormat.Deg(mirror.ResidualDivergenceDeg)}" + Position(mirror.DistanceToAxisMm),
                    sourceArm, at - 6 * Unit, at + 6 * Unit, -meetingAt, -(beamHalf + Unit));
            }

            if (optics.Soller is { } soller)
            {
                double at = Place(soller.DistanceToAxisMm, 0.66, r1);
                double length = IsPositive(soller.LengthMm) ? soller.LengthMm!.Value : 10d * Unit;
                AddSoller("IncidentOptics.Soller", OptionGroup.IncidentOptics, SollerTooltip("incident", soller, Point.Axial.IncidentSollerApertureDeg), sourceArm, at, length);
            }

            if (optics.DivergenceSlit is { } divergence)
            {
                // The jaws use the aperture of the illumination result, NaN without one.
                // ApertureRatio then gives 1 and the jaws follow the beam.
                double at = divergence.DistanceToAxisMm;
                (double low, double high) = JawsAt(at, illumination?.DivergenceSlitApertureDeg ?? double.NaN);
                string tooltip = divergence is AutomaticDivergenceSlit automatic
                    ? $"Automatic divergence slit: keeps {SceneNumberFormat.Mm(automatic.IlluminatedLengthMm)} illuminated, {SceneNumberFormat.Deg(Point.AutomaticSlit?.EffectiveApertureDeg ?? double.NaN)} at this angle (max {SceneNumberFormat.Deg(automatic.MaxApertureDeg)})" + Position(at)
                    : $"Divergence slit: {"α"} = {SceneNumberFormat.Deg((divergence as FixedDivergenceSlit)?.ApertureDeg ?? double.NaN)}" + Position(at);
                Jaws("IncidentOptics.DivergenceSlit", OptionGroup.IncidentOptics, tooltip, sourceArm, at, low, high);
            }

            if (optics.AntiScatterSlit is { } antiScatter)
            {
                double at = AntiScatterDistance(antiScatter);
                (double low, double high) = JawsAt(at, antiScatter.ApertureDeg);
                string narrower = illumination?.LimitedByAntiScatter is true ? ", narrower than the divergence slit" : string.Empty;
                Jaws("IncidentOptics.AntiScatterSlit", OptionGroup.IncidentOptics,
                    $"Incident anti-scatter slit: {SceneNumberFormat.Deg(antiScatter.ApertureDeg)}{narrower}" + Position(antiScatter.DistanceToAxisMm),
                    sourceArm, at, low, high);
            }

            if (optics.Mask is { } mask)
            {
                Box("IncidentOptics.Mask", OptionGroup.IncidentOptics, SceneRole.Outline,
                    $"Beam mask: {SceneNumberFormat.Mm(mask.AxialWidthMm)} wide in the axial direction" + Position(mask.DistanceToAxisMm),
                    sourceArm, mask.DistanceToAxisMm - 0.5 * Unit, mask.DistanceToAxisMm + 0.5 * Unit, -7 * Unit, 7 * Unit);
            }

            if (optics.Collimator is { } collimator)
            {
                double at = Place(collimator.DistanceToAxisMm, 0.3, r1);
                double length = IsPositive(collimator.LengthMm) ? collimator.LengthMm : 20d * Unit;
                double to = System.Math.Min(at + length, System.Math.Max(r1, at + Unit));
                double half = (IsPositive(collimator.DiameterMm) ? Factor * collimator.DiameterMm / 2d : 0d) + 0.6 * Unit;
                var collimatorDivergence = Point.Source.CollimatorDivergenceDeg;
                string tooltip = $"Collimator: {SceneNumberFormat.Mm(collimator.DiameterMm)} bore, {SceneNumberFormat.Mm(collimator.LengthMm)} long" + (collimatorDivergence is { } slope ? ", divergence " + SceneNumberFormat.Deg(slope) : string.Empty) + Position(collimator.DistanceToAxisMm);
                Box("IncidentOptics.Collimator", OptionGroup.IncidentOptics, SceneRole.Outline, tooltip, sourceArm, at, to, half, half + Unit);
                Box("IncidentOptics.Collimator", OptionGroup.IncidentOptics, SceneRole.Outline, tooltip, sourceArm, at, to, -half - Unit, -half);
            }
        }

        /// <summary>The offset across the arm where an edge crosses the distance <paramref name="distance"/> along it, if it does.</summary>
        private static double? CrossAt(ScenePoint[] edge, ArmFrame arm, double distance)
        {
            for (int i = 0; i + 1 < edge.Length; i++)
            {
                double from = arm.Along(edge[i]), to = arm.Along(edge[i + 1]);
                // A segment that is perpendicular to the arm, or does not hold the distance, is
                // skipped. A product of zero still counts, so an end on the distance is found.
                if (from == to || (from - distance) * (to - distance) > 0d)
                    continue;
                double stretch = (distance - from) / (to - from);
                // For example, from across 2 at along 0 to across 4 at along 10, the edge crosses
                // along 5 at 3.
                return arm.Across(edge[i]) + stretch * (arm.Across(edge[i + 1]) - arm.Across(edge[i]));
            }

            return null;
        }

        private void AddDimensions()
        {
            var sample = new ScenePoint(0d, 0d);
            if (Options.ShowR1)
                Primitives.Add(new SceneDimension("Dimension.R1", OptionGroup.Geometry, SceneRole.Dimension, PrimaryRadiusTooltip, sample, focus, "R1 = " + SceneNumberFormat.Mm(R1)));
            if (Options.ShowR2)
                Primitives.Add(new SceneDimension("Dimension.R2", OptionGroup.Geometry, SceneRole.Dimension, SecondaryRadiusTooltip, detector, sample, "R2 = " + SceneNumberFormat.Mm(R2)));

            double size = Point.Source.EquatorialSizeMm;
            if (Options.ShowApparentFocus && IsPositive(size))
            {
                bool tube = Setup.Source is not SynchrotronSource;
                Primitives.Add(new SceneDimension("Dimension.ApparentFocus", OptionGroup.Source, SceneRole.Dimension,
                    tube ? "Apparent focus: the focus width seen at the take-off angle" : "Beam size in the diffraction plane",
                    sourceArm.At(R1 - 3 * Unit, Factor * size / 2d), sourceArm.At(R1 - 3 * Unit, -Factor * size / 2d),
                    (tube ? "focus" : "beam") + " = " + SceneNumberFormat.Mm(size), new SceneTextAnchor(AboveSource(), TextPlacement.Above)));
            }

            if (illumination is null)
                return;

            double height = thickness + 6 * Unit;
            if (Options.ShowIlluminatedLength)
            {
                Primitives.Add(new SceneDimension("Dimension.IlluminatedLength", OptionGroup.Sample, SceneRole.Dimension,
                    "Beam footprint along the sample surface",
                    Surface(footprintHigh, height), Surface(-footprintLow, height),
                    "L = " + SceneNumberFormat.Mm(illumination.TotalMm)));
            }

            // The divergence of a divergent beam, as an arc at the focus between its two edges.
            if (!Options.ShowAlpha || isParallel || !double.IsFinite(illumination.EffectiveApertureDeg))
                return;

            // The divergence arc spans the two outer edges as seen from the focus.
            double low = Direction(focus, lowerEdge[^1]), high = Direction(focus, upperEdge[^1]);
            double sweep = high - low;
            // The sweep is brought into -180° to 180°, so edges on either side of the ±180° cut do
            // not give a near-full circle. For example, 170° and -170° give 20°, not -340°.
            sweep -= 360d * System.Math.Round(sweep / 360d);
            string tooltip = illumination.LimitedByAntiScatter
                ? "Divergence of the incident beam: the aperture of the incident anti-scatter slit, narrower than the divergence slit"
                : "Divergence of the incident beam: the total aperture of the divergence slit";
            Primitives.Add(new SceneArc("Dimension.Alpha", OptionGroup.IncidentOptics, SceneRole.Dimension, tooltip,
                focus, 28d * Unit, low, sweep));

            var legOut = Along(focus, low, 30d * Unit);
            var legUp = Along(focus, low + sweep, 30d * Unit);
            Primitives.Add(new SceneText("Dimension.Alpha", OptionGroup.IncidentOptics, SceneRole.Dimension, tooltip,
                legUp.Y >= legOut.Y ? legUp : legOut, "α = " + SceneNumberFormat.Deg(illumination.EffectiveApertureDeg), TextPlacement.AboveRight));
        }

        /// <summary>The scattering angle 2θ and the incidence angle ω, as arcs at the sample with their labels.</summary>
        private void AddAngles()
        {
            var sample = new ScenePoint(0d, 0d);
            double mew = Point.OmegaDeg, two = Point.TwoThetaDeg;
            if (!double.IsFinite(mew) || !double.IsFinite(two))
                return;

            // The arc of 2θ is drawn smaller at a small incidence, so it stays clear of the sample.
            double narrow = System.Math.Sin(System.Math.Abs(mew) * System.Math.PI / 180d);
            double radius = narrow > 0d ? System.Math.Min(30d * Unit, 24d * Unit / narrow) : 30d * Unit;

            // The scattering angle between the incident beam, prolonged past the sample, and the diffracted beam.
            string tooltip = $"Scattering angle {TwoTheta} = {SceneNumberFormat.Deg(two)}: from the incident beam, prolonged past the " +
                "sample, to the diffracted beam";
            if (Options.ShowThetaAngle)
            {
                Line("Goniometer.TwoThetaAngle", OptionGroup.Geometry, SceneRole.Dimension, tooltip,
                    sample, Along(sample, -mew, radius + 2 * Unit), isDashed: true);
                Primitives.Add(new SceneArc("Goniometer.TwoThetaAngle", OptionGroup.Geometry, SceneRole.Dimension, tooltip,
                    sample, radius, -mew, two));
                Primitives.Add(new SceneText("Goniometer.TwoThetaAngle", OptionGroup.Geometry, SceneRole.Dimension, tooltip,
                    Along(sample, two / 2d - mew, LabelRadius(radius, two)), "2θ = " + SceneNumberFormat.Deg(two), TextPlacement.Centered));
            }

            // A zero or negative incidence gets no ω arc.
            if (mew <= 0d || !Options.ShowOmegaAngle)
                return;

            // The incidence angle, from the sample surface to the incident beam.
            radius = 26 * Unit;
            // ω counts as θ only when it is equal to half of 2θ to within 1e-9, the symmetric
            // scan.
            bool theta = System.Math.Abs(mew - two / 2d) < 1e-9;
            string measured = theta && Options.ShowThetaAngle ? $"{Omega} = {Theta} = {SceneNumberFormat.Deg(mew)}" : Omega + " = " + SceneNumberFormat.Deg(mew);
            tooltip = theta
                ? $"Incidence angle {Omega}: from the sample surface to the incident beam; equal to {Theta} in the symmetric scan"
                : "Incidence angle " + Omega + ": from the sample surface to the incident beam";
            Primitives.Add(new SceneArc("Goniometer.OmegaAngle", OptionGroup.Geometry, SceneRole.Dimension, tooltip,
                sample, radius, 180d - mew, mew));

            Primitives.Add(new SceneText("Goniometer.OmegaAngle", OptionGroup.Geometry, SceneRole.Dimension, tooltip,
                Along(sample, 180d - mew / 2d, LabelRadius(radius, mew)), measured, TextPlacement.Centered));
        }

        /// <summary>The radius of a label beside its arc; a narrow angle puts the label farther out, at 86 units.</summary>
        private double LabelRadius(double arcRadius, double angleDeg)
        {
            double reach = arcRadius + 8 * Unit;
            // reach × sin(angle / 2) is about half the chord at the label; below 12 units the
            // label would crowd the arc, so it moves out to 86 units.
            double narrow = System.Math.Sin(System.Math.Abs(angleDeg) * System.Math.PI / 360d);
            return reach * narrow >= 12d * Unit ? reach : 86d * Unit;
        }

        /// <summary>Where the source label goes: above the source body and every source figure drawn so far.</summary>
        private ScenePoint AboveSource()
        {
            double bodyTop = SourceGrip.Y + GripRadius;
            foreach (ScenePolygon polygon in Primitives.OfType<ScenePolygon>())
            {
                // The label clears both the tube and synchrotron bodies, and also the trefoil and
                // the poles, which share those keys.
                if (polygon.Key is "Source.Tube" or "Source.Synchrotron")
                    bodyTop = System.Math.Max(bodyTop, polygon.Points.Max(point => point.Y));
            }

            return new ScenePoint(SourceGrip.X, bodyTop + 1d * Unit);
        }

        /// <summary>The angle, in degrees, from one point to another, measured from the X axis toward Y.</summary>
        private static double Direction(ScenePoint from, ScenePoint to)
            => System.Math.Atan2(to.Y - from.Y, to.X - from.X) * 180d / System.Math.PI;

        /// <summary>The point at an angle and a distance from a point.</summary>
        private static ScenePoint Along(ScenePoint from, double directionDeg, double distance)
        {
            (double sin, double cos) = System.Math.SinCos(directionDeg * System.Math.PI / 180d);
            return new ScenePoint(from.X + distance * cos, from.Y + distance * sin);
        }

        /// <summary>The angle below which the beam overflows the sample, as a label at the bottom of the drawing.</summary>
        private void AddOverflowLabel()
        {
            if (Point.Overflow is not { } overflow)
                return;

            string angle;
            // AlwaysOverflows takes precedence; a 2θ condition is used only when its angle is
            // given, and ω otherwise.
            if (overflow.AlwaysOverflows)
                angle = "always overflows";
            else if (overflow.ConditionOn == OverflowCondition.TwoTheta && overflow.OppositeSideTwoThetaDeg is { } two2)
                angle = "overflows below 2θ = " + SceneNumberFormat.Deg(two2);
            else
                angle = "overflows below ω = " + SceneNumberFormat.Deg(overflow.OppositeSideOmegaDeg);

            string tooltip = Sample.Shape == FlatSampleShape.Circular
                ? "The incidence below which the beam footprint leaves the circular sample, first at the edges of the beam width"
                : "The incidence below which the beam is longer than the sample";
            Primitives.Add(new SceneText("Sample.OverflowAngle", OptionGroup.Sample, SceneRole.Label, tooltip,
                new ScenePoint(0d, Bottom + Unit), angle, TextPlacement.Above));
        }
    }
}
