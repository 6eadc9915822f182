namespace BaseLibrary.Math;

public static class MathMethods
{
    public static double Radians(double degrees) => degrees * System.Math.PI / 180.0;

    public static double Degrees(double radians) => radians * 180.0 / System.Math.PI;

    /// <summary>x to a whole power by repeated squaring; a negative power gives 1 / x^-n.</summary>
    public static double IntPow(double x, int n)
    {
        double result = 1, factor = x;
        for (long e = System.Math.Abs((long)n); e > 0; e >>= 1, factor *= factor)
            if ((e & 1) == 1)
                result *= factor;
        return n < 0 ? 1 / result : result;
    }

    /// <summary>Euclidean distance between the plane points (x1, y1) and (x2, y2).</summary>
    public static double DistancePoints(double x1, double y1, double x2, double y2)
    {
        double dx = x2 - x1, dy = y2 - y1;
        return System.Math.Sqrt(dx * dx + dy * dy);
    }
}
