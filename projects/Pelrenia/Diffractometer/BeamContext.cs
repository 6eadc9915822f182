/*
 * Turns a diffractometer setup into one description of the beam for the geometry calculations. The
 * constructor branches on the source kind. A tube takes its wavelength lines from manual values or
 * a table lookup, and its size from the apparent focus. Any other source is read as a
 * monochromatic synchrotron, and its sizes and divergences are mapped according to the diffraction
 * plane. The constructor then derives the collimator divergence, the monochromator angles and the
 * filter transmissions into a SourceResult. BuildAxial and BuildWidths combine the stored optics
 * with distances given at each call.
 */
using BaseLibrary.Math;
using Pelrenia.Math;
using System;
using System.Linq;

namespace Pelrenia.Diffractometer
{
    internal sealed class BeamContext
    {
        private readonly IncidentOptics incident;
        private readonly DiffractedOptics diffracted;
        private readonly DetectorBase detector;
        /// <summary>
        /// Serves both as the distance for the tube focus angular width in BuildWidths and as the
        /// primary radius passed to the axial calculation.
        /// </summary>
        private readonly double r1;                          // rayon primaire (goniomètre)

        public BeamContext(DiffractometerSetup setup, IWavelengthTable table)
        {
            this.incident = setup.IncidentOptics;
            this.diffracted = setup.DiffractedOptics;
            this.detector = setup.Detector;
            this.r1 = setup.Goniometer.PrimaryRadiusMm;

            this.Synchrotron = setup.Source as SynchrotronSource;
            this.IsTube = setup.Source is TubeSource;

            if (setup.Source is TubeSource tube)
            {
                // Manual wavelengths take precedence, and the anode table lookup is used only when
                // they are null.
                this.Lines = tube.ManualWavelengths ?? table.Find(tube.Anode);
                // The returned pair is read as equatorial size first and axial size second.
                var f = SourceGeometry.ApparentFocus(tube.Focus, tube.FocusWidthMm, tube.FocusLengthMm, tube.TakeOffAngleDeg);
                this.EquatorialSizeMm = f.Item1;
                this.AxialSizeMm = f.Item2;
                // On this branch the source divergences are never assigned, so the equatorial one
                // stays 0 and the axial one stays null.
                this.RelativeBandwidth = tube.RelativeBandwidth;
            }
            else
            {
                var s = this.Synchrotron;
                // An explicit wavelength wins, and only when it is null is EnergyKeV converted, so
                // EnergyKeV must then have a value.
                double lambda = s.WavelengthA ?? UnitConversions.EnergyKeVToWavelengthA(s.EnergyKeV!.Value);

                // Only the K-alpha1 slot is filled, so the K-alpha2 and K-beta values copied into
                // Source are null for this source.
                this.Lines = new Wavelengths(lambda, null, null, null, null);   // monochromatique
                // In the vertical plane, vertical size and divergence become equatorial and
                // horizontal become axial; in the horizontal plane the mapping is reversed.
                bool v = s.DiffractionPlane == DiffractionPlane.Vertical;
                this.EquatorialSizeMm = v ? s.BeamVerticalMm : s.BeamHorizontalMm;
                this.AxialSizeMm = v ? s.BeamHorizontalMm : s.BeamVerticalMm;
                this.EquatorialSourceDivergenceDeg = v ? s.DivergenceVerticalDeg : s.DivergenceHorizontalDeg;
                this.AxialSourceDivergenceDeg = v ? s.DivergenceHorizontalDeg : s.DivergenceVerticalDeg;
                this.RelativeBandwidth = s.RelativeBandwidth;
            }

            var col = this.incident.Collimator;
            // Full opening angle 2·atan(D/L) in degrees; for example D = 1 mm and L = 100 mm gives
            // atan(0.01) ≈ 0.573°, doubled to about 1.146°.
            this.CollimatorDivergenceDeg = col is null
                ? null : 2 * MathMethods.Degrees(System.Math.Atan(col.DiameterMm / col.LengthMm));

            // Both monochromator angles are computed at the K-alpha1 wavelength.
            double? m1 = MonochromatorTwoTheta(this.incident.Monochromator, this.Lines.KAlpha1A);
            double? m2 = MonochromatorTwoTheta(setup.DiffractedOptics.Monochromator, this.Lines.KAlpha1A);
            // Absent monochromators give null and are dropped, so the array holds zero, one or two
            // angles, with the primary first when present.
            this.MonochromatorTwoThetaDeg = new double?[] { m1, m2 }.OfType<double>().ToArray();

            // Grandeurs source consolidées, avec la transmission des filtres.
            this.Source = new SourceResult
            {
                WavelengthA = this.Lines.KAlpha1A,
                EnergyKeV = UnitConversions.WavelengthAToEnergyKeV(this.Lines.KAlpha1A),
                KAlpha2A = this.Lines.KAlpha2A,
                KBetaA = this.Lines.KBetaA,
                EquatorialSizeMm = this.EquatorialSizeMm,
                AxialSizeMm = this.AxialSizeMm,
                FilterTransmissionKAlpha = FilterTransmission(this.incident.Filter, this.diffracted.Filter, f => f.MuKAlphaPerMm),
                FilterTransmissionKBeta = FilterTransmission(this.incident.Filter, this.diffracted.Filter, f => f.MuKBetaPerMm),
                PrimaryMonochromatorTwoThetaDeg = m1,
                SecondaryMonochromatorTwoThetaDeg = m2,
                CollimatorDivergenceDeg = this.CollimatorDivergenceDeg
            };
            this.IncidentAntiScatterSlitDeg = this.incident.AntiScatterSlit?.ApertureDeg;
        }

        /// <summary>Ouverture de la fente anti-diffusé incidente, en degrés.</summary>
        public double? IncidentAntiScatterSlitDeg { get; }

        /// <summary>Transmission cumulée des filtres KBeta. Null sans filtre.</summary>
        private static double? FilterTransmission(KBetaFilter? incidentFilter, KBetaFilter? diffractedFilter, Func<KBetaFilter, double> mu)
        {
            // With neither filter, the transmission is null rather than 1.
            if (incidentFilter is null && diffractedFilter is null) return null;
            // Beer–Lambert attenuation exp(−μt); a missing filter counts as 1. For example μ = 5
            // /mm and t = 0.02 mm give exp(−0.1) ≈ 0.905.
            double a = incidentFilter is null ? 1 : System.Math.Exp(-mu(incidentFilter) * incidentFilter.ThicknessMm);
            double b = diffractedFilter is null ? 1 : System.Math.Exp(-mu(diffractedFilter) * diffractedFilter.ThicknessMm);
            // When both filters exist, their transmissions multiply: 0.905 × 0.905 ≈ 0.819.
            return diffractedFilter is null ? a : incidentFilter is null ? b : a * b;
        }

        public SynchrotronSource? Synchrotron { get; }
        public bool IsTube { get; }
        public Wavelengths Lines { get; }
        public double EquatorialSizeMm { get; }
        public double AxialSizeMm { get; }
        public double EquatorialSourceDivergenceDeg { get; }
        public double? AxialSourceDivergenceDeg { get; }
        public double? RelativeBandwidth { get; }
        public double? CollimatorDivergenceDeg { get; }
        public double[] MonochromatorTwoThetaDeg { get; }
        public SourceResult Source { get; }
        /// <summary>
        /// The source counts as sitting at the sample only for a synchrotron. A missing mask gives
        /// a null width and a distance of 0. The receiver length is the linear detector's axial
        /// height; for an area detector it is the length passed in; otherwise it is the receiving
        /// slit's axial length.
        /// </summary>
        public AxialResult BuildAxial(double sampleAxialWidthMm, double secondaryRadiusMm,
            double? areaReceiverLengthMm = null, double? beamLimitAtSampleMm = null) =>
            AxialGeometry.Calculate(new AxialInput(
                SourceLengthMm: this.AxialSizeMm,
                SourceAtSample: this.Synchrotron is not null,
                SourceDivergenceDeg: this.AxialSourceDivergenceDeg,
                PrimaryRadiusMm: this.r1,
                SecondaryRadiusMm: secondaryRadiusMm,
                MaskWidthMm: this.incident.Mask?.AxialWidthMm,
                MaskDistanceToAxisMm: this.incident.Mask?.DistanceToAxisMm ?? 0,
                IncidentSollerDeg: this.incident.Soller is null ? null : UnitConversions.SollerApertureDeg(this.incident.Soller),
                SampleWidthMm: sampleAxialWidthMm,
                DiffractedSollerDeg: this.diffracted.Soller is null ? null : UnitConversions.SollerApertureDeg(this.diffracted.Soller),
                ReceiverLengthMm: this.detector is LinearDetector ld ? ld.AxialHeightMm
                    : detector.IsArea() ? areaReceiverLengthMm
                    : this.diffracted.ReceivingSlit?.AxialLengthMm,
                BeamLimitAtSampleMm: beamLimitAtSampleMm));

        /// <summary>
        /// Each width is null when its optic does not apply. The focus width exists only for a
        /// tube, taken over the primary radius. The receiving slit counts only for a detector that
        /// is neither linear nor area. The analyzer is ignored for area detectors. Channel,
        /// coverage, window and parallax values need a linear detector, and parallax also needs a
        /// positive sensor attenuation.
        /// </summary>
        public AngularWidths BuildWidths(double detectorDistanceMm)
        {
            var linearDet = this.detector as LinearDetector;
            bool isArea = this.detector.IsArea();   // fenêtre libre : pas de fente ni d'analyseur

            var w = new AngularWidths
            {
                ApparentFocusDeg = this.IsTube ? DetectorGeometry.AngularWidthDeg(this.EquatorialSizeMm, this.r1) : null,
                ReceivingSlitDeg = (linearDet is not null || isArea) ? null
                    : diffracted.ReceivingSlit is { } s ? DetectorGeometry.AngularWidthDeg(s.WidthMm, detectorDistanceMm) : null,
                AntiScatterSlitDeg = diffracted.AntiScatterSlit is { } a
                    ? DetectorGeometry.WindowViewAngleFlatDeg(a.WidthMm, a.DistanceToAxisMm) : null,
                AnalyzerAcceptanceDeg = isArea ? null : diffracted.Analyzer?.AcceptanceDeg,
                ChannelDeg = linearDet is null ? null : DetectorGeometry.AngularWidthDeg(linearDet.EffectiveChannelPitchMm, detectorDistanceMm),
                CoverageDeg = linearDet is null ? null : DetectorGeometry.CoverageDeg(linearDet.ActiveLengthMm, detectorDistanceMm, linearDet.IsCurved),
                UsedWindowDeg = linearDet is null ? null : DetectorGeometry.CoverageDeg(linearDet.EffectiveWindowMm, detectorDistanceMm, linearDet.IsCurved),
                ParallaxAtWindowEdgeDeg = linearDet is null || !(linearDet.SensorMuPerMm > 0) ? null
                    : DetectorGeometry.ParallaxAtWindowEdgeDeg(linearDet.EffectiveWindowMm, detectorDistanceMm,
                        linearDet.IsCurved, linearDet.SensorThicknessMm, linearDet.SensorMuPerMm)
            };
            return w;
        }

        /// <summary>Résout un coefficient linéaire : μ direct, sinon μ/ρ × ρ.</summary>
        public static double? ResolveMu(double? muPerMm, double? massAttenuationCm2PerG, double? densityGPerCm3) =>
            muPerMm ?? (massAttenuationCm2PerG is { } mu && densityGPerCm3 is { } rho
                ? UnitConversions.LinearAttenuationPerMm(mu, rho) : (double?)null);

        /// <summary>
        /// A stated 2θ is used as is; otherwise it comes from Bragg's law with the d-spacing, which
        /// must then have a value.
        /// </summary>
        private static double? MonochromatorTwoTheta(Monochromator? monochromator, double wavelengthA) =>
            monochromator is null ? null
                : monochromator.TwoThetaDeg ?? DiffractionMethods.Calcule2ThetaBragg(monochromator.DSpacingA!.Value, wavelengthA);
    }
}
