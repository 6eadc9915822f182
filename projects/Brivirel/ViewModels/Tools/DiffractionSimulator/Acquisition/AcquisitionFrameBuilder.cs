using BaseLibrary.Math;

using Brivirel.ViewModels.Tools.Diffractometer.Library;
using Brivirel.ViewModels.Tools.Diffractometer.Options;
using Brivirel.ViewModels.Tools.Diffractometer.Scene;

using Pelrenia.Diffractometer;
using Pelrenia.Math;
using Pelrenia.SearchMatch;

using System.Globalization;
using System.Text;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator.Acquisition;

/// <summary>builds <see cref="AcquisitionSequence" />: the frames of an acquisition over
/// the simulator's 2θ interval and the scene of each one. the pattern's own measurement
/// grid is the acquisition's grid.
/// </summary>
/// <remarks><para>
/// a point or linear detector gets one frame per arm step over the grid; a linear
/// detector's window spans its 2θ coverage about the point. a flat area detector gets
/// the arm positions of a planned frame scan, each split into several exposures.
/// </para></remarks>
internal static class AcquisitionFrameBuilder
{
    /// <summary>how many frames an acquisition gets at most by default.</summary>
    public const int DefaultMaxFrames = 400;

    /// <summary>most reflections whose cones are drawn; past this none are.</summary>
    public const int MaxCones = 40;

    /// <summary>the fixed incidence used when the input gives none.</summary>
    public const double DefaultFixedOmegaDeg = 10.0;

    /// <summary>most exposures one area-detector arm position is split into.</summary>
    public const int MaxExposuresPerArm = 30;

    /// <summary>the overlap the area detector's frame scan is planned with.</summary>
    public const double AreaOverlap = 0.1;

    /// <summary>widest the united scene may be cut out, in primary radii.</summary>
    public const double BoundsCapRadii = 3.0;

    /// <summary>the message for a Seemann-Bohlin geometry with an area detector.</summary>
    public const string UnsupportedSeemannBohlinArea = "Seemann-Bohlin keeps the detector on the focusing circle, so it uses a point or linear " +
            "detector. Choose one of them to acquire.";

    /// <summary>the note that the intensities are illustrative.</summary>
    public const string IllustrativeNote = "Intensities from the Simulator pattern (ideal powder; not corrected for this geometry or detector): " +
            "illustrative";

    /// <summary>the note on the cones when the pattern holds the Kα2 component.</summary>
    public const string KAlpha2ConesNote = "Kα2 peaks have no cone: cones and crossings use Kα1.";

    /// <summary>most crossings a frame's caption names; past it the caption gives the
    /// number.</summary>
    public const int MaxCaptionCrossings = 3;

    /// <summary>the note for a range with more reflections than cones are drawn for.</summary>
    public static string ConesAboveLimit(int count)
    {
        return string.Create(CultureInfo.InvariantCulture,
            $"Cones not drawn: {count} reflections in range, above the limit of {MaxCones}. Narrow the 2θ range.");
    }

    /// <summary>the message for a scan that starts later than the pattern because the
    /// fixed incidence asks for 2θ above ω.
    /// </summary>
    public static string RangeAboveOmega(double startDeg, double omegaDeg)
    {
        return string.Create(CultureInfo.InvariantCulture,
            $"Scan starts at 2θ = {startDeg:0.##}°: with a fixed incidence ω = {omegaDeg:0.##}°, " +
                $"the reflection needs 2θ above ω.");
    }

    /// <summary>the readout's count of the rings drawn, out of how many crossed the
    /// detector.</summary>
    public static string RingsDrawn(int drawn, int total)
    {
        return string.Create(CultureInfo.InvariantCulture,
            $"{drawn} of {total} rings drawn: the most intense.");
    }

    /// <summary>whether the page describes a fixed incidence the models will take.</summary>
    public static bool UsesFixedOmega(GoniometerMode mode, double? fixedOmegaDeg)
    {
        return DiffractometerSetupBuilder.UsesFixedOmega(mode, fixedOmegaDeg.HasValue);
    }

    /// <summary>builds the acquisition. <paramref name="token" /> cancels the pass
    /// between frames.
    /// </summary>
    public static AcquisitionSequence Build(
        AcquisitionInput input,
        IDiffractometerCalculator calculator,
        CancellationToken token = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        ArgumentNullException.ThrowIfNull(calculator);

        SimulatedPattern pattern = input.Pattern;
        SceneOptions options = new();
        string scaleNote = SceneOptions.ScaleNoteFor(options.EffectiveAngleFactor);

        int points = pattern.TwoTheta.Length;
        double[] blank = Enumerable.Repeat(double.NaN, points).ToArray();

        // Checked before the grid, so this geometry gets its own message even when the pattern is
        // empty.
        if (input.Mode == GoniometerMode.SeemannBohlin && input.Detector == AcquisitionDetector.Area)
        {
            return AcquisitionSequence.Empty(blank, scaleNote, UnsupportedSeemannBohlinArea, []);
        }

        if (points < 2 || pattern.Intensity.Length != points)
        {
            return AcquisitionSequence.Empty(blank, scaleNote, null,
                 [ "The pattern has no points to acquire. The simulation returned an empty grid. Run a full simulation again." ]);
        }

        bool fixedOmega = UsesFixedOmega(input.Mode, input.FixedOmegaDeg);
        double omega = input.FixedOmegaDeg ?? DefaultFixedOmegaDeg;

        // The step comes from the first two points, so the grid is taken as evenly spaced and
        // ascending. The binary searches below also rely on that order.
        double step = pattern.TwoTheta[1] - pattern.TwoTheta[0];

        // a scan needs 2θ above ω, so with a fixed incidence the interval begins one
        // step above ω when the pattern starts lower.
        double startDeg = fixedOmega ? Math.Max(pattern.TwoTheta[0], omega + step) : pattern.TwoTheta[0];
        // The tolerance of a millionth of a step lets a grid point that equals startDeg only up to
        // rounding still count as the start. FindIndex gives -1 when every point lies below
        // startDeg.
        int scanStart = Array.FindIndex(pattern.TwoTheta, t => t >= startDeg - (step * 1e-6));
        int scanEnd = points - 1;

        // A start at the last point leaves a single point, and that point is not treated as a
        // scan.
        if (scanStart < 0 || scanStart >= scanEnd)
        {
            return AcquisitionSequence.Empty(blank, scaleNote, null,
                 [ string.Create(CultureInfo.InvariantCulture, $"Nothing to acquire above ω = {omega:0.##}°. With a fixed incidence the scan must start above ω. Lower ω or widen the 2θ range.") ]);
        }

        DiffractometerSetup baseSetup = BaseSetup(input, fixedOmega, omega) with
        {
            Scan = new ScanRange { StartDeg = pattern.TwoTheta[scanStart], EndDeg = pattern.TwoTheta[scanEnd], StepDeg = step },
        };

        // Reflections fall in the range by the cells of the grid points, half a step either side.
        // The low edge is inclusive and the high edge exclusive, so a reflection on a border
        // belongs to one cell only.
        double half = step / 2.0;
        double rangeLow = pattern.TwoTheta[scanStart] - half;
        double rangeHigh = pattern.TwoTheta[scanEnd] + half;

        List<SimulatedReflection> inRange = [ .. pattern.Reflections
            .Where(r => r.TwoTheta >= rangeLow && r.TwoTheta < rangeHigh)
            .OrderBy(r => r.TwoTheta) ];

        Context context = new(input, calculator, options, pattern, scanStart, scanEnd, half, rangeLow, rangeHigh,
            inRange,
            FixedOmegaDeg: fixedOmega ? omega : null,
            Token: token);

        List<RawFrame> rawFrames;
        int pointsPerFrame;

        // An ArgumentException from the calculator or scene builders becomes a message. A
        // cancellation from the token still propagates.
        try
        {
            if (input.Detector == AcquisitionDetector.Area)
            {
                DiffractometerSetup areaSetup = baseSetup with { Detector = new FlatAreaDetector { ArmTwoThetaDeg = pattern.TwoTheta[scanStart] } };

                List<string> areaErrors = Errors(calculator, areaSetup);
                if (areaErrors.Count > 0)
                {
                    return AcquisitionSequence.Empty(blank, scaleNote, null, areaErrors);
                }

                rawFrames = AreaFrames(context, areaSetup);
                pointsPerFrame = 1;
            }
            else
            {
                List<string> errors = Errors(calculator, baseSetup);
                if (errors.Count > 0)
                {
                    return AcquisitionSequence.Empty(blank, scaleNote, null, errors);
                }

                (rawFrames, pointsPerFrame) = ArmFrames(context, baseSetup);
            }
        }
        catch (ArgumentException ex)
        {
            return AcquisitionSequence.Empty(blank, scaleNote, null,
                 [ $"The diffractometer could not compute a frame. {ex.Message} Change the geometry or the 2θ range." ]);
        }

        if (rawFrames.Count == 0)
        {
            return AcquisitionSequence.Empty(blank, scaleNote, null,
                 [ "The detector does not cross the diffraction plane, so no frame was acquired. Choose another geometry or detector." ]);
        }

        // Only after frames succeed does the acquired span take the pattern's intensities. Points
        // below scanStart stay NaN, and so does every point when an early return is taken.
        for (int p = scanStart; p <= scanEnd; p++)
        {
            blank[p] = pattern.Intensity[p];
        }

        double primaryRadius = baseSetup.Goniometer.PrimaryRadiusMm;

        // one bounds for all frames, so that the camera of one frame still frames
        // the next.
        SceneBounds bounds = UnitedBounds(rawFrames, primaryRadius);

        List<AcquisitionFrame> frames = new(rawFrames.Count);

        for (int i = 0; i < rawFrames.Count; i++)
        {
            RawFrame raw = rawFrames[i];
            string caption = Caption(raw, i, rawFrames.Count, pointsPerFrame, bounds);

            frames.Add(new AcquisitionFrame(
                i,
                raw.TwoThetaDeg,
                raw.Point.OmegaDeg,
                DiffractionMethods.PsiDeg(raw.TwoThetaDeg, raw.Point.OmegaDeg),
                raw.Point.ExitAngleDeg,
                raw.Setup,
                raw.Point,
                raw.Equatorial with { BoundsMm = bounds },
                raw.Front,
                raw.NewFrom,
                raw.RevealedThrough,
                raw.WindowStart,
                raw.WindowEnd,
                raw.WindowStartDeg,
                raw.WindowEndDeg,
                raw.Exposure,
                raw.RingFraction,
                raw.Crossings,
                caption,
                input.Detector == AcquisitionDetector.Area && raw.Crossings.Count > 10
                    ? RingsDrawn(10, raw.Crossings.Count)
                    : null));
        }

        // When the limit is passed no cones are drawn at all, instead of just the first 40. The
        // note gives the count.
        List<SimulatedReflection> cones = inRange.Count <= MaxCones ? inRange : [];
        string? conesNote = inRange.Count > MaxCones ? ConesAboveLimit(inRange.Count) : null;

        bool conesSpanGrid = (input.Detector == AcquisitionDetector.Point) && !fixedOmega &&
            input.Mode is GoniometerMode.TransmissionFlatPlate or GoniometerMode.TransmissionCapillary;

        return new AcquisitionSequence(frames, blank, cones, inRange, conesNote,
            conesSpanGrid ? null : IllustrativeNote,
            input.HasKAlpha2 ? KAlpha2ConesNote : null,
            scaleNote,
            null,
            [],
            bounds,
            pointsPerFrame,
            scanStart > 0 ? RangeAboveOmega(pattern.TwoTheta[scanStart], omega) : null);
    }

    /// <summary>the 2θ span the linear detector covers at <paramref name="point" />; in
    /// Seemann-Bohlin the arc its active length subtends on the focusing circle. null
    /// when the point has no coverage.
    /// </summary>
    internal static double? LinearCoverageDeg(DiffractometerSetup setup, DiffractometerPointResult point)
    {
        ArgumentNullException.ThrowIfNull(setup);
        ArgumentNullException.ThrowIfNull(point);

        if (point.Widths.CoverageDeg is not { } coverage)
        {
            return null;
        }

        if (setup.Goniometer.Mode == GoniometerMode.SeemannBohlin &&
            setup.Detector is LinearDetector linear &&
            point.Focusing is { } focusing &&
            focusing.FocusingCircleRadiusMm > 0)
        {
            // the detector sits on the focusing circle, so its length subtends an arc
            // of that circle.
            return BaseLibrary.Math.MathMethods.Degrees(linear.ActiveLengthMm / (2.0 * focusing.FocusingCircleRadiusMm));
        }

        return coverage;
    }

    internal static DiffractometerSetup BaseSetup(AcquisitionInput input, bool fixedOmega, double omega)
    {
        DiffractometerOptionsState baseline = DiffractometerFactoryPresets.All[0].Options;
        // The capillary parallel-beam mode swaps the divergence slit for the mirror. Every other
        // option keeps the first factory preset.
        bool unmonochromatized = input.Mode == GoniometerMode.TransmissionCapillary;

        DiffractometerOptionsState options = baseline with
        {
            Goniometer = baseline.Goniometer with { Mode = input.Mode, HasFixedOmega = fixedOmega, FixedOmegaDeg = omega },
            Source = baseline.Source with { Anode = input.Anode },

            // the parallel-beam geometry takes the mirror in place of the divergence slit.
            IncidentOptics = unmonochromatized
                ? baseline.IncidentOptics with
                {
                    DivergenceSlit = baseline.IncidentOptics.DivergenceSlit with { IsOn = false },
                    Mirror = baseline.IncidentOptics.Mirror with { IsOn = true },
                }
                : baseline.IncidentOptics,
            Detector = baseline.Detector with { Kind = input.Detector == AcquisitionDetector.Linear ? DetectorKind.Linear : DetectorKind.Point },
        };

        return DiffractometerSetupBuilder.Build(options);
    }

    private static List<string> Errors(IDiffractometerCalculator calculator, DiffractometerSetup setup)
    {
        // Only errors block the acquisition; warnings are dropped.
        return calculator.Validate(setup).Where(issue => issue.Severity == ValidationSeverity.Error)
            .Select(issue => $"The diffractometer setup for this geometry is not valid: {issue.Message} Change the geometry or the detector.")
            .ToList();
    }

    private static (List<RawFrame> Frames, int PointsPerFrame) ArmFrames(
        Context c,
        DiffractometerSetup setup)
    {
        int total = c.ScanEnd - c.ScanStart + 1;
        int max = Math.Max(2, c.Input.MaxFrames);
        // Frame stride in grid points, chosen so at most max frames cover the range. Example: 1001
        // points and max 400 give ceil(1000/399) = 3, so 334 stepped indices plus the end. The max
        // of 2 keeps the divisor above zero.
        int step = Math.Max(1, (int)Math.Ceiling(((double)(total - 1)) / (max - 1)));

        List<int> indices = [];
        for (int i = c.ScanStart; i < c.ScanEnd; i += step)
        {
            indices.Add(i);
        }
        // The last point is always a frame even when the stride skips past it, so the scan always
        // ends at the range's end.
        indices.Add(c.ScanEnd);

        double[] grid = c.Pattern.TwoTheta;
        List<RawFrame> frames = new(indices.Count);

        // the last point any exposure so far reached.
        int acquired = c.ScanStart - 1;
        foreach (int index in indices)
        {
            c.Token.ThrowIfCancellationRequested();

            double twoTheta = grid[index];
            DiffractometerPointResult point = c.Calculator.CalculateAt(setup, twoTheta, c.FixedOmegaDeg);

            // a linear detector's window spans its coverage about the point, half a
            // step wider at each end, and always holds the point; otherwise the window
            // runs from the first point not yet acquired to this one.
            int from;
            int through;
            if (c.Input.Detector == AcquisitionDetector.Linear && LinearCoverageDeg(setup, point) is { } coverage and > 0)
            {
                // The extra half step lines the window edges up with the cell borders of the grid
                // points. FirstAtOrAbove and LastBelow then keep the points whose cells lie
                // inside.
                from = Math.Max(c.ScanStart, FirstAtOrAbove(grid, twoTheta - (coverage / 2.0) - c.Half));
                through = Math.Min(c.ScanEnd, LastBelow(grid, twoTheta + (coverage / 2.0) + c.Half));
                // Coverage narrower than a grid step can leave from above index or through below
                // it. These two lines keep the point inside its own window.
                from = Math.Min(from, index);
                through = Math.Max(through, index);
            }
            else
            {
                from = acquired + 1;
                through = index;
            }

            // NewFrom is the first point this frame reveals. Overlapping linear windows can reveal
            // nothing new, and acquired only ever grows.
            int newFrom = acquired + 1;
            acquired = Math.Max(acquired, through);

            double windowStart = grid[from] - c.Half;
            double windowEnd = grid[through] + c.Half;
            IReadOnlyList<SimulatedReflection> crossings = Between(c, windowStart, windowEnd);

            DiffractometerScene equatorial = Equatorial(c, new SceneRequest(setup, point, c.Options));

            frames.Add(new RawFrame(twoTheta, setup, point, equatorial, Front: null, newFrom, acquired,
                from, through, grid[from], grid[through], Exposure: 1.0, RingFraction: double.NaN, crossings,
                DiffractometerSceneBuilder.DetectorPositionOf(setup, point)));
        }

        return (frames, step);
    }

    private static List<RawFrame> AreaFrames(Context c, DiffractometerSetup setup)
    {
        FrameScanResult plan = c.Calculator.PlanFrameScan(setup, AreaOverlap);
        if (plan.Frames == 0 || plan.ArmPositionsDeg.Length == 0)
        {
            return [];
        }

        double[] grid = c.Pattern.TwoTheta;
        // Shifts the planned arm positions so the first span starts at the scan start. Every later
        // span moves by the same offset.
        double offset = setup.Scan.StartDeg - plan.ArmPositionsDeg[0];
        int arms = plan.ArmPositionsDeg.Length;
        // The frame budget is shared out over the arm positions, 1 to MaxExposuresPerArm exposures
        // each. Example: 400 frames over 7 arms gives 57, capped at 30.
        int pointsPerFrame = Math.Clamp(c.Input.MaxFrames / arms, 1, MaxExposuresPerArm);

        List<RawFrame> frames = new(arms * pointsPerFrame);

        // the last point any arm position so far reached. every exposure of an arm
        // position has the same span; the last position's span runs at least to the
        // end of the range.
        int acquired = c.ScanStart - 1;
        for (int arm = 0; arm < arms; arm++)
        {
            c.Token.ThrowIfCancellationRequested();

            double armTwoTheta = plan.ArmPositionsDeg[arm];

            // each arm position gets a setup of its own, with the arm at that 2θ.
            DiffractometerSetup armSetup = setup with
            {
                Detector = setup.Detector is FlatAreaDetector fad ? fad with { ArmTwoThetaDeg = armTwoTheta } : setup.Detector,
            };

            DiffractometerPointResult armPoint = c.Calculator.CalculateAt(armSetup, armTwoTheta, c.FixedOmegaDeg);

            double plateHalf = plan.FrameCoverageDeg;
            double span = armTwoTheta + offset;
            // Only the last arm position is stretched to RangeHigh, so no grid points beyond the
            // last span go unacquired.
            double spanHigh = arm == arms - 1 ? Math.Max(span + plateHalf, c.RangeHigh) : span + plateHalf;
            int from = Math.Max(c.ScanStart, FirstAtOrAbove(grid, span - c.Half));
            int through = Math.Min(c.ScanEnd, LastBelow(grid, spanHigh + c.Half));
            int newFrom = acquired + 1;
            // Spans can overlap, so acquired moves only forward. NewFrom stays past the end of the
            // revealed points when this arm adds none.
            if (through > acquired)
            {
                acquired = through;
            }

            IReadOnlyList<SimulatedReflection> armCrossings =
                Between(c, Math.Max(c.RangeLow, span - c.Half), Math.Min(c.RangeHigh, spanHigh + c.Half));

            // Only the 10 most intense crossings get rings. They are then sorted back by 2θ for
            // the detector front. This 10 matches the RingsDrawn readout in Build.
            List<double> ringTwoThetas =
            [
                .. armCrossings.OrderByDescending(r => r.Intensity).Take(10).Select(r => r.TwoTheta).OrderBy(t => t)
            ];
            DetectorFrontData? front = DetectorFrontDataBuilder.Build(c.Calculator, armSetup, ringTwoThetas);
            DiffractometerScene equatorial = Equatorial(c, new SceneRequest(armSetup, armPoint, c.Options));
            DiffractometerScene? detectorFront = front is null
                ? null
                : DiffractometerSceneBuilder.BuildDetectorFront(new SceneRequest(armSetup, armPoint, c.Options), front);

            double ringFraction = armPoint.AreaDetector?.ChiCoverage ?? double.NaN;
            ScenePoint detector = DiffractometerSceneBuilder.DetectorPositionOf(armSetup, armPoint);

            for (int exposure = 0; exposure < pointsPerFrame; exposure++)
            {
                frames.Add(new RawFrame(armTwoTheta, armSetup, armPoint, equatorial, detectorFront, newFrom, acquired,
                    from, through, span, spanHigh, (exposure + 1) / (double)pointsPerFrame, ringFraction, armCrossings, detector));
            }
        }

        return frames;
    }

    private static IReadOnlyList<SimulatedReflection> Between(Context c, double low, double high)
    {
        return [ .. c.InRange.Where(r => r.TwoTheta >= low && r.TwoTheta < high) ];
    }

    private static int FirstAtOrAbove(double[] grid, double value)
    {
        int index = Array.BinarySearch(grid, value);
        // A negative BinarySearch result is the complement of the index of the next larger
        // element, so ~index is the first point above value. It can be grid.Length.
        return index >= 0 ? index : ~index;
    }

    private static int LastBelow(double[] grid, double value)
    {
        int index = Array.BinarySearch(grid, value);
        // Gives -1 when every point is at or above value. Callers clamp with ScanStart, ScanEnd or
        // Math.Max.
        return index >= 0 ? index - 1 : ~index - 1;
    }

    private static DiffractometerScene Equatorial(Context c, SceneRequest request)
    {
        DiffractometerScene scene = DiffractometerSceneBuilder.BuildEquatorial(request);
        scene = DiffractometerSceneBuilder.WithScatteringVector(scene, request.Setup, request.Point, c.Input.Lambda);

        return c.Input.Detector == AcquisitionDetector.Linear
            ? DiffractometerSceneBuilder.WithDetectorWindow(scene, request.Setup, request.Point, LinearCoverageDeg(request.Setup, request.Point))
            : scene;
    }

    private static SceneBounds UnitedBounds(List<RawFrame> frames, double r1)
    {
        // The detector face is padded by 5% of the primary radius so a detector at the bounds edge
        // is still drawn whole.
        double halfFace = 0.05 * r1;
        double cap = BoundsCapRadii * r1;

        double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;

        foreach (RawFrame frame in frames)
        {
            SceneBounds b = frame.Equatorial.BoundsMm;
            minX = Math.Min(minX, Math.Min(b.MinX, frame.Detector.X - halfFace));
            minY = Math.Min(minY, Math.Min(b.MinY, frame.Detector.Y - halfFace));
            maxX = Math.Max(maxX, Math.Max(b.MaxX, frame.Detector.X + halfFace));
            maxY = Math.Max(maxY, Math.Max(b.MaxY, frame.Detector.Y + halfFace));
        }

        // The united box is cut to ±BoundsCapRadii primary radii. A detector further out falls
        // outside, and its caption says so.
        return new SceneBounds(Math.Max(minX, -cap), Math.Max(minY, -cap), Math.Min(maxX, cap), Math.Min(maxY, cap));
    }

    private static bool Contains(SceneBounds bounds, ScenePoint p)
    {
        return p.X >= bounds.MinX && p.X <= bounds.MaxX && p.Y >= bounds.MinY && p.Y <= bounds.MaxY;
    }

    private static string Caption(RawFrame f, int index, int total, int pointsPerFrame, SceneBounds bounds)
    {
        double omega = f.Point.OmegaDeg;

        StringBuilder caption = new(string.Create(CultureInfo.InvariantCulture,
            $"θ = {f.TwoThetaDeg / 2.0:0.00}°, 2θ = {f.TwoThetaDeg:0.00}°, ω = {omega:0.00}°, ψ = {DiffractionMethods.PsiDeg(f.TwoThetaDeg, omega):0.00}° (frame {index + 1} of {total})"));

        if (pointsPerFrame > 1)
        {
            caption.Append(CultureInfo.InvariantCulture, $"; {pointsPerFrame} points per frame");
        }

        if (double.IsFinite(f.RingFraction))
        {
            caption.Append(CultureInfo.InvariantCulture, $"; ring fraction on the detector: {f.RingFraction:0.00}");
        }

        int count = f.Crossings.Count;
        // Up to MaxCaptionCrossings reflections are named by hkl. Above that only the count is
        // given, and nothing is added when none are crossed.
        if (count > 0 && count <= MaxCaptionCrossings)
        {
            caption.Append("; crossing ").AppendJoin(", ", f.Crossings.Select(r =>
                string.Create(CultureInfo.InvariantCulture, $"({r.H} {r.K} {r.L})")));
        }
        else if (f.Crossings.Count > MaxCaptionCrossings)
        {
            caption.Append(CultureInfo.InvariantCulture, $"; crossing {f.Crossings.Count} reflections");
        }

        if (!Contains(bounds, f.Detector))
        {
            double distance = Math.Sqrt((f.Detector.X * f.Detector.X) + (f.Detector.Y * f.Detector.Y));
            caption.Append(CultureInfo.InvariantCulture, $"; Detector beyond the frame ({distance:0} mm from the sample)");
        }

        return caption.ToString();
    }

    private sealed record Context(
        AcquisitionInput Input,
        IDiffractometerCalculator Calculator,
        SceneOptions Options,
        SimulatedPattern Pattern,
        int ScanStart,
        int ScanEnd,
        double Half,
        double RangeLow,
        double RangeHigh,
        IReadOnlyList<SimulatedReflection> InRange,
        double? FixedOmegaDeg,
        CancellationToken Token);

    private sealed record RawFrame(
        double TwoThetaDeg,
        DiffractometerSetup Setup,
        DiffractometerPointResult Point,
        DiffractometerScene Equatorial,
        DiffractometerScene? Front,
        int NewFrom,
        int RevealedThrough,
        int WindowStart,
        int WindowEnd,
        double WindowStartDeg,
        double WindowEndDeg,
        double Exposure,
        double RingFraction,
        IReadOnlyList<SimulatedReflection> Crossings,
        ScenePoint Detector);
}
