namespace Pelrenia.Objects.Atoms;

/// <summary>
/// One Wyckoff position of a space-group setting (International Tables): its letter, multiplicity,
/// site-symmetry point group (not oriented) and the coordinate triplet of its first point, such as
/// <c>x,1/4,1/4</c>.
/// </summary>
public sealed class WyckoffInfo
{
    internal WyckoffInfo(string hall, char letter, int multiplicity, string symmetry, string position)
    {
        Hall = hall;
        Letter = letter;
        Multiplicity = multiplicity;
        Symmetry = symmetry;
        Position = position;
        (Matrix, Offset) = WyckoffServices.ParseTriplet(position);
    }

    /// <summary>The Hall symbol of the setting the position belongs to.</summary>
    public string Hall { get; }

    public char Letter { get; }

    public int Multiplicity { get; }

    /// <summary>The site symmetry as a point-group symbol, for example <c>m-3m</c> or <c>mm2</c>.</summary>
    public string Symmetry { get; }

    /// <summary>The coordinate triplet of the first point, for example <c>x,x,z</c>.</summary>
    public string Position { get; }

    /// <summary>The triplet as coordinates = Matrix · (x, y, z) + Offset.</summary>
    internal double[,] Matrix { get; }

    internal double[] Offset { get; }

    public override string ToString() => $"{Multiplicity}{Letter} {Symmetry} ({Position})";
}
