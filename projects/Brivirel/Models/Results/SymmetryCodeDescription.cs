using System;
using System.Collections.Generic;
using System.Globalization;

namespace Brivirel.Models.Results
{
    /// <summary>
    /// Reads a symmetry code ("<c>nnn_kkk</c>" or the unmatched "<c>?nnn_kkk</c>") together with the operation it names
    /// into a legible form: the matched index as "op nnn", its operation from the supplied list, and the translation.
    /// </summary>
    public static class SymmetryCodeDescription
    {
        /// <summary>The reading of the unmatched prefix '?'.</summary>
        public const string Unmatched =
            "This code did not match any operation of the list; it keeps the position index.";

        /// <summary>
        /// The operation of <paramref name="operations"/> (1-based, as printed) and its translation, e.g.
        /// "op 13: x,y,z; translation 1 0 0" -- or, for the unmatched prefix, a reading of what that prefix means.
        /// Empty for a code that cannot be read or whose index is not in the list.
        /// </summary>
        public static string Describe(string code, IReadOnlyList<string> operations)
        {
            if (string.IsNullOrWhiteSpace(code))
                return string.Empty;
            // Surrounding whitespace is ignored, so " 1_555 " reads the same as "1_555"; the
            // string is non-empty here, so c[0] exists.
            string c = code.Trim();
            if (c[0] == '?')
                return Unmatched;

            int underscore = c.IndexOf('_');
            // The index needs at least one digit before the underscore, and exactly three
            // translation digits must follow it.
            if (underscore <= 0 || c.Length - underscore - 1 != 3) return string.Empty;
            // NumberStyles.None rejects signs, spaces and separators, so only plain digits give an
            // index.
            if (!int.TryParse(c.AsSpan(0, underscore), NumberStyles.None, CultureInfo.InvariantCulture, out int index))
                return string.Empty;

            // Indices are 1-based as printed, so operations[index - 1] is always in range past
            // this check.
            if (operations is null || index < 1 || index > operations.Count)
                return string.Empty;

            // the translation: each digit minus 5
            Span<int> t = stackalloc int[3];
            for (int axis = 0; axis < 3; axis++)
            {
                char digit = c[underscore + 1 + axis];
                if (digit < '0' || digit > '9') return string.Empty;
                // Each digit counts from 5, so "1_654" gives translation 1 0 -1 and "555" is no
                // shift.
                t[axis] = digit - '0' - 5;
            }

            // The invariant culture keeps negative shifts as "-1" whatever the user's locale.
            return string.Create(CultureInfo.InvariantCulture,
                $"op {index}: {operations[index - 1]}; translation {t[0]} {t[1]} {t[2]}");
        }

    }
}
