using Pelrenia.Objects;
using Pelrenia.ProcessCodeBasic.ProcessTextServices;

namespace Pelrenia.Diffractometer.Inscription;
using Math = System.Math;

/// <summary>
/// Reads the <c>Experimental</c> and <c>Simulation</c> paragraphs of an
/// inscription and writes an export's logical lines into one of them.
/// </summary>
/// <remarks>
/// Only the lines of the rewritten objects change. The paragraph's objects of the
/// exported classes, directly under it or under one of its <c>Phase</c> objects,
/// and the comments the export carries too, are taken out. The export's lines are
/// reindented to the paragraph's indentation and put where the first of its direct
/// objects of those classes was, or else right after the paragraph's first line.
/// Every other line is written back as it was, with the inscription's own line
/// endings.
/// </remarks>
public sealed class FpaInscriptionMerger
{
    private readonly IPelreniaTextServices textServices;
    private readonly IPools pools;
    private readonly InscriptionWriter writer;

    /// <summary>
    /// The paragraphs that can be rewritten.
    /// </summary>
    private static readonly string[] ParagraphClasses = { "Experimental", "Simulation" };

    public FpaInscriptionMerger(IPelreniaTextServices textServices, IPools pools)
    {
        // Throws if an argument is null.
        this.textServices = textServices ?? throw new ArgumentNullException(nameof(textServices));
        this.pools = pools ?? throw new ArgumentNullException(nameof(pools));

        this.writer = new InscriptionWriter(textServices, pools);
    }

    /// <summary>
    /// The label of each paragraph that can be rewritten, in the order the
    /// inscription reads them.
    /// </summary>
    public IReadOnlyList<string> ExperimentalNames(string inscription)
    {
        List<string> names = new List<string>();
        names.AddRange(Paragraphs(Parse(inscription)).Select(p => Label(p.Paragraph)));

        return names.AsReadOnly();
    }

    /// <summary>
    /// The exported classes that the paragraph already has objects of, each once.
    /// Empty when it has none.
    /// </summary>
    /// <remarks>
    /// The direct children of the paragraph are looked into, and the children of
    /// its <c>Phase</c> objects.
    /// </remarks>
    public IReadOnlyList<string> ExistingFpaClasses(string inscription, int experimental, FpaExport export)
    {
        // Throws if an argument is null.
        ArgumentNullException.ThrowIfNull(export);

        ObjectFields paragraph = ParagraphAt(Parse(inscription), experimental).Paragraph;
        HashSet<string> exported = ExportedClasses(export);

        List<string> classes = new List<string>();
        foreach ((ObjectFields fields, bool _) in ExistingObjects(paragraph, exported))
        {
            // Classes are compared without regard to case, so "Filter" and "filter" are listed
            // once, under the spelling met first.
            if (!classes.Contains(fields.ObjectClass, StringComparer.OrdinalIgnoreCase))
            {
                classes.Add(fields.ObjectClass);
            }
        }

        return classes;
    }

    /// <summary>
    /// The logical lines of the picked paragraph whose classes can be imported,
    /// as the class and the parameters of each. Empty when it has none.
    /// </summary>
    public IReadOnlyList<FpaExportEntry> ReadFpa(string inscription, int experimental)
    {
        ObjectFields paragraph = ParagraphAt(Parse(inscription), experimental).Paragraph;

        // The lines directly under the paragraph come first, then those of the
        // first Phase under it that has any.
        List<FpaExportEntry> entries = new List<FpaExportEntry>();
        // A null child list is taken as empty, so a paragraph without children gives no entries.
        foreach (ObjectFields line in paragraph.Children ?? new List<ObjectFields>())
        {
            if (line.ObjectClass != null && IsImportable(line.ObjectClass))
            {
                entries.Add(ToEntry(line, FpaPlacement.Experimental));
            }
        }

        // Only the first Phase whose children include an importable class is read; the entries
        // under later Phase objects are ignored even when they differ.
        foreach (ObjectFields phase in paragraph.Children ?? new List<ObjectFields>())
        {
            if (phase.ObjectClass == null || !string.Equals(phase.ObjectClass, "Phase", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            List<FpaExportEntry> onPath = new List<FpaExportEntry>();
            foreach (ObjectFields line in phase.Children ?? new List<ObjectFields>())
            {
                if (line.ObjectClass != null && IsImportable(line.ObjectClass))
                {
                    onPath.Add(ToEntry(line, FpaPlacement.Phase));
                }
            }

            // A Phase with no importable children does not stop the search, so an empty Phase
            // ahead of a filled one is passed over.
            if (onPath.Count > 0)
            {
                entries.AddRange(onPath);
                break;
            }
        }

        return entries;
    }

    /// <summary>
    /// The inscription with the picked paragraph's objects of the exported
    /// classes replaced by <paramref name="export"/>'s logical lines.
    /// </summary>
    /// <param name="inscription">The inscription the experiment's design is in.</param>
    /// <param name="experimental">
    /// The paragraph to write, counted from 0 over the inscription's
    /// <c>Experimental</c> and <c>Simulation</c> paragraphs, in the order the
    /// inscription reads them.
    /// </param>
    /// <param name="export">The logical lines to write.</param>
    /// <param name="replaceExisting">
    /// When <c>false</c>, throws instead of rewriting a paragraph that already has
    /// objects of the exported classes.
    /// </param>
    public string Merge(string inscription, int experimental, FpaExport export, bool replaceExisting)
    {
        // Throws if an argument is null.
        ArgumentNullException.ThrowIfNull(inscription);
        ArgumentNullException.ThrowIfNull(export);

        ObjectFields paragraph = ParagraphAt(Parse(inscription), experimental).Paragraph;

        // A paragraph that already has the export's filter gets the export
        // without its filters.
        if (HasSameFilter(paragraph, export))
        {
            // The filter entries are dropped before the exported classes are gathered, so an
            // existing filter is neither taken out nor written twice.
            export = export with
            {
                Entries = [.. export.Entries.Where(entry => !IsFilter(entry.ObjectClass))]
            };
        }

        HashSet<string> exportedClasses = ExportedClasses(export);
        HashSet<string> exportedComments = ExportedComments(export);

        // The lines of the inscription that are taken out.
        SortedSet<int> anchors = new SortedSet<int>();

        // A comment of the paragraph that the export carries too, or one an
        // earlier export wrote in place of a filter, is taken out.
        foreach (ObjectFields line in paragraph.Children ?? new List<ObjectFields>())
        {
            // Only comments directly under the paragraph are matched; one under a Phase is kept.
            // The comparison ignores the slashes and the blanks around them, but not case.
            if (line.ObjectClass == null && line.Comment != null
                && (exportedComments.Contains(CommentText(line.Comment))
                    || IsLegacyFilterComment(CommentText(line.Comment))))
            {
                anchors.Add(line.Line);
            }
        }

        bool anyExisting = false;
        int? insertAt = null; // The line where the export's lines go.
        foreach ((ObjectFields fields, bool direct) in ExistingObjects(paragraph, exportedClasses))
        {
            // Objects under a Phase are taken out too but never set the insert position, so an
            // export that only replaces Phase children goes right after the paragraph's first
            // line.
            anyExisting = true;
            if (direct)
            {
                // The lines go where the first direct object of an exported class was.
                insertAt = Math.Min(insertAt ?? int.MaxValue, fields.Line);
            }

            // An object's whole block goes, down to the last line of its deepest descendant; lines
            // between children that are not themselves objects are taken out with it.
            for (int line = fields.Line; line <= LastLine(fields); line++)
            {
                anchors.Add(line);
            }
        }

        // This check comes after the objects are gathered but before any text is built, so a
        // refused merge leaves nothing half-written.
        if (anyExisting && !replaceExisting)
        {
            throw new InvalidOperationException(
                "The paragraph already has objects of the exported classes.");
        }

        // The inscription's own lines are kept with their line endings; only the
        // lines taken out and the export's lines differ.
        string newLine = inscription.Contains("\r\n") ? "\r\n" : inscription.Contains('\r') ? "\r" : "\n";
        string[] lines = inscription.Split(newLine);
        // Parsed line numbers count from 1, while the array counts from 0.
        string paragraphIndent = Leading(lines[paragraph.Line - 1]);
        string unit = IndentUnit(paragraph, lines, paragraphIndent);

        // The export's lines, reindented to sit under the paragraph.
        string[] replacement = textServices.GetPelreniaText(writer.BuildObjects(export), 1)
            .Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None)
            .Select(line => Reindent(line, paragraphIndent, unit))
            .ToArray();

        // With no direct object to replace, the export goes on the line after the paragraph's
        // header. For a header on line 7 this is line 8, ahead of whatever was there.
        int position = insertAt ?? paragraph.Line + 1;
        List<string> output = new List<string>(lines.Length + replacement.Length);
        for (int index = 0; index < lines.Length; index++)
        {
            int number = index + 1;
            // The replacement is put before the original line at that position, even when that
            // line is itself taken out. Lines taken out therefore never move it.
            if (number == position)
            {
                output.AddRange(replacement);
            }

            if (!anchors.Contains(number))
            {
                output.Add(lines[index]);
            }
        }

        // This happens only when the paragraph's header is the last line, so position is one past
        // the end and the loop never reached it.
        if (position > lines.Length)
        {
            output.AddRange(replacement);
        }

        return string.Join(newLine, output);
    }

    /// <summary>
    /// Reads the inscription into its objects.
    /// </summary>
    private List<ObjectFields> Parse(string inscription)
    {
        // Throws if an argument is null.
        ArgumentNullException.ThrowIfNull(inscription);

        // The pools are given the inscription's lines before it is read.
        pools.SetLines(Methods.GetLineList(inscription));

        string text = inscription;
        return textServices.GetObjects(ref text, pools);
    }

    /// <summary>
    /// Every paragraph that can be rewritten, with the depth it is at: 0 for one
    /// directly under the inscription, 1 for one under an object that is directly
    /// under it, and so on.
    /// </summary>
    private static List<(ObjectFields Paragraph, int Depth)> Paragraphs(List<ObjectFields> objects)
    {
        List<(ObjectFields Paragraph, int Depth)> found = new List<(ObjectFields, int)>();
        Collect(objects, 0, found);
        return found;
    }

    internal static void Collect(List<ObjectFields>? list, int depth, List<(ObjectFields Paragraph, int Depth)> found)
    {
        foreach (ObjectFields fields in list ?? new List<ObjectFields>())
        {
            if (fields.ObjectClass == null)
            {
                continue;
            }

            if (ParagraphClasses.Contains(fields.ObjectClass, StringComparer.OrdinalIgnoreCase))
            {
                found.Add((fields, depth));
                // A paragraph nested inside another is never listed, so the indexes count only the
                // outermost ones along each path.
                continue; // A paragraph's children are not searched.
            }

            // Any other object is searched through, so a paragraph inside an unrelated block
            // counts and gets depth 1 or more.
            Collect(fields.Children, depth + 1, found);
        }
    }

    private static (ObjectFields Paragraph, int Depth) ParagraphAt(List<ObjectFields> objects, int index)
    {
        List<(ObjectFields Paragraph, int Depth)> paragraphs = Paragraphs(objects);
        if (index < 0 || index >= paragraphs.Count)
        {
            // A negative index or one past the end throws here, before any text is built.
            throw new ArgumentOutOfRangeException(
                nameof(index), index, $"The inscription has {paragraphs.Count} Experimental or Simulation paragraph(s).");
        }

        return paragraphs[index];
    }

    /// <summary>
    /// The paragraph's class followed by its parameters.
    /// </summary>
    private static string Label(ObjectFields paragraph)
    {
        // The parameters are joined in the order of their positions, not the order of the list. A
        // paragraph with none is labelled by its class alone.
        string title = string.Join(" ",
            (paragraph.Parameters ?? new List<(NodeType NodeType, string Value, int Index)>())
                .OrderBy(p => p.Index)
                .Select(p => p.Value));

        return title.Length == 0 ? paragraph.ObjectClass : paragraph.ObjectClass + " " + title;
    }

    private static int LastLine(ObjectFields fields)
    {
        int last = fields.Line;
        foreach (ObjectFields child in fields.Children ?? new List<ObjectFields>())
        {
            last = Math.Max(last, LastLine(child));
        }

        return last;
    }

    /// <summary>
    /// The blanks and tabs a line begins with.
    /// </summary>
    private static string Leading(string line)
    {
        return line.Substring(0, line.Length - line.TrimStart(' ', '\t').Length);
    }

    /// <summary>
    /// The indentation of one level in the paragraph: what the first of its
    /// indented children has beyond the paragraph's own; failing that, four spaces
    /// when the paragraph's indentation has a space, a tab otherwise.
    /// </summary>
    private static string IndentUnit(ObjectFields paragraph, string[] lines, string paragraphIndent)
    {
        foreach (ObjectFields child in paragraph.Children ?? new List<ObjectFields>())
        {
            // A line number outside the inscription is skipped rather than read, so a stale child
            // cannot throw here.
            if (child.Line < 1 || child.Line > lines.Length)
            {
                continue;
            }

            string text = lines[child.Line - 1];
            if (text.Trim().Length == 0)
            {
                continue;
            }

            string indent = Leading(text);
            // An indentation that does not extend the paragraph's own one (a child written with
            // tabs under a paragraph indented with spaces) is passed over.
            if (indent.Length > paragraphIndent.Length && indent.StartsWith(paragraphIndent, StringComparison.Ordinal))
            {
                return indent.Substring(paragraphIndent.Length);
            }
        }

        // With no indented child to go by, a paragraph indented with spaces gets four spaces, and
        // one at column 0 or indented with tabs gets a tab.
        return paragraphIndent.Contains(' ') ? "    " : "\t";
    }

    /// <summary>
    /// A written line with the paragraph's indentation in front and each of its
    /// leading tabs replaced by one level of the paragraph's indentation.
    /// </summary>
    private static string Reindent(string line, string paragraphIndent, string unit)
    {
        // An empty line stays empty, so blank lines in the written text carry no trailing
        // indentation.
        if (line.Length == 0)
        {
            return line;
        }

        // Only leading tabs count as levels; spaces after them are kept as written. For example,
        // two tabs under a four-space paragraph with unit "    " give twelve spaces.
        int tabs = 0;
        while (tabs < line.Length && line[tabs] == '\t')
        {
            tabs++;
        }

        return paragraphIndent + string.Concat(Enumerable.Repeat(unit, tabs)) + line.Substring(tabs);
    }

    /// <summary>
    /// The exported objects the paragraph already has, and whether each is a
    /// direct child (rather than one under a <c>Phase</c>).
    /// </summary>
    private static IEnumerable<(ObjectFields Fields, bool Direct)> ExistingObjects(ObjectFields paragraph, HashSet<string> exported)
    {
        foreach (ObjectFields child in paragraph.Children ?? new List<ObjectFields>())
        {
            if (child.ObjectClass == null)
            {
                continue;
            }

            // A direct child of an exported class is yielded as a whole and not searched further,
            // so its own children go out with its block rather than one by one.
            if (exported.Contains(child.ObjectClass))
            {
                yield return (child, true);
                continue;
            }

            // The children of a Phase are looked into too.
            if (string.Equals(child.ObjectClass, "Phase", StringComparison.OrdinalIgnoreCase))
            {
                foreach (ObjectFields fields in child.Children ?? new List<ObjectFields>())
                {
                    if (fields.ObjectClass != null && exported.Contains(fields.ObjectClass))
                    {
                        yield return (fields, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Whether a class is the filter class.
    /// </summary>
    private static bool IsFilter(string objectClass)
    {
        return string.Equals(objectClass, "Filter", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Whether a direct child of the paragraph is a filter whose first parameter
    /// names the same file as the first parameter of the export's first filter.
    /// </summary>
    private static bool HasSameFilter(ObjectFields paragraph, FpaExport export)
    {
        FpaExportEntry? filter = export.Entries.FirstOrDefault(entry => IsFilter(entry.ObjectClass));
        // An export without a filter, or with one that has no parameters, never counts as
        // matching.
        if (filter == null || filter.Parameters.Count == 0)
        {
            return false;
        }

        string filename = Unquote(filter.Parameters[0].Text);
        foreach (ObjectFields fields in paragraph.Children ?? new List<ObjectFields>())
        {
            if (!IsFilter(fields.ObjectClass))
            {
                continue;
            }

            // The first parameter is taken by position, whatever order the list holds.
            string? text = (fields.Parameters ?? new List<(NodeType NodeType, string Value, int Index)>())
                .OrderBy(p => p.Index)
                .Select(p => p.Value)
                .FirstOrDefault();

            // The texts are compared without their quotes, ignoring case.
            if (text != null
                && string.Equals(Unquote(text), filename, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The text of a string literal without its double quotes and the blanks
    /// around it and inside them.
    /// </summary>
    private static string Unquote(string text)
    {
        // The blanks are trimmed on both sides of the quotes, so ' "a.txt" ' and '"a.txt"' give
        // the same name.
        return text.Trim().Trim('"').Trim();
    }

    /// <summary>
    /// Whether a comment is the one an earlier export wrote in place of an
    /// incident or diffracted beam K-beta filter.
    /// </summary>
    private static bool IsLegacyFilterComment(string text)
    {
        // Both the start and the end must match exactly, with the same case, so an edited wording
        // is kept as an ordinary comment.
        return (text.StartsWith("Incident beam K-beta filter (", StringComparison.Ordinal)
                || text.StartsWith("Diffracted beam K-beta filter (", StringComparison.Ordinal))
               && text.EndsWith("the language has no object for it, so it is not written.", StringComparison.Ordinal);
    }

    private static HashSet<string> ExportedClasses(FpaExport export)
    {
        return new HashSet<string>(
            export.Entries.Where(e => !e.IsComment).Select(e => e.ObjectClass),
            StringComparer.OrdinalIgnoreCase);
    }

    private static HashSet<string> ExportedComments(FpaExport export)
    {
        return new HashSet<string>(
            export.Entries.Where(e => e.IsComment).Select(e => CommentText(e.Comment)),
            StringComparer.Ordinal);
    }

    /// <summary>
    /// The text of a comment without its two slashes.
    /// </summary>
    private static string CommentText(string comment)
    {
        string text = comment.Trim();
        // Only one leading "//" is stripped. "// x" and "//x" give the same text, so the writer's
        // "// " marker still matches.
        return text.StartsWith("//", StringComparison.Ordinal) ? text[2..].Trim() : text;
    }

    /// <summary>
    /// Whether objects of a class can be imported.
    /// </summary>
    internal static bool IsImportable(string objectClass)
    {
        return FpaImport.ImportableClasses.Contains(objectClass, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// An object as an export entry: its class and its parameters in order, each
    /// with the value its text is worth.
    /// </summary>
    internal static FpaExportEntry ToEntry(ObjectFields fields, FpaPlacement placement)
    {
        return new FpaExportEntry
        {
            ObjectClass = fields.ObjectClass,
            Parameters =
            [
                .. (fields.Parameters ?? new List<(NodeType NodeType, string Value, int Index)>())
                    .OrderBy(p => p.Index)
                    .Select(p => new FpaParameter("", p.Value, FpaValueReader.Evaluate(p.Value)))
            ],
            Placement = placement
        };
    }
}
