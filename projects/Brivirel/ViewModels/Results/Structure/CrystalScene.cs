using System;
using System.Collections.Generic;
using System.Globalization;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// One neighbour atom of a coordination environment, with its distance to the central atom,
/// ready to be shown as a list under the structure view.
/// </summary>
public sealed record CoordinationNeighbor(int Atom, LatticeShift Shift, string Label, double Distance, string DistanceText)
{
    /// <summary>
    /// The record's generated equality and hash use these properties, so Label, which is not
    /// redeclared, still takes part through the positional member.
    /// </summary>
    public int Atom { get; } = Atom;

    public LatticeShift Shift { get; } = Shift;

    public double Distance { get; } = Distance;

    public string DistanceText { get; } = DistanceText;
}

/// <summary>
/// One angle within a coordination environment: the two atoms the angle is measured between and
/// its value, ready to be shown as a list under the structure view.
/// </summary>
public sealed class CoordinationAngle(int First, int Second, double Angle, string AngleText)
    : IEquatable<CoordinationAngle>
{
    /// <summary>
    /// Index of the first atom the angle is measured between.
    /// </summary>
    public int First { get; } = First;

    /// <summary>
    /// Index of the second atom the angle is measured between.
    /// </summary>
    public int Second { get; } = Second;

    /// <summary>
    /// The angle, as a number.
    /// </summary>
    public double Angle { get; } = Angle;

    /// <summary>
    /// The angle, ready to be shown in the coordination list under the structure view.
    /// </summary>
    public string AngleText { get; } = AngleText;

    public override string ToString()
        => $"CoordinationAngle {{ First = {First}, Second = {Second}, Angle = {Angle}, AngleText = {AngleText} }}";

    /// <summary>
    /// Determines whether the specified object is equal to this instance, by value.
    /// </summary>
    public override bool Equals(object? obj)
        => Equals(obj as CoordinationAngle);

    /// <summary>
    /// double.Equals treats NaN as equal to NaN, unlike ==, so an angle holding NaN still equals
    /// itself. The text is compared ordinally, so a differently rounded AngleText makes two angles
    /// unequal.
    /// </summary>
    public bool Equals(CoordinationAngle? other)
        => other is not null && First == other.First && Second == other.Second
           && Angle.Equals(other.Angle) && string.Equals(AngleText, other.AngleText, StringComparison.Ordinal);

    /// <summary>
    /// ReferenceEquals covers the case where both sides are null. Otherwise a null left side is
    /// unequal to anything.
    /// </summary>
    public static bool operator ==(CoordinationAngle? left, CoordinationAngle? right)
        => ReferenceEquals(left, right) || (left is not null && left.Equals(right));

    public static bool operator !=(CoordinationAngle? left, CoordinationAngle? right)
        => !(left == right);

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    public override int GetHashCode()
        => HashCode.Combine(First, Second, Angle, AngleText, GetType());
}

/// <summary>
/// A central atom, its neighbour atoms and the angles between them, ready to be shown as lists
/// under the structure view.
/// </summary>
public sealed class CoordinationSphere(
    int CenterAtom,
    string CenterLabel,
    IReadOnlyList<CoordinationNeighbor> Neighbors,
    IReadOnlyList<CoordinationAngle> Angles)
    : IEquatable<CoordinationSphere>
{
    /// <summary>
    /// Index of the central atom.
    /// </summary>
    public int CenterAtom { get; } = CenterAtom;

    /// <summary>
    /// Label of the central atom, used as the heading of the sphere.
    /// </summary>
    public string CenterLabel { get; } = CenterLabel;

    /// <summary>
    /// Neighbour atoms of the central atom.
    /// </summary>
    public IReadOnlyList<CoordinationNeighbor> Neighbors { get; } = Neighbors;

    /// <summary>
    /// Angles between pairs of neighbour atoms.
    /// </summary>
    public IReadOnlyList<CoordinationAngle> Angles { get; } = Angles;

    /// <summary>
    /// The lists appear by their type name, not their elements.
    /// </summary>
    public override string ToString()
        => $"CoordinationSphere {{ CenterAtom = {CenterAtom}, CenterLabel = {CenterLabel}, Neighbors = {Neighbors}, Angles = {Angles} }}";

    /// <summary>
    /// Determines whether the specified object is equal to this instance, by value.
    /// </summary>
    public override bool Equals(object? obj)
        => Equals(obj as CoordinationSphere);

    /// <summary>
    /// The lists are compared with their own Equals, which for List&lt;T&gt; and arrays is
    /// reference identity. Two spheres with equal contents in separate lists are therefore unequal.
    /// </summary>
    public bool Equals(CoordinationSphere? other)
        => other is not null && CenterAtom == other.CenterAtom
           && string.Equals(CenterLabel, other.CenterLabel, StringComparison.Ordinal)
           && EqualityComparer<IReadOnlyList<CoordinationNeighbor>>.Default.Equals(Neighbors, other.Neighbors)
           && EqualityComparer<IReadOnlyList<CoordinationAngle>>.Default.Equals(Angles, other.Angles);

    /// <summary>
    /// This has the same null handling as the CoordinationAngle operator.
    /// </summary>
    public static bool operator ==(CoordinationSphere? left, CoordinationSphere? right)
        => ReferenceEquals(left, right) || (left is not null && left.Equals(right));

    public static bool operator !=(CoordinationSphere? left, CoordinationSphere? right)
        => !(left == right);

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    public override int GetHashCode()
        => HashCode.Combine(CenterAtom, CenterLabel, Neighbors, Angles, GetType());
}

internal readonly record struct SceneRequest(int RepeatA, int RepeatB, int RepeatC, bool Sphere, double SphereRadius)
{
    public int RepeatA { get; } = RepeatA;

    public int RepeatB { get; } = RepeatB;

    public int RepeatC { get; } = RepeatC;

    public bool Sphere { get; } = Sphere;

    public double SphereRadius { get; } = SphereRadius;
}

/// <summary>
/// Phrases why the requested scene was refused, once the estimate has been done, so the two of them
/// can never disagree about where the line is drawn and the note can say how far to meet it. In
/// invariant culture, since a comma decimal separator would not read on a machine set otherwise.
/// </summary>
internal static class CrystalSceneRefusalText
{
    public static string For(SceneRequest asked, CrystalSceneEstimate estimate)
    {
        // Only the estimate is checked, because SceneRequest is a struct and cannot be null.
        ArgumentNullException.ThrowIfNull(estimate);

        // This is a fragment that continues "it would" or "they would" in the final sentence, so
        // it must start with a verb and end with a full stop.
        var limit = string.Create(
            CultureInfo.InvariantCulture,
            $"cost {estimate.Cost}, more than the {estimate.Ceiling} this view draws "
            + $"(atoms, plus 8 per polyhedron).");

        // The negated comparison is true for NaN as well as for radii under 1 Å, so neither gets a
        // suggested radius. A usable value such as 7.5 prints as "7.5 Å" and 10 prints as "10 Å".
        var smaller = asked.Sphere
            ? !(estimate.FitsRadius >= 1d)
                ? "Choose a smaller radius."
                : string.Create(CultureInfo.InvariantCulture, $"Choose a smaller radius, such as {estimate.FitsRadius:0.##} Å.")
            : estimate.Fits is { A: var fa, B: var fb, C: var fc } && (fa != asked.RepeatA || fb != asked.RepeatB || fc != asked.RepeatC)
                ? string.Create(CultureInfo.InvariantCulture, $"Choose fewer cells, such as {fa} x {fb} x {fc}.")
                : "Choose fewer cells.";

        // The Sphere flag picks the wording. The repeat counts are ignored for a sphere, and the
        // radius is ignored for cells.
        return asked.Sphere
            ? string.Create(
                CultureInfo.InvariantCulture,
                $"A sphere of radius {asked.SphereRadius:0.##} Å was not drawn: it would {limit} {smaller}")
            : string.Create(
                CultureInfo.InvariantCulture,
                $"{asked.RepeatA} x {asked.RepeatB} x {asked.RepeatC} cells were not drawn: they would {limit} {smaller}");
    }
}
