namespace Pelrenia.Diffractometer;

/// <summary>One entry of an FPA export.</summary>
/// <remarks>An entry with ObjectClass null or empty is a comment line.</remarks>
public sealed record FpaExportEntry
{
    /// <summary>Object class, empty in a comment line.</summary>
    public string ObjectClass { get; init; } = "";

    /// <summary>True when the entry is a comment line.</summary>
    public bool IsComment => string.IsNullOrEmpty(ObjectClass);

    /// <summary>Named values of the entry.</summary>
    public IReadOnlyList<FpaParameter> Parameters { get; init; } = Array.Empty<FpaParameter>();

    /// <summary>Comment text of the entry.</summary>
    public string Comment { get; init; } = "";

    /// <summary>Section of the generated file the entry belongs to.</summary>
    public FpaPlacement Placement { get; init; }

    /// <summary>True when the entry is a profile entry.</summary>
    public bool IsProfile { get; init; }
}

/// <summary>One named value in an FPA object parameter list.</summary>
public sealed record FpaParameter(string Identifier, string Text, double Value);

/// <summary>The FPA export of a setup.</summary>
public sealed record FpaExport
{
    /// <summary>All entries in the output order, comments included.</summary>
    public required IReadOnlyList<FpaExportEntry> Entries { get; init; }

    /// <summary>The FPA objects without the comment lines.</summary>
    public IEnumerable<FpaExportEntry> Objects => Entries.Where(entry => !entry.IsComment);

    /// <summary>The entries going to one section of the generated file.</summary>
    public IEnumerable<FpaExportEntry> EntriesAt(FpaPlacement placement)
    {
        // Where keeps the order of Entries, so each section keeps the output order.
        return Entries.Where(entry => entry.Placement == placement);
    }

    /// <summary>The first FPA object of a class — <c>null</c> when there is none.</summary>
    public FpaExportEntry? Find(string objectClass)
    {
        // Matching ignores case, and the first entry in output order wins when a class appears
        // twice.
        return Entries.FirstOrDefault(entry => string.Equals(entry.ObjectClass, objectClass, StringComparison.OrdinalIgnoreCase));
    }
}
