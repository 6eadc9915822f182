using BaseLibrary.Math;
using M = System.Math;

namespace Pelrenia.Diffractometer;

internal static class PolarizationMath
{
    /// <summary>
    /// Each monochromator adds a cos²2θ_m factor. Without any crystals this reduces to
    /// (1+cos²2θ)/2.
    /// </summary>
    public static double WithMonochromators(double twoThetaDeg, params ReadOnlySpan<double> monochromatorTwoThetaDeg)
    {
        double fromMonochromators = 1;
        foreach (double crystal in monochromatorTwoThetaDeg)
        {
            double c = M.Cos(MathMethods.Radians(crystal));
            fromMonochromators *= c * c;
        }

        double cosSampleness = M.Cos(MathMethods.Radians(twoThetaDeg));
        return (1 + fromMonochromators * cosSampleness * cosSampleness) / (1 + fromMonochromators);
    }

    public static double Synchrotron(double twoThetaDeg, double linearPolarizationFraction, DiffractionPlane plane)
    {
        double c = M.Cos(MathMethods.Radians(twoThetaDeg));
        double cosSampleness = c * c;
        double p = linearPolarizationFraction;
        // A horizontally polarised share p is damped by cos²2θ in a horizontal diffraction plane,
        // and the rest, polarised across it, is not. In a vertical plane the roles swap.
        return plane == DiffractionPlane.Horizontal
            ? p * cosSampleness + (1 - p)
            : p + (1 - p) * cosSampleness;
    }
}
