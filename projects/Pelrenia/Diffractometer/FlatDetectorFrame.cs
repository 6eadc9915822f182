/*
 * Places a flat detector in diffractometer coordinates and converts between positions on its face
 * and 3D points. The constructor turns the three rotation angles and the arm angle into three
 * orthogonal axes once, and every later mapping reuses them. SurfacePoint goes from edge-measured
 * positions to a 3D point. TryIntersect goes the other way by meeting a ray with the plane and
 * projecting the hit onto the axes. TryHit adds the active-area and module-gap checks for rays
 * from the origin.
 */
using System;

using BaseLibrary;
using BaseLibrary.Math;

namespace Pelrenia.Diffractometer;
using Math = System.Math;

/// <summary>
/// Binds a <see cref="FlatAreaDetector"/> surface to the beam-centre pixel geometry.
/// </summary>
internal sealed class FlatDetectorFrame: IAreaDetectorFrame
{
	private readonly FlatAreaDetector detector;
	private readonly Vec3 axis1;
	private readonly Vec3 axis2;
	private readonly Vec3 normal;
	private readonly double poni1;
	private readonly double poni2;

	public FlatDetectorFrame(FlatAreaDetector detector)
	{
		this.detector = detector;
		var (sx, cx) = Math.SinCos(MathMethods.Radians(detector.Rot1Deg));
		var (sy, cy) = Math.SinCos(MathMethods.Radians(detector.Rot2Deg));
		var (sz, cz) = Math.SinCos(MathMethods.Radians(detector.Rot3Deg));
		// Columns of the Rot1/Rot2/Rot3 rotation, then turned by the arm angle.
		axis1 = Arm(new Vec3(
			cy * cz,
			cy * sz,
			sy));
		axis2 = Arm(new Vec3(
			cz * sx * sy - cx * sz,
			cx * cz + sx * sy * sz,
			-cy * sx));
		normal = Arm(new Vec3(
			-(cx * cz * sy + sx * sz),
			-(cx * sy * sz - cz * sx),
			cx * cy));
		// SurfacePoint subtracts these offsets and TryIntersect adds them back, so the point at
		// (poni1, poni2) sits DistanceMm out along the normal.
		poni1 = detector.EffectivePoni1Mm;
		poni2 = detector.EffectivePoni2Mm;
		RowCount = detector.RowCount;
		ColumnCount = detector.ColumnCount;
	}

	public int RowCount { get; }
	public int ColumnCount { get; }
	public double Extent1Mm => detector.ActiveHeightMm;
	public double Extent2Mm => detector.ActiveWidthMm;
	public double ReferenceDistanceMm => detector.DistanceMm;
	public Vec3 Axis1 => axis1;
	public Vec3 Axis2 => axis2;
	public Vec3 Normal => normal;

	// Maps PONI1 to axis1, PONI2 to axis2.
	public AreaPixel SurfacePoint(double along1Mm, double along2Mm)
		=> new(
			(along1Mm - poni1) * axis1 + (along2Mm - poni2) * axis2 + (detector.DistanceMm * normal),
			normal,
			axis1,
			axis2,
			detector.PixelHeightMm,
			detector.PixelWidthMm,
			along1Mm,
			along2Mm);

	/// <summary>
	/// The half-pixel offset picks the pixel centre; row 2 with 0.1 mm pixels gives 0.25 mm.
	/// </summary>
	public AreaPixel PixelAt(int row, int column)
		=> SurfacePoint((row + .5) * detector.PixelHeightMm, (column + .5) * detector.PixelWidthMm);

	public bool IsActive(int row, int column)
		=> row >= 0 && row < RowCount && column >= 0 && column < ColumnCount
			&& InModule(row, detector.ModuleRows, detector.GapRows)
			&& InModule(column, detector.ModuleColumns, detector.GapColumns);

	public bool TryHit(Vec3 direction, out AreaPixel pixel)
	{
		if (!TryIntersect(default, direction, out pixel))
			return false;
		if (pixel.Along1Mm < 0 || pixel.Along1Mm > Extent1Mm
			|| pixel.Along2Mm < 0 || pixel.Along2Mm > Extent2Mm) {
			pixel = default;
			return false;
		}
		// Clamping keeps a hit exactly on the far edge on the last row or column.
		return IsActive(Math.Min(pixel.Row, RowCount - 1), Math.Min(pixel.Column, ColumnCount - 1));
	}

	public bool TryIntersect(Vec3 origin, Vec3 direction, out AreaPixel point)
	{
		point = default;
		var denominator = Vec3.Dot(direction, normal);
		// Negated test also rejects NaN; rays parallel to or away from the plane never hit it.
		if (!(denominator > 1e-12))
			return false;
		// Solves Dot(origin + t·direction, normal) = DistanceMm; from the origin, with distance
		// 200 and denominator 0.5, t is 400.
		var t = (detector.DistanceMm - Vec3.Dot(origin, normal)) / denominator;
		// Only hits in front of the origin count.
		if (!(t > 0))
			return false;
		var hit = origin + direction * t;
		// Projecting onto the axes drops the normal component, so these along values undo
		// SurfacePoint.
		point = new AreaPixel(hit, normal, axis1, axis2,
			detector.PixelHeightMm, detector.PixelWidthMm,
			Vec3.Dot(hit, axis1) + poni1, Vec3.Dot(hit, axis2) + poni2);
		return true;
	}

	public (double Min, double Max) TwoThetaLimits()
		=> AreaCoverageMath.PlanarTwoThetaLimits(this);

	public bool TryEquatorialRange(DiffractionPlane plane, out double minDeg, out double maxDeg)
		=> AreaCoverageMath.TryPlanarEquatorialRange(this, plane, out minDeg, out maxDeg);

	/// <summary>
	/// Pixels repeat with a period of module plus gap; with module 10 and gap 2, indices 10 and 11
	/// are gaps and 12 is active again. No module, or a non-positive module or gap, means no gaps.
	/// </summary>
	private static bool InModule(int index, int? module, int gap)
		=> !module.HasValue || module.Value <= 0 || gap <= 0 || index % (module.Value + gap) < module.Value;

	private Vec3 Arm(Vec3 v)
	{
		// A zero arm angle leaves the vectors unchanged.
		if (detector.ArmTwoThetaDeg == 0)
			return v;
		var (sine, cosine) = Math.SinCos(MathMethods.Radians(detector.ArmTwoThetaDeg));
		// Rotates about X1 for the vertical plane and about X2 otherwise, turning +X3 towards +X2
		// or +X1 respectively.
		return detector.ArmPlane == DiffractionPlane.Vertical
			? new Vec3(v.X1, v.X2 * cosine + v.X3 * sine, -v.X2 * sine + v.X3 * cosine)
			: new Vec3(v.X1 * cosine + v.X3 * sine, v.X2, -v.X1 * sine + v.X3 * cosine);
	}
}
