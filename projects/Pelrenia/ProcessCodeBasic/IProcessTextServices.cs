namespace Pelrenia.ProcessCodeBasic;

/// <summary>Character-level reading of a Pelrenia text: white space, line ends and line starts.</summary>
public interface IProcessTextServices
{
    /// <summary>A space or a tab.</summary>
    bool IsWhiteSpace(char c);

    /// <summary>A line feed or a carriage return.</summary>
    bool IsEndLineChar(char c);

    /// <summary>True when <paramref name="position"/> is on a line end, or (with <paramref name="endOfTextCounts"/>) past the text.</summary>
    bool IsEndLine(ref string text, int position, bool endOfTextCounts = true);

    /// <summary>Moves <paramref name="position"/> back to the first character of its line.</summary>
    void GoStartLine(ref string text, ref int position);

    /// <summary>Moves <paramref name="position"/> past the spaces and tabs at it.</summary>
    void SkipWhiteSpace(ref string text, ref int position);

    /// <summary>
    /// The offset of the number of a token at <paramref name="offset"/> that is written fixed (with
    /// <c>#</c>, or, with <paramref name="plainCounts"/>, without any marker); -1 when the token is no
    /// fixed number.
    /// </summary>
    int IndexFixedNumber(ref string text, int offset, bool plainCounts);

    /// <summary>A letter, a digit or an underscore.</summary>
    bool IsIdentifierChar(char c);

    /// <summary>
    /// The offset of the last character of the number that starts at <paramref name="offset"/> (a sign, digits, a point and,
    /// with <paramref name="exponentCounts"/>, an exponent); -1 when no number starts there.
    /// </summary>
    int IndexNumber(ref string text, int offset, bool exponentCounts);

    /// <summary>True when <paramref name="offset"/> lies in the comment of its line (from a <c>//</c> outside quotes).</summary>
    bool IsInComment(ref string text, int offset);

    /// <summary>The offset of the <c>}</c> closing the <c>{</c> at <paramref name="offset"/> on its line; -1 when none does.</summary>
    int IndexBraces(ref string text, int offset);

    /// <summary>True when the line of <paramref name="offset"/> holds only spaces and tabs.</summary>
    bool IsLineBlanck(ref string text, int offset);
}

/// <summary>The reading rules of <see cref="IProcessTextServices"/>.</summary>
public sealed class ProcessTextReader : IProcessTextServices
{
    public bool IsWhiteSpace(char c) => c is ' ' or '\t';

    public bool IsEndLineChar(char c) => c is '\n' or '\r';

    public bool IsEndLine(ref string text, int position, bool endOfTextCounts) =>
        position >= text.Length ? endOfTextCounts : position >= 0 && IsEndLineChar(text[position]);

    public void GoStartLine(ref string text, ref int position)
    {
        position = System.Math.Min(position, text.Length);
        while (position > 0 && !IsEndLineChar(text[position - 1])) position--;
    }

    public void SkipWhiteSpace(ref string text, ref int position)
    {
        while (position < text.Length && IsWhiteSpace(text[position])) position++;
    }

    public int IndexFixedNumber(ref string text, int offset, bool plainCounts)
    {
        if (offset < 0 || offset >= text.Length) return -1;
        int start = offset;
        if (text[start] is '@' or '!') return -1;
        if (text[start] == '#') start++;
        else if (!plainCounts) return -1;
        int p = start;
        if (p < text.Length && text[p] is '-' or '+') p++;
        int digits = p;
        while (p < text.Length && (char.IsDigit(text[p]) || text[p] == '.')) p++;
        return p > digits ? start : -1;
    }

    public bool IsIdentifierChar(char c) => char.IsLetterOrDigit(c) || c == '_';

    public int IndexNumber(ref string text, int offset, bool exponentCounts)
    {
        int p = offset;
        if (p < text.Length && text[p] is '-' or '+') p++;
        int digits = p;
        while (p < text.Length && (char.IsDigit(text[p]) || text[p] == '.')) p++;
        if (p == digits) return -1;
        if (exponentCounts && p + 1 < text.Length && text[p] is 'e' or 'E')
        {
            int e = p + 1;
            if (text[e] is '-' or '+') e++;
            int exponent = e;
            while (e < text.Length && char.IsDigit(text[e])) e++;
            if (e > exponent) p = e;
        }
        return p - 1;
    }

    public bool IsInComment(ref string text, int offset)
    {
        int p = offset;
        GoStartLine(ref text, ref p);
        bool quoted = false;
        for (; p < offset && p + 1 < text.Length; p++)
        {
            if (text[p] == '"') quoted = !quoted;
            else if (!quoted && text[p] == '/' && text[p + 1] == '/') return true;
        }
        return false;
    }

    public int IndexBraces(ref string text, int offset)
    {
        int depth = 0;
        for (int p = offset; p < text.Length && !IsEndLineChar(text[p]); p++)
        {
            if (text[p] == '{') depth++;
            else if (text[p] == '}' && --depth == 0) return p;
        }
        return -1;
    }

    public bool IsLineBlanck(ref string text, int offset)
    {
        int p = offset;
        GoStartLine(ref text, ref p);
        SkipWhiteSpace(ref text, ref p);
        return IsEndLine(ref text, p, true);
    }
}
