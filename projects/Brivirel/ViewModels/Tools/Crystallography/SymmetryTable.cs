using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>
/// Formats the crystallography tables as text for the shared read-only monospaced grid.
/// </summary>
internal static class SymmetryTable
{
    /// <summary>Renders a header line followed by one tab-separated line per row.</summary>
    public static string Build(IReadOnlyList<string> headers,
        IEnumerable<IReadOnlyList<string>> rows)
    {
        var sb = new StringBuilder();
        // Lines end in '\n' rather than Environment.NewLine, so the text is the same on every
        // platform. With no rows, the result is the header line alone.
        sb.Append(string.Join('\t', headers)).Append('\n');
        foreach (IReadOnlyList<string> row in rows)
        {
            // Rows are not padded to the header count, so a short row gives a shorter line.
            sb.Append(string.Join('\t', row)).Append('\n');
        }
        return sb.ToString();
    }

    /// <summary>Fixed-point number.</summary>
    public static string F(double value, int digits = 5)
    {
        return CrystallographyInfoBuilder.F(value, digits);
    }

    /// <summary>Integer count in the invariant culture.</summary>
    public static string I(int value)
    {
        // The invariant culture keeps the count's text the same whatever the user's culture is.
        return value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>The text with its first letter upper-cased.</summary>
    public static string Sentence(string text)
    {
        // Null and empty text come back unchanged. Only the first character changes, so "zero by
        // structure" becomes "Zero by structure".
        return string.IsNullOrEmpty(text)
            ? text
            : char.ToUpperInvariant(text[0]) + text.Substring(1);
    }
}
