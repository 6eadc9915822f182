using System.Globalization;
using Pelrenia.ProcessCodeBasic.ProcessTextServices;

namespace Pelrenia.Objects;

/// <summary>
/// One parameter of an object line: its line (from 0), its order among the line's parameters (from 0),
/// its offset and length in the text (a number with its marker and esd) and its kind.
/// </summary>
public readonly record struct ParameterSpan(int Line, int Order, int Offset, int Length, NodeType Type);

/// <summary>Text-service members the automatic refinement (Telchar) reads.</summary>
public static class PelreniaTextServicesExtensions
{
    /// <summary>The identifier with its index raised: <c>name_3</c> gives <c>name_4</c>, a name without one gives <c>name_0</c>.</summary>
    public static string AddIndexToIdentifier(this IPelreniaTextServices services, string identifier)
    {
        int underscore = identifier.LastIndexOf('_');
        if (underscore > 0 && int.TryParse(identifier.AsSpan(underscore + 1), NumberStyles.None, CultureInfo.InvariantCulture, out int index))
            return identifier[..(underscore + 1)] + (index + 1).ToString(CultureInfo.InvariantCulture);
        return identifier + "_0";
    }

    /// <summary>
    /// The parameters of every object line of the text, in text order: the words after the class word,
    /// a quoted text, a parenthesised expression or a braced group being one word; comments and
    /// variable declarations are skipped. A plain number is a number, a <c>#</c> one a constant, a
    /// refined one (<c>@</c>, <c>!</c>) a real.
    /// </summary>
    public static IEnumerable<ParameterSpan> EnumerateParameterSpans(this IPelreniaTextServices services, ref string text)
    {
        var spans = new List<ParameterSpan>();
        int offset = 0;
        for (int line = 0; offset <= text.Length; line++)
        {
            int end = offset;
            while (end < text.Length && text[end] is not ('\n' or '\r')) end++;
            ReadLine(text, offset, end, line, spans);
            offset = end < text.Length && text[end] == '\r' && end + 1 < text.Length && text[end + 1] == '\n' ? end + 2 : end + 1;
        }
        return spans;
    }

    private static void ReadLine(string text, int start, int end, int line, List<ParameterSpan> spans)
    {
        var words = new List<(int Start, int End)>();
        int depth = 0, wordStart = -1;
        bool quoted = false;
        for (int i = start; i <= end; i++)
        {
            char c = i < end ? text[i] : ' ';
            if (!quoted && depth == 0 && c == '/' && i + 1 < end && text[i + 1] == '/') c = ' ';
            bool blank = !quoted && depth == 0 && char.IsWhiteSpace(c);
            if (blank && wordStart >= 0) { words.Add((wordStart, i)); wordStart = -1; }
            else if (!blank && wordStart < 0) wordStart = i;
            if (c == '"') quoted = !quoted;
            else if (!quoted && c is '(' or '{' or '[') depth++;
            else if (!quoted && c is ')' or '}' or ']') depth = System.Math.Max(0, depth - 1);
            if (i < end && !quoted && text[i] == '/' && i + 1 < end && text[i + 1] == '/' && depth == 0) break;
        }
        // A variable declaration (name = value) carries no object parameters.
        if (words.Count < 2 || text[words[1].Start] == '=') return;
        for (int k = 1; k < words.Count; k++)
        {
            (int s, int e) = words[k];
            string word = text[s..e];
            NodeType type;
            if (word.StartsWith('"')) type = NodeType.Text;
            else
            {
                int numberStart = word[0] is '@' or '!' or '#' ? 1 : 0;
                int brace = word.IndexOf('{');
                int numberEnd = brace > 0 ? brace : word.Length;
                if (double.TryParse(word[numberStart..numberEnd], NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                    type = word[0] is '@' or '!' ? NodeType.Real : word[0] == '#' ? NodeType.ByConstant : NodeType.Number;
                else type = word.All(ch => char.IsLetterOrDigit(ch) || ch == '_') && char.IsLetter(word[0]) ? NodeType.ByVariable : NodeType.ByCalculation;
            }
            spans.Add(new ParameterSpan(line, k - 1, s, e - s, type));
        }
    }
}
