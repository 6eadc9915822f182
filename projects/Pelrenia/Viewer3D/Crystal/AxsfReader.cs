using System.Globalization;

namespace Viewer3D.Crystal;

/// <summary>
/// Reads CRYSTAL's <c>.axsf</c> trajectory. An XSF animation is a series of numbered blocks —
/// <c>PRIMCOORD n</c> with its <c>PRIMVEC</c>, or <c>ATOMS n</c> for a molecule — so frames are read
/// in file order, and a <c>PRIMCOORD</c> answers to the lattice named earlier in it.
/// </summary>
public static class AxsfReader
{
    /// <summary>Reads a file, opened with the settings in <paramref name="options"/>.</summary>
    public static CrystalTrajectory Read(string path, TrajectoryReadOptions? options = null, CancellationToken cancellationToken = default)
    {
        options ??= TrajectoryReadOptions.Default;
        using var reader = TrajectoryText.Open(path, options);
        return Read(reader, options, cancellationToken);
    }

    /// <inheritdoc cref="Read(string, TrajectoryReadOptions?, CancellationToken)"/>
    /// <exception cref="TrajectoryReadException">On structural damage: a bad header, a declared atom
    /// count the block does not have, or a file with no frame in it.</exception>
    public static CrystalTrajectory Read(TextReader reader, TrajectoryReadOptions? options = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(reader);
        options ??= TrajectoryReadOptions.Default;
        var text = new TrajectoryText(reader, options);
        var frames = new List<CartesianFrame>();
        // Every PRIMVEC seen so far, keyed by the step on its line; one with no step is the single cell.
        var cells = new Dictionary<int, double[]>();
        double[]? cell = null;
        int? declared = null;
        string? pending = null;  // A line already fetched while looking for one more.

        // A line that ReadUncounted fetched past the end of an ATOMS block is handled here before
        // any new line is read. Without this, the keyword that ended the block would be lost.
        while ((pending ?? Content(text)) is { } primary)
        {
            // Clear it so it is handled once and the loop moves on to fresh lines.
            pending = null;
            cancellationToken.ThrowIfCancellationRequested();
            string[] fields = TrajectoryText.Fields(primary);
            // Upper-casing makes keywords match in any case, including BEGIN_ lines.
            switch (fields[0].ToUpperInvariant())
            {
            case var blockBegin when blockBegin.StartsWith("BEGIN_", StringComparison.Ordinal):
                SkipBlock(text, blockBegin);
                break;
            case "ANIMSTEPS":
                declared = Step(text, Field(text, fields, 1, "ANIMSTEPS"));
                break;
            case "CRYSTAL" or "POLYMER" or "SLAB" or "MOLECULE":
                break;  // The dimensionality — one cell, or none.
            case "PRIMVEC":
                int? followingStep = fields.Length > 1 ? Step(text, fields[1]) : null;
                double[] lattice = ReadVectors(text, "PRIMVEC");
                if (followingStep is { } which)
                    cells[which] = lattice;
                else
                    cell = lattice;
                break;
            case "CONVVEC":
                ReadVectors(text, "CONVVEC");  // Read past; only the primitive cell is used.
                break;
            case "PRIMCOORD":
                // An unnumbered PRIMCOORD takes its place in the file as its step. The third one,
                // with no number, looks up cell 3.
                int number = fields.Length > 1 ? Step(text, fields[1]) : frames.Count + 1;
                // A PRIMVEC for this very step wins. Otherwise the unnumbered cell applies, and
                // that is the last one read.
                double[]? block = cells.GetValueOrDefault(number) ?? cell
                    ?? throw text.Malformed($"PRIMCOORD {number} has no PRIMVEC before it.");
                frames.Add(ReadCounted(text, "PRIMCOORD", block));
                break;
            case "CONVCOORD":
                // Still read in full so the next line read is a keyword; the conventional
                // coordinates are thrown away.
                ReadCounted(text, "CONVCOORD", null);
                break;
            case "ATOMS":
                (CartesianFrame molecule, pending) = ReadUncounted(text);
                frames.Add(molecule);
                break;
            default:
                throw text.Malformed($"'{fields[0]}' is not an XSF keyword.");
            }
        }

        if (frames.Count == 0)
            throw new TrajectoryReadException(TrajectoryReadError.Empty, "The file holds no PRIMCOORD or ATOMS block.", 0, 0, 0);
        // A count that disagrees is only a warning, since the frames themselves were read whole.
        if (declared is { } steps && steps != frames.Count)
            text.Warnings.Add($"ANIMSTEPS gives {steps} steps; the file holds {frames.Count}.");
        return CrystalTrajectory.FromCartesian(frames, text.Warnings, options.FrameDuration);
    }

    private static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "ANIMSTEPS", "CRYSTAL", "SLAB", "POLYMER", "MOLECULE", "PRIMVEC", "CONVVEC", "PRIMCOORD", "CONVCOORD", "ATOMS"
    };

    // The next line with content in it ('#' comments are not data).
    private static string? Content(TrajectoryText text)
    {
        while (text.NextNonBlank() is { } line) if (!line.TrimStart().StartsWith('#')) return line;
        return null;
    }

    private static string Field(TrajectoryText text, string[] fields, int index, string keyword)
        => index < fields.Length ? fields[index] : throw text.Malformed($"{keyword} needs a value after it.");

    /// <summary>
    /// NumberStyles.None turns away signs, spaces and separators, and steps start at 1, so "0",
    /// "-2" and "+3" all fail.
    /// </summary>
    private static int Step(TrajectoryText text, string field) =>
        int.TryParse(field, NumberStyles.None, CultureInfo.InvariantCulture, out int step) && step >= 1
            ? step
            : throw text.Malformed($"The step '{field}' is not a step number.");

    // A PRIMVEC's or CONVVEC's three lines of three components.
    private static double[] ReadVectors(TrajectoryText text, string keyword)
    {
        var vectors = new double[9];
        for (int i = 0; i < 3; i++)
        {
            string line = Content(text) ?? throw text.Malformed($"{keyword} ends after {i} of its three vectors.");
            string[] fields = TrajectoryText.Fields(line);
            if (fields.Length < 3) throw text.Malformed($"A vector of {keyword} has {fields.Length} numbers; it needs 3.");
            // Stored row by row: vector i fills 3i to 3i+2.
            for (int j = 0; j < 3; j++) vectors[3 * i + j] = text.Number(fields[j], keyword + " value");
        }
        // Only the primitive cell is kept, so only it is checked for volume.
        if (keyword == "PRIMVEC" && !LatticeFrame.Create(vectors).Valid)
            throw text.Malformed("The PRIMVEC vectors have no volume.");
        return vectors;
    }

    // A block whose atoms are counted on a line of its own — PRIMCOORD, CONVCOORD.
    private static CartesianFrame ReadCounted(TrajectoryText text, string keyword, double[]? lattice)
    {
        string first = Content(text) ?? throw text.Malformed($"{keyword} ends before its atom count.");
        // Only the first field counts; any field after it on the count line is ignored.
        int count = text.AtomCount(TrajectoryText.Fields(first)[0], $"atom count of {keyword}");
        var symbols = new string[count];
        var xyz = new double[3 * count];
        for (int i = 0; i < count; i++)
        {
            string line = Content(text) ?? throw text.Malformed($"{keyword} declares {count} atoms, but the file ends after {i}.");
            string[] fields = TrajectoryText.Fields(line);
            ReadAtom(text, fields, i, symbols, xyz);
        }
        // XSF writes the lattice one vector to a line — rows, as the parser takes them.
        return new CartesianFrame(symbols, xyz, lattice);
    }

    /// <summary>
    /// An <c>ATOMS</c> block: one step of a molecule, atoms one to a line until the next block.
    /// Returns the frame and the line that ended it — the next block's keyword, read here long
    /// enough to see that it is one.
    /// </summary>
    private static (CartesianFrame Frame, string? PendingLine) ReadUncounted(TrajectoryText text)
    {
        var symbols = new List<string>();
        var positions = new List<double>();
        while (Content(text) is { } line)
        {
            string[] fields = TrajectoryText.Fields(line);
            // Any keyword or BEGIN_ line, in any case, ends the block. It goes back to the caller
            // instead of being read as an atom.
            if (Keywords.Contains(fields[0]) || fields[0].StartsWith("BEGIN_", StringComparison.OrdinalIgnoreCase))
                return (Frame(), line);
            // ATOMS declares no count, so the limit is checked once it is reached, using the count
            // this atom would make: with a limit of 1000, "1001".
            if (symbols.Count >= text.AtomCountLimit)
                text.AtomCount((symbols.Count + 1).ToString(CultureInfo.InvariantCulture), "atom count of ATOMS");
            var one = new string[1];
            var coord = new double[3];
            // One-atom buffers let the counted-block parser be reused with index 0.
            ReadAtom(text, fields, 0, one, coord);
            symbols.Add(one[0]);
            positions.AddRange(coord);
        }
        return (Frame(), null);

        CartesianFrame Frame() => new([.. symbols], positions.ToArray(), null);
    }

    // One atom line: the element first, then its three coordinates.
    private static void ReadAtom(TrajectoryText text, string[] fields, int i, string[] symbols, double[] positions)
    {
        if (fields.Length < 4) throw text.Malformed($"An atom line has {fields.Length} columns; it needs the element and three coordinates.");
        symbols[i] = text.Element(fields[0]);
        for (int j = 0; j < 3; j++) positions[3 * i + j] = text.Number(fields[j + 1], "coordinate");
    }

    /// <summary>
    /// A <c>BEGIN_...</c> block, read past up to its matching <c>END_...</c> line.
    /// </summary>
    private static void SkipBlock(TrajectoryText text, string begin)
    {
        // "BEGIN_INFO" looks for "END_INFO", matched in any case.
        string end = "END_" + begin["BEGIN_".Length..];
        // Next, not Content, so '#' lines inside the block cannot end it early.
        while (text.Next() is { } line)
            if (line.Trim().Equals(end, StringComparison.OrdinalIgnoreCase)) return;
        throw text.Malformed($"{begin} has no {end}.");
    }
}
