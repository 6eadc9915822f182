using System.Runtime.InteropServices;
using System.Numerics;

namespace Viewer3D.Crystal;

/// <summary>
/// How anisotropic thermal displacement is shown as motion: the atoms move about their sites
/// along the principal axes of their displacement tensors.
/// </summary>
public sealed record ThermalMotionOptions
{
    /// <summary>
    /// How far the atoms move, as a factor on each axis's displacement. Greater than 0 and at
    /// most 3, and 1 by default.
    /// </summary>
    public double Amplitude { get; init; } = 1.0;

    /// <summary>
    /// How many frames one period is cut into. The default is 30; from 8 and no more than 120: below 8
    /// the loop stops reading as motion, and above 120 the file grows faster than what it buys.
    /// </summary>
    public int FramesPerPeriod { get; init; } = 30;

    /// <summary>The time one full loop takes; two seconds by default.</summary>
    public TimeSpan Period { get; init; } = TimeSpan.FromSeconds(2);

    /// <summary>
    /// Seeds the per-atom phases and axis orders, so one structure always moves the same way.
    /// </summary>
    public int Seed { get; init; } = 1;

    /// <summary>The defaults: one full loop every two seconds at amplitude 1.</summary>
    public static ThermalMotionOptions Default { get; } = new ThermalMotionOptions();
}

/// <summary>
/// Per-frame atom offsets derived from the atoms' anisotropic displacement tensors.
/// <para>
/// Each atom moves along the principal axes of its tensor, each axis scaled by the root of twice
/// its principal value, on a closed loop with per-atom phases, so the last frame leads back to
/// the first.
/// </para>
/// </summary>
public static class ThermalMotion
{
    // The six orders in which the three loop components can be assigned to the three axes.
    private static readonly int[][] Orders =
    {
        new[] { 0, 1, 2 }, new[] { 0, 2, 1 }, new[] { 1, 0, 2 },
        new[] { 1, 2, 0 }, new[] { 2, 0, 1 }, new[] { 2, 1, 0 }
    };

    /// <summary>Whether the structure holds a usable ellipsoid on any atom, which is the only
    /// thing that lets a structure animate at all.</summary>
    public static bool HasMotion(CrystalStructure structure)
    {
        ArgumentNullException.ThrowIfNull(structure);
        // An atom counts only when Axes finds a positive-definite tensor.
        return structure.Atoms.Any(a => Axes(a) != null);
    }

    /// <summary>The offset of every atom in every frame, as one array per frame indexed like the
    /// structure's atoms; atoms without a usable tensor stay at zero.</summary>
    public static Vector3[][] Offsets(CrystalStructure structure, ThermalMotionOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(structure);
        options ??= ThermalMotionOptions.Default;
        // The options are checked before any array is sized by FramesPerPeriod.
        Check(options);

        int frames = options.FramesPerPeriod;
        var atoms = structure.Atoms;
        // One row per frame from the start, so an atom without an ellipsoid keeps a zero offset.
        var frameOffsets = new Vector3[frames][];
        for (int f = 0; f < frames; f++)
            frameOffsets[f] = new Vector3[atoms.Count];

        // A fixed seed makes every call with the same options yield identical offsets.
        var random = new Random(options.Seed);
        for (int i = 0; i < atoms.Count; i++)
        {
            // The phase and order draws run for every atom, before the ellipsoid is read, so an
            // atom's draws do not depend on whether the atoms before it have a tensor.
            double phase = 2 * Math.PI * random.NextDouble();
            double secondPhase = 2 * Math.PI * random.NextDouble();
            // The order permutes which loop component drives which principal axis.
            int[] order = Orders[random.Next(Orders.Length)];
            var axes = Axes(atoms[i]);
            if (axes == null)
                continue;
            for (int frame = 0; frame < frames; frame++)
            {
                // The angle covers one full turn over the frames without repeating the start, so
                // frame frames-1 flows into frame 0.
                double angle = 2 * Math.PI * frame / frames;
                var stock = new double[3];
                stock[0] = Math.Cos(angle + phase);
                stock[1] = Math.Sin(angle + phase);
                // The third component runs at twice the frequency, which still closes on the same
                // period.
                stock[2] = Math.Cos(2 * angle + secondPhase);
                var stockSpan = stock.AsSpan();

                // The principal axes, each scaled by the loop component assigned to it, summed.
                double x = 0, y = 0, z = 0;
                for (int k = 0; k < 3; k++)
                {
                    // Amplitude 1 and a value of 0.02 Å² give a swing of up to √0.04 = 0.2 Å along
                    // that axis.
                    double a = options.Amplitude * stockSpan[order[k]];
                    (double vx, double vy, double vz) = axes[k];
                    x += a * vx;
                    y += a * vy;
                    z += a * vz;
                }
                // The offset lands in row frame at the atom's index, matching the structure's atom
                // order.
                frameOffsets[frame][i] = new Vector3((float)x, (float)y, (float)z);
            }
        }
        return frameOffsets;
    }

    /// <summary>Builds the moving structure: one scene per frame the loop is cut into, shown
    /// <paramref name="motion"/>'s period divided by the frame count apart and cycling forever.</summary>
    /// <exception cref="ArgumentException">
    /// No atom of the structure has a displacement tensor to move with.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">The options fail their checks.</exception>
    /// <exception cref="OperationCanceledException">The build was cancelled between frames.</exception>
    public static SceneSequence BuildSequence(
        CrystalSceneBuilder builder,
        CrystalStructure structure,
        CrystalSceneOptions sceneOptions,
        CrystalAppearance? appearance = null,
        ThermalMotionOptions? motion = null,
        bool lowDetail = false,
        long maxWeight = 4_000_000,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(structure);
        ArgumentNullException.ThrowIfNull(sceneOptions);
        motion ??= ThermalMotionOptions.Default;
        // Checked before HasMotion, so a bad option is reported even for a structure without
        // tensors.
        Check(motion);
        // Refused up front: without an ellipsoid on any atom every frame would be the static picture.
        if (!HasMotion(structure))
            throw new ArgumentException(
                "No atom of the structure has a displacement tensor to move with.",
                nameof(structure));

        // In low detail, these styles also get a second, plainer scene per frame, without
        // principal ellipses or polyhedron back faces.
        bool rebuild = lowDetail
            && sceneOptions.Style is CrystalStyle.ThermalEllipsoids or CrystalStyle.Polyhedra or CrystalStyle.PolyhedraWithEllipsoids;
        // Frames were bounded to 8..120 by Check.
        int frames = motion.FramesPerPeriod;
        SequenceRepeat repeat = SequenceRepeat.Loop;
        // The estimate is checked against the cap before any frame is built.
        SceneSequence.CheckWeight(
            builder.Estimate(structure, sceneOptions, appearance).Atoms * frames * (rebuild ? 2L : 1L),
            maxWeight);
        Vector3[][] offsets = ThermalMotion.Offsets(structure, motion);

        var scenes = new Scene[frames];
        var rounds = rebuild ? new Scene[frames] : null;
        long weight = 0;
        for (int f = 0; f < frames; f++)
        {
            // Cancellation is only checked between frames, never inside a build.
            cancellationToken.ThrowIfCancellationRequested();
            var option = sceneOptions with { AtomOffsets = offsets[f] };
            scenes[f] = builder.Build(structure, option, appearance).Scene;
            weight += SceneSequence.WeightOf(scenes[f]);
            if (rounds != null)
            {
                // The plainer scene uses the same offsets, so both lists move in step.
                rounds[f] = builder.Build(structure, option with { PrincipalEllipses = false, PolyhedronBackFaces = false }, appearance).Scene;
                weight += SceneSequence.WeightOf(rounds[f]);
            }
            // The running total is checked after every frame, so a build over the cap stops at
            // the frame that crosses it.
            SceneSequence.CheckWeight(weight, maxWeight);
        }

        // A two-second period over 30 frames shows each frame for about 67 ms.
        return new SceneSequence(scenes, motion.Period / frames, repeat, rounds, maxWeight);
    }

    /// <summary>Rejects any option that would make the loop degenerate or the amplitude reckless.</summary>
    private static void Check(ThermalMotionOptions options)
    {
        // Written as a negated range so NaN fails the test and is rejected.
        if (!(options.Amplitude > 0 && options.Amplitude <= 3))
            throw new ArgumentOutOfRangeException(nameof(options), options.Amplitude,
                "The amplitude must be greater than 0 and at most 3.");
        if (options.FramesPerPeriod is < 8 or > 120)
            throw new ArgumentOutOfRangeException(nameof(options), options.FramesPerPeriod,
                "A loop has from 8 to 120 frames.");
        // A zero period would give every frame a zero duration.
        if (options.Period <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(options), options.Period,
                "A loop lasts a positive time.");
    }

    /// <summary>The atom's principal axes from its first readable displacement tensor, each scaled
    /// by the root of twice its principal value, or <c>null</c> when the atom has no readable
    /// tensor or that tensor is not positive definite.</summary>
    private static (double X, double Y, double Z)[]? Axes(CrystalAtom atom)
    {
        // A void has no position to move.
        if (atom.IsVoid || atom.Displacements == null)
            return null;
        // Only the first readable tensor counts; later entries are ignored once one parses.
        foreach (AtomDisplacement displacement in atom.Displacements)
        {
            double[]? t = displacement.Cartesian6;
            if (t is not { Length: 6 } || t.Any(v => !double.IsFinite(v)))
                continue;
            // Layout u11, u22, u33, u12, u13, u23, in Å².
            (double[] values, double[,] vectors) = SymmetricEigen3.Solve(new[,]
            {
                { t[0], t[3], t[4] },
                { t[3], t[1], t[5] },
                { t[4], t[5], t[2] }
            });
            // A tensor that is not positive definite has no roots to move about, and the whole
            // atom is skipped, not half-moved.
            if (values[0] <= 0)
                return null;
            // Column i of the vector matrix is the i-th principal direction; the move along it is
            // that direction times the root of twice the value along it.
            var axes = new (double, double, double)[3];
            for (int k = 0; k < 3; k++)
            {
                // A value of 0.02 Å² gives a root of 0.2 Å.
                double root = Math.Sqrt(2 * values[k]);
                axes[k] = (vectors[0, k] * root, vectors[1, k] * root, vectors[2, k] * root);
            }
            return axes;
        }
        // Reached when every entry is unreadable or the list is empty.
        return null;
    }
}
