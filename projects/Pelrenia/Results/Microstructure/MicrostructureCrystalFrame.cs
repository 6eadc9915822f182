using Pelrenia.Math;
using Pelrenia.Math.Matrix;

namespace Pelrenia.Results.Microstructure;

/// <summary>
/// The frame a crystal is drawn and measured in: the metric G of its lattice and the setting code (Jarvinen code)
/// of <see cref="CrystallographyMethods.CartesianBasis"/> its lattice system takes.
/// </summary>
public sealed record MicrostructureCrystalFrame(iMatrix G, byte Lattice, bool HasCell)
{
    /// <summary>The frame of a results cell; without a cell of positive, finite lengths it has no cell and code 0.</summary>
    public static MicrostructureCrystalFrame Resolve(ResultsCell cell)
    {
        double[] lattice6 = cell is null ? [0, 0, 0, 90, 90, 90] : [cell.A.Value, cell.B.Value, cell.C.Value, cell.Alpha.Value, cell.Beta.Value, cell.Gamma.Value];
        bool hasCell = lattice6[0] > 0 && lattice6[1] > 0 && lattice6[2] > 0 && Array.TrueForAll(lattice6, double.IsFinite);
        return new MicrostructureCrystalFrame(CrystallographyMethods.BuildMetric(lattice6), hasCell ? JarvinenCode(lattice6, cell.Lattice) : (byte)0, hasCell);
    }

    /// <summary>
    /// The setting code of a lattice system: c along z (2) for the systems with a unique or equal c axis, b along y (3)
    /// for a monoclinic cell with beta oblique, a along x (1) for triclinic and rhombohedral cells and a monoclinic one
    /// with alpha oblique; 0 for an unknown name.
    /// </summary>
    public static byte JarvinenCode(double[] lattice6, string latticeName) => latticeName?.ToLowerInvariant() switch
    {
        "cubic" or "tetragonal" or "orthorhombic" or "hexagonal" or "trigonal" => 2,
        "monoclinic" => System.Math.Abs(lattice6[3] - 90) > 1e-6 ? (byte)1 : System.Math.Abs(lattice6[5] - 90) > 1e-6 ? (byte)2 : (byte)3,
        "triclinic" or "rhombohedral" => 1,
        _ => 0
    };

    /// <summary>The Cartesian basis (columns a, b, c in Å) of a lattice a, b, c, alpha, beta, gamma in the setting of its system.</summary>
    public static double[,] CartesianBasis(double[] lattice6, string latticeName) =>
        CrystallographyMethods.CartesianBasis(CrystallographyMethods.BuildMetric(lattice6), JarvinenCode(lattice6, latticeName));
}
