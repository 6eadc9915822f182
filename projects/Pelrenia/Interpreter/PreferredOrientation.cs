using Pelrenia.Math;
using Pelrenia.Results.Microstructure;

namespace Pelrenia.Interpreter;

/// <summary>
/// The preferred-orientation factor of a reflection, for a flat sample whose normal bisects the beams:
/// <c>MarchDollase [u v w] r [f]</c>, f·⟨(r² cos²α + sin²α / r)^-3/2⟩ + 1 - f averaged over the equivalent reflections,
/// α the angle of the scattering vector to the direction [u v w]; <c>POSphericalHarmonic c1 ... cn</c>,
/// 1 + Σ c_j K_j(h), K_j the even real spherical harmonics (order 2, 4, ...) averaged over the Laue group, taken
/// order by order, so n is a whole number of orders.
/// </summary>
internal static class PreferredOrientation
{
    public const int MaxOrder = 12;

    /// <summary>The factor of the reflection h k l of a phase (1 without a preferred orientation).</summary>
    public static double Factor(PhaseModel phase, CellModel cell, int h, int k, int l)
    {
        if (phase.MarchDollase is null && phase.Harmonics is null) return 1;
        double[] lattice = cell.GetLattice();
        double[,] m = MicrostructureCrystalFrame.CartesianBasis(lattice, cell.Lattice.ToString());
        double[,] b = Transpose(RigidBodyMath.Inverse(m));
        double factor = 1;
        if (phase.MarchDollase is { } md)
        {
            double r = md.Tau.GetValue(), f = md.Fraction.GetValue();
            double[] axis = RigidBodyMath.Mul(m, md.Axis);
            double axisLength = Length(axis), sum = 0;
            var orbit = Orbit(cell, h, k, l);
            foreach (var (a, c, e) in orbit)
            {
                double cos = (a * md.Axis[0] + c * md.Axis[1] + e * md.Axis[2]) / (Length(RigidBodyMath.Mul(b, [a, c, e])) * axisLength);
                sum += System.Math.Pow(r * r * cos * cos + (1 - cos * cos) / r, -1.5);
            }
            factor *= f * sum / orbit.Count + 1 - f;
        }
        if (phase.Harmonics is { } terms)
        {
            if (!phase.HarmonicLattice.SequenceEqual(lattice)) (phase.HarmonicValues, phase.HarmonicLattice) = ([], lattice);
            if (!phase.HarmonicValues.TryGetValue((h, k, l), out double[]? values))
                phase.HarmonicValues[(h, k, l)] = values = Averaged(Rotations(cell, m), RigidBodyMath.Mul(b, [h, k, l]));
            double p = 1;
            for (int j = 0; j < terms.Length; j++) p += terms[j].GetValue() * values[phase.HarmonicIndices[j]];
            factor *= System.Math.Max(p, 0);
        }
        return factor;
    }

    /// <summary>
    /// The indices (l² + l + m) of the harmonics a Laue group keeps, order by order, and the counts a POSphericalHarmonic
    /// may take (the number kept up to each order).
    /// </summary>
    public static (List<int> Indices, List<int> Counts) Terms(CellModel cell)
    {
        double[,] m = MicrostructureCrystalFrame.CartesianBasis(cell.GetLattice(), cell.Lattice.ToString());
        var rotations = Rotations(cell, m);
        // Directions spread over the sphere (a Fibonacci lattice): the averaged harmonics are told apart on them.
        const int n = 240;
        var samples = Enumerable.Range(0, n).Select(i =>
        {
            double z = 1 - (2 * i + 1.0) / n, rho = System.Math.Sqrt(1 - z * z), phi = i * System.Math.PI * (3 - System.Math.Sqrt(5));
            return Averaged(rotations, [rho * System.Math.Cos(phi), rho * System.Math.Sin(phi), z]);
        }).ToArray();
        var indices = new List<int>();
        var counts = new List<int>();
        for (int l = 2; l <= MaxOrder; l += 2)
        {
            var kept = new List<double[]>();
            for (int mm = -l; mm <= l; mm++)
            {
                int index = l * l + l + mm;
                double[] v = samples.Select(s => s[index]).ToArray();
                foreach (double[] u in kept)
                {
                    double dot = v.Zip(u).Sum(p => p.First * p.Second);
                    for (int i = 0; i < n; i++) v[i] -= dot * u[i];
                }
                double norm = System.Math.Sqrt(v.Sum(x => x * x));
                if (norm / System.Math.Sqrt(n) < 1e-6) continue;
                kept.Add([.. v.Select(x => x / norm)]);
                indices.Add(index);
            }
            if (kept.Count > 0) counts.Add(indices.Count);
        }
        return (indices, counts);
    }

    /// <summary>The real harmonics up to <see cref="MaxOrder"/> at q averaged over the rotations.</summary>
    private static double[] Averaged(List<double[,]> rotations, double[] q)
    {
        var sum = new double[(MaxOrder + 1) * (MaxOrder + 1)];
        foreach (double[,] w in rotations)
        {
            double[] values = Harmonics(RigidBodyMath.Mul(w, q));
            for (int i = 0; i < sum.Length; i++) sum[i] += values[i] / rotations.Count;
        }
        return sum;
    }

    /// <summary>The rotations of the space group in Cartesian axes, M·R·M⁻¹.</summary>
    private static List<double[,]> Rotations(CellModel cell, double[,] m)
    {
        double[,] inverse = RigidBodyMath.Inverse(m);
        return [.. cell.Operations.Operations.Select(op =>
        {
            var r = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++) r[i, j] = op.R(i, j);
            return RigidBodyMath.Mul(RigidBodyMath.Mul(m, r), inverse);
        })];
    }

    /// <summary>The real spherical harmonics of the direction of v, of mean square 1 over the sphere, at l² + l + m.</summary>
    private static double[] Harmonics(double[] v)
    {
        double length = Length(v);
        double z = System.Math.Clamp(v[2] / length, -1, 1), phi = System.Math.Atan2(v[1], v[0]), s = System.Math.Sqrt(1 - z * z);
        var y = new double[(MaxOrder + 1) * (MaxOrder + 1)];
        // Associated Legendre functions P_l^m by the recurrences in l, from P_m^m.
        var p = new double[MaxOrder + 1, MaxOrder + 1];
        p[0, 0] = 1;
        for (int m = 1; m <= MaxOrder; m++) p[m, m] = (2 * m - 1) * s * p[m - 1, m - 1];
        for (int m = 0; m < MaxOrder; m++) p[m + 1, m] = (2 * m + 1) * z * p[m, m];
        for (int m = 0; m <= MaxOrder; m++)
            for (int l = m + 2; l <= MaxOrder; l++) p[l, m] = ((2 * l - 1) * z * p[l - 1, m] - (l + m - 1) * p[l - 2, m]) / (l - m);
        for (int l = 0; l <= MaxOrder; l++)
            for (int m = 0; m <= l; m++)
            {
                double ratio = 1;
                for (int i = l - m + 1; i <= l + m; i++) ratio /= i;
                double norm = System.Math.Sqrt((2 * l + 1) * ratio) * (m == 0 ? 1 : System.Math.Sqrt(2));
                y[l * l + l + m] = norm * p[l, m] * System.Math.Cos(m * phi);
                if (m > 0) y[l * l + l - m] = norm * p[l, m] * System.Math.Sin(m * phi);
            }
        return y;
    }

    /// <summary>The distinct reflections equivalent to h k l, h·R over the operations.</summary>
    internal static HashSet<(int, int, int)> Orbit(CellModel cell, int h, int k, int l) =>
        [.. cell.Operations.Operations.Select(op => (h * op.R(0, 0) + k * op.R(1, 0) + l * op.R(2, 0),
            h * op.R(0, 1) + k * op.R(1, 1) + l * op.R(2, 1), h * op.R(0, 2) + k * op.R(1, 2) + l * op.R(2, 2)))];

    private static double Length(double[] v) => System.Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);

    private static double[,] Transpose(double[,] a) => new double[,] { { a[0, 0], a[1, 0], a[2, 0] }, { a[0, 1], a[1, 1], a[2, 1] }, { a[0, 2], a[1, 2], a[2, 2] } };
}
