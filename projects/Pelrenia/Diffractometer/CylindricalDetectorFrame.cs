/*
 * Maps a cylindrical detector to and from 3D points around the origin, using a height along the
 * cylinder axis (along1, from the lower edge) and an arc length (along2, from the arc start).
 * SurfacePoint and PixelAt go from coordinates to points. TryIntersect goes from a ray to a point,
 * and TryHit keeps only rays from the origin that land on the active area. The angular-range
 * methods work from the arc angles, the height and the radius.
 */
using System;

using BaseLibrary;
using BaseLibrary.Math;

namespace Pelrenia.Diffractometer;
using Math = System.Math;

/// <summary>Binds a <see cref="CurvedAreaDetector"/> surface to the shared area-detector contract.</summary>
internal sealed class CylindricalDetectorFrame: IAreaDetectorFrame
{
	private static readonly Vec3 Beam = new(0, 0, 1);
	const double EdgeSlackMm = 1e-9;

	private readonly CurvedAreaDetector detector;
	/// <summary>
	/// ArcPlane picks side and axis. The arc lies in the Beam–side plane, axis is the cylinder
	/// axis, and phi is measured from Beam toward side.
	/// </summary>
	private readonly Vec3 side;
	private readonly Vec3 axis;
	private readonly double radius;

	public CylindricalDetectorFrame(CurvedAreaDetector detector)
	{
		this.detector = detector;
		var vertical = detector.ArcPlane == DiffractionPlane.Vertical;
		side = vertical ? new Vec3(1, 0, 0) : new Vec3(0, 1, 0);
		axis = vertical ? new Vec3(0, 1, 0) : new Vec3(1, 0, 0);
		radius = detector.RadiusMm;
		RowCount = detector.RowCount;
		ColumnCount = detector.ColumnCount;
	}

	public int RowCount { get; }
	public int ColumnCount { get; }
	public double Extent1Mm => detector.HeightMm;
	public double Extent2Mm => detector.ArcLengthMm;
	public double ReferenceDistanceMm => radius;

	public AreaPixel SurfacePoint(double along1Mm, double along2Mm)
	{
		// Arc length divided by radius gives the angle, and subtracting HeightMm/2 puts along1 =
		// HeightMm/2 in the plane of the arc.
		var phi = MathMethods.Radians(detector.AngularStartDeg) + along2Mm / radius;
		var (s, c) = Math.SinCos(phi);
		var outward = c * Beam + s * side;
		var tangent = -s * Beam + c * side;
		return new AreaPixel(
			radius * outward + (along1Mm - (detector.HeightMm / 2)) * axis,
			outward, axis, tangent,
			detector.PixelHeightMm, detector.PixelArcMm,
			along1Mm, along2Mm);
	}

	public AreaPixel PixelAt(int row, int column)
		=> SurfacePoint((row + .5) * detector.PixelHeightMm, (column + .5) * detector.PixelArcMm);

	public bool IsActive(int row, int column)
		=> row >= 0 && row < RowCount && column >= 0 && column < ColumnCount;

	public bool TryHit(Vec3 direction, out AreaPixel pixel)
	{
		if (!TryIntersect(default, direction, out pixel))
			return false;
		if (pixel.Along1Mm < 0 || pixel.Along1Mm > Extent1Mm
			|| pixel.Along2Mm < 0 || pixel.Along2Mm > Extent2Mm) {
			pixel = default;
			return false;
		}
		// A point exactly on the far edge floors to one past the last index, so Min folds it back.
		return IsActive(Math.Min(pixel.Row, RowCount - 1), Math.Min(pixel.Column, ColumnCount - 1));
	}

	public bool TryIntersect(Vec3 origin, Vec3 direction, out AreaPixel point)
	{
		point = default;
		var a = Vec3.Dot(origin, Beam);
		var b = Vec3.Dot(origin, side);
		var p = Vec3.Dot(direction, Beam);
		var q = Vec3.Dot(direction, side);
		var A = p * p + q * q;
		var constant = a * a + b * b - radius * radius;
		// The negated tests also reject NaN. A > 0 means the ray is not parallel to the axis.
		// constant < 0 means the origin is strictly inside the cylinder, so the discriminant is
		// positive and t is the one forward root.
		if (!(A > 1e-24) || !(constant < 0))
			return false;
		var b2 = a * p + b * q;
		var t = (-b2 + Math.Sqrt(b2 * b2 - A * constant)) / A;
		var surface = origin + direction * t;
		var phi = Math.Atan2(Vec3.Dot(surface, side), Vec3.Dot(surface, Beam));
		var along2 = radius * (phi - MathMethods.Radians(detector.AngularStartDeg));
		// Atan2 gives phi in (-π, π], so an arc crossing ±180° needs one circumference added or
		// removed. For example, start 170° and phi -175° give -345° of arc, and adding 360° yields
		// 15°.
		if (along2 < -EdgeSlackMm && along2 + 2 * Math.PI * radius <= Extent2Mm + EdgeSlackMm)
			along2 += 2 * Math.PI * radius;
		else if (along2 > Extent2Mm + EdgeSlackMm && along2 - 2 * Math.PI * radius >= -EdgeSlackMm)
			along2 -= 2 * Math.PI * radius;
		// A point within EdgeSlackMm outside an edge snaps onto it, so TryHit's range test accepts
		// it.
		if (along2 < 0 && along2 >= -EdgeSlackMm)
			along2 = 0;
		else if (along2 > Extent2Mm && along2 <= Extent2Mm + EdgeSlackMm)
			along2 = Extent2Mm;
		var (s, c) = Math.SinCos(phi);
		// Along1 is not range-checked here, and TryHit does that.
		point = new AreaPixel(
			surface,
			c * Beam + s * side,
			axis,
			-s * Beam + c * side,
			detector.PixelHeightMm,
			detector.PixelArcMm,
			Vec3.Dot(surface, axis) + (detector.HeightMm / 2),
			along2);
		return true;
	}

	public (double Min, double Max) TwoThetaLimits()
	{
		var min = double.PositiveInfinity;
		var max = double.NegativeInfinity;
		// Samples the arc ends, and 0° and 180° when the arc spans them.
		Include(detector.AngularStartDeg, ref min, ref max);
		Include(detector.AngularEndDeg, ref min, ref max);
		if (detector.AngularStartDeg <= 0 && detector.AngularEndDeg >= 0)
			Include(0, ref min, ref max);
		if ((detector.AngularStartDeg <= 180 && detector.AngularEndDeg >= 180)
			|| (detector.AngularStartDeg <= -180 && detector.AngularEndDeg >= -180))
			Include(180, ref min, ref max);
		return (min, max);
	}

	public bool TryEquatorialRange(DiffractionPlane plane, out double minDeg, out double maxDeg)
	{
		if (plane == detector.ArcPlane) {
			minDeg = detector.AngularStartDeg;
			maxDeg = detector.AngularEndDeg;
			return true;
		}
		// The range is centred on 0°, or on 180° if the arc misses 0°, with half width
		// atan(height/2r). For example, 100 mm high at radius 50 mm gives ±45°.
		var halfExtent = MathMethods.Degrees(Math.Atan(detector.HeightMm / (2 * radius)));
		var includesCentre = detector.AngularStartDeg <= 0 && detector.AngularEndDeg >= 0;
		var includesReverse = (detector.AngularStartDeg <= -180 && detector.AngularEndDeg >= -180)
			|| (detector.AngularStartDeg <= 180 && detector.AngularEndDeg >= 180);
		var centre = includesCentre ? 0.0 : 180.0;
		minDeg = includesCentre || includesReverse ? centre - halfExtent : double.NaN;
		maxDeg = includesCentre || includesReverse ? centre + halfExtent : double.NaN;
		return includesCentre || includesReverse;
	}

	private void Include(double phiDeg, ref double min, ref double max)
	{
		var c = Math.Cos(MathMethods.Radians(phiDeg));
		var y = detector.HeightMm / 2;
		var surface = MathMethods.Degrees(Math.Acos(c));
		// surface is |phi| folded into 0–180°. top uses cos 2θ = r·cos φ / √(r² + y²) at the edge,
		// y = height/2 off the mid-line.
		var top = MathMethods.Degrees(Math.Acos(radius * c / Math.Sqrt(radius * radius + y * y)));
		min = Math.Min(min, Math.Min(surface, top));
		max = Math.Max(max, Math.Max(surface, top));
	}
}
