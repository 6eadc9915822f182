using System.Text.RegularExpressions;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// <summary>
/// A working cell — a label and its <c>Cell</c> stanza — either carried over from the input or
/// connected from a CIF.
/// </summary>
/// <param name="Label">
/// The label shown in the source.
/// </param>
/// <param name="CellText">
/// The <c>Cell</c> stanza.
/// </param>
public sealed record SimulatorWorkCell(string Label, string CellText)
{
    /// <summary>
    /// The label alone — the combo box shows the value, not the object's type.
    /// </summary>
    /// <returns>
    /// <see cref="Label"/>.
    /// </returns>
    public override string ToString() => this.Label;
}

internal static class SimulatorSources
{
    internal static IReadOnlyList<CellBlock> CellBlocks(string? inscription)
    {
        if (string.IsNullOrWhiteSpace(inscription))
            return Array.Empty<CellBlock>();

        string[] lines = inscription.Replace("\r\n", "\n").Split('\n');
        var spans = CellSpans(lines);

        // Start is zero-based, so one is added to give a one-based line number.
        return [.. spans.Select(span => new CellBlock(span.Start + 1, WithVariables(lines, span.Text)))];
    }

    /// <summary>
    /// The block with the root-level <c>name = value</c> lines it uses (itself or through another
    /// such line) in front, in the script's order: without them its variables are unknown.
    /// </summary>
    private static string WithVariables(string[] lines, string block)
    {
        string text = block;
        for (int index = lines.Length - 1; index >= 0; index--)
            if (Variable.Match(lines[index]) is { Success: true } match && Regex.IsMatch(text, $@"\b{match.Groups[1].Value}\b"))
                text = lines[index].TrimEnd() + "\n" + text;
        return text;
    }

    private static readonly Regex Variable = new(@"^([A-Za-z_]\w*)\s*=");

    internal static string? ReplaceCell(string? inscription, string openedCellText, string newCellText)
    {
        if (string.IsNullOrEmpty(inscription))
            return null;

        // A CRLF anywhere makes the whole result CRLF; lines are split on LF alone, so mixed
        // endings come back uniform.
        string lineBreak = inscription.Contains("\r\n", StringComparison.Ordinal) ? "\r\n" : "\n";
        string[] lines = inscription.Replace("\r\n", "\n").Split('\n');
        // The root lines CellBlocks hands on in front of the Cell line stay; only the block is matched.
        string opened = string.Join('\n', openedCellText.Replace("\r\n", "\n").Split('\n').SkipWhile(line => !IsCellLine(line)));

        foreach (CellSpan span in CellSpans(lines))
        {
            // The match is exact and ordinal against the indent-stripped block text, so the opened
            // text must still be in the script unchanged; only the first match is replaced.
            if (!string.Equals(span.Text, opened, StringComparison.Ordinal))
                continue;

            // The indent is read from the original Cell line so the new block sits at the same
            // depth as the one it replaces.
            string indent = lines[span.Start][..Indent(lines[span.Start])];
            IEnumerable<string> replacement = newCellText.Replace("\r\n", "\n")
                                                         .TrimEnd('\n')
                                                         .Split('\n')
                                                         .SkipWhile(line => !IsCellLine(line))
                                                         .Select(line => line.Trim().Length == 0 ? string.Empty : indent + line.TrimEnd());
            List<string> result = new();

            result.AddRange(lines[..span.Start]);
            result.AddRange(replacement);
            // The span end is the last indented line, so blank lines trailing a block stay after
            // the replacement.
            result.AddRange(lines[(span.End + 1)..]);

            return string.Join(lineBreak, result);
        }

        return null;
    }

    private static IEnumerable<CellSpan> CellSpans(string[] lines)
    {
        for (int index = 0; index < lines.Length; index++)
        {
            if (!IsCellLine(lines[index]))
                continue;

            int indent = Indent(lines[index]);
            List<string> body = new() { lines[index][indent..].TrimEnd() };
            int end = index;

            // A block runs on while lines are indented deeper than its Cell line; blank lines are
            // skipped rather than ending it, and the first line at or left of that indent ends it.
            for (int next = index + 1; next < lines.Length; next++)
            {
                if (lines[next].Trim().Length == 0)
                    continue;

                if (Indent(lines[next]) <= indent)
                    break;

                // Body lines lose only the Cell line's indent, keeping their relative nesting, so
                // the joined text compares equal whatever depth the block sits at.
                body.Add(lines[next][indent..].TrimEnd());
                end = next;
            }

            yield return new CellSpan(index, end, string.Join('\n', body));
            // Resuming after the block's last line keeps a nested Cell line from being reported as
            // a block of its own.
            index = end;
        }
    }

    internal static string? CellFromCif(string? cifText)
    {
        var structures = new List<global::Pelrenia.CIF.DBCrystal>();
        IList<string> errors = global::Pelrenia.CIF.CifMethods.GetCrystalInfoFromCIF(cifText, structures);

        // A parse that reports any error, finds no structure, or gives a first structure without
        // atoms yields no cell; only the first structure is used.
        if (errors.Count > 0 || structures.Count == 0 || structures[0].DBCrystallographic?.DBAtoms is null or { Count: 0 })
            return null;

        string? cell = global::Pelrenia.CIF.CifMethods.WriteCellSin(structures[0], useWyckPostion: true);

        return string.IsNullOrWhiteSpace(cell) ? null : cell;
    }

    private readonly record struct CellSpan(int Start, int End, string Text);

    /// <summary>
    /// "Cell" must stand alone as the first word in any case: "cell 5" and "Cell" match, "Cells"
    /// does not.
    /// </summary>
    private static bool IsCellLine(string line)
    {
        string trimmed = line.TrimStart();

        return trimmed.StartsWith("Cell", StringComparison.OrdinalIgnoreCase)
            && (trimmed.Length == 4 || char.IsWhiteSpace(trimmed[4]));
    }

    private static int Indent(string line)
    {
        int count = 0;

        // Only tabs and spaces count, so a tab and a space each weigh one column.
        while (count < line.Length && (line[count] == '\t' || line[count] == ' '))
            count++;

        return count;
    }
}
