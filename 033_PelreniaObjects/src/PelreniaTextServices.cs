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

            while (open.Count > 0 && open.Peek().Indent >= indent) open.Pop();
            int depth = open.Count;
            ObjectFields fields;
            if (content.Length == 0)
                fields = new ObjectFields(pools, null, [], [], i + 1, depth) { Comment = commentText };
            else
            {
                List<string> tokens = Tokens(content);
                var parameters = new List<(NodeType Type, string Value, int Index)>(tokens.Count - 1);
                for (int k = 1; k < tokens.Count; k++)
                    parameters.Add((TypeOf(tokens[k]), tokens[k], k - 1));
                fields = new ObjectFields(pools, tokens[0], parameters, [], i + 1, depth) { Comment = commentText };
            }

            (open.Count > 0 ? open.Peek().Fields.Children : top).Add(fields);
            if (fields.ObjectClass is not null) open.Push((fields, indent));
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
