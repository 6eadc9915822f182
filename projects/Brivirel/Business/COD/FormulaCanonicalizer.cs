/*
 * Reduces a formula string to element symbols with summed counts. Regex tokens are
 * case-normalized, filtered against the atom table, summed in an ordinal-sorted map, then written
 * back with compact counts. Parentheses and bare digits match nothing; NH4Cl gives N, H4 and Cl,
 * written as Cl1H4N1.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Text;

using Pelrenia.Objects.Atoms;

namespace Brivirel.Business.COD;

/// <summary>
/// Canonicalizes crystal formulae into element symbols with summed atom counts.
/// Keeps only valid chemical elements known to Pelrenia.Atoms.
/// </summary>
public static class FormulaCanonicalizer
{
    // Token: <ELEMENT>[<COUNT>] repeated.
    // Examples: C10H8O4, Ca5(PO4)3F, Fe3O4, Na2SO4, NH4Cl
    private static readonly Regex RxToken =
        new(@"(?<sym>[A-Za-z][a-z]?)(?<cnt>\d+(?:\.\d+)?)?", RegexOptions.Compiled);

    /// <summary>
    /// Built once at type initialization; null entries, null symbols and atomic number 0 are
    /// skipped.
    /// </summary>
    private static readonly HashSet<string> KnownSymbols = BuildKnownSymbols();

    private static HashSet<string> BuildKnownSymbols()
    {
        var symbols = new HashSet<string>(StringComparer.Ordinal);
        foreach (var info in AtomicWeight.AtomicInfos)
        {
            if (info is not null &&
                info.Symbol is not null &&
                info.AtomicNumber != 0)
            {
                symbols.Add(info.Symbol!);
            }
        }

        return symbols;
    }

    public static string? Canonicalize(string? formula)
    {
        if (string.IsNullOrWhiteSpace(formula))
        {
            return null;
        }

        var counts = new SortedDictionary<string, double>(StringComparer.Ordinal);

        foreach (Match rawToken in RxToken.Matches(formula))
        {
            if (!rawToken.Success)
            {
                continue;
            }

            var rawSym = rawToken.Groups["sym"].Value;
            if (rawSym.Length == 0)
            {
                continue;
            }

            // A two-letter match that normalizes to an unknown symbol drops the whole token, so Hx
            // is skipped rather than read as H.
            var sym = NormalizeSymbol(rawSym);
            if (!KnownSymbols.Contains(sym))
            {
                continue;
            }

            var cntText = rawToken.Groups["cnt"].Value;
            // A missing count means 1, and decimal counts such as 0.5 are kept; zero counts are
            // dropped below.
            var count = string.IsNullOrEmpty(cntText)
                ? 1.0
                : double.Parse(cntText, CultureInfo.InvariantCulture);
            if (count <= 0)
            {
                continue;
            }

            // prev stays 0 for a new symbol, so repeats add up: CH3CH3 gives C2H6.
            counts.TryGetValue(sym, out var prev);
            counts[sym] = prev + count;
        }

        // Null, like blank input, when no token names a known element.
        if (counts.Count == 0)
        {
            return null;
        }

        var sb = new StringBuilder(counts.Count * 4);

        foreach (var (sym, count) in counts)
        {
            sb.Append(sym);
            sb.Append(FormatCount(count));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Forces upper-then-lower case, so cL becomes Cl and a lone o becomes O.
    /// </summary>
    private static string NormalizeSymbol(string raw)
    {
        if (raw.Length == 1)
        {
            return char.ToUpperInvariant(raw[0]).ToString();
        }

        Span<char> chars =
        [
            char.ToUpperInvariant(raw[0]),
            char.ToLowerInvariant(raw[1])
        ];

        return new string(chars);
    }

    private static string FormatCount(double count)
    {
        // Whole values under 1e12 print as integers through a long cast that stays in range, e.g.
        // 2.0 gives 2; others keep up to six decimals, so 1/3 gives 0.333333.
        if (count == Math.Truncate(count) && Math.Abs(count) < 1e12)
        {
            return ((long)count).ToString(CultureInfo.InvariantCulture);
        }

        return count.ToString("0.######", CultureInfo.InvariantCulture);
    }
}
