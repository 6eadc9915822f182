namespace Brivirel.ViewModels.Pelrenia;

/// <summary>
///   Character extents of a 1-based line within the buffer.
/// </summary>
public static class EditorLineSpan
{
    /// <summary>
    ///   Where a 1-based line starts and how long its text is, leading indentation left out so a selection
    ///   reads as the idiom it marks and not as the whitespace before it.
    /// </summary>
    public static (int Start, int Length) Of( string? text, int line )
    {
        if ( string.IsNullOrEmpty( text ) )
            return (0, 0);

        int start = 0;

        // Steps past line - 1 newlines; a line beyond the end stops at the start of the last line,
        // and zero or negative lines give the first.
        for ( int skipped = 1; skipped < line; skipped++ )
        {
            int next = text.IndexOf( '\n', start );
            if ( next < 0 )
                break;
            start = next + 1;
        }

        // Stops at '\r' as well, so a CRLF line does not count its carriage return in the length.
        int end = text.IndexOfAny( new[] { '\r', '\n' }, start );
        if ( end < 0 )
            end = text.Length;

        // For "  abc" this gives start 2 and length 3; a blank line gives a zero length at its
        // end.
        while ( start < end && char.IsWhiteSpace( text[ start ] ) )
            start++;

        return (start, end - start);
    }
}
