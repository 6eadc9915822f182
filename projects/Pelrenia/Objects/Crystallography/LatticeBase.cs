using Pelrenia.Crystallography;
using Pelrenia.Math;
using Pelrenia.Math.Matrix;
using static Pelrenia.Crystallography.Symbols;

namespace Pelrenia.Objects.Crystallography;

/// <summary>
/// The lattice of a cell: its system and setting, and, when the cell parameters are known, its
/// direct and reciprocal metrics.
/// </summary>
public sealed class LatticeBase
{
    private LatticeBase(Lattice lattice, byte axisChoice, double[] parameters)
    {
        System = lattice;
        AxisChoice = axisChoice;
        if (parameters is not { Length: >= 6 }) return;

        iMatrix g = CrystallographyMethods.BuildMetric(parameters);
        G = g;
        Volume = CrystallographyMethods.CalculeVolumeCell(parameters[0], parameters[1], parameters[2], parameters[3], parameters[4], parameters[5]);
        if (MatrixMethods.TryInverseLU(g, out iMatrix gs))
        {
            GS = gs;
            AS = global::System.Math.Sqrt(gs[0, 0]);
            BS = global::System.Math.Sqrt(gs[1, 1]);
            CS = global::System.Math.Sqrt(gs[2, 2]);
            CosAlphaS = gs[1, 2] / (BS * CS);
            CosBetaS = gs[0, 2] / (AS * CS);
            CosGammaS = gs[0, 1] / (AS * BS);
            VolumeS = 1 / Volume;
        }
    }

    /// <summary>
    /// The lattice of a system and setting (the monoclinic unique axis code of
    /// <see cref="SGMethods.AxisChoice"/>), with its metrics when the six cell parameters
    /// a, b, c, alpha, beta, gamma are given.
    /// </summary>
    public static LatticeBase LatticeConstruct(Lattice lattice, double[] parameters, int index, byte axisChoice) =>
        new(lattice, axisChoice, parameters);

    public Lattice System { get; }

    public byte AxisChoice { get; }

    /// <summary>The direct metric tensor; null without cell parameters.</summary>
    public iMatrix G { get; }

    /// <summary>The reciprocal metric tensor; null without cell parameters.</summary>
    public iMatrix GS { get; }

    public double AS { get; } = double.NaN;
    public double BS { get; } = double.NaN;
    public double CS { get; } = double.NaN;
    public double CosAlphaS { get; } = double.NaN;
    public double CosBetaS { get; } = double.NaN;
    public double CosGammaS { get; } = double.NaN;
    public double Volume { get; } = double.NaN;
    public double VolumeS { get; } = double.NaN;

    /// <summary>
    /// The reflections equivalent to (h k l) under the Laue class, one of each Friedel pair (h k l
    /// and -h -k -l count once), with the multiplicity that counts both.
    /// </summary>
    public (int[][] Reflections, int Multiplicity) GetListHKL(int[] hkl, Laue laue)
    {
        IReadOnlyList<SymmetryOperation> operations = LaueOperations(laue);
        var found = new List<int[]>();
        var keys = new HashSet<(int, int, int)>();
        foreach (SymmetryOperation op in operations)
        {
            // A reflection transforms with the transpose of the rotation: h' = h W.
            int h = hkl[0] * op.R(0, 0) + hkl[1] * op.R(1, 0) + hkl[2] * op.R(2, 0);
            int k = hkl[0] * op.R(0, 1) + hkl[1] * op.R(1, 1) + hkl[2] * op.R(2, 1);
            int l = hkl[0] * op.R(0, 2) + hkl[1] * op.R(1, 2) + hkl[2] * op.R(2, 2);
            if (keys.Contains((-h, -k, -l)) || !keys.Add((h, k, l))) continue;
            found.Add([h, k, l]);
        }
        return ([.. found], 2 * found.Count);
    }

    /// <summary>The rotations of the Laue group in this lattice's axes, from the Hall symbol of the centrosymmetric group.</summary>
    private IReadOnlyList<SymmetryOperation> LaueOperations(Laue laue)
    {
        bool rhombohedral = System == Lattice.Rhombohedral;
        string hall = laue switch
        {
            Laue.L_1 => "-P 1",
            Laue.L2m => AxisChoice switch { 1 => "-P 2", 2 => "-P 2x", _ => "-P 2y" },
            Laue.Lmmm => "-P 2 2",
            Laue.L4m => "-P 4",
            Laue.L4mmm => "-P 4 2",
            Laue.L_3 => rhombohedral ? "-P 3*" : "-P 3",
            Laue.L_3m1 => rhombohedral ? "-P 3* 2" : "-P 3 2\"",
            Laue.L_31m => "-P 3 2",
            Laue.L6m => "-P 6",
            Laue.L6mmm => "-P 6 2",
            Laue.Lm_3 => "-P 2 2 3",
            _ => "-P 4 2 3"
        };
        return SpaceGroupOperations.FromSymbol(hall)!.Operations;
    }
}
