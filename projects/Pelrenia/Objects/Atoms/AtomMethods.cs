using System.Globalization;

namespace Pelrenia.Objects.Atoms;

/// <summary>Atom types, element names and coordinates as the crystal files write them.</summary>
public static class AtomMethods
{
    /// <summary>
    /// The scattering type a written type names, in the table's spelling (<c>FE3+</c>, <c>Fe+3</c> give
    /// <c>Fe3+</c>); an ion the table lacks gives its neutral element; null for no element.
    /// </summary>
    public static string TryCorrectAtomName(string type)
    {
        if (string.IsNullOrWhiteSpace(type)) return null;
        string normalized = Basic.Atoms.CorrectNOXSignOrder(type.Trim(), true);
        if (string.IsNullOrEmpty(normalized)) return null;
        foreach (var info in XrayScattering.Infos)
            if (string.Equals(info.atom, normalized, StringComparison.OrdinalIgnoreCase)) return info.atom;
        string element = GetNeutralElement(normalized);
        return VerifyElementName(element) && normalized.Length > element.Length && !char.IsLetter(normalized[element.Length]) ? element : null;
    }

    /// <summary>The element symbol of a type: <c>Fe3+</c>, <c>Sival</c> give <c>Fe</c>, <c>Si</c>.</summary>
    public static string GetNeutralElement(this string type)
    {
        string letters = new([.. (type ?? string.Empty).Trim().TakeWhile(char.IsLetter)]);
        if (letters.Length == 0) return letters;
        string two = letters.Length > 1 ? char.ToUpperInvariant(letters[0]) + letters[1..2].ToLowerInvariant() : null;
        return two is not null && VerifyElementName(two) ? two : char.ToUpperInvariant(letters[0]).ToString();
    }

    /// <summary>Whether the text is the symbol of an element (in its own letter case).</summary>
    public static bool VerifyElementName(string element) =>
        !string.IsNullOrEmpty(element) && AtomicWeight.AtomicInfos.Any(e => e.Symbol == element);

    /// <summary>A fractional coordinate brought into [0, 1).</summary>
    public static double BoundAtomPosition(this double position) =>
        double.IsFinite(position) ? position - global::System.Math.Floor(position) : position;

    /// <summary>A displacement Uiso (Å²) brought into [0, 2.5], the range a Cell line takes.</summary>
    public static double BoundUiso(this double uiso) => System.Math.Clamp(uiso, 0, 2.5);

    /// <summary>
    /// The coordinate as a fraction with denominator 2, 3, 4, 6, 8 or 12 when it lies within 1e-4 of
    /// one (<c>1/3</c>, <c>-1/4</c>; with <paramref name="spaced"/>, <c>1 / 3</c>), else as its number.
    /// </summary>
    public static string DoubleCloseToStringFraction(this double value, bool spaced)
    {
        if (!double.IsFinite(value)) return value.ToString(CultureInfo.InvariantCulture);
        foreach (int d in new[] { 1, 2, 3, 4, 6, 8, 12 })
        {
            double n = global::System.Math.Round(value * d);
            if (global::System.Math.Abs(value * d - n) > 1e-4 * d) continue;
            if (d == 1) return n.ToString("0", CultureInfo.InvariantCulture);
            return n.ToString("0", CultureInfo.InvariantCulture) + (spaced ? " / " : "/") + d.ToString(CultureInfo.InvariantCulture);
        }
        return value.ToString("G", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The number of a decimal text as written (<c>0.1234</c> reads as the double nearest to 0.1234,
    /// not a sum of rounded parts); NaN for a text that is no number.
    /// </summary>
    public static double StringDecimalToDoubleExatly(string text) =>
        decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal exact) ? (double)exact
        : double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : double.NaN;
}
