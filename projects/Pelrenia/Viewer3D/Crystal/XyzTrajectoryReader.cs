using System.Globalization;

namespace Viewer3D.Crystal;

/// <summary>
/// Reads an extended-XYZ trajectory (<c>.xyz</c>): one or more frames, each an atom-count line,
/// a comment line of <c>key=value</c> pairs, and one atom line per atom, whose columns the comment's
/// <c>Properties</c> key names. The independent cell axes travel as a nine-number
/// <c>Lattice="..."</c>, and a frame with <c>pbc="F F F"</c> or without a lattice occupies a molecule
/// in Cartesian space.
/// </summary>
/// <remarks>
/// The comment's key names compare with <see cref="StringComparison.OrdinalIgnoreCase"/>; every value
/// keeps its case.
/// </remarks>
/// <example>
/// <code language="c#">var movie = XyzTrajectoryReader.Read("quench.xyz");
/// Console.WriteLine($"{movie.FrameCount} frames, one every {movie.FrameDuration.TotalMilliseconds} ms");</code>
/// </example>
public static class XyzTrajectoryReader
{
    /// <summary>
    /// Reads the extended-XYZ file at <paramref name="path"/>, with
    /// <see cref="TrajectoryReadOptions.Default"/> when <paramref name="options"/> is <see langword="null" />.
    /// </summary>
    /// <exception cref="TrajectoryReadException">
    /// The file does not parse, is larger than the accepted size, holds no frame, or a frame holds more
    /// atoms than the limit.
    /// </exception>
    /// <exception cref="FileNotFoundException">No such file.</exception>
    public static CrystalTrajectory Read(string path, TrajectoryReadOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        options ??= TrajectoryReadOptions.Default;
        using var reader = TrajectoryText.Open(path, options);
        return Read(reader, options, cancellationToken);
    }

    /// <summary>
    /// Reads the extended-XYZ text from <paramref name="reader"/>, with
    /// <see cref="TrajectoryReadOptions.Default"/> when <paramref name="options"/> is <see langword="null" />.
    /// </summary>
    /// <exception cref="TrajectoryReadException">
    /// The text does not parse, holds more than the accepted size, holds no frame, or a frame holds more
    /// atoms than the limit.
    /// </exception>
    /// <exception cref="ArgumentNullException"><paramref name="reader"/> is <see langword="null" />.</exception>
    public static CrystalTrajectory Read(TextReader reader, TrajectoryReadOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(reader);
        options ??= TrajectoryReadOptions.Default;
        var text = new TrajectoryText(reader, options);
        var frames = new List<CartesianFrame>();
        // Blank lines between frames are skipped, so a trailing empty line never starts a frame.
        while (text.NextNonBlank() is { } header)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Frames are numbered from 1 in messages.
            var number = frames.Count + 1;
            // The count is checked against the limit here, before any array for the frame is
            // allocated.
            var count = text.AtomCount(TrajectoryText.Fields(header)[0], $"atom count of frame {number}");
            if (text.Next() is not { } comment)
                throw text.Malformed($"Frame {number} ends after its atom count, without the comment line.");
            var layout = ReadHeader(text, comment, number);
            // The row needs the element column and all three position columns; with species at 0
            // and pos at 1, 4 columns are needed.
            var columns = Math.Max(layout.Element, layout.Position + 2) + 1;
            var elements = new string[count];
            // Coordinates lie flat, x, y, z per atom: atom 2's y is at index 3 * 2 + 1 = 7.
            var coordinates = new double[3 * count];
            for (var atom = 0; atom < count; atom++)
            {
                if (text.Next() is not { } line)
                    throw text.Malformed($"Frame {number} declares {count} atoms, but the file ends after {atom}.");
                var fields = TrajectoryText.Fields(line);
                if (fields.Length < columns)
                    throw text.Malformed($"An atom line of frame {number} has {fields.Length} columns; it needs at least {columns}.");
                elements[atom] = text.Element(fields[layout.Element]);
                for (var axis = 0; axis < 3; axis++)
                    coordinates[3 * atom + axis] = text.Number(fields[layout.Position + axis], "coordinate");
            }

            frames.Add(new CartesianFrame(elements, coordinates, layout.Lattice));
        }

        // A file of only blank lines reaches here with no frame and is refused rather than
        // yielding an empty movie.
        if (frames.Count == 0)
            throw new TrajectoryReadException(TrajectoryReadError.Empty, "The file holds no frame.", 0, 0L, 0L);
        // Every frame carries no time of its own, so the options' frame duration paces the movie.
        return CrystalTrajectory.FromCartesian(frames, text.Warnings, options.FrameDuration);
    }

    /// <summary>What the comment line of one frame declares.</summary>
    private readonly record struct Header(int Element, int Position, double[]? Lattice);

    /// <summary>The columns of a frame, and its lattice.</summary>
    private static Header ReadHeader(TrajectoryText text, string comment, int number)
    {
        double[]? lattice = null;
        var pairs = KeyValues(comment);
        if (pairs.TryGetValue("Lattice", out var cell))
        {
            var numbers = TrajectoryText.Fields(cell);
            if (numbers.Length != 9)
                throw text.Malformed($"The Lattice of frame {number} has {numbers.Length} numbers; it needs 9.");
            var parsed = numbers.Select(f => text.Number(f, "Lattice value")).ToArray();
            // Nine finite numbers can still describe a flat cell; the cell must enclose a volume
            // before it is kept.
            if (!LatticeFrame.Create(parsed).Valid)
                throw text.Malformed($"The Lattice of frame {number} has no volume.");
            lattice = parsed;
        }

        // A periodic lattice with pbc="F F F" occupies a molecule in Cartesian space.
        if (lattice is not null && pairs.TryGetValue("pbc", out var periodic) &&
            TrajectoryText.Fields(periodic).All(IsFalse)) lattice = null;

        if (!pairs.TryGetValue("Properties", out var properties))
            return new Header(Element: 0, Position: 1, lattice);  // Extended XYZ's default columns
        var element = 0;
        int species = -1, positions = -1, atomicNumber = -1;
        // Properties reads as name:type:count triples, such as species:S:1:pos:R:3, so the part
        // count is a multiple of three.
        var parts = properties.Split(':');
        if (parts.Length % 3 != 0)
            throw text.Malformed($"The Properties of frame {number} are not name:type:count triples.");
        for (var type = 0; type < parts.Length; type += 3)
        {
            // NumberStyles.None refuses a sign or spaces, and a count under 1 would leave a column
            // unplaced.
            if (!int.TryParse(parts[type + 2], NumberStyles.None, CultureInfo.InvariantCulture, out var columns) ||
                columns < 1)
                throw text.Malformed($"The Properties of frame {number} give '{parts[type + 2]}' columns to '{parts[type]}'.");
            var name = parts[type].ToLowerInvariant();
            // A species entry of any width takes its first column; Z and pos are taken only at
            // widths 1 and 3.
            if (name == "species") species = element;
            else if (name == "z" && columns == 1) atomicNumber = element;
            else if (name == "pos" && columns == 3) positions = element;
            // Offsets accumulate over every property, so columns of unrecognized names are still
            // skipped correctly.
            element += columns;
        }

        // A species column wins over Z when both are named.
        species = species >= 0 ? species : atomicNumber;
        if (species < 0 || positions < 0)
            throw text.Malformed($"The Properties of frame {number} name no species (or Z) column, or no pos column of three.");
        return new Header(species, positions, lattice);
    }

    /// <summary>Whether a <c>pbc</c> flag switches its direction off.</summary>
    private static bool IsFalse(string flag) =>
        flag == "F" || flag == "f" || flag == "0" || flag.Equals("false", StringComparison.OrdinalIgnoreCase);

    /// <summary>The <c>key=value</c> pairs of a comment line; a value may be <c>"quoted"</c>.</summary>
    private static Dictionary<string, string> KeyValues(string comment)
    {
        var pairs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var i = 0;
        while (i < comment.Length)
        {
            while (i < comment.Length && char.IsWhiteSpace(comment[i])) i++;
            // A word with no '=' is skipped, and the outer loop resumes after it.
            var keyStart = i;
            while (i < comment.Length && comment[i] != '=' && !char.IsWhiteSpace(comment[i])) i++;
            var key = comment[keyStart..i];
            if (i >= comment.Length || comment[i] != '=')
                continue;
            i++;
            string value;
            if (i < comment.Length && comment[i] == '"')
            {
                var close = comment.IndexOf('"', i + 1);
                // An unclosed quote runs the value to the end of the line.
                close = close < 0 ? comment.Length : close;
                value = comment[(i + 1)..close];
                i = Math.Min(comment.Length, close + 1);
            }
            else
            {
                var valueStart = i;
                while (i < comment.Length && !char.IsWhiteSpace(comment[i])) i++;
                value = comment[valueStart..i];
            }
            // A bare "=value" is dropped; a later repeated key replaces the earlier one.
            if (key.Length > 0)
                pairs[key] = value;
        }
        return pairs;
    }
}
