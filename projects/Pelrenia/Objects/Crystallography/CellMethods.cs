using Pelrenia.Crystallography;
using Pelrenia.Objects.Atoms;

namespace Pelrenia.Objects.Crystallography;

/// <summary>One term of the structure factor sum: an atom (or an element of a site) at one of its positions.</summary>
/// <param name="Line">The atom's place in the cell's atom list (and in its results' atoms).</param>
public readonly record struct PositionTerm(int Line, double Re, double Im);

/// <summary>The structure factor of a cell's atoms, term by term.</summary>
public static class CellMethods
{
    /// <summary>The number of terms: one per element of a site, otherwise one per atom, each over all positions.</summary>
    public static int CountPositionTerms(List<AtomBase> atoms) =>
        atoms.Sum(a => (a.IsSite ? a.Elements.Count : 1) * a.Positions.Count);

    /// <summary>
    /// F = A + iB at (hkl) of spacing d: each atom scatters with the International Tables f0 of its type
    /// (<see cref="XrayScattering"/>) times its occupancy and the displacement factor, exp(-8π²U s²) with
    /// s = 1/(2d), or the anisotropic factor on the reciprocal lengths a*, b*, c*; a type the table lacks adds
    /// nothing. Each term is written into <paramref name="terms"/> in the order of <see cref="CountPositionTerms"/>.
    /// </summary>
    public static (double A, double B) CalculeStructureFactorPositionContributions(int[] hkl, double d, List<AtomBase> atoms,
        double aS, double bS, double cS, PositionTerm[] terms)
    {
        double a = 0, b = 0, s2 = 1 / (4 * d * d);
        int n = 0;
        for (int line = 0; line < atoms.Count; line++)
        {
            AtomBase atom = atoms[line];
            double[] f0s = atom.IsSite
                ? [.. atom.Elements.Select(e => e.Fraction * XrayScattering.F0(AtomMethods.TryCorrectAtomName(e.Type), s2))]
                : [XrayScattering.F0(AtomMethods.TryCorrectAtomName(atom.Type) ?? atom.Type, s2)];
            foreach (double f0 in f0s)
            {
                double f = double.IsNaN(f0) ? 0 : f0 * atom.Occ * (atom.Uanis is null ? System.Math.Exp(-8 * System.Math.PI * System.Math.PI * atom.Uiso * s2) : 1);
                for (int p = 0; p < atom.Positions.Count; p++)
                {
                    double[] x = atom.Positions[p];
                    double phase = 2 * System.Math.PI * (hkl[0] * x[0] + hkl[1] * x[1] + hkl[2] * x[2]);
                    double t = atom.Uanis is null ? 1 : AnisotropicFactor(atom.Uanis, atom.PositionOperations[p], hkl, [aS, bS, cS]);
                    terms[n++] = new PositionTerm(line, f * t * System.Math.Cos(phase), f * t * System.Math.Sin(phase));
                    a += f * t * System.Math.Cos(phase);
                    b += f * t * System.Math.Sin(phase);
                }
            }
        }
        return (a, b);
    }

    /// <summary>
    /// exp(-2π² h'ᵀ U* h') of an anisotropic atom at the image made by an operation W, with
    /// h' = Wᵀ h and U*ᵢⱼ = a*ᵢ a*ⱼ Uᵢⱼ.
    /// </summary>
    private static double AnisotropicFactor(double[] u, SymmetryOperation op, int[] h, double[] star)
    {
        double[] r = [h[0] * op.R(0, 0) + h[1] * op.R(1, 0) + h[2] * op.R(2, 0), h[0] * op.R(0, 1) + h[1] * op.R(1, 1) + h[2] * op.R(2, 1), h[0] * op.R(0, 2) + h[1] * op.R(1, 2) + h[2] * op.R(2, 2)];
        double[,] tensor = { { u[0], u[3], u[4] }, { u[3], u[1], u[5] }, { u[4], u[5], u[2] } };
        double sum = 0;
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++) sum += r[i] * r[j] * star[i] * star[j] * tensor[i, j];
        return System.Math.Exp(-2 * System.Math.PI * System.Math.PI * sum);
    }
}
