using System;
using Pelrenia.Diffractometer;

namespace Pelrenia.Diffractometer
{
    using Math = System.Math;
    /// <summary>
    /// The per-pixel accounting for one detector frame at its current setting.
    /// </summary>
    /// <remarks>
    /// Built once per evaluation; the arm detector snapshot and the sensor
    /// attenuation are what is materialised, so the per-pixel loop reads plain
    /// fields. Plane-specific because the detector's own axes are 2θ and χ.
    /// </remarks>
    internal sealed class AreaDetectorCalculator
    {
        /// <summary>
        /// States that the equivalent axial length is an estimate, not a measured length.
        /// </summary>
        private const string AxialLengthApproximation = "estimate: extent of the gamma arc across the diffraction plane, at the sample to detector distance of the reference azimuth";
        private const string AxialLengthReference = "geometry of the Debye ring on the detector; its use as the receiver axial length is an inference, not a published model";

        private readonly FlatAreaDetector? armDetector;
        private readonly IAreaDetectorFrame frame;
        private readonly DiffractionPlane plane;
        private readonly double referenceChi;
        private readonly double sensorThickness;
        private readonly double sensorMu;
        private readonly bool hasSensor;
        private readonly bool isSynchrotron;
        private readonly double polarizationDegree;

        private AreaDetectorCalculator(
            IAreaDetectorFrame frame,
            DiffractionPlane plane,
            double sensorThicknessMm,
            double sensorMuPerMm,
            FlatAreaDetector? armDetector,
            BeamContext beam)
        {
            this.armDetector = armDetector;
            this.frame = frame;
            this.plane = plane;
            this.referenceChi = AreaPixelMath.ReferenceChiDeg(plane);
            this.sensorThickness = sensorThicknessMm;
            this.sensorMu = sensorMuPerMm;
            // Sensor figures are only computed when both the absorption coefficient and the
            // thickness are positive. A zero or negative value in either one turns off all four
            // sensor outputs.
            hasSensor = sensorMu > 0.0 && sensorThickness > 0.0;
            isSynchrotron = beam.Synchrotron is not null;
            polarizationDegree = beam.Synchrotron is not null
                ? AreaPixelMath.SynchrotronPolarizationDegree(beam.Synchrotron.LinearPolarizationFraction)
                : AreaPixelMath.MonochromatorPolarizationDegree(beam.MonochromatorTwoThetaDeg);
        }

        /// <summary>
        /// Builds the calculator for the setup's detector, or returns <c>null</c>
        /// when the detector is not an area detector.
        /// </summary>
        public static AreaDetectorCalculator TryCreate(DiffractometerSetup setup, BeamContext beam)
        {
            // Only flat detectors keep an arm reference. A curved detector is built without one,
            // so HasArm is false and no frame scan can be planned for it.
            if (setup.Detector is FlatAreaDetector flat)
            {
                return new AreaDetectorCalculator(
                    new FlatDetectorFrame(flat),
                    flat.ArmPlane,
                    flat.SensorThicknessMm,
                    flat.SensorMuPerMm,
                    flat,
                    beam);
            }

            if (setup.Detector is CurvedAreaDetector curved)
            {
                return new AreaDetectorCalculator(
                    new CylindricalDetectorFrame(curved),
                    curved.ArcPlane,
                    curved.SensorThicknessMm,
                    curved.SensorMuPerMm,
                    armDetector: null,
                    beam);
            }

            // Any other detector kind yields null, so callers must check the result before use.
            return null;
        }

        /// <summary>
        /// The χ value the highlighted result is taken at, in the detector's own
        /// χ convention — the same reference the equivalent axial length is taken at.
        /// </summary>
        public double ReferenceChiDeg => referenceChi;

        public bool HasArm => armDetector is not null;

        /// <summary>
        /// Everything recorded about the pixel a diffraction direction falls on.
        /// </summary>
        /// <remarks>
        /// The pixel chosen is the one the diffracted ray meets. For a direction
        /// off the detector the geometric figures are <c>NaN</c>; only the
        /// polarization factor is still reported.
        /// </remarks>
        public AreaPixelResult PixelAt(double twoThetaDeg, double chiDeg)
        {
            // The synchrotron degree is applied to the absolute χ. The monochromator case measures
            // χ from the reference χ instead, so the two sources use different χ origins.
            double polarization = isSynchrotron
                ? AreaPixelMath.Polarization(twoThetaDeg, chiDeg, polarizationDegree)
                : AreaPixelMath.Polarization(twoThetaDeg, chiDeg - referenceChi, polarizationDegree);
            Vec3 direction = AreaPixelMath.Direction(twoThetaDeg, chiDeg);

            if (!frame.TryHit(direction, out AreaPixel pixel))
            {
                return new AreaPixelResult
                {
                    TwoThetaDeg = twoThetaDeg,
                    ChiDeg = chiDeg,
                    IsOnDetector = false,
                    Row = -1,
                    Column = -1,
                    DistanceMm = double.NaN,
                    ObliquityDeg = double.NaN,
                    PixelWidthDeg = double.NaN,
                    SolidAngleSr = double.NaN,
                    SolidAngleFactor = double.NaN,
                    SensorEfficiency = hasSensor ? double.NaN : null,
                    SensorObliquityFactor = hasSensor ? double.NaN : null,
                    ParallaxShiftDeg = hasSensor ? double.NaN : null,
                    ParallaxWidthDeg = hasSensor ? double.NaN : null,
                    PolarizationFactor = polarization,
                };
            }

            Vec3 tangent = AreaPixelMath.TwoThetaTangent(twoThetaDeg, chiDeg);
            double cosObliquity = AreaPixelMath.CosObliquity(in pixel);

            return new AreaPixelResult
            {
                TwoThetaDeg = twoThetaDeg,
                ChiDeg = chiDeg,
                IsOnDetector = true,
                Row = Math.Min(pixel.Row, frame.RowCount - 1),
                Column = Math.Min(pixel.Column, frame.ColumnCount - 1),
                DistanceMm = pixel.DistanceMm,
                ObliquityDeg = AreaPixelMath.ObliquityDeg(in pixel),
                PixelWidthDeg = AreaPixelMath.PixelWidthDeg(in pixel, tangent),
                SolidAngleSr = AreaPixelMath.SolidAngleSr(in pixel),
                SolidAngleFactor = AreaPixelMath.SolidAngleFactor(in pixel, frame.ReferenceDistanceMm),
                SensorEfficiency = hasSensor ? AreaPixelMath.SensorEfficiency(cosObliquity, sensorThickness, sensorMu) : null,
                SensorObliquityFactor = hasSensor ? AreaPixelMath.SensorObliquityFactor(cosObliquity, sensorThickness, sensorMu) : null,
                ParallaxShiftDeg = hasSensor ? AreaPixelMath.ParallaxShiftDeg(in pixel, tangent, sensorThickness, sensorMu) : null,
                ParallaxWidthDeg = hasSensor ? AreaPixelMath.ParallaxWidthDeg(in pixel, tangent, sensorThickness, sensorMu) : null,
                PolarizationFactor = polarization,
            };
        }

        /// <summary>
        /// The per-pixel accounting at one two-theta, taken at the reference chi.
        /// </summary>
        public AreaDetectorPointResult Calculate(double twoThetaDeg)
        {
            AreaPixelResult pixelResult = PixelAt(twoThetaDeg, referenceChi);

            RingCoverage ring = AreaCoverageMath.Ring(frame, twoThetaDeg, referenceChi);

            // The axial length needs the distance to the hit pixel, so it stays NaN whenever the
            // reference-χ ray misses the detector.
            double axialLength = pixelResult.IsOnDetector
                ? AreaCoverageMath.EquivalentAxialLengthMm(pixelResult.DistanceMm, twoThetaDeg, ring.GammaMinDeg, ring.GammaMaxDeg)
                : double.NaN;

            return new AreaDetectorPointResult
            {
                ReferenceChiDeg = referenceChi,
                IsOnDetector = pixelResult.IsOnDetector,
                Pixel = pixelResult,
                ChiCoverage = ring.Fraction,
                GammaMinDeg = ring.GammaMinDeg,
                GammaMaxDeg = ring.GammaMaxDeg,
                EquivalentAxialLength = new Quantity(axialLength, "mm", AxialLengthApproximation, AxialLengthReference),
            };
        }

        /// <summary>
        /// The angular shift of the diffracted ray re-aimed at a displaced sample.
        /// </summary>
        /// <remarks>
        /// The diffracted ray is fixed by the goniometer angles and the sample
        /// location is not part of that reading, so a sample moved off the rotation
        /// centre changes which pixel the measured ray meets without changing the
        /// angles. This aims the same ray from the displaced point back at the
        /// detector and reports the two-theta of the pixel it reaches.
        /// </remarks>
        /// <param name="alongBeamMm">Sample displacement along the beam [mm].</param>
        /// <param name="acrossBeamMm">
        /// Sample displacement across the diffraction plane, towards the beam's left [mm].
        /// </param>
        /// <returns><c>NaN</c> when the ray meets neither the frame nor the detector.</returns>
        public double DisplacedSampleShiftDeg(double twoThetaDeg, double alongBeamMm, double acrossBeamMm)
        {
            Vec3 direction = AreaPixelMath.Direction(twoThetaDeg, referenceChi);
            // The centred ray has to hit first. A displacement is not followed for a direction the
            // detector does not record.
            if (!frame.TryHit(direction, out _))
            {
                return double.NaN;
            }

            // With no displacement the shift is exactly zero, which skips a second intersection
            // and the rounding it would add.
            if (alongBeamMm == 0.0 && acrossBeamMm == 0.0)
            {
                return 0.0;
            }

            // The centred sample sits at the origin: the along-beam offset moves
            // the ray back upstream and the across-beam offset folds into the
            // in-plane coordinate.
            Vec3 origin = plane == DiffractionPlane.Horizontal
                ? new Vec3(-acrossBeamMm, 0.0, -alongBeamMm)
                : new Vec3(0.0, -acrossBeamMm, -alongBeamMm);

            if (!frame.TryIntersect(origin, direction, out AreaPixel pixel))
            {
                return double.NaN;
            }

            return AreaPixelMath.TwoThetaDeg(pixel.Position) - twoThetaDeg;
        }

        /// <summary>
        /// The detector's angular limits and direct-beam position.
        /// </summary>
        public AreaDetectorFrameResult Frame()
        {
            (double twoThetaMin, double twoThetaMax) = frame.TwoThetaLimits();

            bool crosses = frame.TryEquatorialRange(plane, out double equatorialMin, out double equatorialMax);

            // Where the direct beam meets the detector surface, in pixels along
            // the detector's own axes.
            var directBeam = new Vec3(0.0, 0.0, 1.0);
            // The beam is projected from the origin onto the detector surface even when it falls
            // outside the active area. So the row and column in pixels can lie outside the frame
            // while the on-detector flag is false.
            bool projected = frame.TryIntersect(default(Vec3), directBeam, out AreaPixel directBeamPixel);

            return new AreaDetectorFrameResult
            {
                RowCount = frame.RowCount,
                ColumnCount = frame.ColumnCount,
                TwoThetaMinDeg = twoThetaMin,
                TwoThetaMaxDeg = twoThetaMax,
                ReferenceChiDeg = referenceChi,
                CrossesDiffractionPlane = crosses,
                EquatorialMinDeg = equatorialMin,
                EquatorialMaxDeg = equatorialMax,
                EquatorialCoverageDeg = equatorialMax - equatorialMin,
                DirectBeamOnDetector = frame.TryHit(directBeam, out _),
                DirectBeamRowPx = projected ? directBeamPixel.Along1Mm / directBeamPixel.Size1Mm : double.NaN,
                DirectBeamColumnPx = projected ? directBeamPixel.Along2Mm / directBeamPixel.Size2Mm : double.NaN,
            };
        }

        /// <summary>
        /// Builds the deliberately coarse map with the largest integer bin factor
        /// whose resulting grid still has no more than
        /// <paramref name="maxCellsPerAxis"/> cells on either axis.
        /// </summary>
        public AreaDetectorMap Map(int maxCellsPerAxis)
        {
            return AreaDetectorMapBuilder.Build(frame, maxCellsPerAxis);
        }

        /// <summary>
        /// How the arm sweep has to be laid out to cover <paramref name="scan"/>
        /// frame by frame.
        /// </summary>
        public FrameScanResult PlanFrameScan(ScanRange scan, double overlap)
        {
            // Only a detector mounted on the arm can be swept; a curved detector has no arm
            // snapshot, so the plan stops here before anything else is computed.
            _ = armDetector ?? throw new InvalidOperationException("The frame scan needs a detector on the arm.");

            double rangeDeg = scan.EndDeg - scan.StartDeg;
            // The probe is the same flat detector with the arm set to zero, so the equatorial
            // limits it returns are offsets from the arm angle and hold at every arm position.
            var probe = new FlatDetectorFrame(armDetector with { ArmTwoThetaDeg = 0.0 });

            // When the detector at zero arm angle never crosses the diffraction plane, no sweep
            // along that plane can cover the range, so the plan reports zero frames.
            if (!probe.TryEquatorialRange(plane, out double minimum, out double maximum))
            {
                return new FrameScanResult
                {
                    Frames = 0,
                    StepDeg = double.NaN,
                    FrameCoverageDeg = double.NaN,
                    RangeDeg = rangeDeg,
                    Overlap = overlap,
                    ArmPositionsDeg = Array.Empty<double>(),
                };
            }

            double frameCoverage = maximum - minimum;
            (int frames, double stepDeg) = AreaCoverageMath.FrameScan(rangeDeg, frameCoverage, overlap);

            var positions = new double[frames];
            for (int index = 0; index < frames; index++)
            {
                // Subtracting the probe minimum puts the first frame's lower edge on the scan
                // start. For example, with a start of 20°, a minimum of -5° and a step of 8°, the
                // arms sit at 25°, 33°, 41° and so on.
                positions[index] = scan.StartDeg - minimum + (index * stepDeg);
            }

            return new FrameScanResult
            {
                Frames = frames,
                StepDeg = stepDeg,
                FrameCoverageDeg = frameCoverage,
                RangeDeg = rangeDeg,
                Overlap = overlap,
                ArmPositionsDeg = positions,
            };
        }
    }
}
