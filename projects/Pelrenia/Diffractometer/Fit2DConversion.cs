/*
 * Converts a flat detector's PONI setup to Fit2D's direct distance, beam centre and tilt, and
 * back. ToFit2D reads the beam-direction (X3) components of the detector frame axes, and FromFit2D
 * inverts those formulas onto a copy of a template. PureTiltRot3 gives the in-plane rotation
 * implied by a tilt alone, and ToFit2D returns the rotation beyond it as a separate residual
 * angle.
 */
using System;

using BaseLibrary;
using BaseLibrary.Math;

namespace Pelrenia.Diffractometer;
using Math = System.Math;

/// <summary>
/// Converts between the PONI detector setup and Fit2D's beam-centre/tilt setup.
/// </summary>
internal static class Fit2DConversion
{
	public static Fit2DConversionResult ToFit2D(FlatAreaDetector detector)
	{
		var frame = new FlatDetectorFrame(detector);
		var horizontal = frame.Axis1.X3;
		var vertical = frame.Axis2.X3;
		var normal = frame.Normal.X3;
		if (normal <= 1e-12)
			throw new ArgumentException("The direct beam does not reach the detector plane: Fit2D cannot describe this geometry.");
		var radial = Math.Sqrt(horizontal * horizontal + vertical * vertical);
		// Tilt is the angle between the normal and the beam. Without tilt the plane rotation is
		// undefined, hence 0.
		var tilt = Math.Atan2(radial, normal);
		var planeRotation = radial > 1e-12 ? Math.Atan2(horizontal, vertical) : 0;
		// This is the distance along the beam to the plane. For example, DistanceMm 100 and a
		// normal component of 0.8 give 125.
		var directDistance = detector.DistanceMm / normal;
		var fit = new Fit2DGeometry {
			DirectDistanceMm = directDistance,
			CenterXPx = (detector.EffectivePoni2Mm + directDistance * vertical) / detector.PixelWidthMm,
			CenterYPx = (detector.EffectivePoni1Mm + directDistance * horizontal) / detector.PixelHeightMm,
			TiltDeg = MathMethods.Degrees(tilt),
			TiltPlaneRotationDeg = MathMethods.Degrees(planeRotation)
		};
		// Axis1's angle in its X1–X2 components, minus the pure-tilt rotation, is the residual.
		var obliquity = Math.Atan2(frame.Axis1.X2, frame.Axis1.X1);
		return new Fit2DConversionResult(fit,
			WrapDeg(MathMethods.Degrees(obliquity - PureTiltRot3(tilt, planeRotation))));
	}

	public static FlatAreaDetector FromFit2D(Fit2DGeometry geometry, FlatAreaDetector template)
	{
		if (geometry.DirectDistanceMm <= 0 || !double.IsFinite(geometry.DirectDistanceMm))
			throw new ArgumentException("Fit2D direct distance must be greater than zero.");
		if (!(geometry.TiltDeg >= 0) || !(geometry.TiltDeg < 90))
			throw new ArgumentException("Fit2D tilt must be at least 0 and smaller than 90 deg.");
		if (!double.IsFinite(geometry.TiltPlaneRotationDeg))
			throw new ArgumentException("Fit2D tilt plane rotation must be a finite number.");
		if (!double.IsFinite(geometry.CenterXPx) || !double.IsFinite(geometry.CenterYPx))
			throw new ArgumentException("Fit2D beam centre must be a finite number.");
		var tiltRad = MathMethods.Radians(geometry.TiltDeg);
		var phi = MathMethods.Radians(geometry.TiltPlaneRotationDeg);
		var (sine, cosine) = Math.SinCos(tiltRad);
		var (sinePhi, cosinePhi) = Math.SinCos(phi);
		// Here sin tilt·sin phi and sin tilt·cos phi stand for ToFit2D's horizontal and vertical.
		// Clamp keeps Asin from failing on rounding past ±1.
		return template with {
			DistanceMm = geometry.DirectDistanceMm * cosine,
			Poni1Mm = geometry.CenterYPx * template.PixelHeightMm - geometry.DirectDistanceMm * sine * sinePhi,
			Poni2Mm = geometry.CenterXPx * template.PixelWidthMm - geometry.DirectDistanceMm * sine * cosinePhi,
			Rot1Deg = MathMethods.Degrees(Math.Atan2(-sine * cosinePhi, cosine)),
			Rot2Deg = MathMethods.Degrees(Math.Asin(Math.Clamp(sine * sinePhi, -1, 1))),
			Rot3Deg = MathMethods.Degrees(PureTiltRot3(tiltRad, phi)),
			ArmTwoThetaDeg = 0
		};
	}

	private static double PureTiltRot3(double tiltRad, double tiltPlaneRotationRad)
	{
		var cosine = Math.Cos(tiltRad);
		var (sine, trigA) = Math.SinCos(tiltPlaneRotationRad);
		// This is 0 at zero tilt or zero plane rotation. Tilt 90° with rotation 45° gives
		// atan2(-0.5, 0.5) = -45°.
		return Math.Atan2(-(1 - cosine) * sine * trigA, cosine + (1 - cosine) * trigA * trigA);
	}

	private static double WrapDeg(double angleDeg)
	{
		var wrapped = Math.IEEERemainder(angleDeg, 360);
		// IEEERemainder yields [-180, 180], so -180 becomes 180 and 190 becomes -170.
		return wrapped <= -180 ? wrapped + 360 : wrapped;
	}
}
