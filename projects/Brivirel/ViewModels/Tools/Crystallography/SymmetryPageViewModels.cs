using ReactiveUI;
using Pelrenia.CIF;

namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>One symmetry operation of the current space group.</summary>
public sealed record OperationRow(int Number, string Coordinates, string Symbol,
    string Element, bool IsCenteringPart);

/// <summary>One Wyckoff site row.</summary>
public sealed record WyckoffRow(string Multiplicity, string Letter, string SiteSymmetry,
    string Coordinates, string Atoms, bool IsOccupied)
{
    /// <summary>Coordinates with every hyphen replaced by a non-breaking hyphen (U+2011),
    /// so a line never breaks inside a coordinate.</summary>
    public string CoordinatesDisplay => Coordinates.Replace('-', '‑');
}
