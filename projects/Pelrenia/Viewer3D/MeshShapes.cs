using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Viewer3D
{
    /// <summary>
    /// Conveniences for meshes the view itself needs (the navigation cube, the orientation axis widget):
    /// buffers the shape-agnostic <see cref="MeshItem"/> machinery can draw, so the only UI code remaining
    /// there is the shape's own parameters. No file or markup concerns.
    /// </summary>
    public static class MeshShapes
    {

		/// <summary>
		/// Vertex i has its X, Y and Z bits set for the positive side (bit 0 is X, bit 1 is Y, bit
		/// 2 is Z), so each face is the four vertices sharing one bit value.
		/// </summary>
		static readonly int[] CubeIndices =
		{
			0, 2, 1, 1, 2, 3, // -z face
			4, 5, 6, 5, 7, 6, // +z face
			0, 1, 4, 1, 5, 4, // -y face
			2, 6, 3, 3, 6, 7, // +y face
			0, 4, 2, 2, 4, 6, // -x face
			1, 3, 5, 3, 7, 5  // +x face
		};

		public static MeshItem Cube(System.Numerics.Vector3 center, float half, Rgba color, int id = 0)
		{
			var p = new System.Numerics.Vector3[8];
			for (int i = 0; i < 8; i++)
				p[i] = center + new System.Numerics.Vector3((i & 1) != 0 ? half : -half, (i & 2) != 0 ? half : -half, (i & 4) != 0 ? half : -half);
			// The shared index table is cloned so a caller who edits one mesh cannot alter every
			// cube.
			return new MeshItem { Id = id, Positions = p, Indices = (int[])CubeIndices.Clone(), Color = color, Lighting = MeshLighting.KeyLight };
		}

		public static MeshItem Arrow(System.Numerics.Vector3 start, System.Numerics.Vector3 end, float shaftRadius, float headRadius,
			float headLength, Rgba color, int segments = 16, int id = 0)
		{
			System.Numerics.Vector3 delta = end - start;
			float length = delta.Length();
			// A zero-length arrow or fewer than three ring segments cannot form a tube, so an
			// empty mesh is returned.
			if (length <= 0f || segments < 3)
				return new MeshItem { Id = id, Positions = Array.Empty<System.Numerics.Vector3>(), Indices = Array.Empty<int>(), Color = color, Lighting = MeshLighting.KeyLight };

			var d = delta / length;
			(Vector3 u, Vector3 v) = Perpendiculars(d);
			// The head is capped at the full length, so a short arrow becomes a cone alone.
			float headHeight = MathF.Min(headLength, length);
			var neck = end - d * headHeight;
			int n = segments;

			// Ring layout: [0..n) shaft base, [n..2n) neck, [2n..3n) cone base; then spine start, neck center, tip.
			var verts = new System.Numerics.Vector3[3 * n + 3];
			for (int i = 0; i < n; i++)
			{
				float angle = 2f * MathF.PI * i / n;
				var r = MathF.Cos(angle) * u + MathF.Sin(angle) * v;
				verts[i] = start + shaftRadius * r;
				verts[n + i] = neck + shaftRadius * r;
				verts[2 * n + i] = neck + headRadius * r;
			}

			int spine0 = 3 * n, neck0 = 3 * n + 1, tip = 3 * n + 2;
			verts[spine0] = start;
			verts[neck0] = neck;
			verts[tip] = end;

			var idx = new List<int>(12 * n);
			for (int i = 0; i < n; i++)
			{
				int j = (i + 1) % n;
				// The shaft faces are skipped when the head takes the whole length, since the
				// shaft would have zero height.
				if (headHeight < length)
				{
					// Shaft side, closed at the spine start.
					idx.AddRange(new[] { i, j, n + i, j, n + j, n + i });
					idx.AddRange(new[] { spine0, j, i });
				}

				// Cone side plus its base cap; the cap covers a patch visible between the shaft tube and the cone base.
				idx.AddRange(new[] { neck0, 2 * n + j, 2 * n + i });
				idx.AddRange(new[] { 2 * n + i, 2 * n + j, tip });
			}

			return new MeshItem { Id = id, Positions = verts, Indices = idx.ToArray(), Color = color, Lighting = MeshLighting.KeyLight };
		}

		static (Vector3 u, Vector3 v) Perpendiculars(Vector3 d)
		{
			// u, v and d form an orthonormal frame; v needs no normalizing because d and u are
			// unit length and perpendicular.
			var u = Vector3.Normalize(Vector3.Cross(MathF.Abs(d.X) < 0.9f ? Vector3.UnitX : Vector3.UnitY, d));
			var v = Vector3.Cross(d, u);
			return (u, v);
		}

		public static MeshItem Polygon(IReadOnlyList<System.Numerics.Vector3> vertices, Rgba color, int id = 0)
		{
			int n = vertices.Count;
			// Fewer than three vertices enclose no area, so an empty mesh is returned.
			if (n < 3)
				return new MeshItem { Id = id, Positions = Array.Empty<System.Numerics.Vector3>(), Indices = Array.Empty<int>(), Color = color, DoubleSided = true };

			// This is a fan from vertex 0, which is correct only for convex polygons; a pentagon
			// gives 3 triangles and 9 indices.
			var indices = new int[3 * (n - 2)];
			for (int k = 1; k < n - 1; k++)
			{
				indices[3 * (k - 1)] = 0;
				indices[3 * (k - 1) + 1] = k;
				indices[3 * (k - 1) + 2] = k + 1;
			}

			// Edges close the outline by pairing the last vertex with vertex 0.
			var edges = new int[2 * n];
			for (int i = 0; i < n; i++)
			{
				edges[2 * i] = i;
				edges[2 * i + 1] = (i + 1) % n;
			}

			return new MeshItem { Id = id, Positions = vertices.ToArray(), Indices = indices, Color = color, DoubleSided = true, Edges = edges };
		}
    }
}
