/*
 * Resolves element symbols from atom labels and chemical formulas, checking every candidate
 * against the symbols in the AtomicWeight table. FormulaElements collects the symbols a formula
 * contains. TryGetElement can take that set and prefers a symbol from it before falling back to
 * any known symbol.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelrenia.Objects.Atoms;

namespace Pelrenia.CIF;

public static class CifLabelElement
{
    /// <summary>
    /// Built once with ordinal comparison, so symbol matching is case-sensitive.
    /// </summary>
    private static readonly HashSet<string> Elements = AtomicWeight.AtomicInfos
        .Select(info => info.Symbol)
        .ToHashSet(StringComparer.Ordinal);

    public static HashSet<string> FormulaElements(string? formula)
    {
        HashSet<string> elements = new(StringComparer.Ordinal);

        if (string.IsNullOrWhiteSpace(formula))
        {
            return elements;
        }

        for (int i = 0; i < formula.Length; i++)
        {
            if (!char.IsUpper(formula[i]))
            {
                continue;
            }

            // A two-letter symbol wins over one letter: for "CaO" at index 0, "Ca" is taken if the
            // table holds it, otherwise "C". Digits and lowercase letters not after a capital are
            // skipped.
            string twoLetter = i + 1 < formula.Length && char.IsLower(formula[i + 1])
                ? formula.Substring(i, 2)
                : string.Empty;

            if (twoLetter.Length == 2 && Elements.Contains(twoLetter))
            {
                elements.Add(twoLetter);
            }
            else if (Elements.Contains(formula[i].ToString()))
            {
                elements.Add(formula[i].ToString());
            }
        }

        return elements;
    }

    public static bool TryGetElement(string label, IReadOnlySet<string>? formulaElements, out string element)
    {
        element = string.Empty;
        if (string.IsNullOrWhiteSpace(label))
        {
            return false;
        }

        // Outer quotes are stripped and case is normalized, so "'fe1" yields the candidates "Fe"
        // and "F".
        string cleaned = label.Trim().Trim('"', '\'');
        if (cleaned.Length == 0 || !char.IsLetter(cleaned[0]))
        {
            return false;
        }

        string oneLetter = char.ToUpperInvariant(cleaned[0]).ToString();
        string twoLetter = cleaned.Length > 1 && char.IsLetter(cleaned[1])
            ? oneLetter + char.ToLowerInvariant(cleaned[1])
            : string.Empty;

        // For label "Co1" with formula elements {C, O}, "Co" is not in the set, so "C" is
        // returned.
        if (formulaElements != null && formulaElements.Count > 0)
        {
            if (twoLetter.Length == 2 && Elements.Contains(twoLetter) && formulaElements.Contains(twoLetter))
            {
                element = twoLetter;
                return true;
            }

            if (Elements.Contains(oneLetter) && formulaElements.Contains(oneLetter))
            {
                element = oneLetter;
                return true;
            }
        }

        // This fallback ignores the formula and returns false only when neither candidate is a
        // known symbol.
        if (twoLetter.Length == 2 && Elements.Contains(twoLetter))
        {
            element = twoLetter;
        }
        else if (Elements.Contains(oneLetter))
        {
            element = oneLetter;
        }

        return element.Length > 0;
    }
}
