using Pelrenia.Math.Matrix;
using Pelrenia.Objects.Atoms;
using Pelrenia.Results;

namespace Pelrenia.Math;

/// <summary>
/// One site of a bond search: its label and atom type, its element, every position it takes in the cell
/// (fractional coordinates) and whether it carries a label of its own.
/// </summary>
public sealed record BondSite(string Label, string Type, short AtomicNumber, double[][] Positions, bool Labeled);

/// <summary>
/// Which pairs of atom types may form a bond, in the terms of the bond valence model: a bond joins a cation
/// and an anion, so two ions that carry a charge of the same sign (Na+ and Ca2+, O2- and Cl-) are no bond.
/// Types written without a charge bond with any type.
/// </summary>
public sealed class BondValenceTable
{
    private static readonly BondValenceTable user = new();

    /// <summary>The table the user's bond searches read.</summary>
    public static BondValenceTable ForUser() => user;

    internal bool CanBond(string first, string second)
    {
        int a = Charge(first), b = Charge(second);
        return a == 0 || b == 0 || a != b;
    }

    // The sign of the charge written at the end of a type ("Fe3+" +1, "O2-" -1, "Si" 0).
    private static int Charge(string type)
    {
        string t = (type ?? string.Empty).Trim();
        return t.EndsWith('+') ? 1 : t.EndsWith('-') ? -1 : 0;
    }
}

/// <summary>
/// Bond distances and angles between sites: a neighbour is bonded to a centre when their distance is within
/// a factor times the sum of their covalent radii.
/// </summary>
public static class BondGeometryMethods
{
    /// <summary>
    /// Refills <paramref name="distances"/> and <paramref name="angles"/> with the bonds around the first position
    /// of every site and the angles between the bonds of each centre. Site indices are indices into <paramref name="sites"/>.
    /// </summary>
    public static void Compute(BondValenceTable table, List<BondSite> sites, iMatrix metric,
        List<ResultsBondDistance> distances, List<ResultsBondAngle> angles, double factor)
    {
        distances.Clear();
        angles.Clear();
        for (int i = 0; i < sites.Count; i++)
        {
            if (sites[i].Positions is { Length: > 0 })
                Shell(table, sites, metric, i, 0, distances, angles, factor);
        }
    }

    /// <summary>
    /// Refills <paramref name="distances"/> and <paramref name="angles"/> with the bonds around one position
    /// of the site <paramref name="center"/>.
    /// </summary>
    public static void CoordinationShell(BondValenceTable table, List<BondSite> sites, iMatrix metric, int center, int position,
        List<ResultsBondDistance> distances, List<ResultsBondAngle> angles, double factor)
    {
        distances.Clear();
        angles.Clear();
        if ((uint)center < (uint)sites.Count && (uint)position < (uint)sites[center].Positions.Length)
            Shell(table, sites, metric, center, position, distances, angles, factor);
    }

    private static void Shell(BondValenceTable table, List<BondSite> sites, iMatrix metric, int center, int position,
        List<ResultsBondDistance> distances, List<ResultsBondAngle> angles, double factor)
    {
        double[,] g = new double[3, 3];
        for (int r = 0; r < 3; r++)
            for (int c = 0; c < 3; c++)
                g[r, c] = metric[r, c];
        double[] reciprocal = ReciprocalLengths(g);
        BondSite central = sites[center];
        double[] origin = central.Positions[position];
        double centralRadius = AtomicWeight.GetCovalentRadius(central.AtomicNumber);
        var shell = new List<(ResultsBondDistance Bond, double[] Vector)>();

        for (int j = 0; j < sites.Count; j++)
        {
            BondSite neighbor = sites[j];
            double reach = factor * (centralRadius + AtomicWeight.GetCovalentRadius(neighbor.AtomicNumber));
            if (!(reach > 0) || !table.CanBond(central.Type, neighbor.Type))
                continue;
            for (int p = 0; p < neighbor.Positions.Length; p++)
            {
                double[] delta = [neighbor.Positions[p][0] - origin[0], neighbor.Positions[p][1] - origin[1], neighbor.Positions[p][2] - origin[2]];
                // Every cell whose copy of the position may lie within reach, axis by axis.
                int[] low = new int[3], high = new int[3];
                for (int k = 0; k < 3; k++)
                {
                    double extent = reach * reciprocal[k];
                    low[k] = (int)System.Math.Ceiling(-delta[k] - extent);
                    high[k] = (int)System.Math.Floor(-delta[k] + extent);
                }
                for (int ta = low[0]; ta <= high[0]; ta++)
                    for (int tb = low[1]; tb <= high[1]; tb++)
                        for (int tc = low[2]; tc <= high[2]; tc++)
                        {
                            double[] v = [delta[0] + ta, delta[1] + tb, delta[2] + tc];
                            double d = System.Math.Sqrt(Dot(g, v, v));
                            // The centre itself is no neighbour.
                            if (d < 1e-4 || d > reach)
                                continue;
                            shell.Add((new ResultsBondDistance
                            {
                                CentralLabel = central.Label, CentralType = central.Type, CentralSiteIndex = center, CentralUnlabeled = !central.Labeled,
                                NeighborLabel = neighbor.Label, NeighborType = neighbor.Type, NeighborSiteIndex = j, NeighborPositionIndex = p,
                                NeighborUnlabeled = !neighbor.Labeled, LatticeShift = [ta, tb, tc], Distance = d,
                            }, v));
                        }
            }
        }

        shell.Sort((x, y) => x.Bond.Distance.CompareTo(y.Bond.Distance));
        distances.AddRange(shell.Select(s => s.Bond));
        for (int m = 0; m < shell.Count; m++)
            for (int n = m + 1; n < shell.Count; n++)
            {
                ResultsBondDistance first = shell[m].Bond, second = shell[n].Bond;
                double cos = Dot(g, shell[m].Vector, shell[n].Vector) / (first.Distance * second.Distance);
                angles.Add(new ResultsBondAngle
                {
                    CentralLabel = central.Label, CentralSiteIndex = center, CentralUnlabeled = !central.Labeled,
                    Neighbor1Label = first.NeighborLabel, Neighbor1SiteIndex = first.NeighborSiteIndex, Neighbor1PositionIndex = first.NeighborPositionIndex,
                    Neighbor1Shift = first.LatticeShift, Neighbor1Unlabeled = first.NeighborUnlabeled,
                    Neighbor2Label = second.NeighborLabel, Neighbor2SiteIndex = second.NeighborSiteIndex, Neighbor2PositionIndex = second.NeighborPositionIndex,
                    Neighbor2Shift = second.LatticeShift, Neighbor2Unlabeled = second.NeighborUnlabeled,
                    Angle = System.Math.Acos(System.Math.Clamp(cos, -1, 1)) * 180 / System.Math.PI,
                });
            }
    }

    private static double Dot(double[,] g, double[] u, double[] v)
    {
        double s = 0;
        for (int r = 0; r < 3; r++)
            for (int c = 0; c < 3; c++)
                s += u[r] * g[r, c] * v[c];
        return s;
    }

    // |a*|, |b*|, |c*|: the square roots of the diagonal of the inverse metric, so that a distance R spans R·|a*| along a.
    private static double[] ReciprocalLengths(double[,] g)
    {
        double det = g[0, 0] * (g[1, 1] * g[2, 2] - g[1, 2] * g[2, 1])
                   - g[0, 1] * (g[1, 0] * g[2, 2] - g[1, 2] * g[2, 0])
                   + g[0, 2] * (g[1, 0] * g[2, 1] - g[1, 1] * g[2, 0]);
        return
        [
            System.Math.Sqrt((g[1, 1] * g[2, 2] - g[1, 2] * g[2, 1]) / det),
            System.Math.Sqrt((g[0, 0] * g[2, 2] - g[0, 2] * g[2, 0]) / det),
            System.Math.Sqrt((g[0, 0] * g[1, 1] - g[0, 1] * g[1, 0]) / det),
        ];
    }
}
