using System.Globalization;

namespace Pelrenia.Diffractometer.Inscription;

/// <summary>
/// Reads the number an arithmetic expression in a parameter's text is worth,
/// ignoring a unit in braces after a number.
/// </summary>
/// <remarks>
/// Only a number, a negation, an addition, a subtraction, a multiplication, a
/// division and parentheses are read — any other kind of expression (a call, a
/// named constant, a comparison) is worth <c>NaN</c> here, just as a value that
/// is not a number is.
/// </remarks>
internal static class FpaValueReader
{
    /// <summary>
    /// <paramref name="text"/>'s arithmetic expression's value, ignoring any
    /// units it is in; <c>NaN</c> when it is not one this reads.
    /// </summary>
    public static double Evaluate(string text)
    {
        // Throws if an argument is null.
        ArgumentNullException.ThrowIfNull(text);

        Parser parser = new Parser(text);
        double value = parser.Expression();
        // Trailing text that was not read makes the whole value NaN, so for example "1 2" is NaN
        // rather than 1.
        return parser.AtEnd ? value : double.NaN;
    }

    private ref struct Parser
    {
        private readonly string text;
        private int position;

        public Parser(string text)
        {
            this.text = text;
            this.position = 0;
        }

        /// <summary>
        /// Whether the whole expression has been read.
        /// </summary>
        public bool AtEnd
        {
            get
            {
                SkipBlanks();
                return position == text.Length;
            }
        }

        public double Expression()
        {
            double value = Term();
            while (true)
            {
                SkipBlanks();
                if (Take('+'))
                {
                    value += Term();
                }
                else if (Take('-'))
                {
                    value -= Term();
                }
                else
                {
                    return value;
                }
            }
        }

        private double Term()
        {
            double value = Factor();
            while (true)
            {
                SkipBlanks();
                if (Take('*'))
                {
                    value *= Factor();
                }
                else if (Take('/'))
                {
                    value /= Factor();
                }
                else
                {
                    return value;
                }
            }
        }

        private double Factor()
        {
            SkipBlanks();

            // Sigils that stand in front of a value are skipped.
            while (position < text.Length && (text[position] is '@' or '$' or '#' or '!' or '&'))
            {
                position++;
            }

            if (Take('-'))
            {
                // Signs may repeat: "--2" reads as 2. The recursion grows one level per sign.
                return -Factor();
            }

            if (Take('+'))
            {
                return Factor();
            }

            if (Take('('))
            {
                double value = Expression();
                SkipBlanks();
                // A missing closing parenthesis makes this factor NaN, which carries through the
                // arithmetic to the result.
                return Take(')') ? value : double.NaN;
            }

            return Number();
        }

        private double Number()
        {
            int start = position;
            // Several dots are let through here and then fail the parse, so "1.2.3" gives NaN.
            while (position < text.Length && (char.IsAsciiDigit(text[position]) || text[position] == '.'))
            {
                position++;
            }

            if (position < text.Length && (text[position] == 'E' || text[position] == 'e'))
            {
                int probe = position + 1;
                if (probe < text.Length && (text[probe] == '+' || text[probe] == '-'))
                {
                    probe++;
                }

                // An "e" not followed by digits is left unread, so "2e" stops before it and the
                // whole text is NaN because it is not at the end.
                if (probe < text.Length && char.IsAsciiDigit(text[probe]))
                {
                    position = probe;
                    while (position < text.Length && char.IsAsciiDigit(text[position]))
                    {
                        position++;
                    }
                }
            }

            // Anything that is not a number, such as a name or a call, moves to the end so the
            // evaluation stops at once with NaN.
            if (position == start)
            {
                position = text.Length;
                return double.NaN;
            }

            double value = double.TryParse(text.AsSpan(start, position - start), NumberStyles.Float,
                CultureInfo.InvariantCulture, out double parsed) ? parsed : double.NaN;

            // A unit in braces right after the number is skipped.
            if (position < text.Length && text[position] == '{')
            {
                int end = text.IndexOf('}', position);
                // An unclosed brace swallows the rest of the text. For example "5{mm" reads as 5,
                // since the end is then reached.
                position = end < 0 ? text.Length : end + 1;
            }

            return value;
        }

        private bool Take(char c)
        {
            if (position < text.Length && text[position] == c)
            {
                position++;
                return true;
            }

            return false;
        }

        private void SkipBlanks()
        {
            while (position < text.Length && char.IsWhiteSpace(text[position]))
            {
                position++;
            }
        }
    }
}
