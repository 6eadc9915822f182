using System.Globalization;

using Pelrenia.CIF;

using Brivirel.ViewModels.Results.Structure;

using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>Turns what the operator chose into the animation the viewer plays: one trajectory file, several per-frame OBJ files, a folder of OBJ files, or several CIF frames. Every refusal is reported as a sentence that says what to do about it.</summary>
public sealed class CrystallographyAnimationCoordinator
{
    /// <summary>The most CIF file bytes one frame of an animation reads.</summary>
    public const long MaxCifBytes = 64L * 1024 * 1024;

    private const string NotOpened = "The animation was not opened: ";

    /// <summary>What one CIF frame holds: the structure read, how many data blocks the file had, and whether the engine's reader itself refused it rather than the file being without a structure.</summary>
    private sealed record CifFrame(CrystalStructure? Structure, int Blocks, bool EngineFailed);

    private readonly ICellInscriptionReader? reader;

    private readonly CrystallographyEngineGate gate;

    private readonly ObjReadOptions objOptions;

    public CrystallographyAnimationCoordinator(ICellInscriptionReader? reader, CrystallographyEngineGate gate, ObjReadOptions objOptions)
    {
        ArgumentNullException.ThrowIfNull(gate);
        ArgumentNullException.ThrowIfNull(objOptions);

        this.reader = reader;
        this.gate = gate;
        this.objOptions = objOptions;
    }

    /// <summary>Reads every OBJ file in a folder as the frames of one animation, timed at <see cref="FileFrameDuration"/>; a folder with fewer than two files, an unreadable file and a sequence too large for the viewer are reported through the read.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="folder"/> is null.</exception>
    public Task<AnimationRead> ReadFolderAsync(string folder, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(folder);

        ReadStarted?.Invoke();

        // Trimming the separator first keeps a path ending in a slash from giving an empty
        // caption.
        string caption = Path.GetFileName(Path.TrimEndingDirectorySeparator(folder));

        try
        {
            // 4_000_000 is the weight ceiling passed to the viewer for every kind of read; going
            // over it raises SceneSequenceTooLargeException, which each reader turns into
            // CeilingText.
            SceneSequence sequence = ObjSequenceReader.ReadFolder(folder, FileFrameDuration, objOptions, 4_000_000L, ct);
            return Task.FromResult(Opened(sequence, $"folder '{caption}'", []));
        }
        catch (ObjReadException tooFew) when (tooFew.Reason == ObjReadError.TooFewFrames)
        {
            return Task.FromResult(Refused(NotOpened + string.Create(CultureInfo.InvariantCulture, $"the folder '{caption}' has {tooFew.Count} OBJ {(tooFew.Count == 1 ? "file" : "files")}, and an animation needs at least two. Choose a folder with two or more numbered OBJ files.")));
        }
        catch (ObjReadException exception)
        {
            // An error that names no file falls back to the folder caption.
            return Task.FromResult(Refused(CrystallographyToolViewModel.ModelRefusalText(exception.FileName ?? caption, exception)));
        }
        catch (SceneSequenceTooLargeException tooLarge)
        {
            return Task.FromResult(Refused(CeilingText(NotOpened, tooLarge)));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return Task.FromResult(Refused($"{NotOpened}the folder '{caption}' could not be read. Check that it exists and that no other program holds it, then open it again."));
        }
    }

    /// <summary>Reads what was chosen — one XYZ/extended-XYZ/AXSF trajectory file, several .obj files, or several .cif frames — in natural file-name order, and builds the animation the crystal viewer plays; a failure is reported through the read. Cancelling <paramref name="ct"/> stops the read.</summary>
    public async Task<AnimationRead> ReadAsync(IReadOnlyList<string> paths, CrystalSceneOptions options, CrystalAppearance appearance, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(paths);
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(appearance);

        ReadStarted?.Invoke();

        // Blank entries are dropped before sorting. Sorting by file name first and full path
        // second keeps frames in numbered order across folders and still gives a fixed order for
        // equal names.
        string[] files = paths.Where(p => !string.IsNullOrWhiteSpace(p))
                              .OrderBy(p => Path.GetFileName(p), NaturalOrder.Comparer)
                              .ThenBy(p => p, NaturalOrder.Comparer)
                              .ToArray();

        if (files.Length == 0)
            return Refused($"{NotOpened}no file was chosen. Select one .xyz, .extxyz or .axsf file, two or more .obj files, or two or more .cif files.");

        // Distinct over kinds means a mix such as .obj with .cif, or any unknown extension,
        // refuses the whole choice instead of reading part of it.
        FileKind[] kinds = files.Select(KindOf).Distinct().ToArray();

        // kinds[0] is safe to use because files is non-empty here, so kinds has at least one
        // entry.
        if (kinds.Length > 1 || kinds[0] == FileKind.Other)
            return Refused($"{NotOpened}the files are of different kinds. Select one .xyz, .extxyz or .axsf file, two or more .obj files, or two or more .cif files.");

        string first = Path.GetFileName(files[0]);
        // For three files "a.cif", "b.cif", "c.cif" the caption reads "a.cif and 2 more".
        string caption = files.Length == 1 ? first : $"{first} and {files.Length - 1} more";

        // The order of the arms matters: each count check must come before the arm that reads the
        // same kind, or a wrong count would reach the reader.
        AnimationRead result = kinds[0] switch
        {
            FileKind.Xyz or FileKind.Axsf when files.Length > 1 => Refused($"{NotOpened}an XYZ or AXSF file holds the whole animation, and only one can be opened at a time. Select a single file."),
            FileKind.Xyz or FileKind.Axsf => ReadTrajectory(files[0], kinds[0], options, appearance, ct),
            FileKind.Obj when files.Length < 2 => Refused($"{NotOpened}one OBJ file is a single model, not an animation. Select two or more numbered OBJ files, or use Open 3D model (.obj) for one."),
            FileKind.Obj => ReadObjs(files, caption, ct),
            _ when files.Length < 2 => Refused($"{NotOpened}a CIF series needs at least two files. Select two or more CIF files, one per frame."),
            _ => await ReadCifsAsync(files, caption, options, appearance, ct).ConfigureAwait(false)
        };

        return result;
    }

    /// <summary>Raised at the start of every read, on the calling thread.</summary>
    internal Action? ReadStarted { get; set; }

    /// <summary>The kind of file a path names, by its extension.</summary>
    private static FileKind KindOf(string path)
        => Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".xyz" or ".extxyz" => FileKind.Xyz,
            ".axsf" => FileKind.Axsf,
            ".obj" => FileKind.Obj,
            ".cif" => FileKind.Cif,
            _ => FileKind.Other
        };

    /// <summary>Reads one trajectory file through the viewer's XYZ or AXSF reader and builds the animation it plays; an unreadable file, one holding no frame, one over the size or atom bound, and a sequence too large for the viewer are reported through the read.</summary>
    private static AnimationRead ReadTrajectory(string path, FileKind kind, CrystalSceneOptions options, CrystalAppearance appearance, CancellationToken ct)
    {
        string name = Path.GetFileName(path);
        string prologue = $"The animation '{name}' was not opened: ";

        try
        {
            CrystalTrajectory trajectory = kind == FileKind.Axsf
                ? AxsfReader.Read(path, TrajectoryReadOptions.Default, ct)
                : XyzTrajectoryReader.Read(path, TrajectoryReadOptions.Default, ct);

            // The trajectory's own warnings are passed on with the opened sequence.
            return Opened(trajectory.ToSequence(new CrystalSceneBuilder(), options, appearance, false, 4_000_000L, ct), name, trajectory.Warnings);
        }
        catch (TrajectoryReadException refused)
        {
            return Refused(prologue + refused.Reason switch
            {
                TrajectoryReadError.FileTooLarge => string.Create(CultureInfo.InvariantCulture, $"the file is larger than {refused.Limit / (1024.00 * 1024.00):0.#} MB, the most the viewer reads. Write fewer frames to the file and open it again."),
                TrajectoryReadError.Empty => "the file has no frame with atoms. Open a file with at least one frame.",
                TrajectoryReadError.TooManyAtoms => string.Create(CultureInfo.InvariantCulture, $"a frame has {refused.Count:N0} atoms, and the viewer reads at most {refused.Limit:N0} per frame. Write a smaller part of the system and open it again."),
                _ => string.Create(CultureInfo.InvariantCulture, $"line {refused.Line} is not valid {(kind == FileKind.Axsf ? "AXSF" : "XYZ")}. Fix that line, or write the file again from the program that made it.")
            });
        }
        catch (SceneSequenceTooLargeException tooLarge)
        {
            return Refused(CeilingText(prologue, tooLarge));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return Refused(prologue + "the file could not be read. Check that it exists and that no other program holds it, then open it again.");
        }
    }

    /// <summary>Reads the OBJ files in <paramref name="files"/> order as the frames of one animation, timed at <see cref="FileFrameDuration"/>; an unreadable or unsupported file is named, and a sequence too large for the viewer is refused.</summary>
    private AnimationRead ReadObjs(string[] files, string caption, CancellationToken ct)
    {
        try
        {
            SceneSequence sequence = ObjSequenceReader.Read(files, FileFrameDuration, objOptions, 4_000_000L, ct);
            return Opened(sequence, caption, []);
        }
        catch (ObjReadException refused)
        {
            // An error that names no file is put on the first file of the sequence.
            string name = refused.FileName ?? Path.GetFileName(files[0]);
            return Refused(CrystallographyToolViewModel.ModelRefusalText(name, refused));
        }
        catch (SceneSequenceTooLargeException tooLarge)
        {
            return Refused(CeilingText(NotOpened, tooLarge));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return Refused($"{NotOpened}one of the files could not be read. Check that they exist and that no other program holds them, then open them again.");
        }
    }

    /// <summary>Reads each CIF file through the engine, one gated operation per frame, and builds the animation from the structures in <paramref name="files"/> order, timed at <see cref="CifFrameDuration"/>; a frame that cannot be read is named, and a file with more than one data block adds a warning that the first one is shown.</summary>
    private async Task<AnimationRead> ReadCifsAsync(string[] files, string caption, CrystalSceneOptions options, CrystalAppearance appearance, CancellationToken ct)
    {
        if (reader is null)
            return Refused($"{NotOpened}the engine reader is not available. Restart Brivirel and open the series again.");

        List<CrystalTrajectoryFrame> frames = new(files.Length);
        List<string> warnings = [];

        foreach (string path in files)
        {
            // Checked before each file, so a cancel between frames stops before the next read and
            // the next gated engine call.
            ct.ThrowIfCancellationRequested();

            string name = Path.GetFileName(path);
            string text;
            try
            {
                // The size is checked before reading so a file over MaxCifBytes is never loaded
                // into memory; the message's 64 MB must be changed along with MaxCifBytes.
                if (new FileInfo(path).Length > MaxCifBytes)
                    return Refused($"{NotOpened}'{name}' is larger than 64 MB, the most the viewer reads. Open a smaller CIF in its place.");

                text = await File.ReadAllTextAsync(path, ct).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                return Refused($"{NotOpened}'{name}' could not be read. Check that it exists and that no other program holds it, then open the series again.");
            }

            (bool completed, CifFrame? frame) = await gate.RunAsync(() => !ct.IsCancellationRequested, () => ReadCif(text)).ConfigureAwait(false);

            // A skipped gate run is reported as cancellation rather than a refusal, so a cancelled
            // series leaves no failure sentence.
            if (!completed)
                throw new OperationCanceledException(ct);

            // A null frame or null Structure both land here; EngineFailed decides which of the two
            // sentences is shown.
            if (frame?.Structure is null)
                return Refused($"{NotOpened}{(frame?.EngineFailed == true ? $"the engine could not read the structure in '{name}'. Import the file in My Crystals to see what it reports, then open the series again." : $"'{name}' has no crystal structure the CIF reader could use. Check that it has a cell and atom sites, then open the series again.")}");

            // Only the first data block becomes the frame, so extra blocks are reported as a
            // warning rather than refused.
            if (frame.Blocks > 1)
                warnings.Add($"'{name}' has {frame.Blocks} data blocks; the frame shows the first one.");

            // Every frame is added in files order, so frame i of the animation is the i-th file
            // after natural sorting.
            frames.Add(new CrystalTrajectoryFrame(frame.Structure, true));
        }

        try
        {
            CrystalTrajectory trajectory = new(frames, warnings, CifFrameDuration);
            return Opened(trajectory.ToSequence(new CrystalSceneBuilder(), options, appearance, false, 4_000_000L, ct), caption, warnings);
        }
        catch (SceneSequenceTooLargeException tooLarge)
        {
            return Refused(CeilingText(NotOpened, tooLarge));
        }
    }

    /// <summary>Reads one CIF frame: parses its data blocks, writes the first block's cell and hands it to the engine reader, and converts the result to a structure without voids. A file without atom sites gives no structure; a refusal by the engine reader is marked as such.</summary>
    private CifFrame ReadCif(string text)
    {
        List<DBCrystal> blocks = [];

        // GetCrystalInfoFromCIF returns a collection of problems, so a read counts as good only
        // when that collection is empty; any reported problem refuses the frame even if blocks
        // were filled.
        bool resultOk = CifMethods.GetCrystalInfoFromCIF(text, blocks).Count <= 0;

        // A file with no data block, or whose first block has no atoms, is a file without a
        // structure, not an engine failure, so EngineFailed stays false and the message points at
        // the cell and atom sites.
        if (!resultOk
            || blocks.Count <= 0
            || blocks[0].DBCrystallographic?.DBAtoms is not { Count: > 0 })
            return new(null, blocks.Count, false);

        // An empty or blank cell text means the first block could not be written for the engine,
        // and it is treated as a file without a structure.
        string cell = CifMethods.WriteCellSin(blocks[0], true);

        if (string.IsNullOrWhiteSpace(cell))
            return new(null, blocks.Count, false);

        // reader is not null here: ReadCifsAsync refuses the series before any frame when reader
        // is null, and ReadCif is only called from there.
        CellInscriptionResult result = reader!.Read(cell, new());

        // Only this branch marks EngineFailed, which switches the refusal to the text that sends
        // the operator to My Crystals.
        if (!result.Success)
            return new(null, blocks.Count, true);

        CrystalStructure? structure = InscriptionStructureAdapter.ToStructure(result.Cell);

        // The adapter may give no structure; otherwise voids are removed so the frame holds only
        // real atoms.
        return new(structure is null ? null : WithoutVoids(structure), blocks.Count, false);
    }

    /// <summary>The structure with every void removed from its atoms, and the bonds and polyhedra that referenced a void dropped; the remaining bonds and polyhedra are renumbered for the removed atoms.</summary>
    internal static CrystalStructure WithoutVoids(CrystalStructure structure)
    {
        // With no voids the same instance is returned unchanged, so callers cannot count on
        // getting a copy.
        if (!structure.Atoms.Any(a => a.IsVoid))
            return structure;

        // index maps each old atom position to its new one, or -1 for a void; for atoms [A, void,
        // B, C] it holds [0, -1, 1, 2].
        int[] index = new int[structure.Atoms.Count];
        List<CrystalAtom> atoms = new(structure.Atoms.Count);

        for (int i = 0; i < structure.Atoms.Count; i++)
        {
            index[i] = structure.Atoms[i].IsVoid ? -1 : atoms.Count;

            if (index[i] >= 0)
                atoms.Add(structure.Atoms[i]);
        }

        CrystalBond[] bonds = structure.Bonds
                                       .Where(b => index[b.First] >= 0 && index[b.Second] >= 0)
                                       .Select(b => b with { First = index[b.First], Second = index[b.Second] })
                                       .ToArray();

        CrystalPolyhedron[] polyhedra = structure.Polyhedra
                                                 .Where(p => index[p.Center] >= 0 && p.Vertices.All(v => index[v.Atom] >= 0))
                                                 .Select(p =>
                                                         {
                                                             List<PolyhedronVertex> vertices = [];
                                                             vertices.AddRange(p.Vertices.Select(v => v with { Atom = index[v.Atom] }));
                                                             return p with { Center = index[p.Center], Vertices = vertices };
                                                         })
                                                 .ToArray();

        return structure with { Atoms = atoms, Bonds = bonds, Polyhedra = polyhedra };
    }

    /// <summary>A read that produced an animation, with the status line naming it and its frame count.</summary>
    /// <param name="sequence">The animation the read built.</param>
    /// <param name="caption">The file name or folder caption shown in the status line.</param>
    /// <param name="warnings">The reader's notes; empty when there are none.</param>
    private static AnimationRead Opened(SceneSequence sequence, string caption, IReadOnlyList<string> warnings)
        => new(sequence, string.Create(CultureInfo.InvariantCulture, $"Animation: {caption}, {sequence.Frames.Count:N0} {(sequence.Frames.Count == 1 ? "frame" : "frames")}"), warnings, null);

    /// <summary>A read that did not produce an animation: nothing, and only the failure.</summary>
    /// <param name="failure">The full sentence of the failure.</param>
    private static AnimationRead Refused(string failure)
        => new(null, string.Empty, [], failure);

    /// <summary>The message for a read the viewer's weight ceiling refused: what the read weighed against what the viewer keeps, and what to do.</summary>
    private static string CeilingText(string what, SceneSequenceTooLargeException tooLarge)
        => what + string.Create(CultureInfo.InvariantCulture, $"it holds about {tooLarge.Weight:N0} items and mesh vertices over its frames, and the viewer keeps at most {tooLarge.Limit:N0}. Open fewer frames or a smaller structure.");

    /// <summary>The frame duration of a trajectory or OBJ animation: 100 ms.</summary>
    public static readonly TimeSpan FileFrameDuration = TimeSpan.FromMilliseconds(100);

    /// <summary>The frame duration of a series of CIF files: 500 ms.</summary>
    public static readonly TimeSpan CifFrameDuration = TimeSpan.FromMilliseconds(500);

    /// <summary>The kind of file a chosen path's extension names.</summary>
    private enum FileKind
    {
        Xyz,
        Axsf,
        Obj,
        Cif,
        Other
    }
}
