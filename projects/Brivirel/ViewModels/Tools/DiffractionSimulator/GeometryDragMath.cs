using System.Numerics;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// <summary>
/// The arithmetic of dragging a sphere or cylinder about its own axis. Pure and static — no viewport, no
/// arrays, no engine — so the rules are the ones the tests can see: the angle a drag sweeps, the distance a
/// drag moves along an axis, and the lever a grabbed point is swung about, held off the axis when the point
/// grabbed was nearly on it.
/// </summary>
internal static class GeometryDragMath
{
	/// <summary>The shortest lever a drag is allowed: the distance where a point "on the axis" stops meaning it.</summary>
	internal const float LeverFloor = 0.2f;

	/// <summary>The length a lever is redrawn to when the grabbed point was too near the axis.</summary>
	internal const float FallbackLever = 1f;

	/// <summary>
	/// The angle in degrees, about <paramref name="axis"/> through the origin, from <paramref name="from"/> to
	/// <paramref name="to"/> — each taken in the plane across the axis, so along-axis parts of them don't count.
	/// 0 when the axis is zero or either direction is along it (there is no defined sweep to report).
	/// </summary>
	public static double AngleAroundAxis(Vector3 axis, Vector3 from, Vector3 to)
	{
		if (axis.LengthSquared() == 0)
		{
			return 0;
		}
		Vector3 unit = Vector3.Normalize(axis);
		Vector3 a = Across(from, unit);
		Vector3 b = Across(to, unit);
		// Projections shorter than 1e-6 in length mean that direction lay along the axis; the
		// sweep from it is undefined, so no angle is reported.
		if (a.LengthSquared() < 1e-12f || b.LengthSquared() < 1e-12f)
		{
			return 0;
		}
		// For a unit axis, dot(axis, a×b) is |a||b|sin and dot(a, b) is |a||b|cos, so Atan2 gives
		// the signed angle without normalising a or b. A quarter turn counter-clockwise about the
		// axis reads +90, clockwise reads −90.
		double sin = Vector3.Dot(unit, Vector3.Cross(a, b));
		double cos = Vector3.Dot(a, b);
		return Math.Atan2(sin, cos) * 180.0 / Math.PI;
	}

	/// <summary>The part of <paramref name="delta"/> lying along <paramref name="axis"/>, signed; 0 for a zero axis.</summary>
	public static double AlongAxis(Vector3 axis, Vector3 delta)
	{
		return axis.LengthSquared() == 0 ? 0 : Vector3.Dot(delta, Vector3.Normalize(axis));
	}

	/// <summary>
	/// <paramref name="v"/> with its part along a unit <paramref name="unitAxis"/> taken away — the projection
	/// onto the axis's plane, where a lever swings.
	/// </summary>
	public static Vector3 Across(Vector3 v, Vector3 unitAxis)
	{
		return v - Vector3.Dot(v, unitAxis) * unitAxis;
	}

	/// <summary>
	/// The lever of a grabbed point: <paramref name="offset"/> (centre to grab) with its along-axis part taken
	/// away — the part of it the drag swings. When that is shorter than <see cref="LeverFloor"/>, the point
	/// grabbed was too near the axis for the swing to read well, so the lever is taken as perpendicular to
	/// <paramref name="view"/> (the way the screen reads) and <see cref="FallbackLever"/> long.
	/// A zero axis gives the offset back unchanged.
	/// </summary>
	public static Vector3 Lever(Vector3 offset, Vector3 axis, Vector3 view)
	{
		if (axis.LengthSquared() == 0)
		{
			return offset;
		}
		Vector3 unitAxis = Vector3.Normalize(axis);
		Vector3 lever = Across(offset, unitAxis);
		if (lever.Length() >= LeverFloor)
		{
			return lever;
		}
		// Negated so the fallback lever points back toward the viewer, across the axis as the
		// screen shows it.
		Vector3 screenAcross = -Across(view, unitAxis);
		// The view runs along the axis, so it gives no direction across it; any perpendicular will
		// do.
		if (screenAcross.LengthSquared() < 1e-6f)
		{
			// Cross with whichever unit vector is far from the axis, so the cross product cannot
			// itself come out near zero.
			screenAcross = Vector3.Cross(Math.Abs(unitAxis.X) < 0.9f ? Vector3.UnitX : Vector3.UnitY, unitAxis);
		}
		return FallbackLever * Vector3.Normalize(screenAcross);
	}

	/// <summary>The mean of the points; zero for none.</summary>
	public static Vector3 Centroid(IReadOnlyList<Vector3> points)
	{
		if (points.Count == 0)
		{
			return Vector3.Zero;
		}
		Vector3 total = Vector3.Zero;
		foreach (Vector3 p in points)
		{
			total += p;
		}
		return total / points.Count;
	}
}
