using BaseLibrary.Math;

namespace Pelrenia.Results;

/// <summary>The axes of the 3D views of a direction-dependent quantity.</summary>
public static class Results3DScale
{
    public static string AxisTitle(string axis, string unit) => string.IsNullOrWhiteSpace(unit) ? axis : $"{axis} ({unit})";

    /// <summary>Symmetric limits ±max covering an extent, with a 1, 2 or 5 × 10ⁿ step that gives about four ticks each side.</summary>
    public static (double Max, double Step) SymmetricLimits(double extent)
    {
        if (!(extent > 0) || !double.IsFinite(extent)) return (1, 1);
        double raw = extent / 4, power = System.Math.Pow(10, System.Math.Floor(System.Math.Log10(raw))), fraction = raw / power;
        double step = (fraction <= 1 ? 1 : fraction <= 2 ? 2 : fraction <= 5 ? 5 : 10) * power;
        return (System.Math.Ceiling(extent / step - 1e-9) * step, step);
    }

    /// <summary>The largest |x|, |y| or |z| of the surface the quantity draws for an argument.</summary>
    public static double MaxAbsCoordinate(Results3DData results, object argument, bool absolute)
    {
        ArgumentNullException.ThrowIfNull(results);
        double max = 0;
        foreach (PointSpherical[] row in Results3DData.ProcessSphericalFunction(90, results.GetSphericalFunctionWithArgument(), argument, absolute))
            foreach (PointSpherical p in row)
                if (double.IsFinite(p.Radius))
                    max = System.Math.Max(max, System.Math.Max(System.Math.Abs(p.X), System.Math.Max(System.Math.Abs(p.Y), System.Math.Abs(p.Z))));
        return max;
    }
}
