/*
 * Converts detector window lengths into angles seen from the sample, and estimates the parallax of
 * a flat sensor with finite absorption. A curved detector counts arc length over radius. A flat
 * one uses the atan of the half window, doubled. Parallax builds on that: the slant incidence at
 * the window edge sets the sideways offset of the mean absorption point.
 */
using BaseLibrary.Math;
using M = System.Math;

namespace Pelrenia.Diffractometer;

internal static class DetectorGeometry
{
    public static double AngularWidthDeg(double widthMm, double radiusMm)
        => MathMethods.Degrees(widthMm / radiusMm);

    public static double WindowViewAngleFlatDeg(double windowMm, double radiusMm)
        => 2 * MathMethods.Degrees(M.Atan(windowMm / (2 * radiusMm)));

    public static double WindowViewAngleLinearDeg(double windowMm, double radiusMm)
        => MathMethods.Degrees(windowMm / radiusMm);

    public static double CoverageDeg(double lengthMm, double radiusMm, bool isCurved)
        => isCurved
            ? WindowViewAngleLinearDeg(lengthMm, radiusMm)
            : WindowViewAngleFlatDeg(lengthMm, radiusMm);

    public static double ParallaxShiftMm(double incidenceFromNormalDeg, double sensorThicknessMm, double sensorMuPerMm)
    {
        if (sensorMuPerMm <= 0 || sensorThicknessMm <= 0)
            return 0;
        double theta = MathMethods.Radians(incidenceFromNormalDeg);
        // Converts the sensor thickness into decay lengths along the slanted path. The
        // truncated-exponential mean of that, divided by μ and times sin θ, is the sideways
        // offset.
        double muT = sensorMuPerMm / M.Cos(theta) * sensorThicknessMm;
        return M.Sin(theta) / sensorMuPerMm * TruncatedExponential.MeanInDecayLengths(muT);
    }

    public static double ParallaxAtWindowEdgeDeg(double windowMm, double radiusMm, bool isCurved,
                                                 double sensorThicknessMm, double sensorMuPerMm)
    {
        // A curved detector is taken as zero parallax here.
        if (isCurved)
            return 0;
        double distance = radiusMm;
        double halfWindow = windowMm / 2;
        // Incidence on a flat sensor is steepest at the window edge, atan(halfWindow/distance).
        double incidence = MathMethods.Degrees(M.Atan(halfWindow / distance));
        double shift = ParallaxShiftMm(incidence, sensorThicknessMm, sensorMuPerMm);
        return MathMethods.Degrees(shift / distance);
    }
}
