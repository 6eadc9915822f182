using System.Globalization;
using System.Text.RegularExpressions;
using Pelrenia.Crystallography;
using Pelrenia.Math;
using Pelrenia.Objects.Crystallography;
using Pelrenia.Results.Microstructure;

namespace Pelrenia.Interpreter;

public sealed partial class Interpreter
{
    /// <summary>
    /// The text after an edit of its numbers (a perturbed start, a nudged parameter), with the member atoms of its
    /// rigid bodies written again from the bodies of the last text read: each member keeps its Cartesian reference
    /// vector from the origin and is written from the edited text's origin, in the axes of the edited cell (or of the
    /// body's ReferenceCell), so a body stays whole whatever the edit did to the cell or the origin. The text as it is
    /// when it has errors or its rigid bodies are not the last read's.
    /// </summary>
    public string RewriteRigidMembersForEditedText(string text)
    {
        lock (stateLock)
        {
            List<RigidBodyModel> bodies = RigidBodies.Of(model);
            if (bodies.Count == 0) return text;
            var edited = new InscriptionReader(text);
            edited.Read(text);
            List<RigidBodyModel> now = RigidBodies.Of(edited);
            if (edited.Errors.Count > 0 || now.Count != bodies.Count) return text;
            string newLine = text.Contains("\r\n") ? "\r\n" : "\n";
            string[] lines = text.Split(["\r\n", "\n", "\r"], StringSplitOptions.None);
            for (int b = 0; b < bodies.Count; b++)
            {
                RigidBodyModel before = bodies[b], after = now[b];
                if (before.Name != after.Name || !before.Placements.Select(p => p.Label).SequenceEqual(after.Placements.Select(p => p.Label))) continue;
                double[,] mInverse = RigidBodyMath.Inverse(RigidBodies.ReferenceBasis(after));
                for (int k = 0; k < after.Placements.Count; k++)
                {
                    var member = after.Placements[k];
                    double[] written = RigidBodySymmetry.WrittenPosition(mInverse, after.OriginWritten, before.Placements[k].Vector, member.Operation!, member.Translation);
                    AtomModel atom = member.Atoms[0];
                    double[] current = [atom.X.GetValue(), atom.Y.GetValue(), atom.Z.GetValue()];
                    if (written.Zip(current).All(w => System.Math.Abs(w.First - w.Second) < 1e-9)) continue;
                    int line = atom.PositionLine - 1;
                    if (RigidBodies.WriteCoordinates(lines[line], written) is { } row) lines[line] = row;
                }
            }
            return string.Join(newLine, lines);
        }
    }
}

/// <summary>The placing of a Cell's rigid-body atoms by their bodies' poses.</summary>
internal static class RigidBodies
{
    private static readonly Regex Number = new(@"^([@!#]?)[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?(\{[^}]*\})?$");

    public static List<RigidBodyModel> Of(InscriptionReader? model) =>
        model is null ? [] : [.. model.Experimentals.SelectMany(e => e.Phases).Select(p => p.Cell).OfType<CellModel>().SelectMany(c => c.RigidBodies)];

    /// <summary>
    /// Finds the body's atoms by their labels, takes the reference vectors from their written positions (each member's
    /// image by its MemberImage code, else the image nearest the origin) and lets the pose place them; a problem to
    /// report, or null.
    /// </summary>
    public static string? Resolve(CellModel cell, RigidBodyModel body, Dictionary<string, List<AtomModel>> labelled)
    {
        body.Cell = cell;
        if (!labelled.TryGetValue(body.Origin, out List<AtomModel>? origin))
            return $"The RigidBody \"{body.Name}\" names no atom \"{body.Origin}\" of its Cell as its Origin.";
        if (body.Rotation.Length != 3 || body.Shift.Length != 3)
            return $"The RigidBody \"{body.Name}\" needs its Rotation and Shift.";
        double[] o = origin[0].Position();
        body.OriginWritten = o;
        double[,] m = ReferenceBasis(body);
        IReadOnlyList<SymmetryOperation> operations = RigidBodySymmetry.ItaOperations(cell.SpaceGroup);
        IReadOnlyList<SymmetryOperation> stabilizer = RigidBodySymmetry.Stabilizer(cell.Operations, o);
        var metric = CrystallographyMethods.BuildMetric(ReferenceLattice(body));
        foreach (string label in body.Members)
        {
            if (!labelled.TryGetValue(label, out List<AtomModel>? atoms))
                return $"The RigidBody \"{body.Name}\" names no atom \"{label}\" of its Cell among its Members.";
            double[] p = atoms[0].Position(), image;
            SymmetryOperation operation = null!;
            int[] translation = [0, 0, 0];
            if (body.Images.TryGetValue(label, out string? code))
            {
                if (!RigidBodySymmetry.TryOperation(operations, code, ref operation, ref translation))
                    return $"The symmetry code \"{code}\" of the member \"{label}\" names no operation of the space group.";
                image = operation is null ? p : Apply(operation, translation, p);
            }
            else
            {
                image = RigidBodySymmetry.ResolveNearestImage(cell.Operations, operations, stabilizer, o, p, metric).Image;
                foreach (SymmetryOperation op in operations)
                {
                    double[] q = Apply(op, [0, 0, 0], p);
                    int[] t = [.. Enumerable.Range(0, 3).Select(i => (int)System.Math.Round(image[i] - q[i]))];
                    if (Enumerable.Range(0, 3).All(i => System.Math.Abs(image[i] - q[i] - t[i]) < 1e-6)) { (operation, translation) = (op, t); break; }
                }
            }
            body.Placements.Add((label, atoms, operation, translation, RigidBodyMath.Mul(m, [image[0] - o[0], image[1] - o[1], image[2] - o[2]])));
        }
        foreach (AtomModel atom in origin) atom.Placement = () => Place(body, -1);
        for (int k = 0; k < body.Placements.Count; k++)
        {
            int index = k;
            foreach (AtomModel atom in body.Placements[k].Atoms) atom.Placement = () => Place(body, index);
        }
        return null;
    }

    /// <summary>The symmetry code n_klm of a member's image ("" for the atom itself).</summary>
    public static string Code(RigidBodyModel body, int member)
    {
        var (_, _, operation, t, _) = body.Placements[member];
        int n = operation is null ? 0 : RigidBodySymmetry.ItaOperations(body.Cell.SpaceGroup).ToList().IndexOf(operation) + 1;
        return n == 0 || n == 1 && t.All(v => v == 0) ? string.Empty : $"{n}_{5 + t[0]}{5 + t[1]}{5 + t[2]}";
    }

    /// <summary>Where the current pose puts the origin (member -1) or a member's atom (its site, taken back from its image).</summary>
    private static double[] Place(RigidBodyModel body, int member)
    {
        double[,] mInverse = RigidBodyMath.Inverse(MicrostructureCrystalFrame.CartesianBasis(body.Cell.GetLattice(), body.Cell.Lattice.ToString()));
        double[] shift = [.. body.Shift.Select(n => n.GetValue())], o = body.OriginWritten;
        if (member < 0)
        {
            double[] offset = RigidBodyMath.Mul(mInverse, shift);
            return [o[0] + offset[0], o[1] + offset[1], o[2] + offset[2]];
        }
        var (_, _, operation, translation, vector) = body.Placements[member];
        double[] image = RigidBodyMath.MemberPositions(mInverse, o, shift, RigidBodyMath.Rotation([.. body.Rotation.Select(n => n.GetValue())]),
            RigidBodyMath.Distortion(body.Distortion?.Select(n => n.GetValue()).ToArray()), [vector])[0];
        return operation is null ? image : RigidBodySymmetry.Representative(operation, translation, image);
    }

    private static double[] Apply(SymmetryOperation operation, int[] translation, double[] p)
    {
        var (x, y, z) = operation.ApplyToPointRaw(p[0], p[1], p[2]);
        return [x + translation[0], y + translation[1], z + translation[2]];
    }

    private static double[] ReferenceLattice(RigidBodyModel body) => body.ReferenceCell?.Select(n => n.GetValue()).ToArray() ?? body.Cell.GetLattice();

    /// <summary>The Cartesian basis the members are written in: the body's ReferenceCell, else its Cell.</summary>
    public static double[,] ReferenceBasis(RigidBodyModel body) => MicrostructureCrystalFrame.CartesianBasis(ReferenceLattice(body), body.Cell.Lattice.ToString());

    /// <summary>An atom or Site line with its x y z written anew (markers kept, esds dropped); null when they are not plain numbers.</summary>
    public static string? WriteCoordinates(string line, double[] position)
    {
        var tokens = new List<(int Start, int Length)>();
        int depth = 0, start = -1;
        bool quoted = false;
        for (int i = 0; i <= line.Length; i++)
        {
            bool end = i == line.Length || !quoted && line[i] == '/' && i + 1 < line.Length && line[i + 1] == '/';
            char c = end ? ' ' : line[i];
            if (c == '"') quoted = !quoted;
            else if (!quoted && c is '(' or '{' or '[') depth++;
            else if (!quoted && c is ')' or '}' or ']') depth = System.Math.Max(0, depth - 1);
            bool separator = end || !quoted && depth == 0 && char.IsWhiteSpace(c);
            if (separator && start >= 0) { tokens.Add((start, i - start)); start = -1; }
            else if (!separator && start < 0) start = i;
            if (end) break;
        }
        int first = tokens.Count > 1 && line[tokens[1].Start] == '"' ? 2 : 1;
        if (tokens.Count < first + 3) return null;
        for (int k = 2; k >= 0; k--)
        {
            var (s, length) = tokens[first + k];
            Match match = Number.Match(line.Substring(s, length));
            if (!match.Success) return null;
            line = line[..s] + match.Groups[1].Value + position[k].ToString("R", CultureInfo.InvariantCulture) + line[(s + length)..];
        }
        return line;
    }
}
