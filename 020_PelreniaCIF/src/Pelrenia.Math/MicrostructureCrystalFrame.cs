namespace Pelrenia.Math;

/// <summary>The Cartesian frame of a crystal's lattice.</summary>
public sealed partial class MicrostructureCrystalFrame
{
    /// <summary>
    /// The Cartesian basis of a lattice (a, b, c, α, β, γ in degrees), columns a, b, c: a along x, b in
    /// the x–y plane, c completing the right-handed set. Every lattice system takes this frame.
    /// </summary>
    public static double[,] CartesianBasis(double[] lattice, string latticeName)
    {
        double a = lattice[0], b = lattice[1], c = lattice[2];
        double ca = System.Math.Cos(lattice[3] * System.Math.PI / 180d);
        double cb = System.Math.Cos(lattice[4] * System.Math.PI / 180d);
        double cg = System.Math.Cos(lattice[5] * System.Math.PI / 180d), sg = System.Math.Sin(lattice[5] * System.Math.PI / 180d);
        double cy = (ca - cb * cg) / sg;
        double cz = System.Math.Sqrt(System.Math.Max(0d, 1d - cb * cb - cy * cy));
        return new double[,]
        {
            { a, b * cg, c * cb },
            { 0d, b * sg, c * cy },
            { 0d, 0d, c * cz },
        };
    }
}
