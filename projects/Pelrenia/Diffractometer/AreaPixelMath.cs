using BaseLibrary.Math;

namespace Pelrenia.Diffractometer;
using Math = System.Math;

/// <summary>The small geometric operations both sensors share: turning a 2theta/chi direction into one, the tangent
/// to constant 2theta at it along which the ring's width is felt, and the geometry of a pixel hit from a sample.</summary>
internal static class AreaPixelMath
{
  /// <summary>The azimuth from which a ring's coverage is measured: 90 deg for a vertical diffraction plane and
  /// 0 deg otherwise.</summary>
  public static double ReferenceChiDeg(DiffractionPlane plane)
  {
    return plane == DiffractionPlane.Vertical ? 90 : 0;
  }

  /// <summary>The unit direction a chi/2theta pair points: +z is the beam, +x1 is chi = 90 deg.</summary>
  public static Vec3 Direction(double twoThetaDeg, double chiDeg)
  {
    var (sinTwoTheta, cosTwoTheta) = Math.SinCos(MathMethods.Radians(twoThetaDeg));
    var (sinChi, cosChi) = Math.SinCos(MathMethods.Radians(chiDeg));
    // For example chi = 0 gives a direction in the x2-z plane, and chi = 90 deg one in the x1-z
    // plane.
    return new Vec3(sinTwoTheta * sinChi, sinTwoTheta * cosChi, cosTwoTheta);
  }

  /// <summary>The direction along which the ring is wide at a 2theta/chi point: the derivative of
  /// <see cref="Direction"/> with respect to 2theta, a unit vector.</summary>
  public static Vec3 TwoThetaTangent(double twoThetaDeg, double chiDeg)
  {
    var (sinTwoTheta, cosTwoTheta) = Math.SinCos(MathMethods.Radians(twoThetaDeg));
    var (sinChi, cosChi) = Math.SinCos(MathMethods.Radians(chiDeg));
    return new Vec3(cosTwoTheta * sinChi, cosTwoTheta * cosChi, -sinTwoTheta);
  }

  /// <summary>The 2theta and chi of the direction the point lies along.</summary>
  public static double TwoThetaDeg(Vec3 position)
  {
    return MathMethods.Degrees(Math.Atan2(Math.Sqrt(position.X1 * position.X1 + position.X2 * position.X2), position.X3));
  }

  public static double ChiDeg(Vec3 position)
  {
    return MathMethods.Degrees(Math.Atan2(position.X1, position.X2));
  }

  /// <summary>The cosine of the angle between the ray from the sample to a pixel and the pixel's normal.</summary>
  public static double CosObliquity(in AreaPixel pixel)
  {
    // Dividing by the distance normalizes the position, so this is the cosine only when DistanceMm
    // is the length of Position.
    return Vec3.Dot(pixel.Position, pixel.Normal) / pixel.DistanceMm;
  }

  /// <inheritdoc cref="CosObliquity"/>
  public static double ObliquityDeg(in AreaPixel pixel)
  {
    return MathMethods.Degrees(Math.Acos(Math.Clamp(CosObliquity(in pixel), -1, 1)));
  }

  /// <summary>The solid angle a pixel subtends at the sample: its area times the cosine of the angle it faces the
  /// sample at, over the square of its distance.</summary>
  public static double SolidAngleSr(in AreaPixel pixel)
  {
    return pixel.Size1Mm * pixel.Size2Mm * CosObliquity(in pixel) / Vec3.Dot(pixel.Position, pixel.Position);
  }

  /// <summary>The pixel's solid angle relative to that of a pixel of the same size facing the sample at the
  /// reference distance: the cosine of its obliquity times the square of the reference distance over the square
  /// of its own distance.</summary>
  public static double SolidAngleFactor(in AreaPixel pixel, double referenceDistanceMm)
  {
    return CosObliquity(in pixel) * referenceDistanceMm * referenceDistanceMm / Vec3.Dot(pixel.Position, pixel.Position);
  }

  /// <summary>The angle the pixel covers along the ring's 2theta direction, from the pixel's extent along that
  /// direction projected into its plane.</summary>
  public static double PixelWidthDeg(in AreaPixel pixel, Vec3 twoThetaTangent)
  {
    // The tangent is projected onto the pixel's plane; one nearly along the normal gives no
    // measurable width, so 0 is returned.
    var arc = twoThetaTangent - Vec3.Dot(twoThetaTangent, pixel.Normal) * pixel.Normal;
    var length = arc.Length;
    if (!(length > 1e-12))
    {
      return 0;
    }

    var unit = arc * (1 / length);
    var widthPerMm = pixel.Size1Mm * Vec3.Dot(unit, pixel.Axis1);
    var defocusPerMm = pixel.Size2Mm * Vec3.Dot(unit, pixel.Axis2);

    // The per-axis contributions add in quadrature and are scaled by the projected length over the
    // distance to give an angle.
    return MathMethods.Degrees(Math.Sqrt(widthPerMm * widthPerMm + defocusPerMm * defocusPerMm) * length / pixel.DistanceMm);
  }

  /// <summary>The scattering angle by which the sensor's finite absorption shifts where a ray is detected:
  /// <see cref="DetectorGeometry.ParallaxShiftMm"/> times the pixel's lever per millimetre of shift.
  ///
  /// Zero for a sensor seen head-on.
  /// </summary>
  public static double ParallaxShiftDeg(in AreaPixel pixel, Vec3 twoThetaTangent, double sensorThicknessMm, double sensorMuPerMm)
  {
    return MathMethods.Degrees(
      DetectorGeometry.ParallaxShiftMm(ObliquityDeg(in pixel), sensorThicknessMm, sensorMuPerMm)
      * ParallaxLeverPerMm(in pixel, twoThetaTangent));
  }

  /// <summary>How many degrees (full width at half maximum) the sensor's finite absorption spreads a ring over,
  /// pixel-centred. Zero when the sensor has no attenuation or no thickness.</summary>
  public static double ParallaxWidthDeg(in AreaPixel pixel, Vec3 twoThetaTangent, double sensorThicknessMm, double sensorMuPerMm)
  {
    // Negated comparisons treat a NaN attenuation or thickness as none, returning 0.
    if (!(sensorMuPerMm > 0 && sensorThicknessMm > 0)) { return 0; }

    var cosObliquity = CosObliquity(in pixel);
    var pathSensitivity = Math.Sqrt(Math.Max(0, 1 - cosObliquity * cosObliquity)) / sensorMuPerMm
      * Math.Sqrt(TruncatedExponential.VarianceInDecayLengths(sensorMuPerMm * sensorThicknessMm / cosObliquity));
    // 2 sqrt(2 ln 2), about 2.355, turns the standard deviation into a full width at half maximum.
    return 2 * Math.Sqrt(2 * Math.Log(2))
      * MathMethods.Degrees(pathSensitivity * Math.Abs(ParallaxLeverPerMm(in pixel, twoThetaTangent)));
  }

  /// <summary>The sensor's probability of absorbing a photon entering at the given cosine of its obliquity:
  /// 1 - exp(-μt / cos i). NaN when the sensor has no attenuation or no thickness.</summary>
  public static double SensorEfficiency(double cosObliquity, double sensorThicknessMm, double sensorMuPerMm)
  {
    if (!(sensorMuPerMm > 0 && sensorThicknessMm > 0)) { return double.NaN; }
    // Near grazing the cosine tends to 0, the exponent to minus infinity and the efficiency to 1.
    return 1 - Math.Exp(-sensorMuPerMm * sensorThicknessMm / cosObliquity);
  }

  /// <summary>The sensor's efficiency at the given obliquity relative to its efficiency at normal
  /// incidence.</summary>
  public static double SensorObliquityFactor(double cosObliquity, double sensorThicknessMm, double sensorMuPerMm)
  {
    return SensorEfficiency(cosObliquity, sensorThicknessMm, sensorMuPerMm)
      / SensorEfficiency(1, sensorThicknessMm, sensorMuPerMm);
  }

  /// <summary>The polarization factor at a 2theta/chi point for a beam of the given degree of polarization, with
  /// chi measured from the polarization axis.</summary>
  public static double Polarization(double twoThetaDeg, double chiFromPolarizationAxisDeg, double polarizationDegree)
  {
    var cosTwoTheta = Math.Cos(MathMethods.Radians(twoThetaDeg));
    var cosSquared = cosTwoTheta * cosTwoTheta;
    // chi is measured from the polarization axis; an unpolarized beam with degree 0 gives (1 +
    // cos²2theta) / 2.
    return 0.5 * (1 + cosSquared - polarizationDegree * Math.Cos(MathMethods.Radians(2 * chiFromPolarizationAxisDeg)) * (1 - cosSquared));
  }

  /// <summary>The degree of polarization of a synchrotron beam, 2f - 1 for the fraction f polarized in the orbit
  /// plane.</summary>
  public static double SynchrotronPolarizationDegree(double linearPolarizationFraction)
  {
    return 2 * linearPolarizationFraction - 1;
  }

  /// <summary>The degree of polarization after monochromator crystals at the given 2theta angles.</summary>
  public static double MonochromatorPolarizationDegree(params ReadOnlySpan<double> monochromatorTwoThetaDeg)
  {
    var product = 1d;
    foreach (var twoThetaDeg in monochromatorTwoThetaDeg)
    {
      var cosTwoTheta = Math.Cos(MathMethods.Radians(twoThetaDeg));
      product *= cosTwoTheta * cosTwoTheta;
    }

    // No crystals leaves the product at 1 and the degree at 0; one crystal at 2theta = 90 deg
    // gives a product of 0 and a degree of -1.
    return (product - 1) / (product + 1);
  }

  /// <summary>How far the detection point moves along the ring's 2theta direction, in radians per millimetre of
  /// shift, from the component of the pixel's direction transverse to its own normal.</summary>
  private static double ParallaxLeverPerMm(in AreaPixel pixel, Vec3 twoThetaTangent)
  {
    var distance = pixel.DistanceMm;
    var direction = pixel.Position * (1 / distance);
    var tangential = direction - Vec3.Dot(direction, pixel.Normal) * pixel.Normal;
    var magnitude = tangential.Length;
    if (!(magnitude > 1e-12)) { return 0; }

    return Vec3.Dot(tangential, twoThetaTangent) / (magnitude * distance);
  }
}
