/*
 * Converts each atom's displacement parameters into Cartesian 3×3 tensors and copies them to every
 * position of the atom's orbit. Compute builds the cell basis and its inverse once and takes the
 * reciprocal lengths from the inverse. For each atom it then turns the overall, total,
 * random-static and correlated-static U into Cartesian form through Cartesian, and rotates each
 * one into every position with Tensor. No state is kept between calls. An unusable cell leaves
 * every atom with HasU false and no positions.
 */
namespace Pelrenia.Results;

/// <summary>Turns the U of the atoms of a cell into Cartesian tensors at every position of their orbits.</summary>
public interface IDisplacementTensorService
{
    DisplacementTensors Compute(ResultsCell cell);
}

/// <summary>
/// U_cif (U11 U22 U33 U12 U13 U23 on the reciprocal axes) goes to Cartesian axes as
/// U_c = A N U N Aᵀ, where A has a, b, c as columns (a along x, b in the xy plane) and N is
/// diag(a*, b*, c*); at another position of the orbit the fractional rotation R of that position
/// gives A R A⁻¹ U_c (A R A⁻¹)ᵀ. An isotropic U is U times the unit tensor.
/// </summary>
public sealed class DisplacementTensorService : IDisplacementTensorService
{
    public DisplacementTensors Compute(ResultsCell cell)
    {
        ArgumentNullException.ThrowIfNull(cell);
        DisplacementTensors result = new();
        double[,] basis = Basis(cell);
        double[,] inverse = basis is null ? null : Inverse(basis);
        // Rows of A⁻¹ are the reciprocal vectors, so their lengths are a*, b*, c*; for a cubic 10
        // Å cell each is 0.1.
        double[] starLengths = basis is null ? null : [Norm(Row(inverse, 0)), Norm(Row(inverse, 1)), Norm(Row(inverse, 2))];
        foreach (ResultsAtom atom in cell.Atoms ?? [])
        {
            // NaN stands for a missing Uiso, so an atom with neither six finite Uanis values nor a
            // Uiso gets a null tensor, HasU false and no positions.
            double[,] u = basis is null ? null : Cartesian(atom.Uanis, atom.Uiso.HasValue ? atom.Uiso.Value : double.NaN, basis, starLengths);
            AtomDisplacementResult tensors = new() { HasU = u is not null, DebyeTemperature = atom.DebyeTemperature };
            result.Atoms.Add(tensors);
            if (u is null)
                continue;
            // Without a separate total, the overall U serves as the total.
            double[,] total = Cartesian(atom.UanisTotal, atom.UTotal.HasValue ? atom.UTotal.Value : double.NaN, basis, starLengths) ?? u;
            double[,] random = Cartesian(atom.UanisStatic, atom.UStatic.HasValue ? atom.UStatic.Value : double.NaN, basis, starLengths);
            double[,] correlated = Cartesian(atom.UanisStaticCorrelated, atom.UStaticCorrelated.HasValue ? atom.UStaticCorrelated.Value : double.NaN, basis, starLengths);
            // The static tensor is the sum of the random and correlated parts when both exist,
            // whichever one exists otherwise, and null when neither does.
            double[,] statics = random is null ? correlated : correlated is null ? random : Add(random, correlated, 1);
            // The thermal part is U minus the static part (sign −1 in Add), so it exists only when
            // some static part does.
            double[,] thermal = statics is null ? null : Add(u, statics, -1);

            // An atom without listed positions still gets one entry, for its own position.
            int count = atom.AllPositions is { Length: > 0 } positions ? positions.Length : 1;
            for (int p = 0; p < count; p++)
            {
                // The nine values are the fractional rotation, row by row, and A R A⁻¹ turns it
                // into a Cartesian rotation. A missing or malformed rotation leaves the tensors
                // unrotated and sets OperatorFound false, except at the first position.
                double[,] rotation = atom.PositionRotations is { } rotations && p < rotations.Length && rotations[p] is { Length: 9 } r
                    ? Multiply(Multiply(basis, new[,] { { r[0], r[1], r[2] }, { r[3], r[4], r[5] }, { r[6], r[7], r[8] } }), inverse)
                    : null;
                tensors.Positions.Add(new PositionDisplacement
                {
                    OperatorFound = rotation is not null || p == 0,
                    Total = Tensor(total, rotation),
                    Thermal = Tensor(thermal, rotation),
                    Static = Tensor(statics, rotation),
                    StaticRandom = Tensor(random, rotation),
                    StaticCorrelated = Tensor(correlated, rotation)
                });
            }
        }
        return result;
    }

    private static DisplacementTensor Tensor(double[,] u, double[,] rotation)
    {
        if (u is null) return null;
        // A null rotation returns the tensor as given; otherwise t = R U Rᵀ.
        double[,] t = rotation is null ? u : Multiply(Multiply(rotation, u), Transpose(rotation));
        // The six components go in the order U11 U22 U33 U12 U13 U23, the same order the input
        // Uanis uses.
        return new DisplacementTensor([t[0, 0], t[1, 1], t[2, 2], t[0, 1], t[0, 2], t[1, 2]]);
    }

    private static double[,] Cartesian(double[] uanis, double uiso, double[,] basis, double[] star)
    {
        // Anisotropic values win when all six are finite; otherwise the isotropic value is used,
        // and null comes back when that is not finite either.
        if (uanis is { Length: 6 } && uanis.All(double.IsFinite))
        {
            double[,] n = new double[3, 3];
            double[,] ucif = { { uanis[0], uanis[3], uanis[4] }, { uanis[3], uanis[1], uanis[5] }, { uanis[4], uanis[5], uanis[2] } };
            // Each U_ij is scaled by the reciprocal lengths of its two axes, which is N U N with N
            // diagonal. For a cubic 10 Å cell, 0.1·U·0.1 followed by A = 10·1 on both sides gives
            // back U unchanged.
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    n[i, j] = ucif[i, j] * star[i] * star[j];
            return Multiply(Multiply(basis, n), Transpose(basis));
        }
        return double.IsFinite(uiso) ? new[,] { { uiso, 0, 0 }, { 0, uiso, 0 }, { 0, 0, uiso } } : null;
    }

    /// <summary>a, b, c as columns of a Cartesian basis; null without a usable cell.</summary>
    private static double[,] Basis(ResultsCell cell)
    {
        if (!cell.A.HasValue || !cell.B.HasValue || !cell.C.HasValue || !cell.Alpha.HasValue || !cell.Beta.HasValue || !cell.Gamma.HasValue)
            return null;
        double a = cell.A.Value, b = cell.B.Value, c = cell.C.Value;
        double ca = System.Math.Cos(cell.Alpha.Value * System.Math.PI / 180), cb = System.Math.Cos(cell.Beta.Value * System.Math.PI / 180);
        double cg = System.Math.Cos(cell.Gamma.Value * System.Math.PI / 180), sg = System.Math.Sin(cell.Gamma.Value * System.Math.PI / 180);
        // c is split into its x part along a and its y part in the ab plane, and cz2 is what
        // remains for z. For α = β = γ = 90° both parts are zero and cz = c.
        double cx = c * cb, cy = c * (ca - cb * cg) / sg, cz2 = c * c - cx * cx - cy * cy;
        // The test is negated so that NaN lengths or angles also fail; cz2 ≤ 0 means the three
        // angles cannot close a cell.
        if (!(a > 0 && b > 0 && c > 0 && sg != 0 && cz2 > 0))
            return null;
        return new[,] { { a, b * cg, cx }, { 0, b * sg, cy }, { 0, 0, System.Math.Sqrt(cz2) } };
    }

    private static double[] Row(double[,] m, int i) => [m[i, 0], m[i, 1], m[i, 2]];
    private static double Norm(double[] v) => System.Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);

    private static double[,] Add(double[,] x, double[,] y, double sign)
    {
        double[,] r = new double[3, 3];
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
                r[i, j] = x[i, j] + sign * y[i, j];
        return r;
    }

    private static double[,] Multiply(double[,] x, double[,] y)
    {
        double[,] r = new double[3, 3];
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
                for (int k = 0; k < 3; k++)
                    r[i, j] += x[i, k] * y[k, j];
        return r;
    }

    private static double[,] Transpose(double[,] x) => new[,] { { x[0, 0], x[1, 0], x[2, 0] }, { x[0, 1], x[1, 1], x[2, 1] }, { x[0, 2], x[1, 2], x[2, 2] } };

    private static double[,] Inverse(double[,] m)
    {
        // The determinant is expanded along the first row; for the upper-triangular basis it
        // equals a · b sinγ · cz.
        double det = m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1]) - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0]) + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
        double[,] r = new double[3, 3];
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
            {
                // Cyclic indices give each cofactor with its sign built in, and taking rows from j
                // and columns from i transposes them, so r is the adjugate divided by the
                // determinant.
                int i1 = (j + 1) % 3, i2 = (j + 2) % 3, j1 = (i + 1) % 3, j2 = (i + 2) % 3;
                r[i, j] = (m[i1, j1] * m[i2, j2] - m[i1, j2] * m[i2, j1]) / det;
            }
        return r;
    }
}
