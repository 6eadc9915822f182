using System.Numerics;
using Viewer3D;

namespace Viewer3D;

/// <summary>
/// Creates spherical and height-field meshes.
/// Both reach the viewer as a standard MeshItem.
/// </summary>
public static class SurfaceBuilder
{
  /// <summary>
  /// Two single pole vertices plus N - 1 inner rows of 2N each; for N = 4 that is 2 * 4 * 3 + 2 =
  /// 26 vertices.
  /// </summary>
  public static int SphericalVertexCount(int n) => 2 * n * (n - 1) + 2;
  /// <summary>
  /// Each pole cap has 2N triangles and each of the N - 2 strips has 4N, which sums to 4N(N - 1);
  /// for N = 4 that gives 48.
  /// </summary>
  public static int SphericalTriangleCount(int n) => 4 * n * (n - 1);

  /// <summary>
  /// A sphere described by its radii on a grid of N + 1 rows.
  /// Row 0 is the North pole and row N the South pole, each with a
  /// single value; every other row has 2N values around the axis.
  /// </summary>
  public static MeshItem Spherical(
      IReadOnlyList<IReadOnlyList<double>> radii,
      int n,
      IReadOnlyList<IReadOnlyList<double>>? scalars = null,
      IColorMap? map = null,
      int id = 0,
      MeshLighting lighting = MeshLighting.Headlight)
  {
    CheckSphericalGrid(radii, n, "radii");
    if (scalars != null) CheckSphericalGrid(scalars, n, "scalars");

    // Vertices in construction order.
    var count = SphericalVertexCount(n);
    var positions = new Vector3[count];
    var values = new float[count];
    int k = 0;
    for (int row = 0; row <= n; row++)
    {
      double theta = row * Math.PI / n;
      // The poles are set exactly so that the single pole vertex lies on the axis, with no
      // rounding left from Math.Sin(PI).
      double sin = row == 0 || row == n ? 0 : Math.Sin(theta);
      double cos = row == 0 ? 1 : row == n ? -1 : Math.Cos(theta);
      var r = radii[row];
      for (int column = 0; column < r.Count; column++)
      {
        // Columns step by PI / N, so 2N columns cover the full turn; a pole row has only column 0,
        // where phi is 0.
        double phi = column * Math.PI / n;
        double v = r[column];
        positions[k] = new Vector3(
            (float)(v * sin * Math.Cos(phi)),
            (float)(v * sin * Math.Sin(phi)),
            (float)(v * cos));
        // Without scalars the radius itself is the value that gets colored.
        values[k] = (float)(scalars == null ? v : scalars[row][column]);
        k++;
      }
    }

    // Triangulation: the North and South caps, then the
    // strips — two triangles per strip vertex.
    int twoN = 2 * n;
    var indices = new int[3 * SphericalTriangleCount(n)];
    int t = 0;
    // The South pole is the last vertex written, because row N is built last.
    int pole = count - 1;
    // Column 2N - 1 wraps to column 0 through the modulo, which closes every ring without a
    // duplicate vertex.
    for (int s = 0; s < twoN; s++)
    {
      int next = (s + 1) % twoN;
      Put(indices, ref t, 0, Inner(1, s, n), Inner(1, next, n));
      // Pole and ring vertex swap places here compared with the North cap, which keeps the winding
      // consistent with the strips.
      Put(indices, ref t, Inner(n - 1, s, n), pole, Inner(n - 1, next, n));
    }
    // There are N - 2 strips between inner rows 1 and N - 1; with N = 2 the only inner row is row
    // 1 and this loop does not run.
    for (int row = 1; row < n - 1; row++)
    {
      for (int s = 0; s < twoN; s++)
      {
        int next = (s + 1) % twoN;
        int a = Inner(row, s, n);
        int b = Inner(row, next, n);
        int c = Inner(row + 1, s, n);
        int d = Inner(row + 1, next, n);
        // Both triangles of a quad use the same winding, so the whole surface faces one way.
        Put(indices, ref t, a, c, b);
        Put(indices, ref t, b, c, d);
      }
    }

    return new MeshItem
    {
      Id = id,
      Positions = positions,
      Indices = indices,
      Scalars = values,
      VertexColors = map is null ? null : Colors(values, map),
      Lighting = lighting,
    };
  }

  /// <summary>
  /// A field z(row, column) over a regular grid. 'heights' has one
  /// row per Y of 'yMin..yMax', one column per X of 'xMin..xMax'.
  /// 'scalars' is per vertex and defaults to the heights themselves.
  /// </summary>
  public static MeshItem HeightField(
      IReadOnlyList<IReadOnlyList<double>> heights,
      float xMin, float xMax,
      float yMin, float yMax,
      IReadOnlyList<IReadOnlyList<double>>? scalars = null,
      IColorMap? map = null,
      int id = 0,
      MeshLighting lighting = MeshLighting.Headlight)
  {
    ArgumentNullException.ThrowIfNull(heights);
    // Taking the column count from row 0 is only valid after rows > 0 has been checked, which the
    // guard does.
    int rows = heights.Count, columns = rows > 0 ? heights[0].Count : 0;
    if (rows < 2 || columns < 2)
      throw new ArgumentException("A height field needs at least 2 x 2 points.", nameof(heights));
    if (scalars != null && scalars.Count != rows)
      throw new ArgumentException("The scalar grid must have the size of the height grid.", nameof(scalars));
    // The row length is checked for every row, because a ragged grid would otherwise shift the
    // flat index row * columns + column.
    for (int r = 0; r < rows; r++)
      if (heights[r].Count != columns || (scalars != null && scalars[r].Count != columns))
        throw new ArgumentException("Every row must have the same number of points.", nameof(heights));

    var positions = new Vector3[rows * columns];
    var values = new float[rows * columns];
    for (int row = 0; row < rows; row++)
    {
      // The divisions by rows - 1 and columns - 1 cannot be zero, since both counts are at least
      // 2; the first and last points land exactly on min and max.
      float y = yMin + (yMax - yMin) * row / (rows - 1);
      for (int column = 0; column < columns; column++)
      {
        float x = xMin + (xMax - xMin) * column / (columns - 1);
        double z = heights[row][column];
        positions[row * columns + column] = new Vector3(x, y, (float)z);
        values[row * columns + column] = (float)(scalars == null ? z : scalars[row][column]);
      }
    }

    // Two triangles per grid quad; the surface is drawn double sided.
    var indices = new int[6 * (rows - 1) * (columns - 1)];
    int t = 0;
    for (int row = 0; row < rows - 1; row++)
      for (int column = 0; column < columns - 1; column++)
      {
        int a = row * columns + column;
        int aN = a + 1;
        // b is the same column one row further on; a, aN, b, bN form one grid quad.
        int b = a + columns;
        int bN = b + 1;
        Put(indices, ref t, a, aN, b);
        Put(indices, ref t, aN, bN, b);
      }

    return new MeshItem
    {
      Id = id,
      Positions = positions,
      Indices = indices,
      Scalars = values,
      VertexColors = map is null ? null : Colors(values, map),
      DoubleSided = true,
      Lighting = lighting,
    };
  }

  /// <summary>
  /// The coarse version of a spherical grid: every 'step'-th row and
  /// column are kept, N / step must be an integer of at least 2.
  /// The two pole rows keep their single value.
  /// </summary>
  public static double[][] Decimate(
      IReadOnlyList<IReadOnlyList<double>> grid, int n, int step)
  {
    CheckSphericalGrid(grid, n, nameof(grid));
    // A step of 1 returns a copy at the same resolution; for example N = 12 and step 3 gives M =
    // 4.
    if (step < 1 || n % step != 0 || n / step < 2)
      throw new ArgumentException(
          "N must be a multiple of the step, and N / step at least 2.",
          nameof(step));

    int m = n / step;
    var result = new double[m + 1][];
    for (int rowN = 0; rowN <= m; rowN++)
    {
      var source = grid[rowN * step];
      if (rowN == 0 || rowN == m)
        result[rowN] = [source[0]];
      else
      {
        result[rowN] = new double[2 * m];
        for (int columnM = 0; columnM < 2 * m; columnM++)
          result[rowN][columnM] = source[columnM * step];
      }
    }

    return result;
  }

  /// <summary>This mesh with new vertex colors and everything else untouched.</summary>
  public static MeshItem Recolor(MeshItem mesh, IColorMap map)
  {
    ArgumentNullException.ThrowIfNull(mesh);
    if (mesh.Scalars is null)
      throw new ArgumentException("The mesh has no scalars to color by.", nameof(mesh));
    return Recolor(mesh, mesh.Scalars, map);
  }

  /// <summary>
  /// This mesh with new scalars and vertex colors. Geometry, indices
  /// and display settings are kept.
  /// </summary>
  public static MeshItem Recolor(MeshItem mesh, float[] scalars, IColorMap map)
  {
    ArgumentNullException.ThrowIfNull(mesh);
    ArgumentNullException.ThrowIfNull(scalars);
    ArgumentNullException.ThrowIfNull(map);
    if (scalars.Length != mesh.Positions.Length)
      throw new ArgumentException("There must be one scalar per vertex.", nameof(scalars));
    // Positions and indices are passed as the same references, not copied, so the new mesh shares
    // them with the old one.
    return new MeshItem
    {
      Id = mesh.Id,
      Pickable = mesh.Pickable,
      Positions = mesh.Positions,
      Indices = mesh.Indices,
      Scalars = scalars,
      VertexColors = Colors(scalars, map),
      FaceColors = mesh.FaceColors,
      Color = mesh.Color,
      DoubleSided = mesh.DoubleSided,
      Lighting = mesh.Lighting,
      Edges = mesh.Edges,
      EdgeColor = mesh.EdgeColor,
      EdgeWidth = mesh.EdgeWidth,
    };
  }

  private static Rgba[] Colors(float[] values, IColorMap map)
  {
    var colors = new Rgba[values.Length];
    for (int k = 0; k < values.Length; k++) colors[k] = map.Map(values[k]);
    return colors;
  }

  /// <summary>Vertex order of <see cref="Spherical"/>.</summary>
  private static int Inner(int row, int column, int n)
      => row == 0 ? 0 : row == n ? SphericalVertexCount(n) - 1 : 1 + (row - 1) * 2 * n + column;

  private static void Put(int[] indices, ref int t, int a, int b, int c)
  {
    indices[t++] = a;
    indices[t++] = b;
    indices[t++] = c;
  }

  private static void CheckSphericalGrid(IReadOnlyList<IReadOnlyList<double>> grid, int n, string name)
  {
    ArgumentNullException.ThrowIfNull(grid, name);
    if (n < 2) throw new ArgumentException("N must be at least 2.", name);
    if (grid.Count != n + 1)
      throw new ArgumentException($"The grid must have N + 1 = {n + 1} rows.", name);
    for (int row = 0; row <= n; row++)
    {
      int expected = row == 0 || row == n ? 1 : 2 * n;
      // A null row is reported as a wrong size rather than causing a NullReferenceException.
      if (grid[row] is null || grid[row].Count != expected)
        throw new ArgumentException($"Row {row} must have {expected} values.", name);
    }
  }
}
