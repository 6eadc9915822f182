using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Viewer3D.Crystal;

/// <summary>One element, as far as drawing it needs to know.</summary>
/// <param name="Z">The atomic number.</param>
/// <param name="Symbol">Normalized element symbol.</param>
/// <param name="Color">Color from the table, fully opaque.</param>
/// <param name="Radius">Display radius in Å, from the table.</param>
/// <param name="IsMetal">Whether the table marks the element as a metal.</param>
/// <param name="IsEstimated">Whether the table flags any of its values as estimated.</param>
public sealed record ElementInfo(int Z, string Symbol, Rgba Color, double Radius, bool IsMetal, bool IsEstimated);

/// <summary>
/// The per-element color, radius and metallicity table, read from the embedded resource
/// <c>Viewer3D.Crystal.elements.csv</c>.
/// </summary>
public static class ElementTable
{
    // Loaded on first use rather than at construction, so defining the type costs nothing.
    private static readonly Lazy<(IReadOnlyList<ElementInfo> Ordered, Dictionary<string, ElementInfo> BySymbol)> data = new(Load);

    /// <summary>Every element, by atomic number.</summary>
    public static IReadOnlyList<ElementInfo> All => data.Value.Ordered;

    /// <summary>Looks an element up by symbol, in any case and with anything after its letters.</summary>
    /// <returns><c>true</c> when the element is in the table.</returns>
    public static bool TryGet(string? symbol, out ElementInfo? info)
    {
        string key = Normalize(symbol);
        // An empty key is never looked up, so a blank or digit-led symbol is not found.
        if (key.Length > 0 && data.Value.BySymbol.TryGetValue(key, out info))
            return true;
        info = null;
        return false;
    }

    /// <summary>Folds a symbol to the table's spelling: up to two leading letters survive, anything
    /// after them is dropped.</summary>
    public static string Normalize(string? symbol)
    {
        if (string.IsNullOrWhiteSpace(symbol))
            return string.Empty;

        // Trimming first lets " fe2+" normalize to "Fe".
        ReadOnlySpan<char> span = symbol.AsSpan().Trim();
        int letters = 0;
        // At most two letters are read; "Xyz" keeps "Xy", and "O2" stops at the digit and keeps
        // "O".
        while (letters < span.Length && letters < 2 && char.IsAsciiLetter(span[letters]))
            letters++;
        if (letters == 0)
            return string.Empty;

        // The second letter is the lower-case one only when there is one at all; "AlC" is Al.
        return letters == 1
            ? char.ToUpperInvariant(span[0]).ToString()
            : char.ToUpperInvariant(span[0]).ToString() + char.ToLowerInvariant(span[1]);
    }

    private static (IReadOnlyList<ElementInfo> Ordered, Dictionary<string, ElementInfo> BySymbol) Load()
    {
        using Stream resource = typeof(ElementTable).Assembly.GetManifestResourceStream("Viewer3D.Crystal.elements.csv")
            ?? throw new InvalidOperationException("The element table resource is missing.");
        using var reader = new StreamReader(resource);

        // Capacity for 118 elements only presizes; the file may hold any number of rows.
        var ordered = new List<ElementInfo>(118);
        bool header = true;
        for (string? line; (line = reader.ReadLine()) != null;)
        {
            // Empty and '#' lines are skipped before the header check, so comments may precede the
            // header.
            if (line.Length == 0 || line[0] == '#')
                continue;
            // The header is skipped by position rather than by spelling it.
            if (header)
            {
                header = false;
                continue;
            }

            // No field can hold a comma, so a plain split is the whole format.
            string[] field = line.Split(',');
            // A colour such as "FF0D0D" gives red 0xFF, green 0x0D, blue 0x0D; the byte casts keep
            // only the low eight bits of each shift.
            uint hex = uint.Parse(field[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            ordered.Add(new ElementInfo(
                Z: int.Parse(field[0], CultureInfo.InvariantCulture),
                Symbol: field[1],
                Color: new Rgba((byte)(hex >> 16), (byte)(hex >> 8), (byte)hex, 255),
                Radius: double.Parse(field[3], CultureInfo.InvariantCulture),
                IsMetal: field[4] == "1",
                IsEstimated: field[5] == "1"));
        }

        // ToDictionary throws on a repeated symbol, so a duplicate row fails the whole load.
        // Lookups are ordinal because Normalize already fixes the case.
        return (ordered, ordered.ToDictionary(e => e.Symbol, StringComparer.Ordinal));
    }
}
