/*
 * Deserializes a JSON manual into a flat list of sections and a list of entries, then indexes the
 * entries by a normalised name key and precomputes one heading per section. Sections are kept in
 * document order with a numeric Level, so a section's subtree is the run of following sections
 * with a deeper Level. FindSection, Children and the heading token estimates all rebuild subtrees
 * by scanning forward that way. A shared instance is built from the embedded resource on first
 * call to Embedded.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Pelrenia.Agent.Knowledge;

/// <summary>
/// The parsed Pelrenia reference manual, loaded from the resource
/// embedded at build time (see <see cref="ManualLibrary.ResourceName"/>).
/// </summary>
public sealed class ManualLibrary : IManualLibrary
{
    public const string ResourceName = "Knowledge/Manual/pelrenia-manual.json";

    public const int EntryTokenCeiling = 3000;

    private static readonly Lazy<ManualLibrary> embedded = new(() =>
    {
        using var stream = typeof(ManualLibrary).Assembly.GetManifestResourceStream(ResourceName)
            ?? throw new InvalidOperationException(
                $"The Pelrenia manual is not embedded ({ResourceName}).");
        return new ManualLibrary(stream);
    });

    private readonly ManualFile file;
    private readonly Dictionary<string, ManualEntry> entries;
    private readonly IReadOnlyList<ManualSectionHeading> headings;

    public ManualLibrary(Stream json)
    {
        ArgumentNullException.ThrowIfNull(json);
        file = JsonSerializer.Deserialize(json, ManualJsonContext.Default.ManualFile)
               ?? throw new InvalidOperationException("The Pelrenia manual resource is empty.");
        entries = new Dictionary<string, ManualEntry>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in file.Entries)
        {
            // TryAdd keeps the first entry whose key matches, so "Data Table" and "DATATABLE"
            // collide and the later one can only be reached through EntryNames, not FindEntry.
            entries.TryAdd(Key(entry.Name), entry);
        }

        var built = new List<ManualSectionHeading>();
        // Each heading's token estimate covers Compose(i), the section plus its whole subtree, so
        // a parent's estimate includes all of its descendants' text.
        built.AddRange(file.Sections.Select((s, i) =>
            new ManualSectionHeading(s.Number, s.Title, s.Level, TextTokenEstimate.EstimateText(Compose(i)))));
        headings = built.AsReadOnly();
    }

    /// <summary>The manual embedded in this assembly.</summary>
    public static ManualLibrary Embedded() => embedded.Value;

    public string Version => file.ManualVersion;

    public int EntryCount => file.Entries.Count;

    public IEnumerable<string> EntryNames => file.Entries.Select(e => e.Name);

    public IReadOnlyList<ManualSectionHeading> Sections => headings;

    public ManualEntry? FindEntry(string objectClass)
        => string.IsNullOrWhiteSpace(objectClass) ? null : entries.GetValueOrDefault(Key(objectClass)) ?? entries.GetValueOrDefault(Key(objectClass).TrimStart('%'));

    public ManualSection? FindSection(string numberOrTitle)
    {
        if (string.IsNullOrWhiteSpace(numberOrTitle)) return null;
        var wanted = numberOrTitle.Trim();
        // Matches by priority: exact number, then exact title ignoring case, then the first title
        // containing the text; within each rule the earliest section in document order wins.
        var index = IndexOf(s => s.Number == wanted);
        index = index >= 0 ? index : IndexOf(s => s.Title.Equals(wanted, StringComparison.OrdinalIgnoreCase));
        index = index >= 0 ? index : IndexOf(s => s.Title.Contains(wanted, StringComparison.OrdinalIgnoreCase));
        if (index < 0) return null;
        var found = file.Sections[index];
        return new ManualSection(found.Number, found.Title, Compose(index));
    }

    public IReadOnlyList<ManualSectionHeading> Children(string number)
    {
        var index = IndexOf(s => s.Number == number);
        if (index < 0) return Array.Empty<ManualSectionHeading>();
        var level = file.Sections[index].Level;
        var result = new List<ManualSectionHeading>();
        // Collects only descendants at the level of the first one found; for 2 (level 1), 2.1 (2),
        // 2.1.1 (3), 2.2 (2) it returns 2.1 and 2.2.
        for (var i = index + 1; i < file.Sections.Count && file.Sections[i].Level > level; i++)
        {
            if (result.Count == 0 || file.Sections[i].Level == result[0].Level) result.Add(headings[i]);
        }
        return result;
    }

    public static string FormatEntry(ManualEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        var sb = new StringBuilder();
        Line(sb, "Short description", entry.ShortDescription);
        Line(sb, "Parameters", entry.Parameters);
        Line(sb, "Specific information", entry.SpecificInformation);
        Line(sb, "Default value", entry.DefaultValue);
        Line(sb, "Notes", entry.Notes);
        // Blank fields are skipped by Line, so an entry with every field blank yields an empty
        // string.
        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// Drops every whitespace character and upper-cases invariantly, e.g. "Data Table" becomes
    /// "DATATABLE".
    /// </summary>
    internal static string Key(string name)
        => new string(name.Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();

    /// <summary>
    /// Linear scan returning the first matching index, or -1 when none match.
    /// </summary>
    private int IndexOf(Func<ManualSectionFile, bool> predicate)
    {
        for (var i = 0; i < file.Sections.Count; i++)
        {
            if (predicate(file.Sections[i])) return i;
        }
        return -1;
    }

    /// <summary>
    /// The clause's own text plus its subtree (deeper clauses in document
    /// order), markdown-headed.
    /// </summary>
    private string Compose(int index)
    {
        var sb = new StringBuilder(file.Sections[index].Text);
        var level = file.Sections[index].Level;
        for (var i = index + 1; i < file.Sections.Count && file.Sections[i].Level > level; i++)
        {
            var section = file.Sections[i];
            // The separator is added only after existing text, so a section with empty own text
            // starts directly with its first child heading.
            if (sb.Length > 0) sb.Append("\n\n");
            // Heading depth is Level + 1 capped at six, so a level-2 section gets "###" and any
            // level of 5 or more gets "######".
            sb.Append(new string('#', System.Math.Min(section.Level + 1, 6))).Append(' ')
              .Append(section.Number).Append(' ').Append(section.Title);
            if (section.Text.Length > 0) sb.Append('\n').Append(section.Text);
        }
        return sb.ToString();
    }

    private static void Line(StringBuilder sb, string label, string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return;
        // Each field becomes a bold label followed by a blank line; the final trailing newlines
        // are trimmed in FormatEntry.
        sb.Append("**").Append(label).Append(":** ").Append(value.Trim()).Append("\n\n");
    }
}

/// <summary>Deserialization shape of the embedded manual (build-time format).</summary>
internal sealed record ManualFile(
    int SchemaVersion,
    string ManualVersion,
    long GeneratedFromDocxBytes,
    List<ManualSectionFile> Sections,
    List<ManualEntry> Entries);

/// <summary>
/// Level alone defines nesting; Number is matched only by exact string equality.
/// </summary>
internal sealed record ManualSectionFile(string Number, string Title, int Level, string Text);
