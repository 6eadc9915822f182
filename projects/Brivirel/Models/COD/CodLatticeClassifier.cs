using System;
using System.Collections.Generic;
using System.Linq;
using Pelrenia.CIF;
using Pelrenia.Crystallography;

namespace Brivirel.Models.COD
{
    /// <summary>
    /// Classifies an entry's lattice from its space group number per
    /// IT Vol. A, falling back to the deposited symbols when the number is
    /// missing. Trigonal groups are hexagonal unless R-centred; R-centred
    /// groups take the axis-setting letter of the symbol, else the cell
    /// geometry.
    /// </summary>
    public static class CodLatticeClassifier
    {
        public const int Unknown      = -1;
        public const int Cubic        = 0;
        public const int Hexagonal    = 1;
        public const int Tetragonal   = 2;
        public const int Rhombohedral = 3;
        public const int Orthorhombic = 4;
        public const int Monoclinic   = 5;
        public const int Triclinic    = 6;

        // R-centred trigonal space groups (hexagonal axes, R lattice).
        private static readonly HashSet<int> RCentredTrigonal = new()
        {
            146, // R 3
            148, // R -3
            155, // R 3 2
            160, // R 3 m
            161, // R 3 c
            166, // R -3 m
            167  // R -3 c
        };

        /// <param name="itNumber">International Tables space group number.</param>
        /// <param name="sg">
        /// Deposited Hermann–Mauguin symbol (<c>_symmetry_space_group_name_H-M</c>).
        /// </param>
        /// <param name="sgHall">Hall symbol (<c>_space_group_name_Hall</c>).</param>
        /// <param name="a">Cell edge a.</param>
        /// <param name="b">Cell edge b.</param>
        /// <param name="c">Cell edge c.</param>
        /// <param name="alpha">Cell angle alpha.</param>
        /// <param name="beta">Cell angle beta.</param>
        /// <param name="gamma">Cell angle gamma.</param>
        public static int Classify(
            int? itNumber,
            string sg,
            string sgHall,
            double? a, double? b, double? c,
            float? alpha, float? beta, float? gamma)
        {
            // Numbers outside 1..230, including 0, count as missing and fall through to the
            // symbols.
            if (itNumber is int n && n >= 1 && n <= 230)
                return FromItNumber(n, sg, a, b, c, alpha, beta, gamma);

            // No IT number: the symbol/Hall strings are authoritative-ish.
            int fromSg = FromSymbol(sg);
            // The Hall symbol is consulted only when the H-M symbol yields no lattice.
            return fromSg >= 0 ? fromSg : FromSymbol(sgHall);
        }

        private static int FromItNumber(
            int n, string sg,
            double? a, double? b, double? c,
            float? alpha, float? beta, float? gamma)
        {
            // Each test checks only an upper bound, so the tests must stay in ascending order. The
            // bounds are 2 triclinic, 15 monoclinic, 74 orthorhombic, 142 tetragonal, 167
            // trigonal, 194 hexagonal and the rest cubic.
            if (n <= 2)   return Triclinic;
            if (n <= 15)  return Monoclinic;
            if (n <= 74)  return Orthorhombic;
            if (n <= 142) return Tetragonal;

            if (n <= 167) return Trigonal(n, sg, a, b, c, alpha, beta, gamma);

            if (n <= 194) return Hexagonal;
            return Cubic;
        }

        /// <summary>
        /// A trigonal-lattice group is hexagonal unless it is an R-centred
        /// group in rhombohedral setting.
        /// </summary>
        private static int Trigonal(
            int n, string sg,
            double? a, double? b, double? c,
            float? alpha, float? beta, float? gamma)
        {
            if (!RCentredTrigonal.Contains(n))
                return Hexagonal; // P-lattice trigonal groups are hexagonal axes.

            // R-centred group: rhombohedral lattice. Prefer the explicit
            // hexagonal/rhombohedral letter on the symbol; fall back to cell
            // geometry for files that omit it.
            int axes = AxisSettingFromSymbol(sg);
            if (axes != Unknown)
                return axes;
            // Geometry example: a=b=c=5.0 with all angles 55.3° is rhombohedral. a=b≠c with γ=120°
            // is hexagonal.
            return IsRhombohedralAxes(a, b, c, alpha, beta, gamma)
                ? Rhombohedral
                : Hexagonal;
        }

        /// <summary>
        /// The trailing axis-setting letter of an R-centred group symbol:
        /// "R 3 m:R" → rhombohedral, "R 3 m:H" → hexagonal, no letter → unknown.
        /// </summary>
        private static int AxisSettingFromSymbol(string sg)
        {
            if (string.IsNullOrWhiteSpace(sg))
                return Unknown;

            string s = sg.TrimEnd();
            if (s.Length < 2)
                return Unknown;

            char last = char.ToUpperInvariant(s[^1]);
            // Only the last letter is upper-cased. "R 3 m:R" and "R 3 m:r" both give rhombohedral.
            // "R -3" ends in '3' and gives unknown.
            char prev = s[^2];
            // The axis letter is a separate token (preceded by a space), not
            // the R-centring symbol itself.
            if (prev != ' ' && prev != ':')
                return Unknown;

            return last switch
            {
                'R' => Rhombohedral,
                'H' => Hexagonal,
                _   => Unknown
            };
        }

        /// <summary>a=b=c and alpha=beta=gamma≠90 (within tolerance).</summary>
        private static bool IsRhombohedralAxes(
            double? a, double? b, double? c,
            float? alpha, float? beta, float? gamma)
        {
            if (a == null || b == null || c == null ||
                alpha == null || beta == null || gamma == null)
                return false;

            // Edges use a 1% relative tolerance, so 5.00 and 5.04 count as equal. Angles use 1°
            // absolute.
            bool equalEdges  = Close(a.Value, b.Value, 0.01) && Close(b.Value, c.Value, 0.01);
            bool equalAngles = Math.Abs(alpha.Value - beta.Value) <= 1.0
                            && Math.Abs(beta.Value - gamma.Value) <= 1.0;
            // Only alpha is tested against 90°. Beta and gamma are already tied to it within 1°,
            // so a cell with all angles at 90° is rejected.
            bool nonRight    = Math.Abs(alpha.Value - 90.0) > 1.0;

            return equalEdges && equalAngles && nonRight;
        }

        /// <summary>
        /// Relative proximity: the tolerance scales with the larger value
        /// rather than being a fixed epsilon.
        /// </summary>
        private static bool Close(double x, double y, double rel)
        {
            double scale = Math.Max(Math.Abs(x), Math.Abs(y));
            // Two zeros count as close, which avoids dividing by zero.
            return scale == 0 || Math.Abs(x - y) / scale <= rel;
        }

        private static int FromSymbol(string symbol)
        {
            if (string.IsNullOrWhiteSpace(symbol))
                return Unknown;
            // Any exception from the parser becomes Unknown, so a malformed symbol never escapes
            // Classify.
            try
            {
                SpaceGroupInfo info = CifMethods.GetSpaceGroupInfoFromString(symbol);
                return info.ITCNumber == 0 ? Unknown : (int)info.Lattice;
            }
            catch
            {
                return Unknown;
            }
        }

        /// <summary>
        /// Inverse mapping: returns every IT number whose lattice is one of
        /// the requested indices.
        /// </summary>
        public static short[] ItNumbersFor(IEnumerable<int> latticeIndices)
        {
            HashSet<short> set = new();
            foreach (int idx in latticeIndices)
            {
                switch (idx)
                {
                    case Triclinic:    AddRange(set,   1,   2); break;
                    case Monoclinic:   AddRange(set,   3,  15); break;
                    case Orthorhombic: AddRange(set,  16,  74); break;
                    case Tetragonal:   AddRange(set,  75, 142); break;
                    // The Hexagonal range 143..194 also includes the R-centred groups, because
                    // they may be stored on hexagonal axes. The set removes overlap with
                    // Rhombohedral. Unknown and other indices add nothing, and the output follows
                    // set order, not sorted order.
                    case Hexagonal:    AddRange(set, 143, 194); break;
                    case Rhombohedral:
                        // R-centred groups; whether an entry is actually
                        // rhombohedral still depends on its setting.
                        foreach (int g in RCentredTrigonal)
                            set.Add((short)g);
                        break;
                    case Cubic:        AddRange(set, 195, 230); break;
                }
            }
            var arr = new short[set.Count];
            set.CopyTo(arr);
            return arr;
        }

        private static void AddRange(HashSet<short> set, int lo, int hi)
        {
            for (int i = lo; i <= hi; i++)
                set.Add((short)i);
        }
    }
}
