using BaseLibrary.Math;

namespace Pelrenia.Diffractometer;
using Math = System.Math;

/// <summary>Geometric factors of an asymmetric reflection.</summary>
internal static class AreaReflectionMath
{
  /// <summary>The ratio sin(2theta - omega) / sin(omega) of the exit and entry sines, 1 in symmetric
  /// reflection.</summary>
  public static double DefocusFactor(double twoThetaDeg, double omegaDeg)
  {
    // omega = twoTheta / 2 gives equal sines and a factor of 1; omega = 0 divides by zero.
    return Math.Sin(MathMethods.Radians(twoThetaDeg - omegaDeg)) / Math.Sin(MathMethods.Radians(omegaDeg));
  }

  /// <summary>The angle the illuminated length, projected on the exit direction, subtends at the given
  /// distance.</summary>
  public static double FootprintBroadeningDeg(double illuminatedLengthMm, double twoThetaDeg, double omegaDeg, double distanceMm)
  {
    return 2 * MathMethods.Degrees(Math.Atan(illuminatedLengthMm * Math.Sin(MathMethods.Radians(twoThetaDeg - omegaDeg)) / (2 * distanceMm)));
  }
}
