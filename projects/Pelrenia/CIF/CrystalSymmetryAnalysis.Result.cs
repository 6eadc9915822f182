using System.Collections.Generic;
using Pelrenia.Crystallography;

namespace Pelrenia.CIF;

/// <summary>One reflection condition (reflection class + condition text + crystallographic origins)</summary>
public sealed record ReflectionConditionReport(
    string ReflectionClass,
    string Condition,
    IReadOnlyList<string> Origins)
{
    /// <summary>Formatted text (e.g. "0kl: k = 2n", "hkl: h + k + l ≠ 2n")</summary>
    public string Text => $"{ReflectionClass}: {Condition}";
}


/// <summary>One Wyckoff position (multiplicity, letter, site symmetry, coordinates, special reflection conditions)</summary>
public sealed record WyckoffPositionReport(
    int Multiplicity,
    char Letter,
    string SiteSymmetry,
    IReadOnlyList<string> Coordinates,
    IReadOnlyList<ReflectionConditionReport> SpecialConditions);


/// <summary>Space group summary with identification, symmetry operations, general reflection conditions, and Wyckoff orbits</summary>
public sealed record SpaceGroupReport(
    SpaceGroupIdentification Identification,
    IReadOnlyList<SymmetryOperationDescription> Operations,
    string CenteringText,
    IReadOnlyList<WyckoffPositionReport> Positions,
    IReadOnlyList<ReflectionConditionReport> GeneralConditions);


/// <summary>One representative atom assigned to a specific space group Wyckoff orbit</summary>
public sealed record AtomWyckoffSite(
    string Label,
    IReadOnlyList<string> Elements,
    double X,
    double Y,
    double Z,
    char Letter,
    int Multiplicity,
    string SiteSymmetry);


/// <summary>One site/reflection-condition violation (atom label, Wyckoff letter, violated condition)</summary>
public sealed record SiteConditionViolation(
    string Label,
    char Letter,
    ReflectionConditionReport Condition);
