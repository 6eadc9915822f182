namespace Pelrenia.Basic;

/// <summary>Atom type texts.</summary>
public static class Atoms
{
    /// <summary>
    /// The type with its oxidation number before the sign (<c>Fe+3</c>, <c>Fe3+</c> give <c>Fe3+</c>;
    /// a bare sign counts as 1: <c>Cl-</c> gives <c>Cl1-</c>); with <paramref name="trim"/>, blanks
    /// around it are dropped. Null for an empty type.
    /// </summary>
    public static string CorrectNOXSignOrder(string type, bool trim)
    {
        if (type is null) return null;
        if (trim) type = type.Trim();
        if (type.Length == 0) return null;
        int start = 0;
        while (start < type.Length && char.IsLetter(type[start])) start++;
        string tail = type[start..];
        if (tail.Length == 0) return type;
        string digits = new([.. tail.Where(char.IsDigit)]);
        string sign = new([.. tail.Where(c => c is '+' or '-')]);
        // Only a charge of digits and one sign is reordered; any other tail stays as written.
        if (sign.Length != 1 || digits.Length + 1 != tail.Length) return type;
        return type[..start] + (digits.Length == 0 ? "1" : digits) + sign;
    }

    /// <summary>
    /// Whether a text has the form of an atom type: an element symbol, alone or with its charge
    /// (<c>Fe</c>, <c>Fe3+</c>, <c>Fe+3</c>, <c>O2-</c>), in any letter case.
    /// </summary>
    public static bool CheckAtomNameFormat(string type)
    {
        string normalized = CorrectNOXSignOrder(type, true);
        if (string.IsNullOrEmpty(normalized)) return false;
        int letters = 0;
        while (letters < normalized.Length && char.IsLetter(normalized[letters])) letters++;
        if (letters is 0 or > 2) return false;
        string symbol = char.ToUpperInvariant(normalized[0]) + normalized[1..letters].ToLowerInvariant();
        string charge = normalized[letters..];
        return Objects.Atoms.AtomMethods.VerifyElementName(symbol)
            && (charge.Length == 0 || (charge.Length >= 2 && charge[..^1].All(char.IsDigit) && charge[^1] is '+' or '-'));
    }

    /// <summary>Whether a word is the symbol of a void (vacancy) line, <c>Va</c> in any letter case.</summary>
    public static bool IsVoidSymbol(string word) => string.Equals(word?.Trim(), "Va", StringComparison.OrdinalIgnoreCase);
}
