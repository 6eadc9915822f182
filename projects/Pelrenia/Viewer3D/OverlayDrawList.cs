using System;
using System.Collections.Generic;
using System.Numerics;

namespace Viewer3D;
/// <summary>
/// Back-to-front command list that backends replay onto their 2D surfaces: filled triangles, circles,
/// ellipses, segments and labels in device pixels - in one depth order. Buffers are reused between
/// frames, and the geometry is stored in separate arrays per kind.
/// </summary>
public sealed class DrawList {
  public float Width { get; internal set; }
  public float Height { get; internal set; }
  public Scene Scene { get; internal set; } = default!;
  /// <summary>The scene's axes frame, for backends to draw however suits them.</summary>
  public PreparedAxesFrame AxesFrame { get; internal set; } = default!;

  public int TriangleCount { get; internal set; }
  public int CircleCount { get; internal set; }
  public int SegmentCount { get; internal set; }
  public int EllipseCount { get; internal set; }
  public int LabelCount { get; internal set; }

  /// <summary>
  /// A command packs the kind into bits 30 and up and the item index into the low 30 bits, so
  /// indices must stay below 2^30 and the kind below 4, or the fields overlap.
  /// </summary>
  private const int KindShift = 30;
  private const uint IndexMask = (1U << KindShift) - 1;

  public int CommandCount { get; internal set; }
  /// <summary>
  /// Commands are in back-to-front order; each one names a kind and an index into that kind's
  /// arrays.
  /// </summary>
  public ReadOnlySpan<uint> Commands {
    get => Order.AsSpan(0, CommandCount);
  }

  /// <summary>6 values per triangle: x0, y0, x1, y1, x2, y2 - in device pixels.</summary>
  public ReadOnlySpan<float> TrianglePositions {
    get => TriXY.AsSpan(0, 6 * TriangleCount);
  }
  /// <summary>3 vertex colors per triangle as RGBA8 (same encoding as <see cref="Rgba"/>).</summary>
  public ReadOnlySpan<uint> TriangleColors {
    get => TriColor.AsSpan(0, 3 * TriangleCount);
  }
  /// <summary>The scene item that the triangle came from.</summary>
  public ReadOnlySpan<int> TriangleItems {
    get => TriItem.AsSpan(0, TriangleCount);
  }
  /// <summary>The scene item that the circle came from.</summary>
  public ReadOnlySpan<int> CircleItems {
    get => CircleItem.AsSpan(0, CircleCount);
  }
  /// <summary>The scene item that the segment came from.</summary>
  public ReadOnlySpan<int> SegmentItems {
    get => SegItem.AsSpan(0, SegmentCount);
  }
  /// <summary>3 values per circle: x, y, radius.</summary>
  public ReadOnlySpan<float> Circles {
    get => CircleData.AsSpan(0, 3 * CircleCount);
  }
  /// <summary>The fill of each circle as RGBA8.</summary>
  public ReadOnlySpan<uint> CircleColors {
    get => CircleColor.AsSpan(0, CircleCount);
  }

  /// <summary>The scene item that the ellipse came from.</summary>
  public ReadOnlySpan<int> EllipseItems {
    get => EllipseItem.AsSpan(0, EllipseCount);
  }
  /// <summary>Number of values stored per ellipse in <see cref="Ellipses"/>.</summary>
  public const int EllipseStride = 21;
  public ReadOnlySpan<float> Ellipses {
    get => EllipseData.AsSpan(0, EllipseStride * EllipseCount);
  }
  /// <summary>The ellipse's color as RGBA8.</summary>
  public ReadOnlySpan<uint> EllipseColors {
    get => EllipseColor.AsSpan(0, EllipseCount);
  }
  /// <summary>Whether the ellipse is drawn as arcs instead of one closed outline.</summary>
  public ReadOnlySpan<bool> EllipseHasArcs {
    get => EllipseArcs.AsSpan(0, EllipseCount);
  }
  /// <summary>5 values per segment: x0, y0, x1, y1, width.</summary>
  public ReadOnlySpan<float> Segments {
    get => SegData.AsSpan(0, 5 * SegmentCount);
  }
  /// <summary>The segment colors as RGBA8.</summary>
  public ReadOnlySpan<uint> SegmentColors {
    get => SegColor.AsSpan(0, SegmentCount);
  }
  /// <summary>Whether the segment is a round-capped rod (vs a plain line).</summary>
  public ReadOnlySpan<bool> SegmentIsRod {
    get => SegRound.AsSpan(0, SegmentCount);
  }
  /// <summary>Whether the segment is dashed (dash+gap period &gt; 0, in px).</summary>
  public ReadOnlySpan<float> SegmentDashes {
    get => SegDash.AsSpan(0, SegmentCount);
  }
  /// <summary>Dash offset along the segment (px).</summary>
  public ReadOnlySpan<float> SegmentDashOffsets {
    get => SegDashOffset.AsSpan(0, SegmentCount);
  }
  /// <summary>3 values per label: x, y in device pixels and the size</summary>
  public ReadOnlySpan<float> Labels {
    get => LabelData.AsSpan(0, 3 * LabelCount);
  }
  public ReadOnlySpan<string> LabelTexts {
    get => LabelText.AsSpan(0, LabelCount);
  }
  /// <summary>Color of an individual label, or <c>null</c> for the default.</summary>
  public uint? LabelColorAt(int index) {
    return LabelHasColor[index] ? LabelColor[index] : null;
  }

  /// <summary>
  /// Counts are set to zero but the arrays are kept, so capacity is reused between frames. The axes
  /// frame is cleared and must be set again before backends read it.
  /// </summary>
  internal void Reset(Scene scene, float width, float height) {
    Scene = scene;
    AxesFrame = null!;
    Width = width;
    Height = height;
    TriangleCount = CircleCount = SegmentCount = EllipseCount = LabelCount = CommandCount = 0;
  }

  /// <summary>
  /// The item array is the capacity gauge, so every array of a kind must be resized together to
  /// keep strides in step.
  /// </summary>
  internal void EnsureEllipses(int count) {
    if (EllipseItem.Length >= count) return;
    int capacity = Grow(EllipseItem.Length, count);
    Array.Resize(ref EllipseData, EllipseStride * capacity);
    Array.Resize(ref EllipseColor, capacity);
    Array.Resize(ref EllipseItem, capacity);
    Array.Resize(ref EllipseArcs, capacity);
  }

  internal void EnsureTriangles(int count) {
    if (TriItem.Length >= count) return;
    int capacity = Grow(TriItem.Length, count);
    Array.Resize(ref TriXY, 6 * capacity);
    Array.Resize(ref TriColor, 3 * capacity);
    Array.Resize(ref TriItem, capacity);
    Array.Resize(ref TriSource, capacity);
  }

  internal void EnsureCircles(int count) {
    if (CircleItem.Length >= count) return;
    int capacity = Grow(CircleItem.Length, count);
    Array.Resize(ref CircleData, 3 * capacity);
    Array.Resize(ref CircleColor, capacity);
    Array.Resize(ref CircleItem, capacity);
  }

  internal void EnsureSegments(int count) {
    if (SegItem.Length >= count) return;
    int capacity = Grow(SegItem.Length, count);
    Array.Resize(ref SegData, 5 * capacity);
    Array.Resize(ref SegColor, capacity);
    Array.Resize(ref SegItem, capacity);
    Array.Resize(ref SegRound, capacity);
    Array.Resize(ref SegDash, capacity);
    Array.Resize(ref SegDashOffset, capacity);
  }

  internal void EnsureLabels(int count) {
    if (LabelText.Length >= count) return;
    int capacity = Grow(LabelText.Length, count);
    Array.Resize(ref LabelData, 3 * capacity);
    Array.Resize(ref LabelText, capacity);
    Array.Resize(ref LabelColor, capacity);
    Array.Resize(ref LabelHasColor, capacity);
  }

  internal void EnsureCommands(int count) {
    if (Order.Length >= count) return;
    int capacity = Grow(Order.Length, count);
    Array.Resize(ref Order, capacity);
    Array.Resize(ref OrderDepth, capacity);
  }

  /// <summary>
  /// Capacity at least doubles with a floor of 16, so repeated appends cost amortized constant
  /// time. Example: holding 16 and needing 17 gives 32.
  /// </summary>
  private static int Grow(int current, int needed)
      => Math.Max(needed, Math.Max(16, current * 2));

  internal void AddCommand(DrawKind kind, int index, float depth) {
    // Order and OrderDepth grow together, so a command's depth stays at the same index as the
    // command.
    EnsureCommands(CommandCount + 1);
    Order[CommandCount] = Encode(kind, index);
    OrderDepth[CommandCount] = depth;
    CommandCount++;
  }

  public static DrawKind KindOf(uint command) => (DrawKind)((byte)(command >> KindShift));
  public static int IndexOf(uint command) => (int)(command & IndexMask);
  /// <summary>
  /// The index is not masked here, so a value of 2^30 or above would spill into the kind bits.
  /// </summary>
  internal static uint Encode(DrawKind kind, int index) => ((uint)(byte)kind << KindShift) | (uint)index;

  internal float[] TriXY = [];
  internal uint[] TriColor = [];
  internal int[] TriItem = [];
  internal int[] TriSource = [];
  internal float[] CircleData = [];
  internal uint[] CircleColor = [];
  internal int[] CircleItem = [];
  internal float[] EllipseData = [];
  internal uint[] EllipseColor = [];
  internal int[] EllipseItem = [];
  internal bool[] EllipseArcs = [];
  internal float[] SegData = [];
  internal uint[] SegColor = [];
  internal int[] SegItem = [];
  internal bool[] SegRound = [];
  internal float[] SegDash = [];
  internal float[] SegDashOffset = [];
  internal float[] LabelData = [];
  internal string[] LabelText = [];
  internal uint[] LabelColor = [];
  internal bool[] LabelHasColor = [];
  internal uint[] Order = [];
  internal float[] OrderDepth = [];
}

/// <summary>
/// Ellipse algebra that renderers share: projected outlines, their square roots, and tests of points
/// and lines against an ellipsoid given by its three semi-axes.
/// </summary>
public static class EllipseProjection {
  /// <summary>The projected outline's shape (xx, xy, yy) from the three semi-axes: the sum of the
  /// outer products of their x and y components.</summary>
  public static (float Xx, float Xy, float Yy) OutlineShape(Vector3 a0, Vector3 a1, Vector3 a2) {
    // These sums are the xy block of A·Aᵀ, where A's columns are the semi-axes; the outline of the
    // projected ellipsoid is the ellipse with this matrix.
    return (a0.X * a0.X + a1.X * a1.X + a2.X * a2.X,
        a0.X * a0.Y + a1.X * a1.Y + a2.X * a2.Y,
        a0.Y * a0.Y + a1.Y * a1.Y + a2.Y * a2.Y);
  }

  /// <summary>The square root of a symmetric positive semidefinite 2x2 matrix (xx, xy, yy).</summary>
  public static (float Xx, float Xy, float Yy) SquareRoot(float xx, float xy, float yy) {
    // For a 2x2 PSD matrix M, sqrt(M) = (M + sqrt(det M)·I) / sqrt(trace M + 2·sqrt(det M)). The
    // determinant is clamped at zero against rounding, and the scale is floored so that a zero
    // matrix gives zeros, not NaN. Example: diag(4, 9) gives disc 6, scale 5, so diag(2, 3).
    float disc = MathF.Sqrt(MathF.Max(xx * yy - xy * xy, 0));
    float scale = MathF.Sqrt(MathF.Max(xx + yy + 2 * disc, 1e-30F));
    return ((xx + disc) / scale, xy / scale, (yy + disc) / scale);
  }

  /// <summary>Angle where the visible half begins: <c>atan2(ak.Z / |ak|², aj.Z / |aj|²) - π/2</c>.</summary>
  public static float VisibleHalfStart(Vector3 aj, Vector3 ak) {
    // Both semi-axes must be nonzero or the divisions give infinity or NaN.
    return MathF.Atan2(ak.Z / ak.LengthSquared(), aj.Z / aj.LengthSquared()) - MathF.PI / 2;
  }

  /// <summary>Value of the ellipsoid's quadratic form at <paramref name="d"/>, for orthogonal semi-axes:
  /// 1 on the boundary, below 1 inside.</summary>
  public static float InverseShapeForm(IReadOnlyList<Vector3> axes, Vector3 d) {
    float quadratic = 0;
    for (int k = 0; k < 3; ++k) {
      float length2 = axes[k].LengthSquared();
      float dot = Vector3.Dot(d, axes[k]);
      // Dividing by |a|⁴ takes |a|² for the projection onto the unit axis and |a|² again to scale
      // by the semi-axis length; this holds only when the axes are orthogonal.
      quadratic += dot * dot / (length2 * length2);
    }
    return quadratic;
  }

  /// <summary>Distance from the center to the ellipsoid's boundary along <paramref name="direction"/>.
  /// </summary>
  public static float SurfaceDistance(IReadOnlyList<Vector3> axes, Vector3 direction) {
    // The direction is normalized, so its length does not matter, but it must be nonzero. Example:
    // a sphere of radius 2 gives 1/sqrt(1/4) = 2.
    return 1 / MathF.Sqrt(InverseShapeForm(axes, Vector3.Normalize(direction)));
  }

  /// <summary>Where the line from <paramref name="start"/> along <paramref name="d"/> crosses the
  /// boundary of the ellipsoid at <paramref name="center"/>: parameters <paramref name="t0"/> and
  /// <paramref name="t1"/> in units of <paramref name="d"/>. False when there are no two crossings.</summary>
  public static bool LineCrossing(IReadOnlyList<Vector3> axes, Vector3 center, Vector3 start, Vector3 d,
      out float t0, out float t1) {
    Vector3 offset = start - center;
    float quadratic = 0;
    float linear = 0;
    // The constant starts at -1 so that the quadratic in t equals the form minus 1, which is zero
    // on the boundary.
    float constant = -1;
    for (int k = 0; k < 3; ++k) {
      float length2 = axes[k].LengthSquared();
      float inv = 1 / (length2 * length2);
      float dot = Vector3.Dot(d, axes[k]);
      float along = Vector3.Dot(offset, axes[k]);
      quadratic += dot * dot * inv;
      linear += along * dot * inv;
      constant += along * along * inv;
    }

    t0 = t1 = 0;
    // A zero quadratic term means d has no component along any axis, so there is no quadratic to
    // solve.
    if (quadratic <= 0) return false;

    // The linear term holds half the usual b coefficient, so the discriminant is b'² - ac. A
    // tangent line (disc = 0) counts as no crossing, and t0 ≤ t1 always holds.
    float disc = linear * linear - quadratic * constant;
    if (disc <= 0) return false;

    float half = MathF.Sqrt(disc);
    t0 = (-linear - half) / quadratic;
    t1 = (-linear + half) / quadratic;
    return true;
  }
}
