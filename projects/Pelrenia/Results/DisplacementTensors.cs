using BaseLibrary.Numbers;

namespace Pelrenia.Results;

/// <summary>The displacement tensors of every atom of a cell, in the order of <see cref="ResultsCell.Atoms"/>.</summary>
public sealed class DisplacementTensors
{
    public List<AtomDisplacementResult> Atoms { get; } = [];
}

/// <summary>The displacement of one atom at each position of its orbit.</summary>
public sealed class AtomDisplacementResult
{
    /// <summary>False when the atom has neither Uiso nor Uanis.</summary>
    public bool HasU { get; init; }
    public List<PositionDisplacement> Positions { get; } = [];
    public NumberESD DebyeTemperature { get; init; }
}

/// <summary>
/// The tensors at one position: the total U, and when the model declares static parts, the
/// thermal part (U less the static parts) and the static parts.
/// </summary>
public sealed class PositionDisplacement
{
    public DisplacementTensor Total { get; init; }
    public DisplacementTensor Thermal { get; init; }
    public DisplacementTensor Static { get; init; }
    public DisplacementTensor StaticRandom { get; init; }
    public DisplacementTensor StaticCorrelated { get; init; }
    /// <summary>False when the rotation of this position is not known; the tensor is then the refined one.</summary>
    public bool OperatorFound { get; init; }
}

/// <summary>A displacement tensor in Cartesian axes (Å²): U11, U22, U33, U12, U13, U23, and its principal values.</summary>
public sealed class DisplacementTensor
{
    public DisplacementTensor(double[] cartesian6)
    {
        Cartesian6 = cartesian6;
        Eigenvalues = SymmetricEigenvalues(cartesian6);
        Ueq = (cartesian6[0] + cartesian6[1] + cartesian6[2]) / 3.0;
    }

    public double[] Cartesian6 { get; }
    /// <summary>Principal values, ascending.</summary>
    public double[] Eigenvalues { get; }
    public bool IsPositiveDefinite => Eigenvalues[0] > 0;
    /// <summary>Largest over smallest principal value.</summary>
    public double Anisotropy => Eigenvalues[2] / Eigenvalues[0];
    public double Ueq { get; }

    // Closed form for a symmetric 3x3 matrix (trigonometric solution of the characteristic cubic).
    private static double[] SymmetricEigenvalues(double[] u)
    {
        double a = u[0], b = u[1], c = u[2], d = u[3], e = u[4], f = u[5];
        double p1 = d * d + e * e + f * f;
        double q = (a + b + c) / 3.0;
        if (p1 == 0)
            return [.. new[] { a, b, c }.Order()];
        double p2 = (a - q) * (a - q) + (b - q) * (b - q) + (c - q) * (c - q) + 2 * p1;
        double p = System.Math.Sqrt(p2 / 6.0);
        double b11 = (a - q) / p, b22 = (b - q) / p, b33 = (c - q) / p, b12 = d / p, b13 = e / p, b23 = f / p;
        double r = (b11 * (b22 * b33 - b23 * b23) - b12 * (b12 * b33 - b23 * b13) + b13 * (b12 * b23 - b22 * b13)) / 2.0;
        double phi = r <= -1 ? System.Math.PI / 3.0 : r >= 1 ? 0 : System.Math.Acos(r) / 3.0;
        double largest = q + 2 * p * System.Math.Cos(phi);
        double smallest = q + 2 * p * System.Math.Cos(phi + 2 * System.Math.PI / 3.0);
        return [smallest, 3 * q - largest - smallest, largest];
    }
}
