namespace Pelrenia.Crystallography;

/// <summary>
/// The site symmetry of a position: the operations of the group that leave it in place, the
/// coordinates and displacement components they leave free, and the point-group symbol.
/// </summary>
public sealed class SiteSymmetry
{
    internal SiteSymmetry(IReadOnlyList<SymmetryOperation> stabilizer, int groupOrder)
    {
        Operations = stabilizer;
        Multiplicity = groupOrder / System.Math.Max(1, stabilizer.Count);

        // The mean of the rotations is the projector onto the displacements the site keeps.
        var p = new double[3, 3];
        foreach (SymmetryOperation op in stabilizer)
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    p[i, j] += (double)op.R(i, j) / stabilizer.Count;
        DisplacementProjector = p;
        FreeCoordinates = IndependentColumns(p, 3);
        AdpConstraints = new AdpConstraints(stabilizer);
        PointGroupSymbol = PointGroupName(stabilizer);
    }

    public IReadOnlyList<SymmetryOperation> Operations { get; }

    /// <summary>Number of equivalent positions of the site in the cell.</summary>
    public int Multiplicity { get; }

    /// <summary>The projector that maps a displacement onto the part the site symmetry allows.</summary>
    public double[,] DisplacementProjector { get; }

    /// <summary>The coordinates (0 = x, 1 = y, 2 = z) that stay free; the others follow from them.</summary>
    public IReadOnlyList<int> FreeCoordinates { get; }

    public int FreeCoordinateCount => FreeCoordinates.Count;

    /// <summary>The free components of the anisotropic displacement tensor at the site.</summary>
    public AdpConstraints AdpConstraints { get; }

    /// <summary>Hermann-Mauguin symbol of the site's point group, for example <c>m-3m</c> or <c>2/m</c>.</summary>
    public string PointGroupSymbol { get; }

    /// <summary>The columns of a projector that add to the rank of those before them.</summary>
    internal static IReadOnlyList<int> IndependentColumns(double[,] p, int n)
    {
        var free = new List<int>();
        var basis = new List<double[]>();
        for (int column = 0; column < n; column++)
        {
            double[] v = new double[n];
            for (int i = 0; i < n; i++) v[i] = p[i, column];
            foreach (double[] b in basis)
            {
                double dot = 0;
                for (int i = 0; i < n; i++) dot += v[i] * b[i];
                for (int i = 0; i < n; i++) v[i] -= dot * b[i];
            }
            double norm = System.Math.Sqrt(v.Sum(x => x * x));
            if (norm < 1e-8) continue;
            basis.Add(v.Select(x => x / norm).ToArray());
            free.Add(column);
        }
        return free;
    }

    /// <summary>
    /// The point group named from the kinds of its rotations: the order together with the numbers
    /// of two-fold rotations, mirrors, three-fold, four-fold and six-fold elements tell the 32 groups apart.
    /// </summary>
    internal static string PointGroupName(IEnumerable<SymmetryOperation> operations)
    {
        var kinds = new HashSet<string>();
        int order = 0, twofold = 0, mirrors = 0, threefold = 0, fourfold = 0, bar4 = 0, sixfold = 0, bar6 = 0, bar3 = 0;
        bool inversion = false;
        foreach (SymmetryOperation op in operations)
        {
            // Each rotation counts once, whatever its translation.
            if (!kinds.Add(string.Join(",", op.GetRotation().Cast<int>()))) continue;
            order++;
            int d = op.Determinant, tr = op.Trace;
            switch (d * 10 + tr)
            {
                case 10 + -1: twofold++; break;
                case 10 + 0: threefold++; break;
                case 10 + 1: fourfold++; break;
                case 10 + 2: sixfold++; break;
                case -10 + 1: mirrors++; break;
                case -10 + -3: inversion = true; break;
                case -10 + 0: bar3++; break;
                case -10 + -1: bar4++; break;
                case -10 + -2: bar6++; break;
            }
        }
        return (order, inversion) switch
        {
            (1, _) => "1",
            (2, true) => "-1",
            (2, _) => twofold == 1 ? "2" : "m",
            (3, _) => "3",
            (4, true) => "2/m",
            (4, _) => fourfold > 0 ? "4" : bar4 > 0 ? "-4" : twofold == 3 ? "222" : "mm2",
            (6, true) => "-3",
            (6, _) => sixfold > 0 ? "6" : bar6 > 0 ? "-6" : twofold == 3 ? "32" : "3m",
            (8, true) => fourfold > 0 ? "4/m" : "mmm",
            (8, _) => fourfold > 0 ? (twofold == 5 ? "422" : "4mm") : "-42m",
            (12, true) => sixfold > 0 ? "6/m" : "-3m",
            (12, _) => sixfold > 0 ? (twofold == 7 ? "622" : "6mm") : threefold == 8 ? "23" : "-6m2",
            (16, _) => "4/mmm",
            (24, true) => sixfold > 0 ? "6/mmm" : "m-3",
            (24, _) => fourfold > 0 ? "432" : "-43m",
            (48, _) => "m-3m",
            _ => "?"
        };
    }
}

/// <summary>The components U11, U22, U33, U12, U13, U23 of the displacement tensor that a site leaves free.</summary>
public sealed class AdpConstraints
{
    private readonly IReadOnlyList<int> free;

    internal AdpConstraints(IReadOnlyList<SymmetryOperation> stabilizer)
    {
        // The projector on the six components is the mean of U -> R U R^T over the site symmetry.
        int[][] pairs = [[0, 0], [1, 1], [2, 2], [0, 1], [0, 2], [1, 2]];
        var p = new double[6, 6];
        foreach (SymmetryOperation op in stabilizer)
            for (int c = 0; c < 6; c++)
            {
                // The image of the unit tensor of component c.
                var u = new double[3, 3];
                u[pairs[c][0], pairs[c][1]] = 1;
                u[pairs[c][1], pairs[c][0]] = 1;
                for (int k = 0; k < 6; k++)
                {
                    int i = pairs[k][0], j = pairs[k][1];
                    double v = 0;
                    for (int a = 0; a < 3; a++)
                        for (int b = 0; b < 3; b++)
                            v += op.R(i, a) * u[a, b] * op.R(j, b);
                    p[k, c] += v / stabilizer.Count;
                }
            }
        free = SiteSymmetry.IndependentColumns(p, 6);
        Projector = p;
    }

    /// <summary>The projector of the six components onto those the site allows.</summary>
    internal double[,] Projector { get; }

    public bool IsFreeComponent(int component) => free.Contains(component);
}
