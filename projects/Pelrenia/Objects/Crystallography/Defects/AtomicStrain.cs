using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelrenia.Objects.Crystallography.Defects;

/// <summary>A symmetric 3×3 tensor (strain), or the undefined tensor where too few neighbours fix it.</summary>
public readonly record struct SymmetricTensor(double XX, double YY, double ZZ, double XY, double XZ, double YZ)
{
    public static SymmetricTensor Undefined { get; } = new(double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN);

    public bool IsDefined => double.IsFinite(XX) && double.IsFinite(YY) && double.IsFinite(ZZ)
        && double.IsFinite(XY) && double.IsFinite(XZ) && double.IsFinite(YZ);

    public double Trace => XX + YY + ZZ;

    /// <summary>The von Mises shear invariant η (Shimizu, Ogata and Li, 2007).</summary>
    public double VonMises => System.Math.Sqrt(XY * XY + XZ * XZ + YZ * YZ
        + ((XX - YY) * (XX - YY) + (YY - ZZ) * (YY - ZZ) + (ZZ - XX) * (ZZ - XX)) / 6);

    /// <summary>The component nᵀ T d resolved on the plane of normal n along d.</summary>
    public double Resolved(DefectVector n, DefectVector d) =>
        n.X * (XX * d.X + XY * d.Y + XZ * d.Z)
        + n.Y * (XY * d.X + YY * d.Y + YZ * d.Z)
        + n.Z * (XZ * d.X + YZ * d.Y + ZZ * d.Z);
}

/// <summary>The strain at one atom: the small strain, the Lagrangian strain and the local rotation vector.</summary>
public sealed record AtomStrainMeasure(SymmetricTensor Strain, SymmetricTensor Lagrange, DefectVector Rotation);

/// <summary>One bond's change: its length change over its ideal length, and how far it is stretched past its ideal vector along b (Å).</summary>
public sealed record BondStrainMeasure(int I, int J, double Ratio, double AlongBurgers);

/// <summary>The strain of every atom and every bond of a block, measured from the atom positions.</summary>
public sealed record AtomicStrainResult(IReadOnlyList<AtomStrainMeasure> Atoms, IReadOnlyList<BondStrainMeasure> Bonds);

/// <summary>Measures the strain of a block from the positions of its atoms.</summary>
public interface IAtomicStrain
{
    AtomicStrainResult Measure(DefectBlock block);
}

/// <summary>
/// The atomic strain of a block: at each atom the deformation gradient F that best maps the ideal
/// bond vectors to its bonds (least squares over its bonded neighbours), ε = (F + Fᵀ)/2 − I,
/// E = (FᵀF − I)/2 and the rotation ω = (F − Fᵀ)/2. A bond's ideal vector is its bond in the
/// perfect crystal after the slip (reference plus plastic displacement), so slipped, faulted or
/// twinned crystal is not strained.
/// </summary>
public sealed class AtomicStrain : IAtomicStrain
{
    public AtomicStrainResult Measure(DefectBlock block)
    {
        ArgumentNullException.ThrowIfNull(block);
        int n = block.Atoms.Count;
        var real = new DefectVector[n];
        for (int i = 0; i < n; i++)
            real[i] = block.Atoms[i].Position;
        IReadOnlyList<DefectVector> lattice = [];
        double nearest = 0;
        if (block.Cell is { } cell && block.Frame.Count == 3)
        {
            var perfect = new DefectLattice(cell);
            nearest = perfect.Nearest;
            lattice = Enumerable.Range(0, perfect.Sites.Length).SelectMany(perfect.NeighbourVectors)
                .Select(v => new DefectVector(v.Dot(block.Frame[0]), v.Dot(block.Frame[1]), v.Dot(block.Frame[2]))).ToList();
        }
        DefectVector Ideal(int i, int j)
        {
            DefectVector slipped = block.Atoms[j].Reference + block.Atoms[j].PlasticDisplacement
                - block.Atoms[i].Reference - block.Atoms[i].PlasticDisplacement;
            // Where the slip is no lattice vector (beside a line's core) the bond is read against the
            // perfect-crystal neighbour vector nearest to it.
            return lattice.Count == 0 || System.Math.Abs(slipped.Length - nearest) < 0.02 * nearest
                ? slipped : lattice.MinBy(v => v.DistanceTo(real[j] - real[i]));
        }

        var neighbours = new List<(int Atom, DefectVector Ideal)>[n];
        for (int i = 0; i < n; i++)
            neighbours[i] = [];
        DefectVector along = block.Burgers is { } b && b.Length > 0 ? b.Normalized() : DefectVector.Zero;
        var bonds = new List<BondStrainMeasure>(block.Bonds.Count);
        foreach ((int i, int j) in block.Bonds)
        {
            DefectVector ideal = Ideal(i, j), d = real[j] - real[i];
            neighbours[i].Add((j, ideal));
            neighbours[j].Add((i, -ideal));
            double d0 = ideal.Length;
            bonds.Add(new BondStrainMeasure(i, j, d0 > 0 ? (d.Length - d0) / d0 : double.NaN, (d - ideal).Dot(along)));
        }

        var atoms = new AtomStrainMeasure[n];
        for (int i = 0; i < n; i++)
            atoms[i] = Fit(i, neighbours[i], real);
        return new AtomicStrainResult(atoms, bonds);
    }

    private static readonly AtomStrainMeasure UndefinedMeasure =
        new(SymmetricTensor.Undefined, SymmetricTensor.Undefined, new DefectVector(double.NaN, double.NaN, double.NaN));

    private static AtomStrainMeasure Fit(int i, List<(int Atom, DefectVector Ideal)> neighbours, DefectVector[] real)
    {
        // F = (Σ d d0ᵀ)(Σ d0 d0ᵀ)⁻¹; three neighbours that span space are the least that fix it.
        if (neighbours.Count < 3)
            return UndefinedMeasure;
        var w = new double[3, 3];
        var v = new double[3, 3];
        foreach ((int j, DefectVector ideal) in neighbours)
        {
            DefectVector d = real[j] - real[i];
            double[] d0 = [ideal.X, ideal.Y, ideal.Z];
            for (int c = 0; c < 3; c++)
            {
                w[0, c] += ideal.X * d0[c];
                w[1, c] += ideal.Y * d0[c];
                w[2, c] += ideal.Z * d0[c];
                v[0, c] += d.X * d0[c];
                v[1, c] += d.Y * d0[c];
                v[2, c] += d.Z * d0[c];
            }
        }
        if (Inverse(w) is not { } wi)
            return UndefinedMeasure;
        var f = new double[3, 3];
        for (int r = 0; r < 3; r++)
        for (int c = 0; c < 3; c++)
            for (int k = 0; k < 3; k++)
                f[r, c] += v[r, k] * wi[k, c];

        var strain = new SymmetricTensor(f[0, 0] - 1, f[1, 1] - 1, f[2, 2] - 1,
            (f[0, 1] + f[1, 0]) / 2, (f[0, 2] + f[2, 0]) / 2, (f[1, 2] + f[2, 1]) / 2);
        double C(int r, int c) => f[0, r] * f[0, c] + f[1, r] * f[1, c] + f[2, r] * f[2, c];
        var lagrange = new SymmetricTensor((C(0, 0) - 1) / 2, (C(1, 1) - 1) / 2, (C(2, 2) - 1) / 2,
            C(0, 1) / 2, C(0, 2) / 2, C(1, 2) / 2);
        var rotation = new DefectVector((f[2, 1] - f[1, 2]) / 2, (f[0, 2] - f[2, 0]) / 2, (f[1, 0] - f[0, 1]) / 2);
        return new AtomStrainMeasure(strain, lagrange, rotation);
    }

    /// <summary>The inverse of a 3×3 matrix, null where the neighbours are (nearly) coplanar.</summary>
    internal static double[,]? Inverse(double[,] m)
    {
        double det = m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1])
            - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0])
            + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
        double scale = System.Math.Pow(System.Math.Abs(m[0, 0]) + System.Math.Abs(m[1, 1]) + System.Math.Abs(m[2, 2]), 3);
        if (!(System.Math.Abs(det) > 1e-8 * scale))
            return null;
        var inv = new double[3, 3];
        for (int r = 0; r < 3; r++)
        for (int c = 0; c < 3; c++)
        {
            int r1 = (c + 1) % 3, r2 = (c + 2) % 3, c1 = (r + 1) % 3, c2 = (r + 2) % 3;
            inv[r, c] = (m[r1, c1] * m[r2, c2] - m[r1, c2] * m[r2, c1]) / det;
        }
        return inv;
    }
}
