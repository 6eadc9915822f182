using BaseLibrary.Math;

namespace Pelrenia.Diffractometer;
using Math = System.Math;

/// <summary>How much of a Debye ring the sensor sees. <see cref="Fraction"/> is in [0, 1], 1 over the full 360 deg.
/// The gamma limits are NaN while the ring is unseen and when the covered arc does not contain the reference
/// azimuth.</summary>
/// <param name="Fraction">The sensor's share of the ring, in [0, 1].</param>
/// <param name="GammaMinDeg">The extreme gamma of the covered arc, in degrees.</param>
/// <param name="GammaMaxDeg">The other extreme of the covered arc, in degrees.</param>
internal readonly record struct RingCoverage(double Fraction, double GammaMinDeg, double GammaMaxDeg);

/// <summary>
/// Whether a detector sensor sees a Debye ring, and how much of it. This is the geometric fact that separates a
/// diffraction pattern measured by a fixed area detector from one measured by a step scan: a step counts the photons
/// of a single direction, so a weak ring takes many steps or none at all.
///
/// The hit indicator is sampled at a fixed grid of azimuths, and each change between neighbouring samples is
/// refined by bisection.
/// </summary>
internal static class AreaCoverageMath
{
  /// <summary>Resolution of the azimuth grid of the count. 720 * 0.5 deg is exactly 360 deg, so the grid
  /// tiles the ring without a remainder.</summary>
  public const int RingSamples = 720;
  /// <summary>
  /// 0.5 deg per sample.
  /// </summary>
  public const double RingStepDeg = 360d / RingSamples;

  /// <summary>Where the bisection of a crossing stops: 1e-6 deg, far inside the count's own resolution of half a
  /// degree.</summary>
  private const double TransitionToleranceDeg = 1e-6d;

  /// <summary>The range of scattering angles a flat sensor spans, found from its four edges, each with its
  /// interior extremum, and widened to 0 or 180 deg where the beam axis crosses the area.</summary>
  public static (double MinDeg, double MaxDeg) PlanarTwoThetaLimits(IAreaDetectorFrame frame)
  {
    var origin = frame.SurfacePoint(0, 0);
    var a1 = origin.Position;
    var a2 = frame.SurfacePoint(frame.Extent1Mm, 0).Position;
    var a3 = frame.SurfacePoint(0, frame.Extent2Mm).Position;

    var min = double.PositiveInfinity;
    var max = double.NegativeInfinity;
    // The four edges of the parallelogram: two along axis 1 from the origin and from the corner
    // a3, two along axis 2 from the origin and from a2.
    EdgeLimits(a1, origin.Axis1, frame.Extent1Mm, ref min, ref max);
    EdgeLimits(a3, origin.Axis1, frame.Extent1Mm, ref min, ref max);
    EdgeLimits(a1, origin.Axis2, frame.Extent2Mm, ref min, ref max);
    EdgeLimits(a2, origin.Axis2, frame.Extent2Mm, ref min, ref max);

    // If the forward beam meets the area, 2theta reaches 0 there; if the backward beam does, it
    // reaches 180 deg, which no edge point would show.
    if (BeamAxisCrossesTheArea(frame, in origin, +1)) { min = 0; }
    if (BeamAxisCrossesTheArea(frame, in origin, -1)) { max = 180; }

    return (min, max);
  }

  /// <summary>The sensor's share of the ring, with azimuths measured from <paramref name="referenceChiDeg"/>.
  /// The count itself is a property of the ring and the frame and not of that choice, which is only the zero of
  /// the axis that names a point of the ring.</summary>
  public static RingCoverage Ring(IAreaDetectorFrame frame, double twoThetaDeg, double referenceChiDeg)
  {
    const int n = RingSamples;

    // 720 bools fit comfortably on the stack; the samples are kept for the second pass over the
    // transitions.
    Span<bool> state = stackalloc bool[n];
    var count = 0;
    for (var i = 0; i < n; i++)
    {
      // Sample i sits at referenceChiDeg + 0.5 i deg, so azimuths are relative to the reference.
      state[i] = Hits(frame, twoThetaDeg, referenceChiDeg + i * RingStepDeg);
      if (state[i]) { count++; }
    }

    if (count == 0)
    {
      return new RingCoverage(0, double.NaN, double.NaN);
    }

    // Every sample hit: reported as the full ring, although a gap narrower than half a degree
    // between samples would go unseen.
    if (count == n)
    {
      return new RingCoverage(1, -180, 180);
    }

    // Walking the arc from where it begins adds a bump above the start while the arc is above it and a dip below
    // while it is below, so the running total reaches the coverage once the walk returns to the start.
    var run = state[0] ? 360.0 : 0.0;
    var firstBump = double.NaN;
    var lastDip = double.NaN;
    for (var i = 0; i < n; i++)
    {
      // The modulo compares the last sample with the first, so a transition across the wrap is
      // also refined.
      var next = state[(i + 1) % n];
      if (state[i] == next) { continue; }

      var crossing = Transition(frame, twoThetaDeg, referenceChiDeg, i, state[i]);
      if (state[i])
      {
        run += crossing;
        if (double.IsNaN(firstBump)) { firstBump = crossing; }
      }
      else
      {
        run -= crossing;
        lastDip = crossing;
      }
    }

    // The clamp guards against bisection rounding pushing the total just past 0 or 360 deg.
    var fraction = Math.Clamp(run / 360, 0, 1);

    if (!state[0])
    {
      // The arc does not contain its own start, so its limits are left unset.
      return new RingCoverage(fraction, double.NaN, double.NaN);
    }

    // The arc wraps the chi origin, so it runs from one crossing into the arc to the next crossing out of it, and
    // its end may fall below -180 deg once shifted.
    return new RingCoverage(fraction, lastDip - 360, firstBump);
  }

  /// <summary>The length, at the given distance, of the ring's arc between the gamma limits projected on the
  /// axis across the beam, each limit capped at 90 deg.</summary>
  public static double EquivalentAxialLengthMm(double distanceMm, double twoThetaDeg, double gammaMinDeg, double gammaMaxDeg)
  {
    // Each limit is capped at 90 deg because beyond it the arc turns back and adds no further
    // axial extent; for a full ring, gamma -180 to 180 gives 2 D sin 2theta.
    return distanceMm * Math.Sin(MathMethods.Radians(twoThetaDeg)) * (Math.Sin(MathMethods.Radians(Math.Min(gammaMaxDeg, 90))) + Math.Sin(MathMethods.Radians(Math.Min(-gammaMinDeg, 90))));
  }

  /// <summary>For a flat sensor: the range of the in-plane scattering angle over the points where its perimeter
  /// crosses the diffraction plane. Returns false when the perimeter does not cross it.</summary>
  public static bool TryPlanarEquatorialRange(IAreaDetectorFrame frame, DiffractionPlane plane, out double minDeg, out double maxDeg)
  {
    minDeg = double.NaN;
    maxDeg = double.NaN;

    var origin = frame.SurfacePoint(0, 0);
    // A vertical diffraction plane contains x2, so the crossing is where x1 = 0 and the in-plane
    // angle comes from x2; otherwise the roles swap.
    var horizontalPlane = plane != DiffractionPlane.Vertical;
    var x0 = horizontalPlane ? origin.Position.X2 : origin.Position.X1;
    var a = horizontalPlane ? origin.Axis1.X2 : origin.Axis1.X1;
    var b = horizontalPlane ? origin.Axis2.X2 : origin.Axis2.X1;
    var width = frame.Extent1Mm;
    var height = frame.Extent2Mm;

    // The points where the edges of the perimeter cross the diffraction plane.
    Span<double> us = stackalloc double[4];
    Span<double> vs = stackalloc double[4];
    int count = 0;
    // A near-zero coefficient means that pair of edges runs parallel to the plane and has no
    // single crossing, so it is skipped to avoid dividing by it.
    if (Math.Abs(b) > 1e-12)
    {
      AddIfInside(0, -x0 / b, height, us, vs, ref count, alongIsV: true);
      AddIfInside(width, -(x0 + width * a) / b, height, us, vs, ref count, alongIsV: true);
    }
    if (Math.Abs(a) > 1e-12)
    {
      AddIfInside(0, -x0 / a, width, us, vs, ref count, alongIsV: false);
      AddIfInside(height, -(x0 + height * b) / a, width, us, vs, ref count, alongIsV: false);
    }

    if (count == 0)
    {
      return false;
    }

    var alpha = double.NaN;
    for (int i = 0; i < count; i++)
    {
      var position = origin.Position + us[i] * origin.Axis1 + vs[i] * origin.Axis2;
      var deg = MathMethods.Degrees(Math.Atan2(horizontalPlane ? position.X1 : position.X2, position.X3));

      // Every angle is brought within half a turn of the first one, so the range does not jump a period.
      if (i == 0) { alpha = deg; } else { deg = alpha + Math.IEEERemainder(deg - alpha, 360); }
      minDeg = i == 0 ? deg : Math.Min(minDeg, deg);
      maxDeg = i == 0 ? deg : Math.Max(maxDeg, deg);
    }

    return true;
  }

  /// <summary>How many fixed exposures cover a range when consecutive frames overlap by the given fraction, and
  /// the advance between consecutive frame centers. (0, NaN) for a degenerate configuration.</summary>
  public static (int ExposureCount, double StepDeg) FrameScan(double rangeDeg, double frameCoverageDeg, double overlap)
  {
    // Negated comparisons reject NaN too; an overlap of 1 would give a zero advance and never
    // finish.
    if (frameCoverageDeg <= 0 || !double.IsFinite(frameCoverageDeg) || !(overlap >= 0) || !(overlap < 1) || !double.IsFinite(rangeDeg))
    {
      return (0, double.NaN);
    }

    var advance = frameCoverageDeg * (1 - overlap);
    if (rangeDeg <= frameCoverageDeg)
    {
      return (1, advance);
    }

    // The 1e-9 keeps a range that is an exact multiple of the advance from rounding up to one
    // extra frame; for example range 25, coverage 10, overlap 0.5 gives 1 + ceil(15/5) = 4.
    return (1 + (int)Math.Ceiling((rangeDeg - frameCoverageDeg) / advance - 1e-9), advance);
  }

  private static bool Hits(IAreaDetectorFrame frame, double twoThetaDeg, double chiDeg)
  {
    return frame.TryHit(AreaPixelMath.Direction(twoThetaDeg, chiDeg), out _);
  }

  private static double Transition(IAreaDetectorFrame frame, double twoThetaDeg, double referenceChiDeg, int lastSampleBelowCrossing, bool stateAtLastSample)
  {
    var lo = lastSampleBelowCrossing * RingStepDeg;
    var hi = lo + RingStepDeg;
    // The interval starts at one sample step of 0.5 deg, so about 19 halvings reach the tolerance.
    while (hi - lo > TransitionToleranceDeg)
    {
      var mid = 0.5 * (lo + hi);
      // lo always keeps the state of the earlier sample and hi the other, so the crossing stays
      // bracketed.
      if (Hits(frame, twoThetaDeg, referenceChiDeg + mid) == stateAtLastSample)
      {
        lo = mid;
      }
      else
      {
        hi = mid;
      }
    }

    return 0.5 * (lo + hi);
  }

  private static void EdgeLimits(Vec3 start, Vec3 direction, double lengthMm, ref double min, ref double max)
  {
    Include(start, ref min, ref max);
    Include(start + lengthMm * direction, ref min, ref max);

    // The interior extremum of 2theta along the edge, included when it lies between the two ends.
    var denominatorPerMm = Vec3.Dot(start, direction);
    // Zero when the edge lies along the line of sight from the sample, leaving no interior
    // extremum to find.
    var perpendicular = start.X3 - direction.X3 * denominatorPerMm;
    if (Math.Abs(perpendicular) < 1e-12)
    {
      return;
    }

    var f = (direction.X3 * Vec3.Dot(start, start) - start.X3 * denominatorPerMm) / perpendicular;
    if (f > 0 && f < lengthMm)
    {
      Include(start + f * direction, ref min, ref max);
    }
  }

  private static void Include(Vec3 position, ref double min, ref double max)
  {
    var deg = AreaPixelMath.TwoThetaDeg(position);
    min = Math.Min(min, deg);
    max = Math.Max(max, deg);
  }

  /// <summary>Whether the beam axis, along the beam with <paramref name="sign"/> +1 or against it with -1, meets
  /// the flat area, found in the area's own plane coordinates.</summary>
  private static bool BeamAxisCrossesTheArea(IAreaDetectorFrame frame, in AreaPixel origin, int sign)
  {
    var normalTimesSign = sign * origin.Normal.X3;
    // Negated so a NaN normal also counts as no crossing; a normal nearly perpendicular to the
    // beam has no intersection.
    if (!(normalTimesSign > 1e-12)) { return false; }

    // The point on the beam axis lying in the area's plane, from the plane equation n·p =
    // n·origin.
    var onBeam = new Vec3(0, 0, sign * Vec3.Dot(origin.Position, origin.Normal) / normalTimesSign);
    var relative = onBeam - origin.Position;
    var u = Vec3.Dot(relative, origin.Axis1);
    var v = Vec3.Dot(relative, origin.Axis2);
    return u >= 0 && u <= frame.Extent1Mm && v >= 0 && v <= frame.Extent2Mm;
  }

  private static void AddIfInside(double fixedValue, double free, double freeExtent, Span<double> u, Span<double> v, ref int count, bool alongIsV)
  {
    // Negated so a NaN crossing from a degenerate division is discarded.
    if (!(free >= 0 && free <= freeExtent)) { return; }

    u[count] = alongIsV ? fixedValue : free;
    v[count] = alongIsV ? free : fixedValue;
    count++;
  }
}
