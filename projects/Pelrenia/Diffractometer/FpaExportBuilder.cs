/*
 * Builds an ordered list of FPA export entries from a diffractometer setup and its point
 * calculation; each entry is either an engine object with parameters or a free-text comment. The
 * static Build creates a builder whose constructor caches the setup's parts and derived mode flags
 * in readonly fields. A private Build then calls the aberration sections in a fixed order chosen
 * by the goniometer mode. Transmission modes get the receiver, area detector notes, axial
 * divergence and a plate or capillary section. Reflection modes add source width, equatorial
 * divergence, transparency, tilt and defocusing unless the beam is parallel. Almost every entry
 * goes through Object or Comment, which stamp it with the profileSection flag that NonProfile
 * clears while one section runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BaseLibrary.Math;

namespace Pelrenia.Diffractometer;

/// <summary>
/// Renders a <see cref="DiffractometerSetup"/> and its <see cref="PointCalculation"/> as the parameter identifiers and
/// values an FPA (Fundamental Parameters Approach) simulation expects, one engine object per group, with the geometry behind every parameter in a comment. The
/// object
/// classes, parameter names, units and placements come from <see cref="FpaObjectCatalog"/>; this class decides which of
/// them the current geometry justifies and what values they take. Values are written with the invariant culture in
/// millimetres and degrees; expression parameters carry the geometry expression plus its evaluated value.
/// </summary>
internal sealed class FpaExportBuilder {
	private readonly DiffractometerSetup setup;
	private readonly IPointCalculator calculator;
	private readonly Goniometer goniometer;
	private readonly IncidentOptics incident;
	private readonly DiffractedOptics diffracted;
	/// <summary>
	/// Optional area detector calculator; AreaDetector writes nothing when it is null.
	/// </summary>
	private readonly AreaDetectorCalculator? area;
	/// <summary>
	/// Each of these three type-tested views of the sample is null unless the sample has that type.
	/// </summary>
	private readonly FlatSample? sample;
	private readonly TransmissionPlateSample? plate;
	private readonly CapillarySample? capillary;
	private readonly LinearDetector? linear;
	private readonly FixedDivergenceSlit? fixedSlit;
	/// <summary>
	/// Set exactly when fixedSlit is set, so later code that has checked fixedSlit may dereference
	/// it with !.
	/// </summary>
	private readonly IncidentAperture? slitAperture;
	private readonly double r1;
	/// <summary>
	/// Denominator of most ratios; it comes from DetectionDistance.Of and so may differ from r1.
	/// </summary>
	private readonly double r2;
	private readonly bool isParallel;
	private readonly bool isSymmetric;
	private readonly bool isTransmission;
	private readonly bool isArea;
	/// <summary>
	/// When true, NotModelled skips the filter and monochromator notes.
	/// </summary>
	private readonly bool instrumentWritten;
	/// <summary>
	/// Entries are appended in call order, so the output follows the sequence of calls in Build.
	/// </summary>
	private readonly List<FpaExportEntry> entries = [];
	// True while rendering the instrument profile; false inside NonProfile.
	private bool profileSection = true;

	/// <summary>
	/// Derives every geometry value once, so all sections read the same R1, R2 and mode flags.
	/// </summary>
	private FpaExportBuilder(DiffractometerSetup setup, IPointCalculator calculator, AreaDetectorCalculator? area, bool instrumentWritten) {
		this.instrumentWritten = instrumentWritten;
		this.setup = setup;
		this.calculator = calculator;
		this.area = area;
		goniometer = setup.Goniometer;
		incident = setup.IncidentOptics;
		diffracted = setup.DiffractedOptics;
		sample = setup.Sample as FlatSample;
		plate = setup.Sample as TransmissionPlateSample;
		capillary = setup.Sample as CapillarySample;
		linear = setup.Detector as LinearDetector;
		fixedSlit = incident.DivergenceSlit as FixedDivergenceSlit;
		// The effective aperture combines the slit's angle and distance with the incident
		// anti-scatter slit, which may narrow it.
		slitAperture = fixedSlit is null ? null : EffectiveIncidentAperture.Resolve(fixedSlit.ApertureDeg, fixedSlit.DistanceToAxisMm, incident.AntiScatterSlit);
		r1 = goniometer.PrimaryRadiusMm;
		r2 = DetectionDistance.Of(setup);
		isParallel = goniometer.Mode == GoniometerMode.ParallelBeam;
		isSymmetric = goniometer.Mode == GoniometerMode.BraggBrentanoSymmetric;
		isTransmission = SetupValidator.IsTransmissionMode(goniometer.Mode);
		isArea = DetectionDistance.IsArea(setup.Detector);
	}

	/// <summary>
	/// The builder is used once: its constructor prepares state, Build fills entries, and the list
	/// becomes the export.
	/// </summary>
	public static FpaExport Build(DiffractometerSetup setup, IPointCalculator calculator, AreaDetectorCalculator? area, bool instrumentWritten = false) {
		FpaExportBuilder builder = new(setup, calculator, area, instrumentWritten);
		builder.Build();
		return new FpaExport { Entries = builder.entries };
	}

	private void Build() {
		// The suffix marks R2 as the area detector's distance or radius; other detectors get none.
		string measured = setup.Detector switch {
			FlatAreaDetector => " (the area detector distance)",
			CurvedAreaDetector => " (the area detector radius)",
			_ => "",
		};
		Comment($"Instrument profile from the diffractometer geometry: R1 = {Number(r1)} mm, R2 = {Number(r2)} mm{measured}.");
		// Transmission returns early, so none of the flat-sample reflection objects are written.
		if (isTransmission) {
			Comment($"{goniometer.Mode} mode: the source width, equatorial divergence, transparency, tilt and defocusing objects describe reflection from a flat sample and are not exported.");
			Receiver();
			NonProfile(AreaDetector);
			AxialDivergence();
			// Any transmission sample that is not a plate goes to Capillary, which dereferences
			// capillary with !.
			if (plate is not null) {
				NonProfile(TransmissionPlate);
			} else {
				NonProfile(Capillary);
			}
			NonProfile(NotModelled);
			return;
		}
		if (isParallel) {
			Comment("Parallel beam: the source width, equatorial divergence, defocusing, transparency and tilt objects describe a divergent beam and are not exported.");
		} else {
			if (goniometer.Mode == GoniometerMode.SeemannBohlin) {
				Comment("Seemann-Bohlin mode: the sample to detector distance changes with 2theta; the ratios below use R2.");
			}
			SourceWidth();
			EquatorialDivergence();
		}
		Receiver();
		NonProfile(AreaDetector);
		AxialDivergence();
		if (!isParallel) {
			Transparency();
			Tilt();
			// The note is added only when an object was actually written: Transparency writes one
			// when mu is known, Tilt when a flat sample has a nonzero tilt.
			if (!isSymmetric && (calculator.MuPerMm is not null || sample is { TiltDeg: not 0 })) {
				Comment($"{goniometer.Mode} mode: Transparency and Tilt are written as the engine objects, which assume omega = theta.");
			}
			Defocusing();
		}
		NonProfile(NotModelled);
	}

	// Renders a section outside the instrument profile.
	private void NonProfile(Action section) {
		profileSection = false;
		try {
			section();
		} finally {
			profileSection = true;
		}
	}

	/// <summary>
	/// Only tube sources are exported. The apparent focus size comes from the calculator, not the
	/// raw focus width; for example, 0.04 mm over R1 = 240 mm gives wtar (0.04 / 240) =
	/// 0.0001666667.
	/// </summary>
	private void SourceWidth() {
		if (setup.Source is not TubeSource source) {
			return;
		}
		double dimension = calculator.Source.EquatorialSizeMm;
		string become = $"apparent focus, {Number(source.FocusWidthMm)} mm seen at {Number(source.TakeOffAngleDeg)} deg take-off, over R1";
		if (source.Tails is { } tails) {
			Object("TubeTails", become + "; tube tails over R1 and their relative height; replaces TargetWidth",
				Ratio("sourcewidth", dimension, r1), Ratio("lefttail", tails.LeftTailMm, r1), Ratio("righttail", tails.RightTailMm, r1), Value("tailheight", tails.RelativeHeight));
		} else {
			Object("TargetWidth", become, Ratio("wtar", dimension, r1));
		}
	}

	/// <summary>
	/// Writes an object only for symmetric Bragg-Brentano with a fixed slit. The detector then
	/// picks the form: EquatorialDivergence for point and curved 1D detectors, LPSDContinuousScan
	/// for a flat 1D continuous scan, or EquatorialDivergence plus LPSDDefocusing for a flat 1D
	/// step scan.
	/// </summary>
	private void EquatorialDivergence() {
		if (!isSymmetric) {
			Comment($"{goniometer.Mode} mode: EquatorialDivergence, the LPSD objects and Defocusing assume omega = theta and are not exported; the defocusing changes with 2theta.");
			return;
		}
		if (incident.DivergenceSlit is AutomaticDivergenceSlit) {
			Comment("Automatic divergence slit: the aperture changes with 2theta, so EquatorialDivergence and the LPSD objects are not exported.");
			return;
		}
		if (fixedSlit is null) {
			Comment("No divergence slit: EquatorialDivergence is not exported.");
			return;
		}
		// Non-null here, because the constructor resolves it whenever fixedSlit is set.
		IncidentAperture aperture = slitAperture!.Value;
		double alpha = aperture.ApertureDeg;
		if (aperture.LimitedByAntiScatter) {
			Comment($"Effective divergence: the incident anti-scatter slit ({Number(alpha)} deg) is narrower than the divergence slit ({Number(aperture.DivergenceSlitApertureDeg)} deg), so alphadiv below is its aperture.");
		}
		// The sample length is written only while its ratio to R1 lies between 0 and 2.
		FpaParameter[] samplePart = sample is { } s && s.EquatorialExtentMm / r1 is > 0 and < 2
			? [Ratio("lsample", s.EquatorialExtentMm, r1)]
			: [];
		// Reuses the parameter's own expression text, so the alternatives repeat it exactly; a 20
		// mm sample with R1 = 240 gives " (20 / 240)". A 500 mm sample (ratio 2.08) gives empty
		// text.
		string sampleText = samplePart.Length == 1 ? " " + samplePart[0].Text : "";
		string sampleComment = samplePart.Length == 1
			? "divergence slit aperture, full angle in degrees, and sample length over R1"
			: "divergence slit aperture, full angle in degrees";
		if (linear is null) {
			Object("EquatorialDivergence", sampleComment, [Value("alphadiv", alpha), .. samplePart]);
			AnalyticAlternative(alpha, sampleText);
			return;
		}
		if (linear.IsCurved) {
			Object("EquatorialDivergence", sampleComment, [Value("alphadiv", alpha), .. samplePart]);
			AnalyticAlternative(alpha, sampleText);
			// The LPSD objects describe a flat detector window; a curved 1D detector has none to export.
			Comment("Curved 1D detector: LPSDContinuousScan and LPSDDefocusing describe a flat detector window and are not exported.");
			return;
		}
		double panel = linear.EffectiveWindowMm;
		// The flat angle 2 atan(window / (2 R2)) feeds the continuous scan, and the linear angle
		// window / R2 feeds LPSDDefocusing. For a 20 mm window at R2 = 240 mm, these come to about
		// 4.772 and 4.775 deg.
		double viewAngle = DetectorGeometry.WindowViewAngleFlatDeg(panel, r2);
		double linearViewAngle = DetectorGeometry.WindowViewAngleLinearDeg(panel, r2);
		double innerAngle = linear.MaskedInnerAngleDeg;
		string comments = samplePart.Length == 1 ? "; sample length over R1" : "";
		// Continuous scan writes LPSDContinuousScan alone, and the step form is given only as a
		// comment; the step branch below does the reverse.
		if (linear.ScanMode == LinearDetectorScanMode.ContinuousScan) {
			Object("LPSDContinuousScan", $"slit aperture and view angle of the {Number(panel)} mm detector window, 2 atan(window / (2 R2)), in degrees{comments}; replaces EquatorialDivergence",
				[Value("alphadiv", alpha), Value("viewangle", viewAngle), .. samplePart]);
			Comment($"Step scan alternative: EquatorialDivergence {Number(alpha)}{sampleText} with LPSDDefocusing {Number(alpha)} {Number(linearViewAngle)} {Number(innerAngle)}{sampleText}, instead of LPSDContinuousScan.");
			return;
		}
		Object("EquatorialDivergence", sampleComment, [Value("alphadiv", alpha), .. samplePart]);
		AnalyticAlternative(alpha, sampleText);
		Object("LPSDDefocusing", $"slit aperture, outer view angle of the {Number(panel)} mm detector window (window / R2) and inner masked angle, in degrees{comments}",
			[Value("alphadiv", alpha), Value("viewangle", linearViewAngle), Value("innerangle", innerAngle), .. samplePart]);
		Comment($"Continuous scan alternative: LPSDContinuousScan {Number(alpha)} {Number(viewAngle)}{sampleText}, instead of EquatorialDivergence and LPSDDefocusing.");
	}

	/// <summary>
	/// lsampleText is empty or begins with a space, so it can be appended directly after the
	/// aperture.
	/// </summary>
	private void AnalyticAlternative(double alpha, string lsampleText) {
		Comment("Analytic profile alternative: ShiftFlatSpecimen " + Number(alpha) + lsampleText + ", instead of an FPA profile.");
	}

	/// <summary>
	/// The channel pitch is written only for reflection with a divergent beam. Without a 1D
	/// detector, the receiving slit is written if present; otherwise nothing is written, not even a
	/// comment.
	/// </summary>
	private void Receiver() {
		if (isArea) {
			Comment("Area detector: the receiver is the pixel, whose angular width changes over the detector; ReceivingSlitWidth is not exported.");
			return;
		}
		if (linear is not null) {
			if (isParallel) {
				Comment("Parallel beam with a 1D detector: the channel width is not exported.");
			} else if (isTransmission) {
				Comment($"{goniometer.Mode} mode with a 1D detector: the channel width is not exported.");
			} else {
				Object("ReceivingSlitWidth", "1D detector channel pitch over R2", Ratio("wslitrec", linear.EffectiveChannelPitchMm, r2));
			}
			return;
		}
		if (diffracted.ReceivingSlit is { } slit) {
			Object("ReceivingSlitWidth", "receiving slit width over R2", Ratio("wslitrec", slit.WidthMm, r2));
		}
	}

	/// <summary>
	/// All lengths are divided by the axial result's ReductionRadiusMm, not by the cached r2.
	/// </summary>
	private void AxialDivergence() {
		AxialResult axial = calculator.Axial;
		double radius = axial.ReductionRadiusMm;
		// A NaN receiver length selects the one-length model, with the sample width as its only
		// parameter.
		if (double.IsNaN(axial.ReceiverLengthMm)) {
			Object("AxialDivergence", "illuminated sample width over R2; no receiver length, so the one-length axial model", Ratio("lAxial", axial.IlluminatedSampleWidthMm, radius));
			return;
		}
		// A measured Soller aperture wins; without one, the recommended aperture is taken and
		// dereferenced with !.
		double incident = axial.IncidentSollerApertureDeg ?? axial.RecommendedIncidentApertureDeg!.Value;
		double diffracted = axial.DiffractedSollerApertureDeg ?? axial.RecommendedDiffractedApertureDeg!.Value;
		// The negated comparisons also send NaN apertures, as well as zero and negative ones, to
		// the one-length model.
		if (!(incident > 0) || !(diffracted > 0)) {
			// AxialDivergenceFull needs both apertures positive; otherwise the one-length model is written.
			Object("AxialDivergence", "illuminated sample width over R2; the beam has no axial divergence to give AxialDivergenceFull an aperture, so the one-length axial model", Ratio("lAxial", axial.IlluminatedSampleWidthMm, radius));
		} else {
			Object("AxialDivergenceFull",
				"axial lengths of the source, the illuminated sample and the receiver over R2; Soller apertures, full angle in degrees",
				Ratio("lx", axial.SourceLengthMm, radius), Ratio("ls", axial.IlluminatedSampleWidthMm, radius), Ratio("lr", axial.ReceiverLengthMm, radius),
				Value("alphaI", incident), Value("alphaD", diffracted));
			if (axial.IncidentSollerApertureDeg is null) {
				Comment($"No incident Soller slit: AxialDivergenceFull needs alphaI > 0, so 10 times the geometric axial divergence ({Number(axial.IncidentGeometricDivergenceDeg)} deg, at most 90) is written.");
			}
			if (axial.DiffractedSollerApertureDeg is null) {
				Comment($"No diffracted Soller slit: AxialDivergenceFull needs alphaD > 0, so 10 times the geometric axial divergence ({Number(axial.DiffractedGeometricDivergenceDeg)} deg, at most 90) is written.");
			}
			if (axial.RadiiDiffer) {
				Comment("R1 and R2 differ: the axial model has one radius, and the reduced lengths use R2.");
			}
		}
	}

	private void Transparency() {
		// Without a thickness, the sample counts as infinitely thick and only the product is
		// written; mu = 10 /mm and R2 = 240 mm give mu (10 * 240) = 2400.
		if (calculator.MuPerMm is not { } mu) {
			Comment("No attenuation coefficient: Transparency is not exported.");
		} else if (calculator.ThicknessMm is { } thickness) {
			Object("Transparency", "linear attenuation (1/mm), R2 (mm) and sample thickness (mm)", Value("mu", mu), Value("radius", r2), Value("thickness", thickness));
		} else {
			Object("Transparency", "linear attenuation (1/mm) times R2 (mm); infinitely thick sample",
				new FpaParameter("mu", $"({Number(mu)} * {Number(r2)})", mu * r2));
		}
	}

	private void Tilt() {
		// Only a flat sample with a nonzero tilt produces an object; other cases add no comment.
		if (sample is not { TiltDeg: not 0 } flat) {
			return;
		}
		double extent = flat.EquatorialExtentMm;
		// The sign of the tilt is dropped. A 20 mm sample tilted 0.5 deg gives 20 tan 0.5 deg ≈
		// 0.1745 mm, and delt ≈ 0.000727 with R2 = 240 mm.
		double difference = extent * System.Math.Tan(MathMethods.Radians(System.Math.Abs(flat.TiltDeg)));
		Object("Tilt", $"height difference across the {Number(extent)} mm sample tilted by {Number(System.Math.Abs(flat.TiltDeg))} deg, over R2",
			Ratio("delt", difference, r2));
	}

	private void Defocusing() {
		if (isSymmetric && isArea) {
			Comment("Area detector: the sample to pixel distance changes over the detector, so Defocusing is not exported.");
			return;
		}
		// Asymmetric modes, and equal radii compared exactly, leave Defocusing out without a
		// comment.
		if (!isSymmetric || r1 == r2) {
			return;
		}
		if (fixedSlit is null) {
			// Defocusing needs a fixed aperture to shift the apparent focus by alphadiv x |R1 - R2|.
			Comment("R1 and R2 differ, but Defocusing needs a fixed divergence slit and is not exported.");
			return;
		}
		// The effective aperture, which an incident anti-scatter slit narrower than the divergence slit may set.
		double alpha = slitAperture!.Value.ApertureDeg;
		double difference = System.Math.Abs(r1 - r2);
		// For example, alpha 0.5 deg, R1 240 mm and R2 200 mm give delR (0.5 * 40 / 200) = 0.1.
		Object("Defocusing", "divergence slit aperture (deg) times |R1 - R2| over R2: detector off the focus",
			new FpaParameter("delR", $"({Number(alpha)} * {Number(difference)} / {Number(r2)})", alpha * difference / r2));
	}

	/// <summary>
	/// First describes the detector's geometry in comments, then evaluates one pixel at the middle
	/// of the part of the scan the detector covers.
	/// </summary>
	private void AreaDetector() {
		if (area is null) {
			return;
		}
		switch (setup.Detector) {
			case FlatAreaDetector flat:
				Comment("Area detector distance: " + Number(flat.DistanceMm) + " mm from the sample to the point of normal incidence.");
				Comment($"Area detector pixel: {Number(flat.PixelWidthMm)} mm wide and {Number(flat.PixelHeightMm)} mm high.");
				AreaDetectorSensor(flat.SensorThicknessMm, flat.SensorMuPerMm);
				// rot3 spins the plane about its own normal; the tilt of the plane (to the arm axis) comes only from rot1 and rot2.
				double tilt = MathMethods.Degrees(System.Math.Acos(System.Math.Cos(MathMethods.Radians(flat.Rot1Deg)) * System.Math.Cos(MathMethods.Radians(flat.Rot2Deg))));
				// With rot1 = rot2 = 30 deg, cos 30 times cos 30 is 0.75 and the tilt is acos 0.75
				// ≈ 41.41 deg; with rot2 = 0, the tilt equals rot1.
				Comment($"Area detector orientation: rot1 = {Number(flat.Rot1Deg)}, rot2 = {Number(flat.Rot2Deg)} and rot3 = {Number(flat.Rot3Deg)} deg " +
					$"(tilt of {Number(tilt)} deg to the arm axis); arm at 2theta = {Number(flat.ArmTwoThetaDeg)} deg in the {flat.ArmPlane} plane.");
				break;
			case CurvedAreaDetector curved:
				Comment("Area detector radius: " + Number(curved.RadiusMm) + " mm, a cylinder around the goniometer axis.");
				Comment($"Area detector pixel: {Number(curved.PixelArcMm)} mm along the arc and {Number(curved.PixelHeightMm)} mm high.");
				AreaDetectorSensor(curved.SensorThicknessMm, curved.SensorMuPerMm);
				Comment($"Area detector arc: from {Number(curved.AngularStartDeg)} to {Number(curved.AngularEndDeg)} deg from the direct beam in the {curved.ArcPlane} plane, {Number(curved.HeightMm)} mm high along the cylinder axis.");
				break;
			default:
				// Other detector types get no frame evaluation at all.
				return;
		}
		AreaDetectorFrameResult locus = area.Frame();
		// The scan is clipped to the detector's equatorial coverage. Coverage from 10 to 70 deg
		// with a scan from 20 to 120 deg gives 20 to 70, so the middle is 45.
		double from = System.Math.Max(locus.EquatorialMinDeg, setup.Scan.StartDeg);
		double to = System.Math.Min(locus.EquatorialMaxDeg, setup.Scan.EndDeg);
		// The negated test also treats NaN bounds as no coverage.
		if (!(from < to)) {
			Comment("Area detector: it does not cover the scan range in the diffraction plane, so the pixel angular width and the equivalent axial length are not given.");
			return;
		}
		double middle = (from + to) / 2;
		AreaDetectorPointResult point = area.Calculate(middle);
		if (!point.IsOnDetector) {
			Comment("Area detector: no active pixel in the diffraction plane at 2theta = " + Number(middle) + " deg, the middle of the scan range it covers, so the pixel angular width and the equivalent axial length are not given.");
			return;
		}
		// Pixel and EquivalentAxialLength are dereferenced with ! only after IsOnDetector has been
		// checked.
		Comment($"Area detector pixel angular width: {Number(point.Pixel!.PixelWidthDeg)} deg at 2theta = {Number(middle)} deg, the middle of the scan range it covers in the diffraction plane; it changes over the detector.");
		Comment($"Area detector equivalent axial length: {Number(point.EquivalentAxialLength!.Value)} mm at 2theta = {Number(middle)} deg, the extent of the Debye ring arc across the diffraction plane (an estimate).");
	}

	private void AreaDetectorSensor(double thicknessMm, double muPerMm) {
		// A zero or negative attenuation is reported as not given.
		Comment(muPerMm > 0
			? $"Area detector sensor: {Number(thicknessMm)} mm thick, linear attenuation {Number(muPerMm)} 1/mm."
			: "Area detector sensor: " + Number(thicknessMm) + " mm thick, attenuation not given.");
	}

	/// <summary>
	/// Writes comments only; the plate has no engine object.
	/// </summary>
	private void TransmissionPlate() {
		TransmissionPlateSample sample = plate!;
		Comment("Transmission plate: no object describes it; Transparency is the reflection aberration and is not exported.");
		Comment("Transmission plate thickness: " + Number(sample.ThicknessMm) + " mm.");
		Comment(calculator.MuPerMm is { } mu
			? $"Transmission plate attenuation: {Number(mu)} 1/mm, mu t = {Number(mu * sample.ThicknessMm)}."
			: "Transmission plate attenuation: not given.");
		Comment(goniometer.FixedOmegaDeg is { } omega
			? "Transmission plate orientation: omega fixed at " + Number(omega) + " deg between the beam and the plate surface."
			: "Transmission plate orientation: symmetric, omega = 90 - theta between the beam and the plate surface.");
		// A zero displacement is not mentioned.
		if (sample.DisplacementAlongBeamMm != 0) {
			Comment("Transmission plate displacement: " + Number(sample.DisplacementAlongBeamMm) + " mm along the beam, positive toward the source.");
		}
	}

	/// <summary>
	/// mur is mu times the radius, half the diameter: mu = 5 /mm and a 0.5 mm capillary give (5 *
	/// 0.25) = 1.25.
	/// </summary>
	private void Capillary() {
		CapillarySample sample = capillary!;
		double along = sample.DisplacementAlongBeamMm;
		double across = sample.DisplacementAcrossBeamMm;
		// Any nonzero offset counts as a shift, in either direction.
		bool shifted = along != 0 || across != 0;
		string placement = $"the capillary is off the goniometer axis by {Number(along)} mm along the beam (positive toward the source) and {Number(across)} mm across it (positive toward negative 2theta)";
		if (calculator.MuPerMm is not { } mu) {
			Comment("No attenuation coefficient: Capillary is not exported.");
			if (shifted) {
				Comment("Capillary displ and dispv go in the same object as mur and are not exported: " + placement + ".");
			}
			return;
		}
		double radius = sample.DiameterMm / 2;
		FpaParameter absorption = new("mur", $"({Number(mu)} * {Number(radius)})", mu * radius);
		// The comments tied to the Capillary object use this catalog placement instead of the
		// default Phase placement.
		FpaPlacement offAxis = FpaObjectCatalog.Placement("Capillary");
		// displ and dispv are written for every detector except a flat area detector.
		bool shiftsApply = shifted && setup.Detector is not FlatAreaDetector;
		if (shifted && shiftsApply) {
			// The shifted form adds displ and dispv, each converted to degrees by
			// DisplacementOverRadius.
			entries.Add(FpaObjectCatalog.EntryByPosition("Capillary", "linear attenuation (1/mm) times the capillary radius (mm); displacement toward the source (displ) and toward negative 2theta (dispv), over R2, in degrees",
				[absorption, DisplacementOverRadius("displ", along), DisplacementOverRadius("dispv", across)]));
		} else {
			Object("Capillary", "linear attenuation (1/mm) times the capillary radius (mm)", absorption);
		}
		if (shifted && !shiftsApply) {
			// The formula gives the observed angle on a detector normal to the beam, so the
			// offsets can still be applied by hand.
			Comment("Flat area detector: Capillary displ and dispv describe a detector on a circle centred on the sample and are not exported; " + placement + ". On a detector normal to the beam at the distance D, tan(2theta observed) = ((D + along) tan(2theta) - across) / D.", offAxis);
		}
		Comment("Capillary EnableShift (true by default) adds the engine absorption peak shift, which does not scale with the capillary radius or the detector distance.", offAxis);
	}

	private void NotModelled() {
		// With the instrument already written, the optics it holds are not described again.
		if (!instrumentWritten && incident.Filter is { } filter) {
			Comment($"K-beta filter ({filter.Material}, {Number(filter.ThicknessMm)} mm): not a profile object; it changes the emission lines of the Radiation.");
		}
		if (!instrumentWritten && incident.Monochromator is { } incidentCrystal) {
			Comment($"Incident beam monochromator ({incidentCrystal.Crystal}): not a profile object; it changes the emission lines and the polarization factor.");
		}
		if (!instrumentWritten && diffracted.Monochromator is { } diffractedCrystal) {
			Comment($"Diffracted beam monochromator ({diffractedCrystal.Crystal}): not a profile object; it changes the polarization factor.");
		}
		if (diffracted.Analyzer is { } analyzer) {
			Comment($"Analyzer crystal ({analyzer.Crystal}, acceptance {Number(analyzer.AcceptanceDeg)} deg): no FPA object describes it.");
		}
		if (incident.Mirror is { } mirror) {
			Comment($"Parallel beam mirror (exit width {Number(mirror.ExitWidthMm)} mm, residual divergence {Number(mirror.ResidualDivergenceDeg)} deg): no FPA object describes it.");
		}
		if (incident.Collimator is { } collimator) {
			Comment($"Collimator ({Number(collimator.DiameterMm)} mm over {Number(collimator.LengthMm)} mm): no FPA object describes it.");
		}
		if (incident.Focusing is { } focusing) {
			// The focus distance comes from TransmissionBeamRule, and ", on the detector" is added
			// when the optic gives no focus distance of its own.
			Comment($"Focusing optic (beam {Number(focusing.BeamWidthAtSampleMm)} mm wide at the sample, focal spot of {Number(focusing.FocalSpotSizeMm)} mm at {Number(TransmissionBeamRule.FocusDistanceMm(focusing, setup))} mm from the sample{(focusing.FocusDistanceMm is null ? ", on the detector" : "")}): no FPA object describes it.");
		}
		if (diffracted.AntiScatterSlit is not null) {
			Comment("Anti-scatter slit: no FPA object describes it.");
		}
	}

	/// <summary>
	/// The catalog builds the entry from the object class, and the with expression overrides its
	/// IsProfile with the current section flag.
	/// </summary>
	private void Object(string objectClass, string comment, params ReadOnlySpan<FpaParameter> values) =>
		entries.Add(FpaObjectCatalog.Entry(objectClass, comment, values) with { IsProfile = profileSection });

	/// <summary>
	/// Comments default to the Phase placement unless a caller such as Capillary passes its
	/// object's placement.
	/// </summary>
	private void Comment(string text, FpaPlacement placement = FpaPlacement.Phase) => entries.Add(new FpaExportEntry { Comment = text, Placement = placement, IsProfile = profileSection });

	/// <summary>
	/// The text is just the formatted number, with no expression.
	/// </summary>
	private static FpaParameter Value(string identifier, double value) => new(identifier, Number(value), value);

	/// <summary>
	/// The text keeps the expression and the value holds the quotient: (0.3 / 240) has the value
	/// 0.00125.
	/// </summary>
	private static FpaParameter Ratio(string identifier, double lengthMm, double radiusMm) => new(identifier, $"({Number(lengthMm)} / {Number(radiusMm)})", lengthMm / radiusMm);

	/// <summary>
	/// Converts the offset angle from radians to degrees. For 0.1 mm over R2 = 240 mm, the text is
	/// (0.1 / 240 * 57.29578) and the value is about 0.02387.
	/// </summary>
	private FpaParameter DisplacementOverRadius(string identifier, double lengthMm) =>
		new(identifier, $"({Number(lengthMm)} / {Number(r2)} * {Number(MathMethods.Degrees(1d))})", MathMethods.Degrees(lengthMm / r2));

	// Seven significant digits in the invariant culture.
	internal static string Number(double value) => value.ToString("G7", CultureInfo.InvariantCulture);
}
