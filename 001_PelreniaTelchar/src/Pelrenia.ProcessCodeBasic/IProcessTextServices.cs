namespace Pelrenia.ProcessCodeBasic;

/// <summary>Character-level reading of a Pelrenia text: white space, line ends and line starts.</summary>
public interface IProcessTextServices
{
    /// <summary>A space or a tab.</summary>
    bool IsWhiteSpace(char c);

    /// <summary>A line feed or a carriage return.</summary>
    bool IsEndLineChar(char c);

    /// <summary>True when <paramref name="position"/> is on a line end, or (with <paramref name="endOfTextCounts"/>) past the text.</summary>
    bool IsEndLine(ref string text, int position, bool endOfTextCounts);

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
}
