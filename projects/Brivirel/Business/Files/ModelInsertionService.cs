using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Pelrenia;
using Pelrenia.Objects;
using Pelrenia.ProcessCodeBasic;
using Brivirel.Models.Basic;
namespace Brivirel.Business.Files;

/// <remarks>
/// The inscription is parsed with Pelrenia's own services, the marker that asks for
/// identifier verification is stripped from each fragment, and each inserted phase routine
/// goes through
/// <see cref="PelreniaTextServices.VerifyUniqueIdentifiersAndUpdate(string,string,IPools?)"/>
/// so its identifiers are made unique against the model.
/// 
/// Everything is computed on the whole inscription and compared; the result is returned as
/// one edit span.
/// </remarks>
public sealed class ModelInsertionService : IModelInsertionService
{
    /// <remarks>All parses share one pools instance, so they are serialised.</remarks>
    private readonly Lock gate = new();

    private readonly PelreniaTextServices textServices;
    private readonly Pools pools;

    public ModelInsertionService()
    {
		// The pools are built on this instance's process-text services, so they belong together.
		textServices = new PelreniaTextServices();
        this.pools = new Pools(textServices);
    }

    public IReadOnlyList<string> ExperimentalLabels(string inscription)
    {
        ArgumentNullException.ThrowIfNull(inscription);
        // Parsing sets the lines on the shared pools, so two calls at once would overwrite each
        // other's state.
        lock (gate)
        {
            return Paragraphs(Parse(inscription)).Select(Label).ToArray();
        }
    }

    public int? ExperimentalIndexOf(string inscription, string dataFile)
    {
        ArgumentNullException.ThrowIfNull(inscription);
        ArgumentException.ThrowIfNullOrWhiteSpace(dataFile);
        lock (gate)
        {
            return IndexOfFile(Paragraphs(Parse(inscription)), dataFile);
        }
    }

    public ModelInsertionPlan Plan(string inscription, ModelInsertionRequest request)
    {
        ArgumentNullException.ThrowIfNull(inscription);
        ArgumentNullException.ThrowIfNull(request);
        lock (gate)
        {
            return request.Kind switch
            {
                ModelInsertionKind.DataFiles => PlanDataFiles(inscription, request),
                ModelInsertionKind.Phases => PlanPhases(inscription, request),
                ModelInsertionKind.ExperimentalChildren => PlanExperimentalChildren(inscription, request),
                ModelInsertionKind.WholeExperimental => PlanWholeExperimental(inscription, request),
                _ => throw new ArgumentOutOfRangeException(nameof(request), request.Kind, null),
            };
        }
    }

    // -- planning ---------------------------------------------------------

    /// <summary>
    /// Swaps the data files of the model's Experimental (the one that declares one of them, else
    /// the last) for the selected ones, its body kept; the old first line is the removed text. A
    /// model with no Experimental gets an <c>Experimental "file"</c> paragraph for each data file
    /// at the end of the inscription.
    /// </summary>
    private ModelInsertionPlan PlanDataFiles(string inscription, ModelInsertionRequest request)
    {
        // Blank names are dropped and duplicates are merged without regard to case, so "A.dat" and
        // "a.dat" produce one paragraph.
        List<string> wanted = request.DataFiles.Where(f => !string.IsNullOrWhiteSpace(f))
                                               .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        if (wanted.Count == 0)
        {
            return ModelInsertionPlan.Fail(inscription, "No data file was selected.");
        }

        // File names are compared unquoted and case-insensitively.
        HashSet<string> present = new(StringComparer.OrdinalIgnoreCase);
        List<ObjectFields> experimentals = Paragraphs(Parse(inscription)).Where(IsExperimental).ToList();
        foreach (ObjectFields paragraph in experimentals)
        {
            present.UnionWith(FileNames(paragraph));
        }

        List<string> missing = wanted.Where(f => !present.Contains(f)).ToList();
        if (missing.Count == 0)
        {
            return NoChange(inscription, $"{JoinNames(wanted)} {(wanted.Count == 1 ? "is" : "are")} already in the model.");
        }

        string newLine = NewLine(inscription);
        ObjectFields? target = experimentals.LastOrDefault(p => FileNames(p).Intersect(wanted, StringComparer.OrdinalIgnoreCase).Any())
            ?? experimentals.LastOrDefault();
        if (target != null)
        {
            string[] lines = inscription.Split(newLine);
            string removed = lines[target.Line - 1];
            string header = Leading(removed) + "Experimental " + string.Join(" ", wanted.Select(f => $"\"{f}\""));
            return Done(inscription, Splice(lines, target.Line, target.Line, target.Line, [header], newLine), target.Line,
                $"Replaced {Label(target)} with the Experimental for {JoinNames(wanted)}.") with { RemovedText = removed.Trim() };
        }
        // Each missing file gets its own paragraph, with a blank line between one paragraph and
        // the next.
        string[] block = missing.Select(f => $"Experimental \"{f}\"").ToArray();
        string newText = AppendAtEnd(inscription, newLine, string.Join(newLine + newLine, block), out int inserted);
        return Done(inscription, newText, inserted, $"Added Experimental for {JoinNames(missing)}.");
    }

    private ModelInsertionPlan PlanPhases(string inscription, ModelInsertionRequest request)
    {
        if (request.Phases.Count == 0)
        {
            return ModelInsertionPlan.Fail(inscription, "No phase was selected.");
        }
        string PhaseWord(List<string> names) => names.Count == 1 ? "phase" : "phases";
        string newLine = NewLine(inscription);
        string text = inscription;

        List<ObjectFields> paragraphs = Paragraphs(Parse(inscription));
        string? firstFile = request.DataFiles.FirstOrDefault();
        int? fileIndex = string.IsNullOrWhiteSpace(firstFile) ? null : IndexOfFile(paragraphs, firstFile!);

        // No Experimental for the file yet: begin one at the end with the fragment nested in it.
        if (request.ExperimentalIndex == null && !string.IsNullOrWhiteSpace(firstFile) && fileIndex == null)
        {
            List<(int Indent, string Text)> shifted = Normalize(ClearMarker(request.Fragment ?? string.Empty));
            if (shifted.Count == 0)
            {
                return ModelInsertionPlan.Fail(inscription, $"The model has no Experimental for {firstFile}. Use the data file in the model first.");
            }
            string block = $"Experimental \"{firstFile}\"{newLine}" + string.Join(newLine, Reindent(shifted, "\t", "\t"));
            text = AppendAtEnd(inscription, newLine, block, out _);
            paragraphs = Paragraphs(Parse(text));
            // The fragment has been written into the new paragraph once already. The loop below
            // then finds it by name and replaces it, so it is not inserted twice.
            fileIndex = paragraphs.Count - 1;
        }

        if (paragraphs.Count == 0)
        {
            return ModelInsertionPlan.Fail(inscription, $"The model has no Experimental paragraph. Use a data file in the model first.");
        }
        // The index is chosen in this order: the caller's explicit index, then the paragraph
        // declaring the first data file, then the last paragraph.
        int index = request.ExperimentalIndex ?? fileIndex ?? paragraphs.Count - 1;
        if (index < 0 || index >= paragraphs.Count)
        {
            return ModelInsertionPlan.Fail(inscription, $"The model has {UiText.Count(paragraphs.Count, "Experimental paragraph")}.");
        }

        string label = Label(paragraphs[index]);
        List<string> added = new();
        List<string> replaced = new();
        string? first = null;

        foreach (PhaseFragment phase in request.Phases)
        {
            List<(int Indent, string Text)> shifted = Normalize(ClearMarker(phase.Text));
            if (shifted.Count == 0)
            {
                // A phase whose text is empty after the marker is cleared is skipped and reported
                // as neither added nor replaced.
                continue;
            }
            // The name in the text is the routine's own, which may differ from the item the
            // selection came from.
            string? name = PhaseName(shifted) ?? phase.Name;
            // The reported line follows the first phase that had any content, even if a later
            // phase changes the text more.
            first ??= name;

            // The text is split and parsed again on each pass, because an earlier phase in the
            // same request has moved the line numbers of everything after it.
            string[] current = text.Split(newLine);
            // The paragraph index stays valid across passes, because edits stay inside that
            // paragraph and never add or remove a top-level paragraph.
            ObjectFields scope = Paragraphs(Parse(text))[index];

            // The phase of the same name, if there already is one, is replaced.
            ObjectFields? old = null;
            foreach (ObjectFields c in scope.Children ?? new List<ObjectFields>())
            {
                if (c.ObjectClass != null
                    && string.Equals(c.ObjectClass, "Phase", StringComparison.OrdinalIgnoreCase)
                    && string.Equals(FirstParameter(c), name, StringComparison.OrdinalIgnoreCase))
                {
                    old = c;
                    break;
                }
            }
            // With no match, removeFrom 0 and removeTo -1 make Splice remove nothing.
            int removeFrom = old?.Line ?? 0;
            int removeTo = old == null ? -1 : LastContentLine(old);

            // Identifiers are made unique against the text without the phase being replaced.
            string horizon = string.Join(newLine, current.Where((_, i) => i + 1 < removeFrom || i + 1 > removeTo));

            // The fragment is joined with tabs only so the text services can read it; it is
            // normalized again afterwards, so the tab choice does not reach the output.
            shifted = Normalize(textServices.VerifyUniqueIdentifiersAndUpdate(
                horizon, Join(shifted, "\t", newLine), pools));

            string parent = Leading(current[scope.Line - 1]);
            string unit = IndentUnit(scope, current, parent);
            string[] block2 = Reindent(shifted, parent + unit, unit);

            // A new phase goes right after the paragraph's last non-blank line. A replaced phase
            // goes back where the old one started, so the order of the children does not change.
            int insertAt = old == null ? LastContentLine(scope) + 1 : removeFrom;
            text = Splice(current, removeFrom, removeTo, insertAt, block2, newLine);
            (old == null ? added : replaced).Add(name);
        }

        // Comparing the texts is the only way to detect no change: a phase replaced by identical
        // text gives back the same inscription.
        if (text == inscription)
        {
            // The message lists the requested names, not the names read from the phase texts.
            return NoChange(inscription, $"{JoinNames(request.Phases.Select(p => p.Name).ToList())} {(request.Phases.Count == 1 ? "is" : "are")} already in the model.");
        }

        // The reported line is that of the first inserted phase.
        ObjectFields target = Paragraphs(Parse(text))[index];
        // If the first phase can no longer be found by name, for example when its name could not
        // be read, the reported line stays 0.
        int targetLine = 0;
        foreach (ObjectFields child in target.Children ?? new List<ObjectFields>())
        {
            if (child.ObjectClass != null
                && string.Equals(child.ObjectClass, "Phase", StringComparison.OrdinalIgnoreCase)
                && string.Equals(FirstParameter(child), first, StringComparison.OrdinalIgnoreCase))
            {
                targetLine = child.Line;
                break;
            }
        }
        List<string> actions = new();
        if (added.Count > 0) { actions.Add($"Added {PhaseWord(added)} {JoinNames(added)}"); }
        if (replaced.Count > 0) { actions.Add($"{(added.Count > 0 ? "replaced" : "Replaced")} {PhaseWord(replaced)} {JoinNames(replaced)}"); }
        return Done(inscription, text, targetLine, $"{string.Join(" and ", actions)} in {label}.");
    }

    /// <summary>
    /// Finds the Experimental that declares the data file and replaces its children of the
    /// classes the request names with the fragment; the fragment goes where the first of them
    /// was, or after the paragraph's last line. When no Experimental declares the file, one is
    /// begun at the end of the inscription with the fragment nested in it.
    /// </summary>
    private ModelInsertionPlan PlanExperimentalChildren(string inscription, ModelInsertionRequest request)
    {
        string? file = request.DataFiles.FirstOrDefault();
        if (string.IsNullOrWhiteSpace(file))
        {
            return ModelInsertionPlan.Fail(inscription, "No data file was selected.");
        }
        List<(int Indent, string Text)> shifted = Normalize(ClearMarker(request.Fragment ?? string.Empty));
        if (shifted.Count == 0)
        {
            return ModelInsertionPlan.Fail(inscription, "There is nothing to apply.");
        }
        string label = string.IsNullOrWhiteSpace(request.Label) ? "the result" : request.Label!;
        string newLine = NewLine(inscription);

        ObjectFields? experimental = null;
        foreach (ObjectFields paragraph in Paragraphs(Parse(inscription)))
        {
            if (IsExperimental(paragraph) && FileNames(paragraph).Contains(file!, StringComparer.OrdinalIgnoreCase))
            {
                experimental = paragraph;
                break;
            }
        }

        if (experimental is not ObjectFields target)
        {
            // A result for a file the model does not declare yet: a new experimental block,
            // the result nested in it, at the end of the inscription.
            string block = $"Experimental \"{file}\"{newLine}" + string.Join(newLine, Reindent(shifted, "\t", "\t"));
            string appended = AppendAtEnd(inscription, newLine, block, out int at);
            return Done(inscription, appended, at, $"Applied {label} to a new Experimental for {file}.");
        }

        // Remove the classes the result covers.
        string[] lines = inscription.Split(newLine);
        HashSet<string> replaced = new(request.ReplaceClasses, StringComparer.OrdinalIgnoreCase);
        SortedSet<int> cut = new();
        int? insertAt = null;
        foreach (ObjectFields child in target.Children ?? new List<ObjectFields>())
        {
            if (child.ObjectClass != null && replaced.Contains(child.ObjectClass))
            {
                // The fragment goes where the first replaced child started. With no match, it goes
                // after the paragraph's last non-blank line.
                insertAt ??= child.Line;
                // Lines are cut from the child's own line through its last non-blank line. Blank
                // children are ignored, so trailing blank lines stay in place.
                for (int line = child.Line; line <= LastContentLine(child); line++)
                {
                    cut.Add(line);
                }
            }
        }

        string parent = Leading(lines[target.Line - 1]);
        string unit = IndentUnit(target, lines, parent);
        string[] result = Reindent(shifted, parent + unit, unit);
        int place = insertAt ?? LastContentLine(target) + 1;
        List<string> kept = new(lines.Length + result.Length);
        for (int i = 0; i < lines.Length; i++)
        {
            int number = i + 1;
            // The result goes in before the line at place, even when that line is itself cut, so
            // it takes the spot of the first removed child.
            if (number == place)
            {
                kept.AddRange(result);
            }
            if (!cut.Contains(number))
            {
                kept.Add(lines[i]);
            }
        }
        // When place is past the end, as happens when the paragraph's last content is the file's
        // last line, the block is appended after the loop.
        if (place > lines.Length)
        {
            kept.AddRange(result);
        }

        string newText = string.Join(newLine, kept);
        if (newText == inscription)
        {
            return NoChange(inscription, $"The {label} is already in the model.");
        }
        // Cut lines before place shift the inserted block up. For example, if place is 10 and
        // lines 4 to 6 were cut, the block starts at line 7.
        int insertedLine = place - cut.Count(l => l < place);
        return Done(inscription, newText, insertedLine, $"Applied {label} to {Label(target)}.");
    }

    /// <summary>
    /// Puts the whole Experimental in place: a new one for the file when there is none,
    /// otherwise the body of the existing one is replaced by the result, its first line kept.
    /// </summary>
    private ModelInsertionPlan PlanWholeExperimental(string inscription, ModelInsertionRequest request)
    {
        string? file = request.DataFiles.FirstOrDefault();
        if (string.IsNullOrWhiteSpace(file))
        {
            return ModelInsertionPlan.Fail(inscription, "No data file was selected.");
        }
        List<(int Indent, string Text)> shifted = Normalize(ClearMarker(request.Fragment ?? string.Empty));
        if (shifted.Count == 0)
        {
            return ModelInsertionPlan.Fail(inscription, "There is nothing to apply.");
        }
        string label = string.IsNullOrWhiteSpace(request.Label) ? "result" : request.Label!;
        string newLine = NewLine(inscription);

        List<ObjectFields> paragraphs = Paragraphs(Parse(inscription));
        int? index = IndexOfFile(paragraphs, file!);
        if (index == null)
        {
            string block = $"Experimental \"{file}\"{newLine}" + string.Join(newLine, Reindent(shifted, "\t", "\t"));
            string appended = AppendAtEnd(inscription, newLine, block, out int at);
            return Done(inscription, appended, at, $"Applied the {label} to a new Experimental for {file}.");
        }

        ObjectFields previous = paragraphs[index.Value];
        string[] lines = inscription.Split(newLine);
        string newIndent = Leading(lines[previous.Line - 1]);
        string unit = IndentUnit(previous, lines, newIndent);
        string[] block2 = Reindent(shifted, newIndent + unit, unit);
        int end = LastContentLine(previous);
        // The range end is exclusive and 0-based, so the slice runs from the first body line to
        // the last content line inclusive, in 1-based numbering.
        string removed = string.Join(newLine, lines[previous.Line..end]);   // 0-based exclusive end
        // The header line is kept, and the body from the next line through the last content line
        // is replaced. A paragraph with no body removes nothing and inserts after the header.
        string newText = Splice(lines, previous.Line + 1, end, previous.Line + 1, block2, newLine);
        if (newText == inscription)
        {
            return NoChange(inscription, $"The {label} is already in the model.");
        }
        return Done(inscription, newText, previous.Line, $"Replaced {Label(previous)} with the {label}.") with
        {
            RemovedText = removed.Trim().Length == 0 ? null : removed
        };
    }

    // -- parsing and reading ----------------------------------------------
    private List<ObjectFields> Parse(string inscription)
    {
        // The text services read the line list from the pools, so it is set before the objects are
        // parsed.
        pools.SetLines(Methods.GetLineList(inscription));
        return textServices.GetObjects(ref inscription, pools);
    }

    private static readonly string[] ParagraphClasses = { "Experimental", "Simulation" };

    /// <summary>
    /// The inscription's top-level paragraphs, in file order. Top-level objects of other
    /// classes are skipped.
    /// </summary>
    private static List<ObjectFields> Paragraphs(List<ObjectFields> objects)
    {
        List<ObjectFields> paragraphs = new();
        foreach (ObjectFields o in objects)
        {
            if (o.ObjectClass != null && ParagraphClasses.Contains(o.ObjectClass, StringComparer.OrdinalIgnoreCase))
            {
                paragraphs.Add(o);
            }
        }
        return paragraphs;
    }

    private static bool IsExperimental(ObjectFields paragraph) =>
        string.Equals(paragraph.ObjectClass, "Experimental", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The data file names an Experimental paragraph declares, unquoted; empty ones are skipped.
    /// </summary>
    private static IEnumerable<string> FileNames(ObjectFields paragraph) =>
        (paragraph.Parameters ?? new())
            .Select(p => Unquote(p.Value)).Where(v => v.Length > 0);

    private static int? IndexOfFile(List<ObjectFields> paragraphs, string file)
    {
        for (int i = 0; i < paragraphs.Count; i++)
        {
            if (IsExperimental(paragraphs[i]) && FileNames(paragraphs[i]).Contains(file, StringComparer.OrdinalIgnoreCase))
            {
                return i;
            }
        }
        return null;
    }

    /// <summary>
    /// The first parameter of an object, unquoted.
    /// </summary>
    private static string? FirstParameter(ObjectFields fields) =>
        (fields.Parameters ?? new()).OrderBy(p => p.Index).Select(p => Unquote(p.Value)).FirstOrDefault();

    /// <summary>
    /// Whitespace is trimmed first and then quotes, so ' "a b" ' becomes "a b".
    /// </summary>
    private static string Unquote(string value) => value.Trim().Trim('"');

    /// <remarks>
    /// The paragraph's class, followed by its parameters when it has any.
    /// </remarks>
    private static string Label(ObjectFields paragraph)
    {
        string parameters = string.Join(" ",
            (paragraph.Parameters ?? new()).OrderBy(p => p.Index).Select(p => p.Value));
        return parameters.Length == 0 ? paragraph.ObjectClass! : $"{paragraph.ObjectClass} {parameters}";
    }

    private static int LastContentLine(ObjectFields fields)
    {
        // Blank children are skipped so that the trailing blank lines of a paragraph do not count
        // as part of it.
        int last = fields.Line;
        foreach (ObjectFields child in fields.Children ?? new List<ObjectFields>())
        {
            if (child.ObjectClass != null || !string.IsNullOrWhiteSpace(child.Comment))
            {
                last = Math.Max(last, LastContentLine(child));
            }
        }
        return last;
    }

    /// <summary>
    /// The line break the text uses; the platform's when it has none.
    /// </summary>
    private static string NewLine(string text)
    {
        // "\r\n" is checked before '\n' and '\r', because a text that contains it also contains
        // both single characters.
        if (text.Contains("\r\n"))
        {
            return "\r\n";
        }
        if (text.Contains('\n'))
        {
            return "\n";
        }
        if (text.Contains('\r'))
        {
            return "\r";
        }
        return Environment.NewLine;
    }

    // -- text manipulation ------------------------------------------------
    /// <summary>
    /// Strips the marker that asks for identifier verification; when it is still found
    /// after that, the whole first line is dropped.
    /// </summary>
    private string ClearMarker(string fragment)
    {
        string text = fragment ?? string.Empty;
        if (textServices.NeedVerifyIdentifiersFromClipBoard(text))
        {
            text = textServices.ClearFirstLineNeedVerifyIdentifiers(text);
            if (textServices.NeedVerifyIdentifiersFromClipBoard(text))
            {
                // The marker line could not be cleared by the text services, so everything up to
                // the first line break is dropped; a fragment with no line break becomes empty.
                int eol = text.IndexOfAny(new[] { '\r', '\n' });
                text = eol < 0 ? string.Empty : text[eol..].TrimStart('\r', '\n');
            }
        }
        return text;
    }

    /// <summary>
    /// The fragment as (indentation level, text) pairs, blank lines kept, with the leading
    /// and trailing blank lines removed and the least indented line taken as level 0.
    /// </summary>
    private static List<(int Indent, string Text)> Normalize(string fragment)
    {
        List<(int, string)> lines = new();
        foreach (string raw in fragment.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None))
        {
            string text = raw.TrimStart(' ', '\t').TrimEnd();
            if (text.Length == 0)
            {
                lines.Add((-1, string.Empty));
                continue;
            }
            int tabs = 0, spaces = 0;
            foreach (char c in raw)
            {
                if (c == '\t') { tabs++; spaces = 0; }
                else if (c == ' ') { if (++spaces == 4) { tabs++; spaces = 0; } }
                else { break; }
            }
            if (spaces > 0) { tabs++; }
            lines.Add((tabs, text));
        }
        // Blank lines at either end are dropped here, so an empty or all-blank fragment yields an
        // empty list, which each caller treats as nothing to insert.
        while (lines.Count > 0 && lines[0].Item1 < 0) { lines.RemoveAt(0); }
        while (lines.Count > 0 && lines[^1].Item1 < 0) { lines.RemoveAt(lines.Count - 1); }
        if (lines.Count == 0)
        {
            return lines;
        }
        // Blank lines carry level -1 and are left out of the minimum, so a fragment indented by
        // two levels throughout comes back with its least indented line at level 0 and the blank
        // lines still blank.
        int min = lines.Where(l => l.Item1 >= 0).Min(l => l.Item1);
        return lines.Select(l => l.Item1 < 0 ? l : (l.Item1 - min, l.Item2)).ToList();
    }

    /// <summary>
    /// The name of a phase: the word after <c>Phase</c>, or the quoted text when the name
    /// is quoted.
    /// </summary>
    private static string? PhaseName(List<(int Indent, string Text)> lines)
    {
        string first = lines[0].Text;
        if (!first.StartsWith("Phase", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        // Only five characters are skipped, so "Phasex y" would give "x". The name ends at a
        // space, a tab or a '/'.
        string rest = first[5..].TrimStart();
        if (rest.StartsWith('"'))
        {
            int end = rest.IndexOf('"', 1);
            // An unclosed quote gives no name, and the caller then uses the selected item's name
            // instead.
            return end > 0 ? rest[1..end] : null;
        }
        int cut = rest.IndexOfAny(new[] { ' ', '\t', '/' });
        string name = cut < 0 ? rest : rest[..cut];
        return name.Length == 0 ? null : name;
    }

    private static string Join(List<(int Indent, string Text)> lines, string unit, string newLine) =>
        string.Join(newLine, lines.Select(l => l.Indent < 0 ? string.Empty : string.Concat(Enumerable.Repeat(unit, l.Indent)) + l.Text));

    private static string[] Reindent(List<(int Indent, string Text)> lines, string baseIndent, string unit) =>
        lines.Select(l => l.Indent < 0 ? string.Empty : baseIndent + string.Concat(Enumerable.Repeat(unit, l.Indent)) + l.Text).ToArray();

    /// <summary>
    /// The leading whitespace of a line as written: tabs and spaces kept as they are, so a
    /// block re-indented with this is consistent with the parent's own children.
    /// </summary>
    private static string Leading(string line) =>
        line[..^line.TrimStart(' ', '\t').Length];

    /// <summary>
    /// The string that turns one indentation level into the next inside a paragraph: read
    /// from its own children; when none shows it, four spaces if the paragraph is indented
    /// with spaces, a tab otherwise.
    /// </summary>
    private static string IndentUnit(ObjectFields paragraph, string[] lines, string paragraphIndent)
    {
        foreach (ObjectFields child in paragraph.Children ?? new List<ObjectFields>())
        {
            // Children whose lines are outside the text are skipped, and so are blank children.
            // The unit is taken only from a child whose indentation extends the paragraph's own.
            if (child.Line is >= 1 && child.Line <= lines.Length)
            {
                string raw = lines[child.Line - 1];
                if (raw.Trim().Length != 0)
                {
                    string childIndent = Leading(raw);
                    if (childIndent.Length > paragraphIndent.Length
                        && childIndent.StartsWith(paragraphIndent, StringComparison.Ordinal))
                    {
                        return childIndent[paragraphIndent.Length..];
                    }
                }
            }
        }
        // A paragraph with no usable child uses four spaces if its own indentation has a space,
        // and a tab otherwise; a top-level paragraph with no indentation gets a tab.
        return paragraphIndent.Contains(' ') ? "    " : "\t";
    }

    /// <summary>
    /// Replaces lines <paramref name="removeFrom"/>..<paramref name="removeTo"/> (1-based,
    /// inclusive) with <paramref name="block"/> inserted as of line <paramref name="insertAt"/>.
    /// </summary>
    private static string Splice(string[] lines, int removeFrom, int removeTo, int insertAt, string[] block, string newLine)
    {
        List<string> kept = new(lines.Length + block.Length);
        for (int i = 0; i < lines.Length; i++)
        {
            int number = i + 1;
            if (number == insertAt)
            {
                kept.AddRange(block);
            }
            if (number < removeFrom || number > removeTo)
            {
                kept.Add(lines[i]);
            }
        }
        if (insertAt > lines.Length)
        {
            kept.AddRange(block);
        }
        return string.Join(newLine, kept);
    }

    /// <summary>
    /// Appends a paragraph at the end, one blank line between it and what precedes it,
    /// keeping a final line break when the inscription had one. <paramref name="insertedLine"/>
    /// is the 1-based line the block starts at.
    /// </summary>
    private static string AppendAtEnd(string inscription, string newLine, string block, out int insertedLine)
    {
        bool endsWithBreak = inscription.EndsWith(newLine, StringComparison.Ordinal);
        // The final break is set aside so the blank-line check below looks at the last real line.
        string existing = endsWithBreak ? inscription[..^newLine.Length] : inscription;
        // A single break when the last line is already blank, two otherwise.
        string separator;
        if (existing.Length == 0)
        {
            separator = string.Empty;
        }
        else
        {
            int lastBreak = existing.LastIndexOf(newLine, StringComparison.Ordinal);
            int from = lastBreak < 0 ? 0 : lastBreak + newLine.Length;
            separator = existing[from..].Trim().Length == 0 ? newLine : newLine + newLine;
        }
        string prefix = existing + separator;
        // Splitting the prefix on line breaks gives the 1-based number of the line the block
        // starts on. For example, "a" plus two breaks splits into 3 parts, so the block starts at
        // line 3.
        insertedLine = prefix.Length == 0 ? 1 : prefix.Split(newLine).Length;
        return prefix + block + (endsWithBreak ? newLine : string.Empty);
    }

    /// <summary>A natural list of names: "A", "A and B", "A, B and C".</summary>
    private static string JoinNames(IReadOnlyList<string> names) =>
        names.Count switch
        {
            0 => string.Empty,
            1 => names[0],
            _ => $"{string.Join(", ", names.Take(names.Count - 1))} and {names[names.Count - 1]}",
        };

    private static ModelInsertionPlan Done(string inscription, string newText, int insertedLine, string summary)
    {
        (int start, int end, string text) = ModelEditSpan.Compute(inscription, newText);
        // The plan carries only the single span where the old and new text differ, together with
        // the full new text.
        return new ModelInsertionPlan(true, null, newText, start, end, text, insertedLine, false, summary, null);
    }

    private static ModelInsertionPlan NoChange(string inscription, string summary) =>
        new(true, null, inscription, 0, 0, string.Empty, 0, true, summary, null);
}
