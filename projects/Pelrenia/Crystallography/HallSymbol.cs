using System.Globalization;

namespace Pelrenia.Crystallography;

/// <summary>
/// Expands a Hall symbol (S. R. Hall, Acta Cryst. A37, 1981, 517) into its generators:
/// the lattice symbol with its centring vectors, the matrix symbols N^A_T and the origin
/// shift V written in twelfths, for example <c>-P 2ac 2ab</c> or <c>P 31 2 (0 0 4)</c>.
/// </summary>
internal static class HallSymbol
{
    /// <summary>The centring vectors of a lattice symbol, the zero vector first.</summary>
    internal static double[][] Centring(char lattice) => char.ToUpperInvariant(lattice) switch
    {
        'A' => [[0, 0, 0], [0, 0.5, 0.5]],
        'B' => [[0, 0, 0], [0.5, 0, 0.5]],
        'C' => [[0, 0, 0], [0.5, 0.5, 0]],
        'I' => [[0, 0, 0], [0.5, 0.5, 0.5]],
        'R' => [[0, 0, 0], [2.0 / 3, 1.0 / 3, 1.0 / 3], [1.0 / 3, 2.0 / 3, 2.0 / 3]],
        'F' => [[0, 0, 0], [0, 0.5, 0.5], [0.5, 0, 0.5], [0.5, 0.5, 0]],
        _ => [[0, 0, 0]]
    };

    // Rotation matrices of the proper rotations along the principal axes x, y, z, and of the
    // two-fold axes ' and " perpendicular to each of them, and the three-fold * along x+y+z.
    private static readonly Dictionary<string, int[]> Rotations = new()
    {
        ["1"] = [1, 0, 0, 0, 1, 0, 0, 0, 1],
        ["2x"] = [1, 0, 0, 0, -1, 0, 0, 0, -1],
        ["3x"] = [1, 0, 0, 0, 0, -1, 0, 1, -1],
        ["4x"] = [1, 0, 0, 0, 0, -1, 0, 1, 0],
        ["6x"] = [1, 0, 0, 0, 1, -1, 0, 1, 0],
        ["2y"] = [-1, 0, 0, 0, 1, 0, 0, 0, -1],
        ["3y"] = [-1, 0, 1, 0, 1, 0, -1, 0, 0],
        ["4y"] = [0, 0, 1, 0, 1, 0, -1, 0, 0],
        ["6y"] = [0, 0, 1, 0, 1, 0, -1, 0, 1],
        ["2z"] = [-1, 0, 0, 0, -1, 0, 0, 0, 1],
        ["3z"] = [0, -1, 0, 1, -1, 0, 0, 0, 1],
        ["4z"] = [0, -1, 0, 1, 0, 0, 0, 0, 1],
        ["6z"] = [1, -1, 0, 1, 0, 0, 0, 0, 1],
        ["2'x"] = [-1, 0, 0, 0, 0, -1, 0, -1, 0],
        ["2\"x"] = [-1, 0, 0, 0, 0, 1, 0, 1, 0],
        ["2'y"] = [0, 0, -1, 0, -1, 0, -1, 0, 0],
        ["2\"y"] = [0, 0, 1, 0, -1, 0, 1, 0, 0],
        ["2'z"] = [0, -1, 0, -1, 0, 0, 0, 0, -1],
        ["2\"z"] = [0, 1, 0, 1, 0, 0, 0, 0, -1],
        ["3*"] = [0, 0, 1, 1, 0, 0, 0, 1, 0],
    };

    /// <summary>
    /// The generators of a Hall symbol (the centring translations excluded) and its lattice letter;
    /// false when the symbol cannot be read.
    /// </summary>
    internal static bool TryParse(string hall, out List<SymmetryOperation> generators, out char lattice)
    {
        generators = [];
        lattice = 'P';
        if (string.IsNullOrWhiteSpace(hall)) return false;

        string text = hall.Trim();
        double[] shift = null;
        int open = text.IndexOf('(');
        if (open >= 0)
        {
            int close = text.IndexOf(')', open);
            if (close < 0) return false;
            string[] v = text[(open + 1)..close].Split([' ', ','], StringSplitOptions.RemoveEmptyEntries);
            if (v.Length != 3) return false;
            shift = new double[3];
            for (int i = 0; i < 3; i++)
            {
                if (!int.TryParse(v[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out int twelfths)) return false;
                shift[i] = twelfths / 12.0;
            }
            text = text[..open].Trim();
        }

        string[] tokens = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (tokens.Length == 0) return false;

        string first = tokens[0];
        bool centric = first.StartsWith('-');
        if (centric) first = first[1..];
        if (first.Length != 1 || "PABCIRF".IndexOf(char.ToUpperInvariant(first[0])) < 0) return false;
        lattice = char.ToUpperInvariant(first[0]);

        if (centric)
            generators.Add(new SymmetryOperation(new int[,] { { -1, 0, 0 }, { 0, -1, 0 }, { 0, 0, -1 } }, new double[3]));

        int previousOrder = 0;
        char previousAxis = 'z';
        for (int index = 1; index < tokens.Length; index++)
        {
            string token = tokens[index];
            int pos = 0;
            bool improper = token[pos] == '-';
            if (improper) pos++;
            if (pos >= token.Length || "12346".IndexOf(token[pos]) < 0) return false;
            int order = token[pos] - '0';
            pos++;

            char axis = '\0';
            if (pos < token.Length && "xyz'\"*".IndexOf(token[pos]) >= 0)
                axis = token[pos++];

            // The default axes: z for the first symbol; a two-fold second symbol lies along x after
            // a 2 or 4 and along ' after a 3 or 6; a three-fold third symbol lies along *.
            int position = index - 1;
            if (axis == '\0')
            {
                if (position == 0) axis = 'z';
                else if (position == 1 && order == 2) axis = previousOrder is 2 or 4 ? 'x' : '\'';
                else if (position == 2 && order == 3) axis = '*';
                else if (order == 1) axis = 'z';
                else return false;
            }

            string key = order == 1 ? "1"
                : axis is '\'' or '"' ? $"2{axis}{previousAxis}"
                : axis == '*' ? "3*"
                : $"{order}{axis}";
            if (!Rotations.TryGetValue(key, out int[] m)) return false;

            var translation = new double[3];
            for (; pos < token.Length; pos++)
            {
                char c = token[pos];
                switch (c)
                {
                    case 'a': translation[0] += 0.5; break;
                    case 'b': translation[1] += 0.5; break;
                    case 'c': translation[2] += 0.5; break;
                    case 'n': translation[0] += 0.5; translation[1] += 0.5; translation[2] += 0.5; break;
                    case 'u': translation[0] += 0.25; break;
                    case 'v': translation[1] += 0.25; break;
                    case 'w': translation[2] += 0.25; break;
                    case 'd': translation[0] += 0.25; translation[1] += 0.25; translation[2] += 0.25; break;
                    case >= '1' and <= '5':
                        // A screw component d/N along the principal axis of the rotation.
                        if (axis is not ('x' or 'y' or 'z')) return false;
                        translation[axis - 'x'] += (double)(c - '0') / order;
                        break;
                    default: return false;
                }
            }

            var rotation = new int[3, 3];
            for (int i = 0; i < 9; i++)
                rotation[i / 3, i % 3] = improper ? -m[i] : m[i];
            generators.Add(new SymmetryOperation(rotation, translation));

            previousOrder = order;
            if (axis is 'x' or 'y' or 'z') previousAxis = axis;
        }

        if (shift != null)
            for (int i = 0; i < generators.Count; i++)
                generators[i] = generators[i].ShiftOrigin(shift);

        return true;
    }
}
