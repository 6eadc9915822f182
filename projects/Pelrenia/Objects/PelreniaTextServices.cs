using System.Globalization;
using System.Text;
using Pelrenia.ProcessCodeBasic;
using Pelrenia.ProcessCodeBasic.ProcessTextServices;

namespace Pelrenia.Objects;

/// <summary>Reads a Pelrenia text into its objects and writes objects back as text.</summary>
public interface IPelreniaTextServices
{
    IProcessTextServices ProcessTextServices { get; }

    /// <summary>
    /// The objects of the text, each with its children (the lines indented under it); comment lines
    /// are objects without a class. Variable declarations (<c>name = value</c>) are not objects.
    /// </summary>
    List<ObjectFields> GetObjects(ref string text, IPools pools);

    /// <summary>The text of the objects, the top ones indented by <paramref name="level"/> tabs.</summary>
    string GetPelreniaText(List<ObjectFields> objects, int level = 0);

    /// <summary>True when <paramref name="offset"/> lies inside a quoted text of its line.</summary>
    bool IsInString(ref string text, int offset);

    /// <summary>The first word of the line <paramref name="offset"/> is on; empty for a line without one.</summary>
    string GetFirstWordInLine(ref string text, int offset);

    /// <summary>The variable declarations of the text, in text order.</summary>
    List<VariableFields> ReadVariableExplicit(string text, IPools pools = null);

    /// <summary>
    /// The number token at <paramref name="start"/> turned over: a refined one (<c>@</c>, <c>!</c>) as
    /// a fixed number (without marker and esd), a fixed one (plain or <c>#</c>) as a refined one. The
    /// token's span, marker and esd included, is returned in <paramref name="start"/> and
    /// <paramref name="end"/> (inclusive); null when no number is there.
    /// </summary>
    string FitFixNumber(string text, ref int start, ref int end);

    /// <summary>
    /// The lines from <paramref name="start"/> to <paramref name="end"/> (exclusive; equal for a caret) with
    /// <c>//</c> put before them, or taken away with <paramref name="isUncomment"/>. The lines' span is returned
    /// in <paramref name="start"/> and <paramref name="end"/> (inclusive).
    /// </summary>
    string Comment(ref string text, ref int start, ref int end, bool isUncomment);

    /// <summary>
    /// The lines from <paramref name="start"/> to <paramref name="end"/> indented by <paramref name="count"/> tabs
    /// more, or less with <paramref name="isDecrease"/>; span as in <see cref="Comment"/>. Empty when no line changes.
    /// </summary>
    string ChangeIndentation(ref string text, ref int start, ref int end, int count, bool isDecrease = false);

    /// <summary>The text with each line that is not empty indented by <paramref name="count"/> tabs more.</summary>
    string ChangeIndentation(string text, int count);

    /// <summary>
    /// <paramref name="newText"/> with each variable it declares (explicitly or inside a parameter) that
    /// <paramref name="text"/> declares too renamed by <see cref="PelreniaTextServices.UpdateIdentifier"/>, with its uses.
    /// </summary>
    string VerifyUniqueIdentifiersAndUpdate(string text, string newText, IPools pools = null);

    /// <summary>The text with a first comment line telling a paste to make its identifiers unique.</summary>
    string AddFirstLineNeedVerifyIdentifiersToClipBoard(string text);

    /// <summary>True when the text's first line is the one <see cref="AddFirstLineNeedVerifyIdentifiersToClipBoard"/> writes.</summary>
    bool NeedVerifyIdentifiersFromClipBoard(string text);

    /// <summary>The text without that first line.</summary>
    string ClearFirstLineNeedVerifyIdentifiers(string text);

    /// <summary>
    /// The text with each line indented by tabs as deep as its object stands; without
    /// <paramref name="onlyIndentation"/> also the words of each line one space apart and no spaces at line ends.
    /// </summary>
    string AdjustFormatting(string text, bool onlyIndentation);

    /// <summary>True when a refined number (<c>@</c>, <c>!</c>) is at the caret (<paramref name="start"/> = <paramref name="end"/>) or in the span.</summary>
    bool HasFitDecimal(ref string text, int start, int end);

    /// <summary>
    /// The refined numbers of the span (<paramref name="end"/> inclusive), or the one at the caret, written fixed
    /// (without marker and esd); the span, widened over the numbers it cuts, is returned. Null when none is there.
    /// </summary>
    string FixDecimal(string text, ref int start, ref int end);

    /// <summary>At <paramref name="offset"/>: null for a refined number, true for a fixed one, false for no number.</summary>
    bool? IsNumber(string text, int offset);

    /// <summary>The cancellation the long text operations watch.</summary>
    void SetCancelTextOperation(CancelTextOperation cancelTextOperation);

    /// <summary>
    /// The object that starts on the line of <paramref name="index"/> or after it, with its children; <paramref name="index"/>
    /// moves to the line after it. The object joins the children of <paramref name="parent"/> when one is given. Null when no object follows.
    /// </summary>
    ObjectFields ProcessObject(ref string text, ref int index, ObjectFields parent, IPools pools);

    /// <summary>The variables declared inside parameters, <c>(name = value)</c> or <c>(name = equation)</c>, in text order, each once.</summary>
    List<VariableFields> ReadVariableImplicit(string text, IPools pools = null);

    /// <summary>
    /// The text (from <paramref name="lines"/>, or from <paramref name="text"/> when they are empty) with each
    /// variable declared inside a parameter in one form, <c>(name = value)</c>: a bare <c>name=value</c> parameter is enclosed.
    /// </summary>
    string TransformVariableImplicit(string text, List<string> lines);
}

/// <summary>
/// The Pelrenia text: one object a line, its class word first and its parameters after it,
/// separated by spaces; a quoted text, a parenthesised expression or a braced group (an esd, a
/// restriction) is one parameter; <c>//</c> starts a comment; the lines indented under an object
/// are its children.
/// </summary>
public sealed class PelreniaTextServices : IPelreniaTextServices
{
    public IProcessTextServices ProcessTextServices { get; } = new ProcessTextReader();

    public List<ObjectFields> GetObjects(ref string text, IPools pools)
    {
        var top = new List<ObjectFields>();
        // Open objects with the indentation of their line: a line indented deeper than the last one
        // open is its child.
        var open = new Stack<(ObjectFields Fields, int Indent)>();
        string[] lines = text.Split(["\r\n", "\n", "\r"], StringSplitOptions.None);
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];
            int indent = 0;
            while (indent < line.Length && ProcessTextServices.IsWhiteSpace(line[indent])) indent++;
            int comment = CommentStart(line);
            string content = (comment < 0 ? line : line[..comment]).Trim();
            string commentText = comment < 0 ? null : line[comment..].TrimEnd();
            if (content.Length == 0 && commentText is null) continue;
            if (content.Length > 0 && IsVariableDeclaration(content)) continue;
            if (content.Length == 0)
            {
                // A comment line closes no paragraph: it stands under the innermost open object indented less than it,
                // and the lines after it belong where their own indentation puts them.
                var under = open.Where(o => o.Indent < indent).ToList();
                (under.Count > 0 ? under[0].Fields.Children : top).Add(new ObjectFields(pools, null, [], [], i + 1, under.Count) { Comment = commentText });
                continue;
            }

            while (open.Count > 0 && open.Peek().Indent >= indent) open.Pop();
            int depth = open.Count;
            List<string> tokens = Tokens(content);
            var parameters = new List<(NodeType Type, string Value, int Index)>(tokens.Count - 1);
            for (int k = 1; k < tokens.Count; k++)
                parameters.Add((TypeOf(tokens[k]), tokens[k], k - 1));
            var fields = new ObjectFields(pools, tokens[0], parameters, [], i + 1, depth) { Comment = commentText };

            (open.Count > 0 ? open.Peek().Fields.Children : top).Add(fields);
            open.Push((fields, indent));
        }
        return top;
    }

    public string GetPelreniaText(List<ObjectFields> objects, int level = 0)
    {
        var sb = new StringBuilder();
        void Write(ObjectFields fields, int depth)
        {
            if (sb.Length > 0) sb.Append(Environment.NewLine);
            sb.Append('\t', depth);
            if (fields.ObjectClass is not null)
            {
                sb.Append(fields.ObjectClass);
                foreach (var parameter in fields.Parameters.OrderBy(p => p.Index))
                    sb.Append(' ').Append(parameter.Value);
                if (fields.Comment is not null) sb.Append(' ');
            }
            sb.Append(fields.Comment);
            foreach (ObjectFields child in fields.Children) Write(child, depth + 1);
        }
        foreach (ObjectFields fields in objects) Write(fields, level);
        return sb.ToString();
    }

    /// <summary>The identifier itself when <paramref name="identifiers"/> lacks it, else the first of identifier_0, identifier_1, ... it lacks.</summary>
    public string UpdateIdentifier(string identifier, List<string> identifiers)
    {
        string candidate = identifier;
        for (int n = 0; identifiers.Contains(candidate); n++) candidate = identifier + "_" + n.ToString(CultureInfo.InvariantCulture);
        return candidate;
    }

    public bool IsInString(ref string text, int offset)
    {
        int p = offset;
        ProcessTextServices.GoStartLine(ref text, ref p);
        bool quoted = false;
        for (; p < offset && p < text.Length; p++)
            if (text[p] == '"') quoted = !quoted;
            else if (!quoted && text[p] == '/' && p + 1 < text.Length && text[p + 1] == '/') return false;
        return quoted;
    }

    public string GetFirstWordInLine(ref string text, int offset)
    {
        int position = offset;
        ProcessTextServices.GoStartLine(ref text, ref position);
        ProcessTextServices.SkipWhiteSpace(ref text, ref position);
        int start = position;
        while (position < text.Length && (char.IsLetterOrDigit(text[position]) || text[position] == '_')) position++;
        return text[start..position];
    }

    public List<VariableFields> ReadVariableExplicit(string text, IPools pools = null)
    {
        var found = new List<VariableFields>();
        int offset = 0;
        int lineNumber = 0;
        while (offset <= text.Length)
        {
            lineNumber++;
            int end = offset;
            while (end < text.Length && !ProcessTextServices.IsEndLineChar(text[end])) end++;
            string line = text[offset..end];
            int comment = CommentStart(line);
            string content = comment < 0 ? line : line[..comment];
            string trimmed = content.Trim();
            if (IsVariableDeclaration(trimmed))
            {
                int start = content.Length - content.TrimStart().Length;
                int equals = trimmed.IndexOf('=');
                string right = trimmed[(equals + 1)..].Trim();
                List<string> restType = null, restValue = null;
                int rest = right.IndexOf("rest={", StringComparison.Ordinal);
                if (rest >= 0)
                {
                    int close = right.IndexOf('}', rest);
                    string[] words = right[(rest + 6)..(close < 0 ? right.Length : close)].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    restType = [];
                    restValue = [];
                    for (int k = 0; k + 1 < words.Length; k += 2)
                    {
                        restType.Add(words[k]);
                        restValue.Add(words[k + 1]);
                    }
                    right = right[..rest].Trim();
                }
                bool isNumber = TypeOf(right) is NodeType.Number or NodeType.Real;
                found.Add(new VariableFields
                {
                    Identifier = trimmed[..equals].Trim(),
                    Line = lineNumber,
                    Index = offset + start,
                    Length = content.TrimEnd().Length - start,
                    Value = isNumber ? right : null,
                    Equation = isNumber ? null : right,
                    RestType = restType,
                    RestValue = restValue
                });
            }
            // A CR LF pair ends one line.
            offset = end < text.Length && text[end] == '\r' && end + 1 < text.Length && text[end + 1] == '\n' ? end + 2 : end + 1;
        }
        return found;
    }

    public string FitFixNumber(string text, ref int start, ref int end)
    {
        if (start < 0 || start >= text.Length) return null;
        static bool Digit(char c) => char.IsDigit(c) || c == '.';
        int s = start;
        if (text[s] is '@' or '!' or '#') s++;
        else while (s > 0 && Digit(text[s - 1])) s--;
        int numberStart = s;
        if (s > 0 && text[s - 1] is '-' or '+' && (s == 1 || !char.IsLetterOrDigit(text[s - 2]))) numberStart = --s;
        int first = s > 0 && text[s - 1] is '@' or '!' or '#' ? s - 1 : s;
        if (text[first] is '@' or '!' or '#') numberStart = first + 1;

        int e = numberStart;
        if (e < text.Length && text[e] is '-' or '+') e++;
        while (e < text.Length && Digit(text[e])) e++;
        if (e < text.Length && text[e] is 'e' or 'E' && e + 1 < text.Length && (char.IsDigit(text[e + 1]) || text[e + 1] is '-' or '+'))
        {
            e += 2;
            while (e < text.Length && char.IsDigit(text[e])) e++;
        }
        string number = text[numberStart..e];
        if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out _)) return null;
        int last = e - 1;
        // The esd written after a refined value, {12}, belongs to the token.
        if (e < text.Length && text[e] == '{')
        {
            int close = text.IndexOf('}', e);
            if (close > 0) last = close;
        }

        char marker = text[first] is '@' or '!' or '#' ? text[first] : ' ';
        start = first;
        end = last;
        return marker is '@' or '!' ? number : "@" + number;
    }

    public string Comment(ref string text, ref int start, ref int end, bool isUncomment)
    {
        string[] lines = LinesOf(text, ref start, ref end);
        for (int i = 0; i < lines.Length; i++)
        {
            if (!isUncomment)
            {
                lines[i] = "//" + lines[i];
                continue;
            }
            int p = 0;
            ProcessTextServices.SkipWhiteSpace(ref lines[i], ref p);
            if (string.CompareOrdinal(lines[i], p, "//", 0, 2) == 0) lines[i] = lines[i].Remove(p, 2);
        }
        return string.Join(NewLineOf(text), lines);
    }

    public string ChangeIndentation(ref string text, ref int start, ref int end, int count, bool isDecrease = false)
    {
        string[] lines = LinesOf(text, ref start, ref end);
        bool changed = false;
        for (int i = 0; i < lines.Length; i++)
        {
            if (!isDecrease)
            {
                if (lines[i].Length == 0) continue;
                lines[i] = new string('\t', count) + lines[i];
                changed = true;
                continue;
            }
            // A tab or, for editors that type spaces, four spaces are one level.
            for (int n = 0; n < count; n++)
            {
                int cut = lines[i].StartsWith('\t') ? 1 : lines[i].Length - lines[i].TrimStart(' ').Length;
                cut = System.Math.Min(cut, 4);
                if (cut == 0) break;
                lines[i] = lines[i][cut..];
                changed = true;
            }
        }
        return changed ? string.Join(NewLineOf(text), lines) : string.Empty;
    }

    public string AdjustFormatting(string text, bool onlyIndentation)
    {
        string[] lines = text.Split(["\r\n", "\n", "\r"], StringSplitOptions.None);
        // The indentations of the open objects: a line indented deeper than the last one is its child.
        var open = new Stack<int>();
        for (int i = 0; i < lines.Length; i++)
        {
            if (cancelTextOperation?.IsCancellationRequested == true) return text;
            string line = lines[i];
            int indent = 0;
            while (indent < line.Length && ProcessTextServices.IsWhiteSpace(line[indent])) indent++;
            if (indent == line.Length)
            {
                lines[i] = onlyIndentation ? line : string.Empty;
                continue;
            }
            string body = line[indent..];
            int comment = CommentStart(body);
            string content = (comment < 0 ? body : body[..comment]).Trim();
            // A comment line closes no paragraph (as GetObjects reads it): it is indented under the open objects less indented than it.
            if (content.Length > 0) while (open.Count > 0 && open.Peek() >= indent) open.Pop();
            if (!onlyIndentation)
            {
                string commentText = comment < 0 ? null : body[comment..].TrimEnd();
                body = IsVariableDeclaration(content)
                    ? content[..content.IndexOf('=')].Trim() + " = " + string.Join(' ', Tokens(content[(content.IndexOf('=') + 1)..]))
                    : string.Join(' ', Tokens(content));
                if (commentText is not null) body = body.Length == 0 ? commentText : body + " " + commentText;
            }
            lines[i] = new string('\t', content.Length > 0 ? open.Count : open.Count(o => o < indent)) + body;
            // Comment lines and variable declarations open no object.
            if (content.Length > 0 && !IsVariableDeclaration(content)) open.Push(indent);
        }
        return string.Join(NewLineOf(text), lines);
    }

    public string ChangeIndentation(string text, int count)
    {
        int start = 0, end = text.Length;
        string indented = ChangeIndentation(ref text, ref start, ref end, count, false);
        return indented.Length == 0 ? text : indented;
    }

    public string VerifyUniqueIdentifiersAndUpdate(string text, string newText, IPools pools = null)
    {
        List<string> taken = [.. ReadVariableExplicit(text, pools).Concat(ReadVariableImplicit(text, pools)).Select(v => v.Identifier)];
        List<string> declared = [.. ReadVariableExplicit(newText, pools).Concat(ReadVariableImplicit(newText, pools)).Select(v => v.Identifier).Distinct()];
        taken.AddRange(declared);
        foreach (string identifier in declared.Where(i => taken.Count(t => t == i) > 1))
        {
            string renamed = UpdateIdentifier(identifier, taken);
            taken.Add(renamed);
            var word = new System.Text.RegularExpressions.Regex(@"(?<![\w@!#.])" + System.Text.RegularExpressions.Regex.Escape(identifier) + @"(?!\w)");
            // Quoted texts and comments keep their words.
            newText = string.Join(NewLineOf(newText), Methods.GetLineList(newText).Select(line =>
            {
                int comment = CommentStart(line);
                string[] parts = (comment < 0 ? line : line[..comment]).Split('"');
                for (int k = 0; k < parts.Length; k += 2) parts[k] = word.Replace(parts[k], renamed);
                return string.Join('"', parts) + (comment < 0 ? string.Empty : line[comment..]);
            }));
        }
        return newText;
    }

    /// <summary>The first line of a text copied for pasting into another text.</summary>
    private const string VerifyIdentifiersLine = "// Pelrenia: identifiers to verify";

    public string AddFirstLineNeedVerifyIdentifiersToClipBoard(string text) => VerifyIdentifiersLine + NewLineOf(text) + text;

    public bool NeedVerifyIdentifiersFromClipBoard(string text) => Methods.GetLineList(text)[0].Trim() == VerifyIdentifiersLine;

    public string ClearFirstLineNeedVerifyIdentifiers(string text) =>
        NeedVerifyIdentifiersFromClipBoard(text) ? string.Join(NewLineOf(text), Methods.GetLineList(text).Skip(1)) : text;

    public bool HasFitDecimal(ref string text, int start, int end)
    {
        if (start == end) return IsNumber(text, start) is null;
        for (int i = System.Math.Max(0, start); i < System.Math.Min(end, text.Length); i++)
            if (text[i] is '@' or '!' && IsNumber(text, i) is null) return true;
        return false;
    }

    public string FixDecimal(string text, ref int start, ref int end)
    {
        if (start == end)
        {
            string one = NumberAt(text, ref start, ref end);
            return one is null || one[0] == '@' ? null : one;
        }
        int first = start, last = end;
        var numbers = new List<(int Start, int End, string Fixed)>();
        for (int i = System.Math.Max(0, first); i <= last && i < text.Length; i++)
        {
            if (text[i] is not ('@' or '!')) continue;
            int s = i, e = i;
            string number = FitFixNumber(text, ref s, ref e);
            if (number is null || number[0] == '@') continue;
            numbers.Add((s, e, number));
            first = System.Math.Min(first, s);
            last = System.Math.Max(last, e);
            i = e;
        }
        if (numbers.Count == 0) return null;
        var sb = new StringBuilder();
        int at = first;
        foreach (var (s, e, number) in numbers)
        {
            sb.Append(text, at, s - at).Append(number);
            at = e + 1;
        }
        sb.Append(text, at, last + 1 - at);
        start = first;
        end = last;
        return sb.ToString();
    }

    public bool? IsNumber(string text, int offset)
    {
        int start = offset, end = offset;
        string number = NumberAt(text, ref start, ref end);
        if (number is null) return false;
        return number[0] == '@' ? true : null;
    }

    /// <summary><see cref="FitFixNumber"/> at a caret, which may stand just after the number (at the text's end).</summary>
    private string NumberAt(string text, ref int start, ref int end)
    {
        int offset = start;
        string number = FitFixNumber(text, ref start, ref end);
        if (number is null && offset > 0)
        {
            start = end = offset - 1;
            number = FitFixNumber(text, ref start, ref end);
        }
        return number;
    }

    private CancelTextOperation cancelTextOperation;

    public void SetCancelTextOperation(CancelTextOperation cancelTextOperation) => this.cancelTextOperation = cancelTextOperation;

    public ObjectFields ProcessObject(ref string text, ref int index, ObjectFields parent, IPools pools)
    {
        int start = System.Math.Clamp(index, 0, text.Length);
        ProcessTextServices.GoStartLine(ref text, ref start);
        int firstLine = text.AsSpan(0, start).Count('\n') + 1;
        ObjectFields found = GetObjects(ref text, pools).FirstOrDefault(o => o.ObjectClass is not null && o.Line >= firstLine);
        if (found is null)
        {
            index = text.Length;
            return null;
        }
        int lastLine = found.Line;
        for (var open = new Stack<ObjectFields>([found]); open.Count > 0;)
            foreach (ObjectFields child in open.Pop().Children)
            {
                lastLine = System.Math.Max(lastLine, child.Line);
                open.Push(child);
            }
        index = LineEndsBefore(text, lastLine);
        parent?.Children.Add(found);
        return found;
    }

    public List<VariableFields> ReadVariableImplicit(string text, IPools pools = null)
    {
        var found = new List<VariableFields>();
        List<string> lines = Methods.GetLineList(text);
        int offset = 0;
        for (int i = 0; i < lines.Count; i++)
        {
            string line = lines[i];
            int comment = CommentStart(line);
            string content = comment < 0 ? line : line[..comment];
            if (!IsVariableDeclaration(content.Trim()))
                foreach (System.Text.RegularExpressions.Match m in ImplicitDeclaration.Matches(content))
                {
                    string identifier = m.Groups[1].Value, right = m.Groups[2].Value.Trim();
                    if (found.Any(f => f.Identifier == identifier)) continue;
                    bool isNumber = TypeOf(right) is NodeType.Number or NodeType.Real;
                    found.Add(new VariableFields
                    {
                        Identifier = identifier,
                        Line = i + 1,
                        Index = offset + m.Index,
                        Length = m.Length,
                        Value = isNumber ? right : null,
                        Equation = isNumber ? null : right
                    });
                }
            offset += line.Length + LineEndLength(text, offset + line.Length);
        }
        return found;
    }

    public string TransformVariableImplicit(string text, List<string> lines)
    {
        if (lines is not { Count: > 0 }) lines = Methods.GetLineList(text);
        var written = new List<string>(lines.Count);
        foreach (string line in lines)
        {
            int comment = CommentStart(line);
            string content = comment < 0 ? line : line[..comment];
            if (IsVariableDeclaration(content.Trim()))
            {
                written.Add(line);
                continue;
            }
            string rewritten = BareDeclaration.Replace(content, m => $"({m.Groups[1].Value} = {m.Groups[2].Value})");
            rewritten = ImplicitDeclaration.Replace(rewritten, m => $"({m.Groups[1].Value} = {m.Groups[2].Value.Trim()})");
            written.Add(comment < 0 ? rewritten : rewritten + line[comment..]);
        }
        return string.Join(NewLineOf(text), written);
    }

    /// <summary>A declaration inside a parameter, <c>(name = value)</c>.</summary>
    private static readonly System.Text.RegularExpressions.Regex ImplicitDeclaration = new(@"\(\s*([A-Za-z_]\w*)\s*=(?!=)\s*([^()=]+?)\s*\)");

    /// <summary>A parameter that is a bare declaration, <c>name=value</c> (not a restriction group, not a comparison).</summary>
    private static readonly System.Text.RegularExpressions.Regex BareDeclaration = new(@"(?<=^|\s)([A-Za-z_]\w*)=(?![={])([^\s()=""]+)(?=\s|$)");

    private static int LineEndLength(string text, int at) =>
        at >= text.Length ? 0 : text[at] == '\r' && at + 1 < text.Length && text[at + 1] == '\n' ? 2 : 1;

    /// <summary>The offset where line <paramref name="count"/> + 1 starts, i.e. the characters of the first lines and their ends.</summary>
    private static int LineEndsBefore(string text, int count)
    {
        int offset = 0;
        for (int line = 0; line < count && offset < text.Length; line++)
        {
            while (offset < text.Length && text[offset] is not ('\n' or '\r')) offset++;
            offset += LineEndLength(text, offset);
        }
        return offset;
    }

    /// <summary>The whole lines from <paramref name="start"/> to <paramref name="end"/> (exclusive unless equal); their span, inclusive, comes back.</summary>
    private string[] LinesOf(string text, ref int start, ref int end)
    {
        int last = end > start ? end - 1 : end;
        int first = System.Math.Clamp(start, 0, text.Length);
        ProcessTextServices.GoStartLine(ref text, ref first);
        last = System.Math.Clamp(last, first, text.Length);
        while (last < text.Length && !ProcessTextServices.IsEndLineChar(text[last])) last++;
        start = first;
        end = last - 1;
        return text[first..last].Split(["\r\n", "\n", "\r"], StringSplitOptions.None);
    }

    private static string NewLineOf(string text) => text.Contains("\r\n") ? "\r\n" : text.Contains('\r') ? "\r" : "\n";

    /// <summary>The offset of the <c>//</c> that starts the line's comment (not inside quotes); -1 for none.</summary>
    private static int CommentStart(string line)
    {
        bool quoted = false;
        for (int i = 0; i < line.Length - 1; i++)
        {
            if (line[i] == '"') quoted = !quoted;
            else if (!quoted && line[i] == '/' && line[i + 1] == '/') return i;
        }
        return -1;
    }

    private static bool IsVariableDeclaration(string content)
    {
        int i = 0;
        while (i < content.Length && (char.IsLetterOrDigit(content[i]) || content[i] == '_')) i++;
        if (i == 0 || char.IsDigit(content[0])) return false;
        while (i < content.Length && char.IsWhiteSpace(content[i])) i++;
        return i < content.Length && content[i] == '=' && (i + 1 >= content.Length || content[i + 1] != '=');
    }

    /// <summary>The words of a line; quotes, parentheses and braces keep their spaces inside one word.</summary>
    private static List<string> Tokens(string content)
    {
        var tokens = new List<string>();
        var current = new StringBuilder();
        int depth = 0;
        bool quoted = false;
        foreach (char c in content)
        {
            if (c == '"') quoted = !quoted;
            else if (!quoted && c is '(' or '{' or '[') depth++;
            else if (!quoted && c is ')' or '}' or ']') depth = System.Math.Max(0, depth - 1);

            if (!quoted && depth == 0 && char.IsWhiteSpace(c))
            {
                if (current.Length > 0) tokens.Add(current.ToString());
                current.Clear();
            }
            else current.Append(c);
        }
        if (current.Length > 0) tokens.Add(current.ToString());
        return tokens;
    }

    /// <summary>The kind of a parameter word.</summary>
    private static NodeType TypeOf(string token)
    {
        if (token.StartsWith('"')) return NodeType.Text;
        string number = token;
        int brace = number.IndexOf('{');
        if (brace > 0) number = number[..brace];
        bool marked = number.Length > 0 && number[0] is '@' or '!' or '#';
        if (marked) number = number[1..];
        if (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
            return marked ? NodeType.Real : NodeType.Number;
        if (token.All(c => char.IsLetterOrDigit(c) || c == '_') && char.IsLetter(token[0])) return NodeType.ByVariable;
        return NodeType.ByCalculation;
    }
}
