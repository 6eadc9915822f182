/*
 * Builds the scene items for measurement overlays: dashed leader arms via Arm, solid tick and arc
 * segments, and a non-pickable label, all drawn in the passed color. Distance and Dimension place
 * their label at the midpoint of the measured span. Angle and Dihedral share one arc routine: they
 * build an orthonormal pair from two unit directions, sweep the arc from one to the other, and put
 * the label past the arc along its bisector. The private helpers keep degenerate input from
 * producing NaN by substituting fallback directions.
 */
using System.Numerics;

namespace Viewer3D
{
    /// <summary>
    /// Pure-geometry builders for the measurement/annotation overlays: distance, dimension, angle, and
    /// dihedral. No GPU or theme concerns — "color" here is the resolved color, passed straight through.
    /// </summary>
    public static class MeasureShapes
    {

		public const float DefaultDash = 5f;

		public static SceneItem[] Distance(System.Numerics.Vector3 a, System.Numerics.Vector3 b, Rgba color, string label, float width = 1.5f, float dash = 5f)
		{
			return new SceneItem[] {
				Arm(a, b, color, width, dash),
				new LabelItem { Position = (a + b) / 2f, Text = label, Color = color, Pickable = false }
			};
		}

		public static SceneItem[] Dimension(System.Numerics.Vector3 start, System.Numerics.Vector3 end, System.Numerics.Vector3 tickDirection, float tickLength,
			Rgba color, string label, float width = 1.5f, int id = 0)
		{
			System.Numerics.Vector3 axis = Direction(end - start, System.Numerics.Vector3.UnitX);
			// Tick marks lie across the dimension axis, toward tickDirection with its along-axis
			// part removed; if tickDirection is parallel to the axis or zero, any perpendicular is
			// used instead. Each tick is centered on its endpoint, so it spans tickLength in
			// total.
			System.Numerics.Vector3 across = AcrossAxis(tickDirection, axis, Perpendicular(axis)) * (tickLength / 2f);
			return new SceneItem[] {
				new LineItem { Id = id, Start = start, End = end, Color = color, Width = width, Pickable = false },
				new LineItem { Id = id, Start = start - across, End = start + across, Color = color, Width = width, Pickable = false },
				new LineItem { Id = id, Start = end - across, End = end + across, Color = color, Width = width, Pickable = false },
				new LabelItem { Id = id, Position = (start + end) / 2f, Text = label, Color = color, Pickable = false }
			};
		}

		public static SceneItem[] Angle(System.Numerics.Vector3 a, System.Numerics.Vector3 vertex, System.Numerics.Vector3 c, float radius,
			Rgba color, string label, int segments = 24, float width = 1.5f, float dash = 5f)
		{
			// Clamping to at least one segment keeps the divisions in the loop from dividing by
			// zero.
			segments = System.Math.Max(segments, 1);
			var items = new System.Collections.Generic.List<SceneItem>(segments + 3);
			items.Add(Arm(vertex, a, color, width, dash));
			items.Add(Arm(vertex, c, color, width, dash));
			System.Numerics.Vector3 va = Direction(a - vertex, System.Numerics.Vector3.UnitX);
			// If c coincides with the vertex, vc falls back to va, so the sweep is zero and the
			// arc shrinks to a point on the va arm.
			System.Numerics.Vector3 vc = Direction(c - vertex, va);
			// Clamping absorbs rounding that would push the dot product just outside [-1, 1] and
			// make Acos return NaN.
			float sweep = System.MathF.Acos(System.Math.Clamp(System.Numerics.Vector3.Dot(va, vc), -1f, 1f));
			// Gram-Schmidt: b is vc's part orthogonal to va, so (va, b) spans the angle's plane;
			// for a straight or zero angle it is zero and any perpendicular is used.
			System.Numerics.Vector3 b = vc - System.Numerics.Vector3.Dot(vc, va) * va;
			b = b.LengthSquared() > 1e-12f ? System.Numerics.Vector3.Normalize(b) : Perpendicular(va);
			System.Numerics.Vector3 prev = vertex + radius * va;
			for (int i = 1; i <= segments; i++)
			{
				float t = sweep * i / segments;
				// Example: a=(1,0,0), vertex at the origin, c=(0,2,0) gives sweep π/2 and
				// b=(0,1,0), so the arc runs from (r,0,0) to (0,r,0).
				System.Numerics.Vector3 p = vertex + radius * (System.MathF.Cos(t) * va + System.MathF.Sin(t) * b);
				items.Add(new LineItem { Start = prev, End = p, Color = color, Width = width, Pickable = false });
				prev = p;
			}
			float mid = sweep / 2f;
			System.Numerics.Vector3 bisector = System.MathF.Cos(mid) * va + System.MathF.Sin(mid) * b;
			// In that example the label sits at 1.35r along (0.707, 0.707, 0), outside the arc.
			items.Add(new LabelItem { Position = vertex + 1.35f * radius * bisector, Text = label, Color = color, Pickable = false });
			return items.ToArray();
		}

		public static SceneItem[] Dihedral(System.Numerics.Vector3 p, System.Numerics.Vector3 a, System.Numerics.Vector3 b, System.Numerics.Vector3 q,
			float radius, Rgba color, string label, int segments = 24, float width = 1.5f, float dash = 5f)
		{
			segments = System.Math.Max(segments, 1);
			var items = new System.Collections.Generic.List<SceneItem>(segments + 4);
			// e is the unit hinge axis from a to b; if they coincide, UnitZ is assumed.
			System.Numerics.Vector3 e = Direction(b - a, System.Numerics.Vector3.UnitZ);
			System.Numerics.Vector3 origin = (a + b) / 2f;
			// r and n are the directions from the hinge midpoint to p and q with their along-axis
			// parts removed, so the measured angle lies in the plane normal to the hinge; if q is
			// on the axis, n falls back to r and the sweep is zero.
			System.Numerics.Vector3 r = AcrossAxis(p - origin, e, Perpendicular(e));
			System.Numerics.Vector3 n = AcrossAxis(q - origin, e, r);
			items.Add(Arm(a, b, color, width, dash));
			items.Add(Arm(origin, origin + radius * r, color, width, dash));
			items.Add(Arm(origin, origin + radius * n, color, width, dash));
			float sweep = System.MathF.Acos(System.Math.Clamp(System.Numerics.Vector3.Dot(r, n), -1f, 1f));
			System.Numerics.Vector3 h = n - System.Numerics.Vector3.Dot(n, r) * r;
			// When n is parallel to r (sweep 0 or π), e×r gives a definite side for a half-turn
			// arc.
			h = h.LengthSquared() > 1e-12f ? System.Numerics.Vector3.Normalize(h) : System.Numerics.Vector3.Normalize(System.Numerics.Vector3.Cross(e, r));
			System.Numerics.Vector3 prev = origin + radius * r;
			for (int i = 1; i <= segments; i++)
			{
				float t = sweep * i / segments;
				System.Numerics.Vector3 u = origin + radius * (System.MathF.Cos(t) * r + System.MathF.Sin(t) * h);
				items.Add(new LineItem { Start = prev, End = u, Color = color, Width = width, Pickable = false });
				prev = u;
			}
			float mid = sweep / 2f;
			System.Numerics.Vector3 bisector = System.MathF.Cos(mid) * r + System.MathF.Sin(mid) * h;
			items.Add(new LabelItem { Position = origin + 1.35f * radius * bisector, Text = label, Color = color, Pickable = false });
			return items.ToArray();
		}

		static System.Numerics.Vector3 AcrossAxis(System.Numerics.Vector3 v, System.Numerics.Vector3 axis, System.Numerics.Vector3 fallback)
		{
			System.Numerics.Vector3 across = v - System.Numerics.Vector3.Dot(v, axis) * axis;
			// Vectors whose squared length is at most 1e-12 count as lying along the axis.
			return across.LengthSquared() > 1e-12f ? System.Numerics.Vector3.Normalize(across) : fallback;
		}

		// A leader arm: dashed by default to read as a construction line.
		static LineItem Arm(System.Numerics.Vector3 from, System.Numerics.Vector3 to, Rgba color, float width, float dash)
		{
			return new LineItem { Start = from, End = to, Color = color, Width = width, Dash = dash, Pickable = false };
		}

		static System.Numerics.Vector3 Direction(System.Numerics.Vector3 v, System.Numerics.Vector3 fallback)
		{
			// The tighter 1e-20 threshold lets very short but nonzero spans keep their own
			// direction.
			return v.LengthSquared() > 1e-20f ? System.Numerics.Vector3.Normalize(v) : fallback;
		}

		static System.Numerics.Vector3 Perpendicular(System.Numerics.Vector3 u)
		{
			// The helper axis switches to UnitY when u is nearly along X, so the cross product
			// cannot vanish; u is expected to be unit length.
			System.Numerics.Vector3 helper = System.MathF.Abs(u.X) < 0.9f ? System.Numerics.Vector3.UnitX : System.Numerics.Vector3.UnitY;
			return System.Numerics.Vector3.Normalize(System.Numerics.Vector3.Cross(u, helper));
		}
    }
}
