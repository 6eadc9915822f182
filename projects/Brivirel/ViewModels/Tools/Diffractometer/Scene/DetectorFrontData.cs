/*
 * Converts a diffractometer setup into millimetre geometry for drawing an area detector's front
 * face: its size, traced 2-theta rings, a binned 2-theta/chi map and the direct-beam point. Build
 * reads the face dimensions, asks the calculator for the frame's 2-theta range, and takes ring
 * angles either from the caller or from RingGrid. It traces each angle through Ring and keeps only
 * rings that have on-detector segments. Calculator pixel coordinates become millimetres by
 * multiplying by the pixel size. Setups without a flat or curved area detector yield null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Scene
{
    /// <summary>Detector rectangle, 2-theta rings, analytical map and direct beam center, millimetres.</summary>
    public sealed record DetectorFrontData(
        double WidthMm,
        double HeightMm,
        double PixelWidthMm,
        double PixelHeightMm,
        bool IsCurved,
        IReadOnlyList<FrontRing> Rings,
        FrontMap Map,
        ScenePoint? BeamCenter,
        bool BeamOnDetector,
        double TwoThetaMinDeg,
        double TwoThetaMaxDeg);

    internal static class DetectorFrontDataBuilder
    {
        /// <summary>
        /// Requested cell count per axis for BuildAreaDetectorMap; the returned map reports its own
        /// row and column counts.
        /// </summary>
        public const int MapCellsPerAxis = 128;
        /// <summary>
        /// Ring sampling density: 360/180 gives 2-degree chi steps, and 181 samples run from -180
        /// to +180 inclusive, so the first and last samples point the same way.
        /// </summary>
        public const int ChiSamples = 180;
        /// <summary>
        /// Target upper bound on how many ring angles RingGrid produces.
        /// </summary>
        public const int MaxRings = 10;

        /// <summary>
        /// Candidate ring spacings in degrees, tried smallest first; the last one is used when no
        /// candidate fits MaxRings.
        /// </summary>
        private static readonly double[] RingSteps = { 0.5, 1, 2, 5, 10, 15, 20, 30, 45 };

        public static bool HasAreaDetector(DiffractometerSetup? setup)
        {
            return setup?.Detector is FlatAreaDetector or CurvedAreaDetector;
        }

        public static DetectorFrontData? Build(
            IDiffractometerCalculator calculator,
            DiffractometerSetup setup,
            IReadOnlyList<double>? ringsDeg = null)
        {
            ArgumentNullException.ThrowIfNull(calculator);
            ArgumentNullException.ThrowIfNull(setup);

            // Any detector other than a flat or curved area detector ends here with no data.
            if (Face(setup) is not (var widthMm, var heightMm, var pixelWidthMm, var pixelHeightMm, var isCurved))
            {
                return null;
            }

            AreaDetectorFrameResult frame = calculator.CalculateAreaFrame(setup);

            var rings = new List<FrontRing>();
            // Caller-supplied angles are used as given, with no range check; rings that never
            // touch the detector are dropped below.
            IEnumerable<double> grid = ringsDeg ?? RingGrid(frame.TwoThetaMinDeg, frame.TwoThetaMaxDeg);
            foreach (double twoTheta in grid)
            {
                FrontRing ring = Ring(calculator, setup, twoTheta);
                if (ring.Segments.Count > 0)
                {
                    rings.Add(ring);
                }
            }

            AreaDetectorMap map = calculator.BuildAreaDetectorMap(setup, MapCellsPerAxis);

            // A non-finite beam column or row means there is no drawable center. Unlike ring
            // points, no half-pixel offset is added here.
            ScenePoint? beamCenter = double.IsFinite(frame.DirectBeamColumnPx) && double.IsFinite(frame.DirectBeamRowPx)
                ? new ScenePoint(frame.DirectBeamColumnPx * pixelWidthMm, frame.DirectBeamRowPx * pixelHeightMm)
                : null;

            return new DetectorFrontData(
                widthMm,
                heightMm,
                pixelWidthMm,
                pixelHeightMm,
                isCurved,
                rings,
                ToFrontMap(map, (widthMm, heightMm, pixelWidthMm, pixelHeightMm, isCurved)),
                beamCenter,
                frame.DirectBeamOnDetector,
                frame.TwoThetaMinDeg,
                frame.TwoThetaMaxDeg);
        }

        /// <summary>One 2-theta ring traced over chi, split into on-detector segments.</summary>
        public static FrontRing Ring(IDiffractometerCalculator calculator, DiffractometerSetup setup, double twoThetaDeg)
        {
            ArgumentNullException.ThrowIfNull(calculator);
            ArgumentNullException.ThrowIfNull(setup);

            // A non-area detector or a 2-theta at or beyond 0 or 180 degrees gives an empty ring
            // with NaN coverage.
            if (Face(setup) is not (_, _, var pixelWidthMm, var pixelHeightMm, _) ||
                twoThetaDeg is <= 0 or >= 180)
            {
                return new FrontRing(twoThetaDeg, Array.Empty<IReadOnlyList<ScenePoint>>(), double.NaN);
            }

            var segments = new List<IReadOnlyList<ScenePoint>>();
            List<ScenePoint>? current = null;
            bool startedOnDetector = false;

            for (int step = 0; step <= ChiSamples; step++)
            {
                double chi = -180 + (360.0 * step / ChiSamples);
                AreaPixelResult pixel = calculator.CalculateAreaPixelAt(setup, twoThetaDeg, chi);
                if (pixel.IsOnDetector)
                {
                    // Records whether the chi = -180 sample was inside, which is needed for the
                    // wrap-around join after the loop.
                    if (step == 0)
                    {
                        startedOnDetector = true;
                    }

                    current ??= new List<ScenePoint>();
                    // The +0.5 moves to the pixel centre: column 10 with 0.1 mm pixels gives 1.05
                    // mm.
                    current.Add(new ScenePoint((pixel.Column + 0.5) * pixelWidthMm, (pixel.Row + 0.5) * pixelHeightMm));
                }
                else if (current is not null)
                {
                    // An off-detector sample ends the open run, so each stored segment is
                    // contiguous in chi.
                    Close(segments, current);
                    current = null;
                }
            }

            if (current is not null)
            {
                // The ring wraps over +-180 deg: join the two ends when both lie inside, closing it.
                if (startedOnDetector && segments.Count > 0 && segments[0] is List<ScenePoint> first && first != current)
                {
                    current.AddRange(first.Skip(1));
                    segments[0] = current;
                }
                else
                {
                    Close(segments, current);
                }
            }

            return new FrontRing(twoThetaDeg, segments, ChiCoverage(calculator, setup, twoThetaDeg));
        }

        /// <summary>Round 2-theta values, roughly <c>MaxRings</c> of them, spaced to fit the detector.</summary>
        public static IReadOnlyList<double> RingGrid(double minDeg, double maxDeg)
        {
            // Clamps the range to 0..180 degrees before choosing a step; NaN bounds are rejected
            // by the check that follows.
            double low = Math.Max(minDeg, 0);
            double high = Math.Min(maxDeg, 180);
            if (!double.IsFinite(low) || !double.IsFinite(high) || high <= low)
            {
                return Array.Empty<double>();
            }

            double step = RingSteps[^1];
            foreach (double candidate in RingSteps)
            {
                // Counts the multiples of the candidate inside [low, high]. For low 12 and high
                // 58, step 2 gives 24 and step 5 gives floor(11.6) - ceil(2.4) + 1 = 9, so 5 is
                // chosen.
                if (Math.Floor(high / candidate) - Math.Ceiling(low / candidate) + 1 <= MaxRings)
                {
                    step = candidate;
                    break;
                }
            }

            var values = new List<double>();
            // The loop variable is the integer multiplier, and each angle is computed as
            // multiplier times step.
            for (double value = Math.Ceiling(low / step); value * step <= high; value++)
            {
                double twoTheta = value * step;
                // Drops the endpoints, for example the 0 that is produced when low is 0.
                if (twoTheta > 0 && twoTheta < 180)
                {
                    values.Add(twoTheta);
                }
            }

            return values;
        }

        /// <summary>Active extents, pixel size, and whether the face curves, or nothing</summary>
        internal static (double WidthMm, double HeightMm, double PixelWidthMm, double PixelHeightMm, bool IsCurved)?
            Face(DiffractometerSetup setup)
        {
            // A curved face uses its arc length and arc pixel pitch, so its width is measured
            // along the curve.
            switch (setup.Detector)
            {
                case FlatAreaDetector flat:
                    return (flat.ActiveWidthMm, flat.ActiveHeightMm, flat.PixelWidthMm, flat.PixelHeightMm, false);
                case CurvedAreaDetector curved:
                    return (curved.ArcLengthMm, curved.HeightMm, curved.PixelArcMm, curved.PixelHeightMm, true);
                default:
                    return null;
            }
        }

        private static void Close(List<IReadOnlyList<ScenePoint>> segments, List<ScenePoint> segment)
        {
            // Empty runs are not stored.
            if (segment.Count > 0)
            {
                segments.Add(segment);
            }
        }

        /// <summary>Chi interval reachable at one 2-theta, or <c>NaN</c> when unknown.</summary>
        private static double ChiCoverage(IDiffractometerCalculator calculator, DiffractometerSetup setup, double twoThetaDeg)
        {
            // An ArgumentException from the calculator, or a result without area-detector data,
            // both give NaN.
            try
            {
                return calculator.CalculateAt(setup, twoThetaDeg, null).AreaDetector?.ChiCoverage ?? double.NaN;
            }
            catch (ArgumentException)
            {
                return double.NaN;
            }
        }

        private static FrontMap ToFrontMap(
            AreaDetectorMap map,
            (double WidthMm, double HeightMm, double PixelWidthMm, double PixelHeightMm, bool IsCurved) face)
        {
            // Cell size is the bin factor times the pixel size, for example 4 × 0.075 mm = 0.3 mm.
            // The value arrays pass through unchanged.
            return new FrontMap(
                map.RowCount,
                map.ColumnCount,
                map.BinFactor * face.PixelWidthMm,
                map.BinFactor * face.PixelHeightMm,
                map.TwoThetaDeg,
                map.ChiDeg,
                map.IsActive);
        }
    }
}
