using System.Globalization;

namespace Pelrenia.Objects.Atoms;

/// <summary>The molar mass of a chemical formula.</summary>
public static class ChemicalFormulaMass
{
    /// <summary>
    /// The molar mass (g/mol) of a formula such as <c>NaCl</c>, <c>Ca(OH)2</c>, <c>Fe0.5Mg1.5SiO4</c>,
    /// <c>Fe2 O3</c> (spaces as CIF writes them) or <c>CuSO4·5H2O</c>; false when a symbol is no element
    /// or the formula cannot be read.
    /// </summary>
    public static bool TryGetMolarMass(string formula, out double molarMass)
    {
        molarMass = 0;
        if (string.IsNullOrWhiteSpace(formula)) return false;
        try
        {
            double total = 0;
            // A hydrate or adduct part after '·' or '*' may start with its own count.
            foreach (string part in formula.Split(['·', '*'], StringSplitOptions.RemoveEmptyEntries))
            {
                int pos = 0;
                string text = part.Replace(" ", string.Empty);
                double count = Number(text, ref pos, 1);
                total += count * Group(text, ref pos);
                if (pos != text.Length) return false;
            }
            molarMass = total;
            return total > 0;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    private static double Group(string text, ref int pos)
    {
        double mass = 0;
        while (pos < text.Length && text[pos] != ')' && text[pos] != ']')
        {
            if (text[pos] is '(' or '[')
            {
                pos++;
                double inner = Group(text, ref pos);
                if (pos >= text.Length) throw new FormatException();
                pos++;
                mass += inner * Number(text, ref pos, 1);
                continue;
            }
            if (!char.IsUpper(text[pos])) throw new FormatException();
            int start = pos++;
            while (pos < text.Length && char.IsLower(text[pos])) pos++;
            string symbol = text[start..pos];
            AtomicWeightInfo element = Array.Find(AtomicWeight.AtomicInfos, e => e.Symbol == symbol) ?? throw new FormatException();
            mass += element.Weigth * Number(text, ref pos, 1);
        }
        return mass;
    }

    private static double Number(string text, ref int pos, double none)
    {
        int start = pos;
        while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.')) pos++;
        return pos == start ? none : double.Parse(text[start..pos], CultureInfo.InvariantCulture);
    }
}
