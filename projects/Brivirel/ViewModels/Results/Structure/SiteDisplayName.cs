using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// Display names for the atom sites of a structure result.
///     <list type="bullet">
///         <item>no rows, or a row that carries a label → the engine's label, as before;</item>
///         <item>fewer than two distinct elements → the engine's label;</item>
///         <item>otherwise the element composition, <c>W0.75</c>, each element followed by its
///         occupancy where that is a finite number.</item>
///     </list>
///
/// Pure so it is testable without the live result model.
/// </summary>
internal static class SiteDisplayName
    {
    /// <summary>
    /// One atom row of the tree, in tree order: the label, element symbol and occupancy.
    /// </summary>
    internal readonly record struct Row(string Label, string Type, double Occupation);

    /// <summary>
    /// The display name of the tree sites. <paramref name="engineLabel"/> is what the live node
    /// names already are — and the answer whenever it is all there is to say.
    /// </summary>
    public static string Of(string engineLabel, IReadOnlyList<Row> rows)
        {
        // Any row with a non-blank label keeps the engine's label for the whole site; the
        // composition is built only when every row is unlabelled.
        if (rows is null || rows.Count == 0 || rows.Any(r => !string.IsNullOrWhiteSpace(r.Label)))
            {
            return engineLabel;
            }
        // Elements are counted after normalisation, and rows with no element are dropped, so "w"
        // and "W" count as one element.
        if (rows.Select(r => Element(r.Type)).Where(e => e.Length > 0).Distinct(StringComparer.Ordinal).Count() < 2)
            {
            return engineLabel;
            }

        var composition = new StringBuilder();
        // The composition follows tree order and repeats an element as often as its rows do. For
        // example, rows W at 0.75 and Re at 0.25 give "W0.75Re0.25".
        foreach (var r in rows)
            {
            string element = Element(r.Type);
            if (element.Length == 0)
                {
                continue;
                }
            composition.Append(element);
            // A NaN or infinite occupancy leaves the bare symbol, so the name never shows "NaN" or
            // "∞".
            if (double.IsFinite(r.Occupation))
                {
                composition.Append(r.Occupation.ToString("0.00", CultureInfo.InvariantCulture));
                }
            }
        return composition.ToString();
        }

    /// <summary>
    /// The disambiguation of repeated names: a name that occurs on more than one site wears its
    /// Wyckoff label — <c>W 4e</c>, <c>W 4h</c>.
    /// <paramref name="wyckoff"/> is aligned with <paramref name="names"/>; a null or empty
    /// entry leaves its name as-is, as does a singleton.
    /// </summary>
    public static string[] Disambiguate(IReadOnlyList<string> names, IReadOnlyList<string> wyckoff)
        {
        // Comparison is ordinal, so names that differ only in case count as different names.
        var counts = names.GroupBy(n => n, StringComparer.Ordinal).ToDictionary(g => g.Key, g => g.Count(), StringComparer.Ordinal);
        return names
            .Select((n, i) => counts[n] > 1 && !string.IsNullOrEmpty(wyckoff[i]) ? n + " " + wyckoff[i] : n)
            .ToArray();
        }

    /// <summary>
    /// The Wyckoff label: multiplicity then the letter as given, <c>4e</c>.
    /// <see langword="null"/> when either part is unknown.
    /// </summary>
    public static string? Wyckoff(int multiplicity, char letter) =>
        multiplicity > 0 && char.IsLetter(letter)
            ? multiplicity.ToString(CultureInfo.InvariantCulture) + letter
            : null;

    /// <summary>
    /// <paramref name="name"/> without its digits and dots — <c>N1</c> and <c>N2</c> are both
    /// <c>N</c>.
    /// </summary>
    public static string Shape(string name)
        {
        var sb = new StringBuilder(name.Length);
        // Only digits and dots are removed; letters, signs and other characters stay, so "O2-"
        // becomes "O-".
        foreach (char c in name)
            if (!char.IsDigit(c) && c != '.')
                {
                sb.Append(c);
                }
        return sb.ToString();
        }

    /// <summary>
    /// The symbol the engine prints: upper-case first letter, lower-case rest; <see cref="string.Empty"/>
    /// for a type with no element behind it.
    /// </summary>
    static string Element(string type)
        {
        string symbol = ResultsStructureAdapter.ElementOf(type);
        // Only the first letter is raised, so "FE" and "fe" both become "Fe".
        return symbol.Length == 0
            ? symbol
            : char.ToUpperInvariant(symbol[0]) + symbol[1..].ToLowerInvariant();
        }
}
