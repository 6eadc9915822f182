using System.Globalization;

namespace Viewer3D.Crystal;

/// <summary>A crystal structure: the cell, the atoms and the bonds, with polyhedra,
/// groups and annotations that can be added; the display is not decided here.</summary>
public sealed record CrystalStructure(
    CrystalCell Cell,
    IReadOnlyList<CrystalAtom> Atoms,
    IReadOnlyList<CrystalBond> Bonds)
{
    /// <summary>Coordination polyhedra, a view computed from the structure and the
    /// options rather than part of it.</summary>
    public IReadOnlyList<CrystalPolyhedron> Polyhedra { get; init; } = Array.Empty<CrystalPolyhedron>();

    /// <summary>The atom groups the file names, which may select a few atoms.</summary>
    public IReadOnlyList<CrystalAtomGroup> Groups { get; init; } = Array.Empty<CrystalAtomGroup>();

    /// <summary>Directional arrows and labels the file names.</summary>
    public IReadOnlyList<SceneItem> Annotations { get; init; } = Array.Empty<SceneItem>();
}

/// <summary>
/// One frame of a crystal trajectory, the structure of the snapshot and whether the file
/// said the cell of this frame is periodic.
/// </summary>
public sealed record CrystalTrajectoryFrame(CrystalStructure Structure, bool IsPeriodic);

/// <summary>
/// A crystal trajectory, the structures of successive snapshots. The frames come from
/// one file and may each have their own cell. Turn it into a scene sequence with
/// <see cref="ToSequence"/>, which builds every frame with a <see cref="CrystalSceneBuilder"/>.
/// </summary>
public sealed class CrystalTrajectory
{
    public const double BoxMargin = 1.0;

    public CrystalTrajectory(
        IReadOnlyList<CrystalTrajectoryFrame> frames,
        IReadOnlyList<string> warnings,
        TimeSpan frameDuration)
    {
        ArgumentNullException.ThrowIfNull(frames);
        ArgumentNullException.ThrowIfNull(warnings);
        // An empty trajectory has no first frame to show and is refused, as is a frame duration of
        // zero or less, which could not be played.
        if (frames.Count == 0)
        {
            throw new ArgumentException("A trajectory needs at least one frame.", nameof(frames));
        }
        if (frameDuration <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(frameDuration),
                "A frame lasts a positive time.");
        }
        Frames = frames;
        Warnings = warnings;
        FrameDuration = frameDuration;
    }

    public IReadOnlyList<CrystalTrajectoryFrame> Frames { get; }
    public IReadOnlyList<string> Warnings { get; }
    public TimeSpan FrameDuration { get; }

    /// <summary>
    /// The frames as a playback sequence: every repetition, bond and polyhedron in all
    /// of them, switched at the per-frame rate. The weight is counted before scenes are
    /// built, so a file that names too much cuts off before the memory is taken.
    /// </summary>
    public SceneSequence ToSequence(
        CrystalSceneBuilder builder,
        CrystalSceneOptions options,
        CrystalAppearance? appearance = null,
        bool lowDetail = false,
        long maxWeight = 4_000_000L,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(options);
        appearance ??= CrystalAppearance.Default;
        // Open frames are shown without their cell, since that box is only a frame drawn around
        // the atoms and not a periodic lattice.
        CrystalAppearance open = appearance with { ShowCell = false };

        // A frame that is not periodic is built once and without its cell; only a
        // finite clip is kept for it.
        CrystalSceneOptions open_options = options with
        {
            RepeatA = 1, RepeatB = 1, RepeatC = 1,
            Clip = options.Clip == CrystalClip.Finite ? CrystalClip.Finite : CrystalClip.Cell,
        };

        // For low detail, and only with styles where it differs, a second scene of each
        // frame is built without principal ellipses and polyhedron back faces; its
        // weight is counted with the rest before any scene is built.
        bool fallback = lowDetail && options.Style is
            CrystalStyle.ThermalEllipsoids or CrystalStyle.Polyhedra or CrystalStyle.PolyhedraWithEllipsoids;

        static CrystalSceneOptions OptionsFor(CrystalTrajectoryFrame frame,
            CrystalSceneOptions periodic, CrystalSceneOptions open) =>
            frame.IsPeriodic ? periodic : open;
        static CrystalAppearance AppearanceFor(CrystalTrajectoryFrame frame,
            CrystalAppearance periodic, CrystalAppearance open) =>
            frame.IsPeriodic ? periodic : open;

        // The first pass only estimates; it must stay ahead of the build loop so the limit is hit
        // on counts rather than on scenes already held.
        long total = 0;
        foreach (CrystalTrajectoryFrame frame in Frames)
        {
            cancellationToken.ThrowIfCancellationRequested();
            CrystalSceneOptions frame_options = OptionsFor(frame, options, open_options);
            CrystalAppearance frame_appearance = AppearanceFor(frame, appearance, open);
            // The estimate is doubled when a low-detail scene will be built too, so the total
            // checked here is the same sum the build loop below reaches, and a file that is too
            // heavy fails before any scene takes memory.
            total += builder
                .Estimate(frame.Structure, frame_options, frame_appearance)
                .Atoms * (fallback ? 2L : 1L);
            SceneSequence.CheckWeight(total, maxWeight);
        }

        Scene[] scenes = new Scene[Frames.Count];
        Scene[]? low_scenes = fallback ? new Scene[Frames.Count] : null;
        long running = 0;
        for (int i = 0; i < Frames.Count; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            CrystalTrajectoryFrame frame = Frames[i];
            CrystalSceneOptions frame_options = OptionsFor(frame, options, open_options);
            CrystalAppearance frame_appearance = AppearanceFor(frame, appearance, open);
            scenes[i] = builder.Build(frame.Structure, frame_options, frame_appearance).Scene;
            // The running weight is measured on the built scenes, which can differ from the
            // estimate, so the limit is checked again as building goes.
            running += SceneSequence.WeightOf(scenes[i]);
            if (low_scenes is not null)
            {
                low_scenes[i] = builder.Build(frame.Structure,
                    frame_options with { PrincipalEllipses = false, PolyhedronBackFaces = false },
                    frame_appearance).Scene;
                running += SceneSequence.WeightOf(low_scenes[i]);
            }

            // Stops as soon as the scenes built so far weigh more than allowed.
            SceneSequence.CheckWeight(running, maxWeight);
        }

        // The sequence loops, and the low-detail scenes, or null, line up with the main scenes
        // index for index.
        return new SceneSequence(scenes, FrameDuration, SequenceRepeat.Loop, low_scenes, maxWeight);
    }

    /// <summary>
    /// Reads each frame of a trajectory as its own cell. A frame with cell vectors is
    /// converted into the right-handed cell it spans; the frames without share one box
    /// around all their atoms, with a margin on each side, so the atoms all show. A
    /// left-handed lattice is reversed along c with a note, once per trajectory.
    /// </summary>
    internal static CrystalTrajectory FromCartesian(
        IReadOnlyList<CartesianFrame> frames, List<string> warnings, TimeSpan frameDuration)
    {
        // One cell for every frame without one, placing the atoms in the range they all
        // fit in, on a common origin.
        var lo = (X: double.PositiveInfinity, Y: double.PositiveInfinity, Z: double.PositiveInfinity);
        var hi = (X: double.NegativeInfinity, Y: double.NegativeInfinity, Z: double.NegativeInfinity);
        foreach (CartesianFrame frame in frames)
        {
            if (frame.Lattice is not null)
            {
                continue;
            }
            for (int i = 0; i < frame.Symbols.Count; i++)
            {
                // Positions are packed three values per atom, x, y and z, so atom i starts at 3 *
                // i.
                double x = frame.Positions[3 * i], y = frame.Positions[3 * i + 1], z = frame.Positions[3 * i + 2];
                lo = (Math.Min(lo.X, x), Math.Min(lo.Y, y), Math.Min(lo.Z, z));
                hi = (Math.Max(hi.X, x), Math.Max(hi.Y, y), Math.Max(hi.Z, z));
            }
        }
        // The box spans every open frame's atoms plus BoxMargin on each side, e.g. x from 2 to 7
        // gives origin 1 and a length of 7; with no open frame the bounds stay infinite, and that
        // cell is never used.
        var origin = (X: lo.X - BoxMargin, Y: lo.Y - BoxMargin, Z: lo.Z - BoxMargin);
        var cell = new CrystalCell((hi.X - lo.X) + 2 * BoxMargin, (hi.Y - lo.Y) + 2 * BoxMargin,
            (hi.Z - lo.Z) + 2 * BoxMargin, 90, 90, 90);

        // The left-handed note is added at most once per trajectory, naming the first frame where
        // it happens; later reversed frames are still converted but add no warning.
        bool mirrored = false;
        var structures = new CrystalTrajectoryFrame[frames.Count];
        for (int f = 0; f < frames.Count; f++)
        {
            CartesianFrame frame = frames[f];
            var atoms = new CrystalAtom[frame.Symbols.Count];
            CrystalCell frame_cell;
            if (frame.Lattice is { } lattice)
            {
                LatticeFrame convert = LatticeFrame.Create(lattice);
                frame_cell = convert.Cell;
                if (convert.Reversed && !mirrored)
                {
                    mirrored = true;
                    warnings.Add(string.Format(CultureInfo.InvariantCulture,
                        "The cell vectors of frame {0} are in left-handed order; c is reversed so the cell is right-handed, and the atoms stay where they are.",
                        f + 1));
                }
                for (int i = 0; i < atoms.Length; i++)
                {
                    var (a, b, c) = convert.ToFractional(
                        frame.Positions[3 * i], frame.Positions[3 * i + 1], frame.Positions[3 * i + 2]);
                    // Positions are converted through the frame's own lattice, so the atoms stay
                    // where the file puts them even when c is reversed.
                    atoms[i] = TrajectoryAtom(frame.Symbols[i], i, a, b, c);
                }
            }
            else
            {
                frame_cell = cell;
                for (int i = 0; i < atoms.Length; i++)
                {
                    // Fractional coordinates come from the shared origin and box lengths, so every
                    // open frame keeps the same scale and the atoms do not jump between frames;
                    // they fall between 0 and 1, inside the margin.
                    atoms[i] = TrajectoryAtom(frame.Symbols[i], i,
                        (frame.Positions[3 * i] - origin.X) / cell.A,
                        (frame.Positions[3 * i + 1] - origin.Y) / cell.B,
                        (frame.Positions[3 * i + 2] - origin.Z) / cell.C);
                }
            }
            // A frame with its own cell is periodic; one the file gave none of is open.
            bool periodic = frame.Lattice is not null;
            var structure = new CrystalStructure(frame_cell, atoms, Array.Empty<CrystalBond>());
            // Bonds are found after the cell and fractional positions are set, and across cell
            // edges only when the frame is periodic.
            structures[f] = new CrystalTrajectoryFrame(
                structure with { Bonds = CrystalBondFinder.Find(structure, periodic) }, periodic);
        }
        return new CrystalTrajectory(structures, warnings, frameDuration);
    }

    /// <summary>
    /// The label is the symbol followed by the one-based index within the frame, e.g. the third
    /// atom, oxygen, becomes O3, and SourceIndex keeps the zero-based position for picking.
    /// </summary>
    private static CrystalAtom TrajectoryAtom(string symbol, int index, double a, double b, double c) =>
        new(symbol + (index + 1).ToString(CultureInfo.InvariantCulture), symbol, a, b, c)
        { SourceIndex = index };
}

/// <summary>One frame's atoms as they read in the file, before fractional positions are set.</summary>
internal sealed record CartesianFrame(
    IReadOnlyList<string> Symbols,
    double[] Positions,
    double[]? Lattice);

/// <summary>The probability levels the ellipsoid keys accept, and their scale factors.</summary>
public static class ProbabilityScale
{
    /// <summary>
    /// These are the only levels For accepts, in increasing order; any other value throws.
    /// </summary>
    public static IReadOnlyList<int> Levels { get; } = [30, 50, 70, 90, 99];

    /// <summary>
    /// The factor that scales an ellipsoid of mean-square displacements so that its
    /// half-axes enclose the probability given.
    /// </summary>
    public static double For(int level) => level switch
    {
        30 => 1.1932,
        50 => 1.5382,
        70 => 1.9144,
        90 => 2.5003,
        99 => 3.3682,
        _ => throw new ArgumentOutOfRangeException(nameof(level), level,
            "The level must be 30, 50, 70, 90 or 99."),
    };
}

/// <summary>One polyhedron around a central site, with its vertex positions and
/// its faces as index triples. Computed from the structure as a view.</summary>
public sealed record CrystalPolyhedron(
    int Center,
    IReadOnlyList<PolyhedronVertex> Vertices,
    IReadOnlyList<int[]> Faces)
{
    /// <summary>The face colour the file asks for, or the element colour.</summary>
    public Rgba? Color { get; init; }

    /// <summary>The index of the central atom in the structure, for picking.</summary>
    public int SourceIndex { get; init; } = -1;
}
