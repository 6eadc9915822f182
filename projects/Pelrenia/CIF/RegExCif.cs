/*
 * Holds the regular expressions that pull data blocks, loops, tagged values, comments and numbers
 * out of CIF text, and writes a results cell with its atoms back out as CIF text. Writing works in
 * a few steps. The cell metric is carried into a new setting, given by matrix p and an origin
 * shift, to get lattice parameters. Each atom is optionally expanded by the space-group
 * operations, moved into the new setting, reduced into the unit cell and deduplicated, and its
 * anisotropic displacements are carried along in beta form. The atoms and lattice then go to
 * CifMethods.WriteCellSin, and the text is returned together with the lattice it used.
 */
using System;
using System.Collections.Generic;

using System.Linq;

using System.Text.RegularExpressions;
using BaseLibrary.Numbers;
using Pelrenia.Crystallography;
using Pelrenia.Math;

using static System.Math;

namespace Pelrenia.CIF
{
    public static class RegExCif
    {
        /// <summary>
        /// Matches a CRLF pair or a lone CR; a lone LF is not matched.
        /// </summary>
        public static readonly Regex EndLine = new Regex("(?>\\r\\n|\\r)", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline);

        /// <summary>
        /// DataItems captures everything after a data_ header at the start of the text or of a
        /// line, lazily up to the next line-start data_ or the end of input; Singleline lets the
        /// capture span lines.
        /// </summary>
        public static readonly Regex DataBlock = new Regex(@"(?<=(?>\A|\r\n|\r|\n))data_\S+\s+(?<DataItems>.*?)(?=(?>(?<=\r\n|\r|\n)data_|\z))", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline);

        /// <summary>
        /// A # opens a comment only at the start of the text or after whitespace, so a # inside a
        /// token is kept; the match stops before the line end.
        /// </summary>
        public static readonly Regex Comment = new Regex(@"(?<=\A|\s)#[^\r\n]*(?=(?>\r\n|\r|\n|\z))", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline);

        /// <summary>
        /// loop_ must open the text or a line and is followed by one or more _tags. Each value is a
        /// semicolon text field between newline-semicolon pairs, a double- or single-quoted string,
        /// or a bare token not starting with an underscore. The lazy value repetition stops before
        /// the next underscore, data_, loop_, save_ or end of input, and Tag and Value keep every
        /// capture in order.
        /// </summary>
        public static readonly Regex Loop = new Regex(@"(?<=(?>\A|\n))loop_(\s+(?<Tag>_\S+))+(?(\s*?\n;)\s*?\n;(?<Value>.*?)(\n);|\s+?(?("")""(?<Value>.*?)""(?=\s)|(?(\')\'(?<Value>.*?)\'(?=\s)|(?<Value>[^_\s]\S*))))+?\s*(?=(_|\z|data_|loop_|save_))", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline);

        /// <summary>
        /// The lookbehind needs the preceding whitespace-delimited token not to start with an
        /// underscore, so a tag right after another tag is not matched. Value is a quoted string
        /// without its quotes or a bare token not starting with _, ; or \. Text is a semicolon
        /// field up to a line-start semicolon or a triple-quoted field. Each (?!) makes the branch
        /// for any other opening character fail.
        /// </summary>
        public static readonly Regex Entry = new Regex(@"(?<=(\s|\A|\r\n|\r|\n)[^_\s]\S*)\s+(?<Tag>_\S+)\s+((?("")""(?<Value>.*?)(?=""\s)|(?(\')\'(?<Value>.*?)(?=\'\s)|(?([^_;\\])(?<Value>\S+)(?=\s)|(?!))))|(?(;);(?<Text>.*?)(?=(\n|\r);)|(?!))|(?("""""")""""""(?<Text>.*?)(?="""""")|(?!)))", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline);
        
        /// <summary>
        /// Value of _cell_volume taken from inside double or single quotes or as a bare token; the
        /// atomic group stops backtracking into the other forms once one matched.
        /// </summary>
        public static readonly Regex Volume = new Regex(@"(?>(?<=(?>\A|\s))_cell_volume\s+(?("")""(?<Value>.*?)(?=""\s)|(?(\')\'(?<Value>.*?)(?=\'\s)|(?<Value>\S+)(?=\s))))", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline);

        /// <summary>
        /// Same forms as Volume, for _exptl_crystal_density_diffrn.
        /// </summary>
        public static readonly Regex DensityDiffrn = new Regex(@"(?>(?<=(?>\A|\s))_exptl_crystal_density_diffrn\s+(?("")""(?<Value>.*?)(?=""\s)|(?(\')\'(?<Value>.*?)(?=\'\s)|(?<Value>\S+)(?=\s))))", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline);

        /// <summary>
        /// Same forms as Volume, for _cell_density.
        /// </summary>
        public static readonly Regex Density = new Regex(@"(?>(?<=(?>\A|\s))_cell_density\s+(?("")""(?<Value>.*?)(?=""\s)|(?(\')\'(?<Value>.*?)(?=\'\s)|(?<Value>\S+)(?=\s))))", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline);

        /// <summary>
        /// Matches a trailing H or R setting suffix after a space or a colon; Point is captured
        /// only for the colon, e.g. "R -3 :H" gives Point ":" and Char "H".
        /// </summary>
        public static readonly Regex HRReplace = new Regex("( |(?<Point>:))(?<Char>H|R)$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline);

        /// <summary>
        /// Splits "Fe3+" into SymbolAtom "Fe", Nox "3" and Sign "+"; an "iso" after the symbol is
        /// skipped, the charge takes one digit before its sign, and IgnoreCase lets the letter
        /// classes take either case.
        /// </summary>
        public static readonly Regex AtomNox = new Regex(@"(?<SymbolAtom>[A-Z][A-Za-z]?)(iso)?((?<Nox>\d)(?<Sign>[-+]))?", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline);

        /// <summary>
        /// Value is a token of printable ASCII ending at whitespace or the end, or a single- or
        /// double-quoted string that may hold spaces.
        /// </summary>
        public static readonly Regex CharString = new Regex(@"(?<Value>(?<=\A|\n)[!-~]\S*(?=\z|\s)|(?!\A|\n)([!-~]|;)\S*(?=\z|\s)|\'[!-~""#$'_\s;\[\]]+\'|""[!-~""#$'_\s;\[\]]+\""(?=\z|\s))", RegexOptions.ExplicitCapture | RegexOptions.Singleline);

        /// <summary>
        /// Value is the number without its standard uncertainty, e.g. "1.234(5)" gives "1.234"; it
        /// must start the text or a line and end at whitespace or the end.
        /// </summary>
        public static readonly Regex Numeric = new Regex(@"(?<=\A|\n)(?<Value>(?>(-|\+)?\d*(\.)?(\d+)?((E|e)(-|\+)?\d+)?))(\(.*?\))?(?=\z|\s)", RegexOptions.ExplicitCapture | RegexOptions.Singleline);
    }

    internal static class ResultsCellInscription
    {
        /// <summary>
        /// Tolerance within which a reduced coordinate is snapped to the nearest multiple of 1/24.
        /// </summary>
        private const double CoordinateSnap = 1e-8;

        /// <summary>
        /// CIF text plus the six lattice parameters a, b, c, alpha, beta, gamma it was written
        /// with.
        /// </summary>
        internal readonly record struct Written(string Text, double[] Parameters);

        internal static Written Write(IReadOnlyList<Results.ResultsAtom> atoms, SpaceGroupOperations sourceGroup, int targetIndex, CellMetric metric, int? declaredZ, double[,] p, double[] origin, bool expand, string comment, bool keepZeroUiso = false)
        {
            double[,] newG = SettingTransformation.TransformMetric(metric.G, p);
            double[] lattice = CellParameters(newG);
            double[,] inverseG = SettingTransformation.Inverse(newG);
            double[] oldStar = new[] { metric.AStar, metric.BStar, metric.CStar };

            // New reciprocal lengths come from the diagonal of the inverse transformed metric;
            // TransformUanis needs both the old and the new ones.
            double[] newStar = [Sqrt(inverseG[0, 0]), Sqrt(inverseG[1, 1]), Sqrt(inverseG[2, 2])];

            // The absolute determinant of p scales the declared Z below.
            double determinant = Abs(SettingTransformation.Determinant(p));

            List<DBAtom> dbAtoms = [];

            foreach (var atom in atoms)
                dbAtoms.AddRange(TransformAtom(atom, sourceGroup, p, origin, expand, oldStar, newStar));

            // Z is kept only when Z·|det p| is a whole number of at least 1, otherwise 0; e.g. Z 4
            // with det 2 gives 8, while Z 1 with det 0.5 gives 0.
            DBCrystallographic parameters = new DBCrystallographic() { SpaceGroupIndex = targetIndex, Lattice = lattice, Z = declaredZ is { } z && Abs(z * determinant - Round(z * determinant)) < 1e-6 && Round(z * determinant) >= 1 ? (int)Round(z * determinant) : 0, DBAtoms = dbAtoms };

            Written cell = new Written(CifMethods.WriteCellSin(parameters, null, null, comment, true, null, keepZeroUiso), lattice);
            return cell;
        }

        internal static string WriteResults(Results.ResultsCell cell, string comment)
        {
            // Returns null when the Hall symbol is unknown or the cell parameters are missing or
            // degenerate; Metric is not even called for an unknown group.
            int index = SpaceGroupIndex(cell);
            CellMetric metric = index < 0
                                ? null
                                : Metric(cell);
            if (metric is null)
                return null;

            SpaceGroupOperations group = SpaceGroupOperations.FromSpaceGroup(Symbols.SpaceGroups[index]);
            // Writes in the identity setting with zero origin, no expansion and no Z, keeping zero
            // Uiso; a missing atom list becomes empty.
            return Write(cell.Atoms ?? [], group, index, metric, null, SettingTransformation.Identity, new double[3], false, comment, true).Text;
        }

        /// <summary>
        /// Returns the Index of the first space group whose Hall symbol matches exactly (ordinal,
        /// case sensitive), or -1 for a blank or unmatched symbol.
        /// </summary>
        internal static int SpaceGroupIndex(Results.ResultsCell cell)
        {
            if (string.IsNullOrWhiteSpace(cell.SGHall))
                return -1;
            for (int index = 0; index < Symbols.SpaceGroups.Length; index++)
                if (string.Equals(Symbols.SpaceGroups[index].Hall, cell.SGHall, StringComparison.Ordinal))
                    return Symbols.SpaceGroups[index].Index;
            return -1;
        }

        internal static CellMetric Metric(Results.ResultsCell cell)
        {
            // Any missing parameter gives null.
            if (!cell.A.HasValue || !cell.B.HasValue || !cell.C.HasValue || !cell.Alpha.HasValue ||
                !cell.Beta.HasValue || !cell.Gamma.HasValue)
                return null;
            double a = cell.A.Value;
            double b = cell.B.Value;
            double c = cell.C.Value;
            double[,] g = CrystallographyMethods.MetricArray([a, b, c, cell.Alpha.Value, cell.Beta.Value, cell.Gamma.Value]);
            // The metric determinant is the squared cell volume, so its square root below is the
            // volume.
            double volume = SettingTransformation.Determinant(g);
            // Written as !(x > 0) so NaN fails too, as does an impossible set of angles giving a
            // non-positive determinant.
            if (!(a > 0) || !(b > 0) || !(c > 0) || !(volume > 0))
                return null;
            double[,] ginv = SettingTransformation.Inverse(g);
            double aStar = Sqrt(ginv[0, 0]);
            double bStar = Sqrt(ginv[1, 1]);
            double cStar = Sqrt(ginv[2, 2]);
            double volumeA = Sqrt(volume);
            // Reciprocal angles come from the inverse metric's off-diagonals over the reciprocal
            // lengths; the last two arguments are V and 1/V.
            return new CellMetric(g, ginv, aStar, bStar, cStar, CrystallographyMethods.AngleFromCosineDegrees(ginv[1, 2] / (bStar * cStar)), CrystallographyMethods.AngleFromCosineDegrees(ginv[0, 2] / (aStar * cStar)), CrystallographyMethods.AngleFromCosineDegrees(ginv[0, 1] / (aStar * bStar)), volumeA, 1 / volumeA);
        }

        private static IEnumerable<DBAtom> TransformAtom(Results.ResultsAtom atom, SpaceGroupOperations group, double[,] p, double[] origin, bool expand, double[] oldStar, double[] newStar)
        {
            // Expects X, Y, Z and Occupation to hold values.
            double[] fractional = [atom.X.Value, atom.Y.Value, atom.Z.Value];
            // Without expansion only the identity is applied, so exactly one position is produced.
            IEnumerable<SymmetryOperation> operations = expand
                                                        ? group.Operations
                                                        : [new SymmetryOperation(new int[3, 3] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } }, new double[3])];
            List<double[]> placed = new List<double[]>();
            foreach (SymmetryOperation op in operations)
            {
                (double X, double Y, double Z) xyz = op.ApplyToPointRaw(fractional[0], fractional[1], fractional[2]);
                double[] oldPosition = [xyz.X, xyz.Y, xyz.Z];
                double[] x = SettingTransformation.TransformCoordinates(p, origin, oldPosition);
                x = new[] { Reduce(x[0]), Reduce(x[1]), Reduce(x[2]) };
                // Positions equal modulo lattice translations are written once.
                if (placed.Any(q => SameModulo(q, x)))
                    continue;
                placed.Add(x);
                string baseLabel = string.IsNullOrWhiteSpace(atom.Label) ? atom.Type : atom.Label;
                // The first position keeps the label and later ones get _2, _3 and so on from the
                // placed count, so skipped duplicates use no number; a blank label falls back to
                // the type and a missing Uiso becomes 0.
                DBAtom result = new DBAtom() { Label = expand && placed.Count > 1 ? $"{baseLabel}_{placed.Count}" : baseLabel, Type = atom.Type, X = x[0], Y = x[1], Z = x[2], Occ = atom.Occupation.Value, Uiso = atom.Uiso.HasValue ? atom.Uiso.Value : 0 };
                // Only a full set of six U values is transformed; otherwise no anisotropic values
                // are set.
                if (atom.Uanis is { Length: 6 } uanis)
                {
                    double[] u = TransformUanis(uanis, op.GetRotation(), p, oldStar, newStar);
                    result.U11 = u[0];
                    result.U22 = u[1];
                    result.U33 = u[2];
                    result.U12 = u[3];
                    result.U13 = u[4];
                    result.U23 = u[5];
                }
                yield return result;
            }
        }

        private static double[] TransformUanis(double[] u, int[,] rotation, double[,] p, double[] oldStar, double[] newStar)
        {
            // Input order is U11, U22, U33, U12, U13, U23, unpacked into a symmetric matrix.
            double[,] u6 = { { u[0], u[3], u[4] }, { u[3], u[1], u[5] }, { u[4], u[5], u[2] } };
            // 2π².
            const double TwoPiSquared = 19.739208802178716;
            double[,] beta = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    beta[i, j] = TwoPiSquared * oldStar[i] * oldStar[j] * u6[i, j];
            double[,] r = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    r[i, j] = rotation[i, j];
            // beta' = R·beta·Rᵀ applies the symmetry operation's rotation.
            double[,] rotated = SettingTransformation.Multiply(SettingTransformation.Multiply(r, beta), SettingTransformation.Transpose(r));
            double[,] transformed = SettingTransformation.TransformBeta(rotated, p);
            // Converts back to U with the new setting's reciprocal lengths; output keeps the input
            // order.
            double U(int i, int j) => transformed[i, j] / (TwoPiSquared * newStar[i] * newStar[j]);
            return [U(0, 0), U(1, 1), U(2, 2), U(0, 1), U(0, 2), U(1, 2)];
        }

        private static double[] CellParameters(double[,] g)
        {
            double a = Sqrt(g[0, 0]);
            double b = Sqrt(g[1, 1]);
            double c = Sqrt(g[2, 2]);
            // Lengths are square roots of the diagonal; alpha uses g[1,2] between b and c, beta
            // g[0,2], gamma g[0,1].
            return [a, b, c, CrystallographyMethods.AngleFromCosineDegrees(g[1, 2] / (b * c)), CrystallographyMethods.AngleFromCosineDegrees(g[0, 2] / (a * c)), CrystallographyMethods.AngleFromCosineDegrees(g[0, 1] / (a * b))];
        }

        internal static double Reduce(double v)
        {
            // v - Floor(v) lies in [0, 1), e.g. -0.25 gives 0.75.
            double reduced = v - Floor(v);
            // Snaps to the 1/24 grid only within CoordinateSnap, so 0.66666666666 becomes 16/24
            // while 0.6667 stays.
            double snapped = Round(reduced * 24d) / 24d;
            if (Abs(reduced - snapped) < CoordinateSnap)
                reduced = snapped;
            // Snapping can give exactly 1, e.g. 0.999999999995, which wraps to 0.
            return reduced >= 1 ? reduced - 1 : reduced;
        }

        internal static bool SameModulo(double[] a, double[] b)
        {
            for (int index = 0; index < 3; index++)
            {
                double delta = a[index] - b[index];
                // Each component difference must be within 1e-5 of an integer, e.g. 0.0 and
                // 0.999999 give delta -0.999999, close to -1, so they match.
                if (Abs(delta - Round(delta)) > 1e-5)
                    return false;
            }
            return true;
        }
    }
}
