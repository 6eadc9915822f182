namespace Viewer3D
{
    /// <summary>
    /// "Natural" string ordering: digit runs compare by numeric value rather than character by character, so
    /// <c>"@@vertex2"</c> sorts before <c>"@@vertex10"</c> instead of after it. It is a total order: ties on the
    /// numeric value (e.g. <c>01</c> vs <c>1</c>) fall back to the count of leading zeros and then ordinal comparison.
    /// </summary>
    public static class NaturalOrder
    {
        public static System.Collections.Generic.IComparer<string> Comparer { get; } = new NaturalComparer();

        sealed class NaturalComparer : System.Collections.Generic.IComparer<string>
        {
            public int Compare(string x, string y)
            {
                if (ReferenceEquals(x, y))
                    return 0;
                // Null sorts before any string.
                if (x is null)
                    return -1;
                if (y is null)
                    return 1;

                int zeros = 0;
                int i = 0, j = 0;
                while (i < x.Length && j < y.Length)
                {
                    // Only ASCII digits form numeric runs, so other Unicode digits compare as
                    // ordinary characters.
                    if (char.IsAsciiDigit(x[i]) && char.IsAsciiDigit(y[j]))
                    {
                        int xEnd = RunEnd(x, i), yEnd = RunEnd(y, j);
                        int xStart = SkipZeros(x, i, xEnd), yStart = SkipZeros(y, j, yEnd);

                        // Numeric value first: more digits means a larger number; then digit by digit.
                        int cmp = (xEnd - xStart).CompareTo(yEnd - yStart);
                        for (int k = 0; cmp == 0 && k < xEnd - xStart; k++)
                            cmp = x[xStart + k].CompareTo(y[yStart + k]);
                        if (cmp != 0)
                            return cmp;

                        // Equal numeric values: "01" vs "1", "007" vs "7". Recorded, not returned — the rest of
                        // the string might still break the tie one way or the other ("Z" < "9" ordinally).
                        if (zeros == 0)
                            zeros = (xStart - i).CompareTo(yStart - j);

                        i = xEnd;
                        j = yEnd;
                    }
                    else
                    {
                        // Letters compare case-insensitively here; case differences are settled
                        // only by the final ordinal comparison.
                        int cmp = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                        if (cmp != 0)
                            return cmp;
                        i++;
                        j++;
                    }
                }

                // After a common prefix, the string with fewer characters left sorts first.
                int tail = (x.Length - i).CompareTo(y.Length - j);
                if (tail != 0)
                    return tail;
                // The ordinal fallback makes strings that differ only in case order consistently,
                // keeping the order total.
                return zeros != 0 ? zeros : string.CompareOrdinal(x, y);
            }

            static int RunEnd(string s, int start)
            {
                while (start < s.Length && char.IsAsciiDigit(s[start]))
                    start++;
                return start;
            }

            static int SkipZeros(string s, int start, int end)
            {
                while (start < end && s[start] == '0')
                    start++;
                return start;
            }
        }
    }
}
