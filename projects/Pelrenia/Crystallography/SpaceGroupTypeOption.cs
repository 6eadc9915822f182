namespace Pelrenia.Crystallography;

/// <summary>One space-group type of the catalogue: the index of its first setting, its number and its symbol.</summary>
public sealed record SpaceGroupTypeOption(int Index, int Number, string Symbol)
{
    /// <summary>Number and symbol as a list shows them, for example <c>14 P 21/c</c>.</summary>
    public string Display => $"{Number} {Symbol}";
}
