using System;
using BaseLibrary;
using BaseLibrary.Math;

namespace Pelrenia.Diffractometer;
using Math = System.Math;

/// <summary>One ray/detector-surface contact in physical detector coordinates.</summary>
/// <param name="Position">Surface contact in diffractometer coordinates (mm).</param>
/// <param name="Normal">Unit surface normal at the contact.</param>
/// <param name="Axis1">Unit detector axis used for <see cref="Along1Mm"/>.</param>
/// <param name="Axis2">Unit detector axis used for <see cref="Along2Mm"/>.</param>
/// <param name="Size1Mm">Active pixel extent along <see cref="Axis1"/> (mm).</param>
/// <param name="Size2Mm">Active pixel extent along <see cref="Axis2"/> (mm).</param>
/// <param name="Along1Mm">Position along <see cref="Axis1"/> measured from the detector edge (mm).</param>
/// <param name="Along2Mm">Position along <see cref="Axis2"/> measured from the detector edge (mm).</param>
internal readonly record struct AreaPixel(
	Vec3 Position,
	Vec3 Normal,
	Vec3 Axis1,
	Vec3 Axis2,
	double Size1Mm,
	double Size2Mm,
	double Along1Mm,
	double Along2Mm)
{
	public double DistanceMm => Position.Length;
	/// <summary>
	/// Floor rather than truncation keeps small negative positions outside row 0; a position
	/// exactly on the far edge gives RowCount.
	/// </summary>
	public int Row => (int)Math.Floor(Along1Mm / Size1Mm);
	public int Column => (int)Math.Floor(Along2Mm / Size2Mm);
}

/// <summary>Common area-sensor coverage contract for planar and curved imagers.</summary>
internal interface IAreaDetectorFrame
{
	int RowCount { get; }
	int ColumnCount { get; }
	double Extent1Mm { get; }
	double Extent2Mm { get; }
	double ReferenceDistanceMm { get; }
	AreaPixel SurfacePoint(double along1Mm, double along2Mm);
	AreaPixel PixelAt(int row, int column);
	bool IsActive(int row, int column);
	bool TryHit(Vec3 direction, out AreaPixel pixel);
	bool TryIntersect(Vec3 origin, Vec3 direction, out AreaPixel point);
	(double Min, double Max) TwoThetaLimits();
	bool TryEquatorialRange(DiffractionPlane plane, out double minDeg, out double maxDeg);
}

/// <summary>Three-component vector expressed in an explicitly named frame.</summary>
internal readonly record struct Vec3(double X1, double X2, double X3)
{
	public double Length => Math.Sqrt(Dot(this, this));

	public static Vec3 operator +(Vec3 a, Vec3 b)
		=> new(a.X1 + b.X1, a.X2 + b.X2, a.X3 + b.X3);

	public static Vec3 operator -(Vec3 a, Vec3 b)
		=> new(a.X1 - b.X1, a.X2 - b.X2, a.X3 - b.X3);

	public static Vec3 operator *(Vec3 a, double k)
		=> new(a.X1 * k, a.X2 * k, a.X3 * k);

	public static Vec3 operator *(double k, Vec3 a) => a * k;

	public static double Dot(Vec3 a, Vec3 b)
		=> a.X1 * b.X1 + a.X2 * b.X2 + a.X3 * b.X3;

	public Vec3 Normalized()
	{
		var length = Length;
		// A zero vector is returned unchanged instead of dividing by zero.
		return length > 0 ? this * (1 / length) : this;
	}
}

/// <summary>Shared analytic slit-fraction and fraction-to-physical-angle approximations.</summary>
internal static class AutomaticSlitMath
{
	/// <summary>Exact aperture subtended by the illuminated length at angle ω.</summary>
	public static double ExactApertureDeg(
		double illuminatedLengthMm, double primaryRadiusMm, double omegaDeg)
	{
		var omega = MathMethods.Radians(omegaDeg);
		var cosine = Math.Cos(omega);
		// Root term of the exact chord solution; for ω = 0 the sine is zero and the aperture is
		// zero.
		var secant = Math.Sqrt(primaryRadiusMm * primaryRadiusMm + illuminatedLengthMm * illuminatedLengthMm * cosine * cosine);
		// Uses the tangent-half form, which stays stable at small ω.
		return 2 * MathMethods.Degrees(Math.Atan(illuminatedLengthMm * Math.Sin(omega) / (primaryRadiusMm + secant)));
	}

	/// <summary>Rotating-regime small-angle aperture δ(ω)≈f/r·sinω.</summary>
	public static double ApproximateApertureDeg(
		double illuminatedLengthMm, double primaryRadiusMm, double omegaDeg)
		=> MathMethods.Degrees(illuminatedLengthMm * Math.Sin(MathMethods.Radians(omegaDeg)) / primaryRadiusMm);

	/// <summary>Exact ω at which the lower fixed-window limit saturates the slit.</summary>
	public static double SaturationOmegaDeg(
		double illuminatedLengthMm, double primaryRadiusMm, double maxApertureDeg)
	{
		var half = MathMethods.Radians(maxApertureDeg) / 2;
		var rearTerm = primaryRadiusMm * Math.Sin(2 * half);
		var sineHalf = Math.Sin(half);
		// Asin gives NaN when the saturation aperture cannot be reached with the given length.
		return MathMethods.Degrees(Math.Asin((rearTerm
			+ Math.Sqrt(rearTerm * rearTerm + 4 * illuminatedLengthMm * illuminatedLengthMm * sineHalf * sineHalf))
			/ (2 * illuminatedLengthMm)));
	}

	/// <summary>Small-angle ω at which the aperture saturates: sin ω_sat = r/f·δ_max.</summary>
	public static double SaturationOmegaApproximateDeg(
		double illuminatedLengthMm, double primaryRadiusMm, double maxApertureDeg)
		=> MathMethods.Degrees(Math.Asin(primaryRadiusMm * MathMethods.Radians(maxApertureDeg) / illuminatedLengthMm));
}
