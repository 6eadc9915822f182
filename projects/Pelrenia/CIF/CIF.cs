/*
 * Declares sealed positional records that carry cell results as plain values with
 * compiler-generated equality.
 */
namespace Pelrenia.CIF;

public sealed record CellReflection(int H, int K, int L, double D, double F2, int Multiplicity);
public sealed record CellDiagnostic(int Line, int Code, string Message);
/// <summary>
/// Equality here compares G and GStar by array reference, so instances with equal matrix contents
/// in separate arrays are unequal.
/// </summary>
public sealed record CellMetric(
    double[,] G,
    double[,] GStar,
    double AStar,
    double BStar,
    double CStar,
    double AlphaStar,
    double BetaStar,
    double GammaStar,
    double Volume,
    double ReciprocalVolume
);
public sealed record CellElementContent(
    string Element,
    int AtomicNumber,
    double AtomsPerCell,
    double AtomicMass,
    double MassFraction,
    double MassAttenuation
);
public sealed record CellPenetrationDepth(
    double TwoTheta,
    double Depth50Mm,
    double Depth90Mm,
    double Depth99Mm
);
