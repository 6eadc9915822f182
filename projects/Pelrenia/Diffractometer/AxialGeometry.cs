using System;
using System.Collections.Generic;
using BaseLibrary.Math;

namespace Pelrenia.Diffractometer;

/// <summary>
///     Axial beam propagation for a Bragg-Brentano diffractometer. The incident beam is traced from the source through
///     the masks and the incident foilset onto the sample, the diffracted beam from the irradiated sample extent through
///     the receiving foilset onto the receiver, and the extent and divergence of each stage are reported.
///     <para>
///         The Soller foilsets act as hard limits on the divergence. Where no foilset is fitted, an aperture is
///         recommended from the geometric divergence.
///     </para>
/// </summary>
internal static class AxialGeometry {
	/// <summary>
	///     Factor applied to the geometric divergence to obtain the recommended Soller aperture.
	/// </summary>
	public const double NoSollerApertureFactor = 10.0;

	/// <summary>
	///     Traces the incident and the diffracted side and returns the extents on the sample and at the detector, the
	///     divergences with and without the foilsets, the recommended apertures and the lengths reduced by the secondary
	///     radius.
	/// </summary>
	public static AxialResult Calculate(AxialInput input) {
		var r1 = input.PrimaryRadiusMm;
		var r2 = input.SecondaryRadiusMm;

		// Incident side. Constraints are in the ray's (emitter position, axial distance) frame.
		var incident = new AxialRayEnvelope();
		// Constraints are in (position at emitter, slope) space, so the source opening sits at
		// distance r1 when applied at the sample plane and at distance 0 when applied at the
		// source plane.
		incident.AddAperture(input.SourceAtSample ? r1 : 0.0, input.SourceLengthMm);
		if (input.SourceDivergenceDeg is { } sourceDivergence) incident.AddDivergenceLimit(sourceDivergence);
		// The mask plane lies MaskDistanceToAxisMm before the sample axis, so its distance from
		// the emitter is r1 minus that distance.
		if (input.MaskWidthMm is { } maskWidth) incident.AddAperture(r1 - input.MaskDistanceToAxisMm, maskWidth);
		if (input.BeamLimitAtSampleMm is { } beamLimit) incident.AddAperture(r1, beamLimit);

		// Snapshot taken before the incident foilset is added, so the geometric divergence below
		// is computed without the Soller limit.
		var withoutIncidentSoller = incident.Clone();
		if (input.IncidentSollerDeg is { } incidentSoller) incident.AddDivergenceLimit(incidentSoller);
		var extentOnSample = incident.FullExtentAtMm(r1);
		// The beam limit is already a constraint at r1; clamping the extent again keeps the result
		// within the mask when the envelope is unbounded and the maximum comes back infinite.
		if (input.BeamLimitAtSampleMm is { } beamMask) extentOnSample = System.Math.Min(extentOnSample, beamMask);
		var illuminatedSampleWidth = System.Math.Min(input.SampleWidthMm, extentOnSample);
		// Clones keep the sample-width aperture out of the incident envelope, whose extent on the
		// sample has already been taken.
		var incidentDivergence = incident.Clone().AddAperture(r1, input.SampleWidthMm).FullDivergenceDeg();
		var incidentGeometric = withoutIncidentSoller.Clone().AddAperture(r1, input.SampleWidthMm).FullDivergenceDeg();

		// Diffracted side, starting from the irradiated sample extent.
		var diffracted = new AxialRayEnvelope().AddAperture(0.0, illuminatedSampleWidth);
		var withoutDiffractedSoller = diffracted.Clone();
		// The diffracted foilset goes on the envelope named withoutDiffractedSoller, so
		// diffractedDivergence includes the foilset and diffractedGeometric does not; the names
		// are reversed relative to the incident side.
		if (input.DiffractedSollerDeg is { } diffractedSoller) withoutDiffractedSoller.AddDivergenceLimit(diffractedSoller);
		var extentAtDetector = withoutDiffractedSoller.FullExtentAtMm(r2);
		// NaN stands for a free receiver; any comparison with NaN is false, so OverflowsReceiver
		// stays false and the reduced receiver length comes out NaN.
		var reception = input.ReceiverLengthMm ?? double.NaN;
		if (input.ReceiverLengthMm is { } checkWidth) {
			withoutDiffractedSoller.AddAperture(r2, checkWidth);
			diffracted.AddAperture(r2, checkWidth);
		}

		var diffractedDivergence = withoutDiffractedSoller.FullDivergenceDeg();
		var diffractedGeometric = diffracted.FullDivergenceDeg();

		return new AxialResult {
			SourceLengthMm = input.SourceLengthMm,
			ExtentOnSampleMm = extentOnSample,
			IlluminatedSampleWidthMm = illuminatedSampleWidth,
			OverflowsSample = extentOnSample > input.SampleWidthMm,
			FractionOnSample = double.IsInfinity(extentOnSample) ? double.NaN : System.Math.Min(1.0, input.SampleWidthMm / extentOnSample),
			IncidentDivergenceDeg = incidentDivergence,
			IncidentGeometricDivergenceDeg = incidentGeometric,
			IncidentSollerApertureDeg = input.IncidentSollerDeg,
			RecommendedIncidentApertureDeg = input.IncidentSollerDeg is null ? RecommendedAperture(incidentGeometric) : null,
			ReceiverLengthMm = reception,
			ExtentAtDetectorMm = extentAtDetector,
			OverflowsReceiver = extentAtDetector > reception,
			DiffractedDivergenceDeg = diffractedDivergence,
			DiffractedGeometricDivergenceDeg = diffractedGeometric,
			DiffractedSollerApertureDeg = input.DiffractedSollerDeg,
			RecommendedDiffractedApertureDeg = input.DiffractedSollerDeg is null ? RecommendedAperture(diffractedGeometric) : null,
			ReductionRadiusMm = r2,
			ReducedSourceLength = input.SourceLengthMm / r2,
			ReducedSampleLength = illuminatedSampleWidth / r2,
			ReducedReceiverLength = reception / r2,
			RadiiDiffer = r1 != r2
		};
	}

	/// <summary>
	///     The recommended Soller aperture: ten times the geometric divergence, capped at 90 degrees.
	/// </summary>
	public static double RecommendedAperture(double geometricDivergenceDeg)
		=> System.Math.Min(90.0, NoSollerApertureFactor * geometricDivergenceDeg);
}

/// <summary>
///     A set of rays, each described by its position at the emitter plane and its axial slope, bounded by linear
///     constraints: an aperture bounds the position a ray reaches at a given distance, a divergence limit bounds the
///     slope. Extents and divergences are maxima over the feasible polygon.
/// </summary>
internal sealed class AxialRayEnvelope {
	// Each constraint is x*position + t*slope <= bound. An aperture contributes the two edges of its opening, a
	// divergence limit the two edges of the slope.
	private readonly List<(double X, double T, double Bound)> constraints = [];

	public AxialRayEnvelope AddAperture(double positionMm, double fullWidthMm) {
		var halfWidth = fullWidthMm / 2.0;
		// Two half-planes, position + d*slope <= w/2 and -(position + d*slope) <= w/2, bound the
		// ray's offset at distance d. Example: width 0.4 at d = 0 gives |position| <= 0.2.
		constraints.Add((1.0, positionMm, halfWidth));
		constraints.Add((-1.0, -positionMm, halfWidth));

		return this;
	}

	public AxialRayEnvelope AddDivergenceLimit(double fullApertureDeg) {
		// Full angle is halved before the tangent, so 2 degrees limits the slope to tan(1 degree),
		// about 0.01746.
		var limit = System.Math.Tan(MathMethods.Radians(fullApertureDeg / 2.0));
		constraints.Add((0.0, 1.0, limit));
		constraints.Add((0.0, -1.0, limit));

		return this;
	}

	public AxialRayEnvelope Clone() {
		var clone = new AxialRayEnvelope();
		clone.constraints.AddRange(constraints);
		return clone;
	}

	/// <summary>Full extent at the plane at the given distance from the emitter, in mm.</summary>
	public double FullExtentAtMm(double positionMm) => 2.0 * Maximize(1.0, positionMm);

	/// <summary>Full opening of the ray set, in degrees.</summary>
	public double FullDivergenceDeg() => 2.0 * MathMethods.Degrees(System.Math.Atan(Maximize(0.0, 1.0)));

	/// <summary>
	///     Maximum of <c>cY * position + cT * slope</c> over the feasible polygon, taken over the vertices where two
	///     constraints cross. A vertex is tested against the bounds with a relative tolerance. Where no two constraints
	///     cross, the constraints form a strip and that case is solved separately.
	/// </summary>
	public double Maximize(double cY, double cT) {
		var best = double.NegativeInfinity;
		var anyVertex = false;
		for (var i = 0; i < constraints.Count; i++) {
			var (ax, at, bound) = constraints[i];
			for (var j = i + 1; j < constraints.Count; j++) {
				var (bx, bt, boundJ) = constraints[j];
				var determinant = ax * bt - bx * at;
				// Tolerance scales with the magnitudes of both normals, so nearly parallel edges
				// are skipped however the constraints are scaled.
				if (System.Math.Abs(determinant) <= 1e-12 * (System.Math.Abs(ax) + System.Math.Abs(at)) * (System.Math.Abs(bx) + System.Math.Abs(bt))) continue;
				anyVertex = true;
				var y0 = (bound * bt - boundJ * at) / determinant;
				var t = (ax * boundJ - bx * bound) / determinant;
				// Only intersections satisfying every constraint are polygon vertices; the rest
				// lie outside the feasible region.
				if (!IsFeasible(y0, t)) continue;
				best = System.Math.Max(best, cY * y0 + cT * t);
			}
		}

		// If no pair of constraints crosses they are all parallel (or there is at most one), and
		// the feasible set is a strip with no vertices.
		if (!anyVertex) return MaximizeOnStrip(cY, cT);

		// If vertices exist but none is feasible, the constraints are contradictory and the result
		// is negative infinity.
		return best;
	}

	private bool IsFeasible(double y0, double t)
	{
		foreach (var (ax, at, bound) in constraints) {
			var value = ax * y0 + at * t;
			// Relative tolerance absorbs rounding in the vertex solution; the 1e-300 term keeps
			// the margin above zero when bound and value are both zero.
			if (value > bound + 1e-9 * (System.Math.Abs(bound) + System.Math.Abs(value) + 1e-300)) return false;
		}

		return true;
	}

	// Optimum of cPosition * position + cAngle * t when all constraints are parallel; +inf when there are none or the
	// query direction is not along their normal.
	private double MaximizeOnStrip(double cPosition, double cAngle) {
		if (constraints.Count == 0) return double.PositiveInfinity;
		var (ax, at, _) = constraints[0];
		// A strip is unbounded in every direction except along its normal; any other query
		// direction is unbounded.
		if (System.Math.Abs(cPosition * at - cAngle * ax) > 1e-12 * (System.Math.Abs(cPosition) + System.Math.Abs(cAngle)) * (System.Math.Abs(ax) + System.Math.Abs(at))) return double.PositiveInfinity;
		var best = double.PositiveInfinity;
		foreach (var (x, t, bound) in constraints) {
			var dot = cPosition * x + cAngle * t;
			// Each half-plane with a positive projection caps the objective at bound times dot
			// over the squared normal length; the tightest cap wins.
			if (dot > 0.0) best = System.Math.Min(best, bound * dot / (x * x + t * t));
		}

		return best;
	}
}
