using Pelrenia.Analysis;
using Pelrenia.Math;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// One neighbour of a coordination centre as a list row.
/// </summary>
/// <param name="Index">The 1-based number of the neighbour in the scan.</param>
/// <param name="Label">The atom of the neighbour, e.g. 'O1'.</param>
/// <param name="DistanceText">The distance to the centre, in A, as the list shows it.</param>
public sealed record CoordinationBondRow(int Index, string Label, string DistanceText)
{
    /// <summary>The 1-based number of the neighbour in the scan.</summary>
    public int Index { get; } = Index;
}

/// <summary>
/// One bond angle of a coordination centre — the angle between two of
/// its bonds at the centre — as a list row.
/// </summary>
/// <param name="Index">The 1-based scan position of the first bond of the pair.</param>
/// <param name="Label">The two atoms of the pair and the bond angle.</param>
/// <param name="AngleText">The bond angle in degrees, as the list shows it.</param>
public sealed record CoordinationAngleRow(int Index, string Label, string AngleText)
{
    /// <summary>The 1-based scan position of the first bond of the pair.</summary>
    public int Index { get; } = Index;
}

/// <summary>
/// One 3D measurement atom as a list row: its label and its translation.
/// </summary>
/// <param name="Label">The atom.</param>
/// <param name="Translation">The translation in cell units, e.g. '(0.5, 0.5, 0.5)'.</param>
public sealed record MeasurementAtomRow(string Label, string Translation);

/// <summary>
/// Measurement geometry through the cell's metric tensor: the distance of
/// two points and the bond angle at a vertex.
/// </summary>
internal static class MeasureMath
{
    /// <summary>The distance of two points, in A.</summary>
    public static double Distance(
        CrystalCell cell,
        (double X, double Y, double Z) p,
        (double X, double Y, double Z) q)
    {
        // The metric tensor turns fractional differences into lengths in A, so oblique cells give
        // true distances without converting to Cartesian first.
        double[,] G = TensorOf(cell);
        var d = Minus(q, p);
        // The metric dot of d with itself is the squared length; for a cubic cell with a = 10 and
        // d = (0.1, 0, 0) it gives 1, so the distance is 1 A.
        return System.Math.Sqrt(CrystallographyMethods.MetricDot(G, d.X, d.Y, d.Z, d.X, d.Y, d.Z));
    }

    /// <summary>The bond angle at a vertex of two points, in degrees.</summary>
    public static double Angle(
        CrystalCell cell,
        (double X, double Y, double Z) p,
        (double X, double Y, double Z) vertex,
        (double X, double Y, double Z) q)
    {
        double[,] G = TensorOf(cell);
        var a = Minus(p, vertex);
        var b = Minus(q, vertex);
        // The cosine is the metric dot of the two bond vectors over the product of their lengths;
        // a point equal to the vertex makes a length zero and the quotient undefined.
        return CrystallographyMethods.AngleFromCosineDegrees(
            CrystallographyMethods.MetricDot(G, a.X, a.Y, a.Z, b.X, b.Y, b.Z)
            / System.Math.Sqrt(
                CrystallographyMethods.MetricDot(G, a.X, a.Y, a.Z, a.X, a.Y, a.Z)
                * CrystallographyMethods.MetricDot(G, b.X, b.Y, b.Z, b.X, b.Y, b.Z)));
    }

    /// <summary>
    /// Returns a minus b, so Minus(q, p) points from p to q.
    /// </summary>
    private static (double X, double Y, double Z) Minus(
        (double X, double Y, double Z) a,
        (double X, double Y, double Z) b) => (a.X - b.X, a.Y - b.Y, a.Z - b.Z);

    /// <summary>
    /// The cell parameters go in the order a, b, c, alpha, beta, gamma; the tensor is rebuilt on
    /// every call.
    /// </summary>
    private static double[,] TensorOf(CrystalCell cell)
        => CrystallographyMethods.MetricArray(new[]
        {
            cell.A, cell.B, cell.C, cell.Alpha, cell.Beta, cell.Gamma
        });
}
