using System.Globalization;

namespace Viewer3D.Crystal;

/// <summary>
/// The text of one trajectory file as the extended-XYZ reader walks it: counts every character and line,
/// so a file too large is refused; parses numbers and atom counts; maps each element symbol or atomic
/// number to the element table's symbol; and names an unknown element once, as a warning.
/// </summary>
internal sealed class TrajectoryText
{
    private readonly TextReader reader;
    private readonly TrajectoryReadOptions options;
    /// <summary>
    /// Ordinal comparison, so "Xx" and "XX" count as two unknown elements, each warned about once.
    /// </summary>
    private readonly HashSet<string> unknown = new(StringComparer.Ordinal);
    /// <summary>
    /// Characters stand in for bytes here; with multi-byte text the count runs under the file size.
    /// </summary>
    private long characters;

    public TrajectoryText(TextReader reader, TrajectoryReadOptions options)
    {
        this.reader = reader;
        this.options = options;
    }

    /// <summary>The most atoms a frame may hold, <c>options.MaxAtomsPerFrame</c>.</summary>
    public int AtomCountLimit => options.MaxAtomsPerFrame;

    /// <summary>The warnings a read accumulated, first occurrence first: unknown elements.</summary>
    public List<string> Warnings { get; } = new();

    /// <summary>The number of the last line <see cref="Next"/> returned.</summary>
    public int Line { get; private set; }

    /// <summary>Opens <paramref name="path"/>, refusing a file too large before reading any of it.</summary>
    public static StreamReader Open(string path, TrajectoryReadOptions options)
    {
        var file = new FileInfo(path);
        // A file is refused from its length on disk before any of it is read.
        if (file.Length > options.MaxFileBytes)
            throw TooLarge(file.Length, options.MaxFileBytes);
        return new StreamReader(file.FullName);
    }

    /// <summary>The following line, or <see langword="null" /> at the end; ends a read of a text larger than the limit.</summary>
    public string? Next()
    {
        var text = reader.ReadLine();
        if (text is null)
            return null;
        Line++;
        // ReadLine buffers a whole line before it is counted, so the check is inexact by the length of a line.
        characters += text.Length + 1;
        // This limit also applies when the text comes from a reader rather than a file.
        if (characters > options.MaxFileBytes)
            throw TooLarge(characters, options.MaxFileBytes);
        return text;
    }

    /// <summary>The following line with something on it, or <see langword="null" />.</summary>
    public string? NextNonBlank()
    {
        while (Next() is { } text)
        {
            if (!string.IsNullOrWhiteSpace(text))
                return text;
        }

        return null;
    }

    /// <summary>The whitespace-separated fields of a line.</summary>
    public static string[] Fields(string line) =>
        line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);

    /// <summary>A finite number, or <paramref name="what"/> named in the exception.</summary>
    public double Number(string field, string what) =>
        double.TryParse(field, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) && double.IsFinite(value)
            ? value : throw Malformed($"The {what} '{field}' is not a number.");

    /// <summary>A count of atoms, refused when it names more than the limit, before any atom is read.</summary>
    public int AtomCount(string field, string what)
    {
        // NumberStyles.None refuses a sign, so a negative count fails here and never reaches the
        // array allocation.
        if (!int.TryParse(field, NumberStyles.None, CultureInfo.InvariantCulture, out var count))
            throw Malformed($"The {what} '{field}' is not a count of atoms.");
        if (count > options.MaxAtomsPerFrame)
            throw new TrajectoryReadException(TrajectoryReadError.TooManyAtoms,
                string.Format(CultureInfo.InvariantCulture,
                    "Line {0}: a frame of {1:N0} atoms; the reader keeps at most {2:N0} a frame.", Line, count, options.MaxAtomsPerFrame),
                Line, count, options.MaxAtomsPerFrame);
        return count;
    }

    /// <summary>The element table's symbol for a symbol or atomic number, warning once on an element unknown.</summary>
    public string Element(string field)
    {
        var table = ElementTable.All;
        // An atomic number within the table is read as an element before a symbol is tried, so "6"
        // means carbon.
        if (int.TryParse(field, NumberStyles.None, CultureInfo.InvariantCulture, out var atomicNumber) &&
            atomicNumber >= 1 && atomicNumber <= table.Count)
            return table[atomicNumber - 1].Symbol;
        if (ElementTable.TryGet(field, out var known))
            return known.Symbol;
        // Only an element's first appearance warns, and the line number is that of its first
        // occurrence.
        if (unknown.Add(field))
            Warnings.Add(string.Format(CultureInfo.InvariantCulture,
                "Line {0}: the element '{1}' is not in the element table; it is drawn in gray and gets no bonds.", Line, field));
        // An unknown element is kept as written, not rejected.
        return field;
    }

    /// <summary>The exception a malformed line ends the read with.</summary>
    public TrajectoryReadException Malformed(string message) =>
        new(TrajectoryReadError.Malformed,
            string.Format(CultureInfo.InvariantCulture, "Line {0}: {1}", Line, message), Line, 0L, 0L);

    private static TrajectoryReadException TooLarge(long bytes, long limit) =>
        new(TrajectoryReadError.FileTooLarge,
            string.Format(CultureInfo.InvariantCulture,
                "The file holds {0:N0} bytes or more; the reader takes at most {1:N0}.", bytes, limit), 0, bytes, limit);
}
