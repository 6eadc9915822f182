using System.Globalization;
using System.Numerics;

namespace Viewer3D;

/// <summary>The bounds a Wavefront OBJ read keeps to.</summary>
public sealed record ObjReadOptions
{
    /// <summary>Largest file read, in bytes.</summary>
    public long MaxFileBytes { get; init; } = 64L * 1024 * 1024;

    /// <summary>Most vertices (<c>v</c> lines) a file may have.</summary>
    public int MaxVertices { get; init; } = 1_000_000;

    /// <summary>Most triangles, after polygons are split, a file may have.</summary>
    public int MaxTriangles { get; init; } = 500_000;

    public static ObjReadOptions Default { get; } = new();
}

/// <summary>Thrown when an OBJ file, or a sequence of them, fails the reader's rules.</summary>
public sealed class ObjReadException(ObjReadError reason, string message, int line = 0, long count = 0, long limit = 0,
    string? fileName = null) : Exception(message)
{
    public ObjReadError Reason { get; } = reason;

    /// <summary>The 1-based line the failure was found on, or 0.</summary>
    public int Line { get; } = line;

    /// <summary>The count that overran <see cref="Limit"/>; 0 where no count applies.</summary>
    public long Count { get; } = count;

    public long Limit { get; } = limit;

    /// <summary>The file the failure is in, or null when it is in none.</summary>
    public string? FileName { get; } = fileName;
}

/// <summary>
/// Reads a Wavefront OBJ file: its vertices and faces, polygons split into triangle fans, one
/// <see cref="MeshItem"/> per material, colored by the <c>Kd</c> and <c>d</c> of the .mtl files it names.
/// </summary>
public static class ObjReader
{
    public static ObjModel Read(string path, ObjReadOptions? options = null, CancellationToken cancellationToken = default)
    {
        options ??= ObjReadOptions.Default;
        string name = Path.GetFileName(path);
        var file = new FileInfo(path);
        // A file is refused from its length on disk before any of it is read.
        if (file.Length > options.MaxFileBytes)
            throw new ObjReadException(ObjReadError.FileTooLarge, $"{name} is larger than the {options.MaxFileBytes} bytes read.",
                0, file.Length, options.MaxFileBytes, name);

        var positions = new List<Vector3>();
        // Faces by material, in the order the materials are first used; "" is the part before any usemtl.
        var faces = new Dictionary<string, List<int>>(StringComparer.Ordinal);
        var materials = new Dictionary<string, Rgba>(StringComparer.Ordinal);
        var warnings = new List<string>();
        List<int> current = faces[""] = [];
        long triangles = 0;
        int number = 0;
        var corners = new List<int>();
        foreach (string raw in File.ReadLines(path))
        {
            number++;
            cancellationToken.ThrowIfCancellationRequested();
            string[] fields = raw.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length == 0 || fields[0].StartsWith('#')) continue;
            switch (fields[0])
            {
            case "v":
                if (fields.Length < 4) throw Malformed("a vertex needs three coordinates");
                if (positions.Count == options.MaxVertices)
                    throw new ObjReadException(ObjReadError.TooManyVertices, $"{name} has more than {options.MaxVertices} vertices.",
                        number, positions.Count + 1L, options.MaxVertices, name);
                positions.Add(new Vector3(Number(fields[1]), Number(fields[2]), Number(fields[3])));
                break;
            case "f":
                if (fields.Length < 4) throw Malformed("a face needs three vertices");
                corners.Clear();
                for (int i = 1; i < fields.Length; i++)
                {
                    // Only the vertex of "v/vt/vn" is read; a negative index counts back from the last vertex.
                    string index = fields[i].Split('/')[0];
                    if (!int.TryParse(index, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int v))
                        throw Malformed($"'{fields[i]}' is not a vertex index");
                    int at = v < 0 ? positions.Count + v : v - 1;
                    if (v == 0 || at < 0 || at >= positions.Count)
                        throw new ObjReadException(ObjReadError.IndexOutOfRange,
                            $"Line {number}: the face refers to vertex {v}, which is not defined before it.", number, v, positions.Count, name);
                    corners.Add(at);
                }
                // Past the limit the triangles are only counted, so the refusal can say how many there are.
                triangles += corners.Count - 2;
                if (triangles > options.MaxTriangles) break;
                for (int i = 1; i + 1 < corners.Count; i++) current.AddRange([corners[0], corners[i], corners[i + 1]]);
                break;
            case "usemtl":
                string material = fields.Length > 1 ? fields[1] : "";
                if (!faces.TryGetValue(material, out current!)) current = faces[material] = [];
                break;
            case "mtllib":
                foreach (string library in fields.Skip(1))
                    ReadMaterials(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)) ?? "", library), materials, warnings);
                break;
            }
        }

        if (triangles > options.MaxTriangles)
            throw new ObjReadException(ObjReadError.TooManyTriangles, $"{name} has {triangles} triangles, more than {options.MaxTriangles}.",
                0, triangles, options.MaxTriangles, name);
        if (triangles == 0)
            throw new ObjReadException(ObjReadError.Empty, $"{name} has no faces.", 0, 0, 0, name);

        var meshes = new List<MeshItem>();
        foreach ((string material, List<int> indices) in faces)
        {
            if (indices.Count == 0) continue;
            if (material.Length > 0 && !materials.ContainsKey(material))
                warnings.Add($"The material '{material}' is in no .mtl file read; its faces are gray.");
            // Each mesh keeps only the vertices its faces use, renumbered in order of first use.
            var local = new Dictionary<int, int>();
            var own = new List<Vector3>();
            int[] renumbered = indices.Select(i =>
            {
                if (!local.TryGetValue(i, out int n)) { n = local[i] = own.Count; own.Add(positions[i]); }
                return n;
            }).ToArray();
            meshes.Add(new MeshItem
            {
                Id = meshes.Count,
                Positions = [.. own],
                Indices = renumbered,
                Color = materials.GetValueOrDefault(material, Rgba.Gray),
                // Exported models do not keep one winding, so both sides are drawn.
                DoubleSided = true,
                Lighting = MeshLighting.KeyLight,
            });
        }
        return new ObjModel(meshes, positions.Count, warnings);

        ObjReadException Malformed(string what) =>
            new(ObjReadError.Malformed, $"Line {number}: {what}.", number, 0, 0, name);

        float Number(string field) =>
            float.TryParse(field, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) && float.IsFinite(value)
                ? value
                : throw Malformed($"'{field}' is not a number");
    }

    /// <summary>The diffuse color (<c>Kd</c>, 0 to 1) and opacity (<c>d</c>, or 1 - <c>Tr</c>) of each material
    /// of a .mtl file; a file that cannot be read is a warning.</summary>
    private static void ReadMaterials(string path, Dictionary<string, Rgba> materials, List<string> warnings)
    {
        if (!File.Exists(path))
        {
            warnings.Add($"The material file '{Path.GetFileName(path)}' was not found; the model is gray.");
            return;
        }
        string? name = null;
        foreach (string raw in File.ReadLines(path))
        {
            string[] f = raw.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length < 2) continue;
            if (f[0] == "newmtl") { name = f[1]; materials[name] = Rgba.Gray; continue; }
            if (name is null) continue;
            Rgba color = materials[name];
            if (f[0] == "Kd" && f.Length >= 4)
                materials[name] = new Rgba(Channel(Value(f[1])), Channel(Value(f[2])), Channel(Value(f[3])), color.A);
            else if (f[0] == "d")
                materials[name] = color with { A = Channel(Value(f[1])) };
            else if (f[0] == "Tr")
                materials[name] = color with { A = Channel(1 - Value(f[1])) };
        }

        static double Value(string field) =>
            double.TryParse(field, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) && double.IsFinite(v) ? v : 1;

        static byte Channel(double value) => (byte)Math.Round(255 * Math.Clamp(value, 0, 1));
    }
}

/// <summary>Numbered OBJ files as the frames of one <see cref="SceneSequence"/>.</summary>
public static class ObjSequenceReader
{
    /// <summary>Reads <paramref name="files"/>, in the order given, one frame each; fewer than two files, and
    /// frames weighing more than <paramref name="maxWeight"/> together, are refused.</summary>
    public static SceneSequence Read(IReadOnlyList<string> files, TimeSpan frameDuration, ObjReadOptions? options, long maxWeight,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(files);
        if (files.Count < 2)
            throw new ObjReadException(ObjReadError.TooFewFrames, $"An animation needs at least two OBJ files; there are {files.Count}.",
                0, files.Count, 2);
        var scenes = new List<Scene>(files.Count);
        long weight = 0;
        foreach (string file in files)
        {
            Scene scene = ObjReader.Read(file, options, cancellationToken).ToScene();
            // Checked as the frames are read, so a folder too heavy stops before all of it is held.
            weight += SceneSequence.WeightOf(scene);
            SceneSequence.CheckWeight(weight, maxWeight);
            scenes.Add(scene);
        }
        return new SceneSequence(scenes, frameDuration, SequenceRepeat.Loop, null, maxWeight);
    }

    /// <summary>Reads every .obj file of <paramref name="folder"/> in natural order of the names (frame2 before frame10).</summary>
    public static SceneSequence ReadFolder(string folder, TimeSpan frameDuration, ObjReadOptions? options, long maxWeight,
        CancellationToken cancellationToken = default)
    {
        string[] files = Directory.GetFiles(folder, "*.obj", new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive })
            .OrderBy(Path.GetFileName, NaturalOrder.Comparer).ToArray();
        return Read(files, frameDuration, options, maxWeight, cancellationToken);
    }
}
