/*
 * Turns a computed diffractometer point, and optionally a frame scan, into a flat list of labelled
 * rows grouped by section, and can render those rows as tab-separated text under a header line.
 * Rows visits the sections in a fixed order. Each section helper sets the current group on a
 * private Table and then adds rows, so each row carries whatever group was set last before it was
 * added. Sections whose input is null are left out whole, while single values that are null or NaN
 * drop only their own row, so the row count depends on the input. Numbers pass through Number and
 * booleans become yes or no.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer
{
	/// <summary>
	///報告から行の並び。数値は読める桁数で、意味のない桁は出さない。
	/// </summary>
	internal static partial class DiffractometerResultsBuilder
	{
		/// <summary>
		/// Six significant digits in the general format: 1234567 is shown as 1.23457E+06, and
		/// 0.000123456789 as 0.000123457.
		/// </summary>
		internal const string NumberFormat = "G6";
		internal const string Yes = "yes";
		internal const string No = "no";
		/// <summary>
		/// Number uses this for positive infinity, and for negative infinity with a leading minus
		/// sign.
		/// </summary>
		internal const string Infinite = "∞";

		/// <summary>
		/// Group labels become the first column of every row, and TabSeparated writes them as they
		/// are.
		/// </summary>
		internal const string PointGroup = "Point";
		internal const string SourceGroup = "Source";
		internal const string IlluminationGroup = "Illuminated length";
		internal const string OverflowGroup = "Overflow";
		internal const string FractionsGroup = "Illuminated fraction";
		internal const string AutomaticSlitGroup = "Automatic slit";
		internal const string FocusingGroup = "Focusing";
		internal const string WidthsGroup = "Angular widths";
		internal const string PenetrationGroup = "Penetration";
		internal const string ShiftsGroup = "Peak shifts";
		internal const string WidthGroup = "Estimated width";
		internal const string PolarizationGroup = "Polarization";
		internal const string AxialGroup = "Axial direction";
		internal const string TransmissionGroup = "Transmission";
		internal const string TransmissionShiftsGroup = "Peak shifts in transmission";
		internal const string AreaGroup = "Area detector";
		internal const string AreaPixelGroup = "Area detector pixel";
		internal const string FramesGroup = "Frame scan";

		/// <summary>
		/// FramesNote states this same overlap as a percentage (0.1 is 10%), so the two have to be
		/// changed together.
		/// </summary>
		internal const double FrameOverlap = 0.1;

		internal const string FramesRow = "Frames for the range";
		internal const string FramesNote = "neighbouring frames overlap by 10% of a frame";
		internal const string SmallAngleLength = "small-angle approximation, R1·α/sin ω";
		internal const string LinearOverflow = "linear approximation, sin ω = R1·α/l";
		internal const string SmallAngleAperture = "small-angle approximation, L·sin ω/R1";
		internal const string SmallAngle = "small-angle approximation";
		internal const string UniformAxialBeam = "beam taken as uniform across its width";
		internal const string CentralLine = "along the central line of the circular sample";
		internal const string ShortestChord = "chord of the circular sample at the edge of the beam width, where the footprint leaves it first";
		internal const string CircularArea = "part of the circular sample inside the beam footprint";
		internal const string AveragedOverWidth = "averaged over the illuminated width of the circular sample";
		internal const string RecommendedAperture = "10 times the geometric divergence, limited to 90 deg";
		internal const string RadiiDiffer = "the reduced lengths use R2; the axial model of the FPA is approximate";

		/// <summary>
		/// Unit strings; None is the empty unit for dimensionless values, and the bool rows also
		/// use it as an empty note.
		/// </summary>
		private const string Deg = "deg";
		private const string Mm = "mm";
		private const string None = "";

		/// <summary>
		/// Returns the rows in section order, from the point itself through to the frame scan. A
		/// null point throws, while a null frames argument only leaves out the frame-scan group.
		/// </summary>
		public static IReadOnlyList<ResultRow> Rows(DiffractometerPointResult point, FrameScanResult? frames = null)
		{
			ArgumentNullException.ThrowIfNull(point);
			var table = new Table();

			// Source, angular widths, width estimate, polarization and axial sections are never
			// null-checked here, so their helpers always set their group; every other section is
			// skipped when its result is null.
			AddPoint(table, point);
			AddSource(table, point.Source);
			AddIllumination(table, point.Illumination);
			AddOverflow(table, point.Overflow);
			// The circular-sample test comes from the illumination section, so with no
			// illumination the fraction rows get no averaging note.
			AddFractions(table, point.Fractions, IsCircular(point.Illumination));
			AddAutomaticSlit(table, point.AutomaticSlit);
			AddFocusing(table, point.Focusing);
			AddWidths(table, point.Widths);
			AddPenetration(table, point.Penetration);
			AddShifts(table, point.Shifts);
			AddWidth(table, point.Width);
			AddPolarization(table, point.Polarization);
			AddAxial(table, point.Axial);
			AddTransmission(table, point.Transmission);
			AddAreaDetector(table, point.AreaDetector);
			AddFrames(table, frames);

			return table.Rows;
		}

		/// <summary>表に貼り付けるための1行1欄。</summary>
		public static string TabSeparated(IEnumerable<ResultRow> rows)
		{
			// Header fields come first, then one line per row with the same six fields in the same
			// order, each line preceded by the platform newline, so the text has no trailing line
			// break.
			ArgumentNullException.ThrowIfNull(rows);
			var text = new System.Text.StringBuilder();
			text.AppendJoin('\t', Header);
			foreach (var row in rows)
			{
				text.Append(Environment.NewLine)
					.Append(row.Group).Append('\t')
					.Append(row.Name).Append('\t')
					.Append(row.Value).Append('\t')
					.Append(row.Unit).Append('\t')
					.Append(row.Note).Append('\t')
					.Append(row.Reference);
			}
			return text.ToString();
		}

		/// <summary>
		/// Column names follow the field order TabSeparated writes: group, name, value, unit, note
		/// and reference.
		/// </summary>
		internal static readonly IReadOnlyList<string> Header =
			["Group", "Quantity", "Value", "Unit", "Approximation", "Reference"];

		/// <summary>
		/// Formats a value for display, with infinities written as the infinity sign instead of the
		/// framework's own text.
		/// </summary>
		internal static string Number(double value)
		{
			if (double.IsPositiveInfinity(value))
			{
				return Infinite;
			}
			if (double.IsNegativeInfinity(value))
			{
				return "-" + Infinite;
			}
			// Comparing with 0.0 is also true for negative zero, so -0.0 prints as 0 and not as
			// -0. Any other value uses G6 in the invariant culture, so the decimal separator is
			// always a point.
			return value == 0.0 ? "0" : value.ToString(NumberFormat, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The three angle rows are skipped one by one if their values are null or NaN, though the
		/// group is still set.
		/// </summary>
		private static void AddPoint(Table table, DiffractometerPointResult point)
		{
			table.Group = PointGroup;
			table.Add("2θ", point.TwoThetaDeg, Deg);
			table.Add("ω", point.OmegaDeg, Deg);
			table.Add("Exit angle, 2θ − ω", point.ExitAngleDeg, Deg);
		}

		/// <summary>
		/// SourceResult is not null-checked, so a null source would throw here. Optional items such
		/// as the Kβ wavelength or the monochromator angles drop out when null.
		/// </summary>
		private static void AddSource(Table table, SourceResult source)
		{
			table.Group = SourceGroup;
			table.Add("Wavelength", source.WavelengthA, "Å");
			table.Add("Energy", source.EnergyKeV, "keV");
			table.Add("Kα2 wavelength", source.KAlpha2A, "Å");
			table.Add("Kβ wavelength", source.KBetaA, "Å");
			table.Add("Equatorial size", source.EquatorialSizeMm, Mm);
			table.Add("Axial size", source.AxialSizeMm, Mm);
			table.Add("Filter transmission, Kα", source.FilterTransmissionKAlpha, None);
			table.Add("Filter transmission, Kβ", source.FilterTransmissionKBeta, None);
			table.Add("Primary monochromator 2θ", source.PrimaryMonochromatorTwoThetaDeg, Deg);
			table.Add("Secondary monochromator 2θ", source.SecondaryMonochromatorTwoThetaDeg, Deg);
			table.Add("Collimator divergence", source.CollimatorDivergenceDeg, Deg);
		}

		private static void AddIllumination(Table table, IlluminationResult? illumination)
		{
			if (illumination == null)
			{
				return;
			}
			// Computed once and used for the notes on the on-sample length and area rows.
			bool circular = IsCircular(illumination);
			table.Group = IlluminationGroup;
			table.Add("Source side", illumination.SourceSideMm, Mm);
			table.Add("Opposite side", illumination.OppositeSideMm, Mm);
			table.Add("Total", illumination.TotalMm, Mm);
			table.Add("Total, small angle", illumination.ApproximateMm, Mm, note: SmallAngleLength);
			// For circular samples the on-sample length is measured along the central line, and
			// the note says so; other samples get an empty note.
			table.Add("On the sample", illumination.OnSampleMm, Mm, note: circular ? CentralLine : string.Empty);
			table.Add("Effective aperture", illumination.EffectiveApertureDeg, Deg);
			// Both rows appear only when the anti-scatter slit limits the beam. Otherwise no row
			// at all is written, not a "no" row.
			if (illumination.LimitedByAntiScatter)
			{
				table.Add("Limited by the anti-scatter slit", true, None);
				table.Add("Divergence slit aperture", illumination.DivergenceSlitApertureDeg, Deg);
			}
			table.Add("Beam width", illumination.BeamWidthMm, Mm);
			// The chord is null for non-circular samples, so Table.Add drops this row; that same
			// null is what IsCircular tests.
			table.Add("Shortest illuminated chord", illumination.ShortestIlluminatedChordMm, Mm, note: ShortestChord);
			table.Add("Beam overflows the sample", illumination.Overflows, None);
			table.Add("Illuminated area", illumination.IlluminatedAreaMm2, "mm²", note: circular ? CircularArea : string.Empty);
		}

		/// <summary>
		/// Each threshold row is dropped on its own when its angle is null or NaN, so one group can
		/// show the ω limits without the 2θ ones.
		/// </summary>
		private static void AddOverflow(Table table, OverflowAngles? overflow)
		{
			if (overflow == null)
			{
				return;
			}
			table.Group = OverflowGroup;
			table.Add("Beam always overflows", overflow.AlwaysOverflows, None);
			table.Add("Starts below ω (opposite side)", overflow.OppositeSideOmegaDeg, Deg);
			table.Add("On both sides below ω", overflow.BothSidesOmegaDeg, Deg);
			table.Add("Starts below ω, linear", overflow.LinearOmegaDeg, Deg, note: LinearOverflow);
			table.Add("Starts below 2θ (opposite side)", overflow.OppositeSideTwoThetaDeg, Deg);
			table.Add("On both sides below 2θ", overflow.BothSidesTwoThetaDeg, Deg);
			table.Add("Starts below 2θ, linear", overflow.LinearTwoThetaDeg, Deg, note: LinearOverflow);
		}

		/// <summary>
		/// isCircular is worked out by the caller from the illumination section, because the
		/// fractions object does not carry the sample shape itself.
		/// </summary>
		private static void AddFractions(Table table, IlluminatedFractions? fractions, bool isCircular)
		{
			if (fractions == null)
			{
				return;
			}
			// All eight fraction rows share one note; the penumbra row below is an angle and takes
			// none.
			string note = isCircular ? AveragedOverWidth : string.Empty;
			table.Group = FractionsGroup;
			table.Add("Linear (normalized)", fractions.Linear, None, note: note);
			table.Add("Exact (normalized)", fractions.Exact, None, note: note);
			table.Add("Trapezoidal (normalized)", fractions.Trapezoidal, None, note: note);
			table.Add("Gaussian (normalized)", fractions.Gaussian, None, note: note);
			table.Add("Linear (raw)", fractions.LinearRaw, None, note: note);
			table.Add("Exact (raw)", fractions.ExactRaw, None, note: note);
			table.Add("Trapezoidal (raw)", fractions.TrapezoidalRaw, None, note: note);
			table.Add("Gaussian (raw)", fractions.GaussianRaw, None, note: note);
			table.Add("Penumbra", fractions.PenumbraDeg, Deg);
		}

		/// <summary>
		/// Exact and small-angle apertures are listed side by side, and only the small-angle rows
		/// carry a note naming their formula.
		/// </summary>
		private static void AddAutomaticSlit(Table table, AutomaticSlitResult? slit)
		{
			if (slit == null)
			{
				return;
			}
			table.Group = AutomaticSlitGroup;
			table.Add("Aperture, exact", slit.ExactApertureDeg, Deg);
			table.Add("Aperture, small angle", slit.ApproximateApertureDeg, Deg, note: SmallAngleAperture);
			table.Add("Aperture in use", slit.EffectiveApertureDeg, Deg);
			table.Add("Saturated", slit.IsSaturated, None);
			table.Add("Saturates above ω", slit.SaturationOmegaDeg, Deg);
			table.Add("Saturates above ω, small angle", slit.SaturationOmegaApproximateDeg, Deg, note: SmallAngle);
			table.Add("Saturates above 2θ", slit.SaturationTwoThetaDeg, Deg);
			table.Add("Fixed-slit factor", slit.FixedSlitFactor, None);
		}

		/// <summary>
		/// Distances and arcs along the focusing circle, all in millimetres; absent values are left
		/// out.
		/// </summary>
		private static void AddFocusing(Table table, FocusingResult? focusing)
		{
			if (focusing == null)
			{
				return;
			}
			table.Group = FocusingGroup;
			table.Add("Focusing circle radius", focusing.FocusingCircleRadiusMm, Mm);
			table.Add("Diffracted focus distance", focusing.DiffractedFocusDistanceMm, Mm);
			table.Add("Detector distance", focusing.DetectorDistanceMm, Mm);
			table.Add("Defocus, detector beyond the focus", focusing.DefocusMm, Mm);
			table.Add("Arc, sample to diffracted focus", focusing.SampleToDetectorArcMm, Mm);
			table.Add("Arc, source to diffracted focus", focusing.SourceToDetectorArcMm, Mm);
		}

		/// <summary>
		/// Every row here is an angle in degrees, and detector-related widths the setup lacks drop
		/// out when null or NaN.
		/// </summary>
		private static void AddWidths(Table table, AngularWidths widths)
		{
			table.Group = WidthsGroup;
			table.Add("Apparent focus", widths.ApparentFocusDeg, Deg);
			table.Add("Receiving slit", widths.ReceivingSlitDeg, Deg);
			table.Add("Anti-scatter slit", widths.AntiScatterSlitDeg, Deg);
			table.Add("Analyzer acceptance", widths.AnalyzerAcceptanceDeg, Deg);
			table.Add("Detector channel", widths.ChannelDeg, Deg);
			table.Add("Detector coverage", widths.CoverageDeg, Deg);
			table.Add("Detector window in use", widths.UsedWindowDeg, Deg);
			table.Add("Parallax at the window edge", widths.ParallaxAtWindowEdgeDeg, Deg);
		}

		/// <summary>
		/// Rows run from the attenuation coefficient through depths to the effective volume; a
		/// missing thickness removes only its own row.
		/// </summary>
		private static void AddPenetration(Table table, PenetrationResult? penetration)
		{
			if (penetration == null)
			{
				return;
			}
			table.Group = PenetrationGroup;
			table.Add("Linear attenuation coefficient", penetration.MuPerMm, "1/mm");
			table.Add("Path factor, 1/sin ω + 1/sin(2θ − ω)", penetration.PathFactor, None);
			table.Add("Depth at 1/e", penetration.DepthOneOverEMm, Mm);
			table.Add("Signal fraction", penetration.Fraction, None);
			table.Add("Depth for the signal fraction", penetration.DepthForFractionMm, Mm);
			table.Add("Thickness", penetration.ThicknessMm, Mm);
			table.Add("Intensity relative to an infinite sample", penetration.ThinSampleFraction, None);
			table.Add("Effective volume", penetration.EffectiveVolumeMm3, "mm³");
		}

		/// <summary>
		/// The four named shifts are Quantity values, so each brings its own unit, note and
		/// reference, and a null one adds nothing; only the total uses the plain degree overload.
		/// </summary>
		private static void AddShifts(Table table, PeakShifts? shifts)
		{
			if (shifts == null)
			{
				return;
			}
			table.Group = ShiftsGroup;
			table.Add("Sample displacement", shifts.Displacement);
			table.Add("Transparency", shifts.Transparency);
			table.Add("Thin sample", shifts.ThinSample);
			table.Add("Flat specimen", shifts.FlatSpecimen);
			table.Add("Total", shifts.TotalDeg, Deg);
		}

		/// <summary>
		/// Component widths first, then the total, whose note is the approximation text carried by
		/// the estimate itself.
		/// </summary>
		private static void AddWidth(Table table, WidthEstimate width)
		{
			table.Group = WidthGroup;
			table.Add("Source", width.SourceDeg, Deg);
			table.Add("Receiver", width.ReceiverDeg, Deg);
			table.Add("Flat specimen", width.FlatSpecimenDeg, Deg);
			table.Add("Transparency", width.TransparencyDeg, Deg);
			table.Add("Defocusing", width.DefocusingDeg, Deg);
			table.Add("Axial divergence", width.AxialDeg, Deg);
			table.Add("Spectral", width.SpectralDeg, Deg);
			table.Add("Beam size", width.BeamSizeDeg, Deg);
			table.Add("Sample extent", width.SampleExtentDeg, Deg);
			table.Add("Pixel", width.PixelDeg, Deg);
			table.Add("Sensor parallax", width.SensorParallaxDeg, Deg);
			table.Add("Total (FWHM)", width.TotalDeg, Deg, note: width.Approximation);
		}

		private static void AddPolarization(Table table, PolarizationResult polarization)
		{
			table.Group = PolarizationGroup;
			table.Add("Polarization factor", polarization.Factor, None);
			// The bool overload takes a note as its third argument, not a unit, so None here
			// leaves the note empty.
			table.Add("Synchrotron formula", polarization.IsSynchrotron, None);
		}

		/// <summary>
		/// Incident-side rows come first, then diffracted-side ones, then the reduced lengths.
		/// </summary>
		private static void AddAxial(Table table, AxialResult axial)
		{
			table.Group = AxialGroup;
			table.Add("Source length", axial.SourceLengthMm, Mm);
			table.Add("Beam width on the sample", axial.ExtentOnSampleMm, Mm);
			table.Add("Illuminated sample width", axial.IlluminatedSampleWidthMm, Mm);
			table.Add("Beam overflows the sample", axial.OverflowsSample, None);
			table.Add("Fraction of the beam on the sample", axial.FractionOnSample, None, note: UniformAxialBeam);
			table.Add("Incident divergence", axial.IncidentDivergenceDeg, Deg);
			table.Add("Incident divergence, geometric", axial.IncidentGeometricDivergenceDeg, Deg);
			table.Add("Incident Soller aperture", axial.IncidentSollerApertureDeg, Deg);
			table.Add("Recommended alphaI", axial.RecommendedIncidentApertureDeg, Deg, note: RecommendedAperture);
			table.Add("Receiver length", axial.ReceiverLengthMm, Mm);
			table.Add("Beam width at the detector", axial.ExtentAtDetectorMm, Mm);
			table.Add("Beam overflows the receiver", axial.OverflowsReceiver, None);
			table.Add("Diffracted divergence", axial.DiffractedDivergenceDeg, Deg);
			table.Add("Diffracted divergence, geometric", axial.DiffractedGeometricDivergenceDeg, Deg);
			table.Add("Diffracted Soller aperture", axial.DiffractedSollerApertureDeg, Deg);
			table.Add("Recommended alphaD", axial.RecommendedDiffractedApertureDeg, Deg, note: RecommendedAperture);
			table.Add("Reduction radius", axial.ReductionRadiusMm, Mm);
			table.Add("Reduced source length, lx", axial.ReducedSourceLength, None);
			table.Add("Reduced sample length, ls", axial.ReducedSampleLength, None);
			table.Add("Reduced receiver length, lr", axial.ReducedReceiverLength, None);
			// This third argument is the note: it holds the RadiiDiffer explanation only when the
			// radii differ and is empty otherwise.
			table.Add("R1 differs from R2", axial.RadiiDiffer, axial.RadiiDiffer ? RadiiDiffer : string.Empty);
		}

		private static void AddTransmission(Table table, TransmissionResult? transmission)
		{
			if (transmission == null)
			{
				return;
			}
			var beam = transmission.Beam;
			table.Group = TransmissionGroup;
			// Text rows are always added once the section exists, even when the enum value maps to
			// the fallback wording.
			table.AddText("Beam defined by", BeamDefinitionText(beam.DefinedBy));
			table.AddText("Beam", BeamKindText(beam.Kind));
			table.Add("Beam width at the axis", beam.EquatorialWidthMm, Mm);
			table.Add("Local divergence", beam.LocalDivergenceDeg, Deg);
			table.Add("Beam height", beam.AxialHeightMm, Mm);
			// Plate and capillary rows are independent property patterns; either, both or neither
			// block may add rows, depending on which geometry the result carries.
			if (transmission.Plate is { } plate)
			{
				table.Add("Incidence from the plate normal", plate.IncidenceFromNormalDeg, Deg);
				table.Add("Exit from the plate normal", plate.ExitFromNormalDeg, Deg);
				table.Add("Incident path through the plate", plate.IncidentPathMm, Mm);
				table.Add("Diffracted path through the plate", plate.DiffractedPathMm, Mm);
				table.Add("μ·t", plate.MuT, None);
				table.Add("Optimal μ·t", plate.OptimalMuT, None);
				table.Add("Optimal thickness", plate.OptimalThicknessMm, Mm);
				table.Add("Signal relative to the optimum", plate.RelativeToOptimum, None);
				table.Add("Direct beam transmission", plate.DirectBeamTransmission, None);
			}
			if (transmission.Capillary is { } capillary)
			{
				table.Add("μ·R", capillary.MuR, None);
				table.Add("Optimal μ·R", capillary.OptimalMuR, None);
				table.Add("Signal relative to the optimum", capillary.RelativeToOptimum, None);
				table.Add("Absorption factor, quadrature", capillary.AbsorptionFactorByQuadrature, None);
			}
			// The absorption factor is a Quantity, so its unit and note come with it rather than
			// from here.
			table.Add("Absorption factor", transmission.AbsorptionFactor);
			table.Add("Fraction of the beam on the sample", transmission.BeamFractionOnSample, None, note: UniformAxialBeam);
			table.Add("Fraction of the sample illuminated", transmission.SampleFractionIlluminated, None, note: UniformAxialBeam);
			table.Add("Axial illuminated length", transmission.AxialIlluminatedLengthMm, Mm);
			table.Add("Axial fraction of the beam on the sample", transmission.AxialBeamFractionOnSample, None);
			table.Add("Axial fraction of the sample illuminated", transmission.AxialSampleFractionIlluminated, None);
			var shifts = transmission.Shifts;
			// The group changes part-way through this method. Rows added before this line stay in
			// the transmission group, and the Quantity rows after it go under the shifts group.
			table.Group = TransmissionShiftsGroup;
			table.Add("Sample displacement", shifts.SampleDisplacement);
			table.Add("Along the beam", shifts.AlongBeam);
			table.Add("Across the beam", shifts.AcrossBeam);
			table.Add("Capillary absorption", shifts.CapillaryAbsorption);
			table.Add("Capillary absorption, engine", shifts.CapillaryAbsorptionEngine);
			table.Add("Total", shifts.TotalDeg, Deg);
		}

		/// <summary>
		/// Detector-wide rows are written first; pixel rows follow only for a pixel that lies on
		/// the detector.
		/// </summary>
		private static void AddAreaDetector(Table table, AreaDetectorPointResult? area)
		{
			if (area == null)
			{
				return;
			}
			table.Group = AreaGroup;
			table.Add("Reference χ (diffraction plane)", area.ReferenceChiDeg, Deg);
			table.Add("Ring on an active pixel at the reference χ", area.IsOnDetector, None);
			table.Add("χ coverage of the Debye ring", area.ChiCoverage, None);
			table.Add("γ min of the continuous arc", area.GammaMinDeg, Deg);
			table.Add("γ max of the continuous arc", area.GammaMaxDeg, Deg);
			table.Add("Equivalent axial length", area.EquivalentAxialLength);
			table.Add("Defocus factor, B/b", area.DefocusFactor, None);
			table.Add("Footprint seen from the detector", area.FootprintBroadeningDeg, Deg);
			var pixel = area.Pixel;
			// An off-detector pixel ends the method early, so the pixel group is missing while the
			// area rows above it stay.
			if (!pixel.IsOnDetector)
			{
				return;
			}
			table.Group = AreaPixelGroup;
			table.Add("Row", pixel.Row, None);
			table.Add("Column", pixel.Column, None);
			table.Add("Distance from the sample", pixel.DistanceMm, Mm);
			table.Add("Obliquity", pixel.ObliquityDeg, Deg);
			table.Add("Pixel width in 2θ", pixel.PixelWidthDeg, Deg);
			table.Add("Solid angle", pixel.SolidAngleSr, "sr");
			table.Add("Solid angle, relative to normal incidence", pixel.SolidAngleFactor, None);
			table.Add("Sensor efficiency", pixel.SensorEfficiency, None);
			table.Add("Relative sensor efficiency", pixel.SensorObliquityFactor, None);
			table.Add("Parallax shift", pixel.ParallaxShiftDeg, Deg);
			table.Add("Parallax width", pixel.ParallaxWidthDeg, Deg);
			table.Add("Polarization factor at this χ", pixel.PolarizationFactor, None);
		}

		private static void AddFrames(Table table, FrameScanResult? frames)
		{
			if (frames == null)
			{
				return;
			}
			table.Group = FramesGroup;
			// Frames is a count, shown through Number with no unit and with the overlap note.
			table.Add(FramesRow, frames.Frames, None, note: FramesNote);
			table.Add("Arm step between frames", frames.StepDeg, Deg);
			table.Add("2θ covered by one frame", frames.FrameCoverageDeg, Deg);
		}

		/// <summary>A circular sample is the one whose illumination carries its shortest illuminated chord.</summary>
		private static bool IsCircular(IlluminationResult? illumination) => illumination?.ShortestIlluminatedChordMm is not null;

		/// <summary>
		/// Any enum value not listed, including values added to the enum later, falls through to
		/// "no optic".
		/// </summary>
		private static string BeamDefinitionText(TransmissionBeamDefinition definition) => definition switch
		{
			TransmissionBeamDefinition.Focusing => "focusing optic",
			TransmissionBeamDefinition.Synchrotron => "synchrotron beam",
			TransmissionBeamDefinition.Mirror => "parallel-beam mirror",
			TransmissionBeamDefinition.Collimator => "pinhole collimator",
			TransmissionBeamDefinition.DivergenceSlit => "fixed divergence slit",
			_ => "no optic",
		};

		/// <summary>
		/// Values not listed, whether unnamed or added later, show as "undefined".
		/// </summary>
		private static string BeamKindText(TransmissionBeamKind kind) => kind switch
		{
			TransmissionBeamKind.Parallel => "parallel",
			TransmissionBeamKind.Divergent => "divergent",
			TransmissionBeamKind.Convergent => "convergent, focus beyond the sample",
			_ => "undefined",
		};

		/// <summary>
		/// Collects rows in insertion order and stamps each one with the Group current at the
		/// moment it is added, so callers must set Group before adding.
		/// </summary>
		private sealed class Table
		{
			public IReadOnlyList<ResultRow> Rows => this.rows;
			/// <summary>
			/// Starts empty; every section helper in this class sets it before its first Add, so no
			/// row here ends up with an empty group.
			/// </summary>
			public string Group { get; set; } = string.Empty;
			private readonly List<ResultRow> rows = [];

			/// <summary>
			/// Null and NaN both mean the quantity does not apply, and such a value adds no row at
			/// all rather than an empty cell.
			/// </summary>
			public void Add(string name, double? value, string unit, string note = "", string reference = "")
			{
				if (value == null || double.IsNaN(value.Value))
				{
					return;
				}
				this.rows.Add(new ResultRow(this.Group, name, Number(value.Value), unit, note, reference));
			}

			/// <summary>
			/// Booleans always add a row, shown as yes or no with no unit; the third argument is a
			/// note.
			/// </summary>
			public void Add(string name, bool value, string note = "")
				=> this.rows.Add(new ResultRow(this.Group, name, value ? Yes : No, string.Empty, note, ""));

			/// <summary>配置の向きのように、桁数の数値で表せない説明を載せる。</summary>
			public void AddText(string name, string text)
				=> this.rows.Add(new ResultRow(this.Group, name, text, string.Empty, string.Empty, ""));

			/// <summary>
			/// Unwraps a Quantity into the numeric overload. A null quantity adds nothing, and a
			/// NaN value inside one is still dropped there.
			/// </summary>
			public void Add(string name, Quantity? quantity)
			{
				if (quantity is { } q)
				{
					// Missing approximation or reference text becomes the empty string, so rows
					// never carry those as null.
					this.Add(name, q.Value, q.Unit, q.Approximation ?? string.Empty, q.Reference ?? string.Empty);
				}
			}
		}
	}
}
