using System.Numerics;

namespace Viewer3D;

/// <summary>Thrown when a sequence's weight would exceed the limit.</summary>
public sealed class SceneSequenceTooLargeException(long weight, long limit) : Exception(
    string.Format(System.Globalization.CultureInfo.InvariantCulture,
        "This animation holds about {0:N0} items and mesh vertices over its frames; the viewer keeps at most {1:N0}. Use fewer frames or a smaller model.", weight, limit))
{
    /// <summary>The weight reached when the limit was exceeded.</summary>
    public long Weight { get; } = weight;

    /// <summary>The limit the sequence would exceed.</summary>
    public long Limit { get; } = limit;
}

/// <summary>
/// Scenes shown one after another, each for its own duration, with a repeat mode and optional low‑detail frames.
/// </summary>
public sealed class SceneSequence
{
    /// <summary>Default weight limit for a sequence.</summary>
    public const long DefaultMaxWeight = 4_000_000;

    /// <summary>
    /// All four arrays stay private, and WithRepeat shares them between sequences, so nothing may
    /// write to them after construction.
    /// </summary>
    readonly Scene[] frames;
    readonly Scene[]? lowDetailFrames;
    readonly TimeSpan[] durations;
    /// <summary>
    /// starts holds one more entry than frames: starts[i] is the first tick of frame i and the last
    /// entry is the total duration.
    /// </summary>
    readonly long[] starts;

    /// <summary>Creates a sequence of uniform durations.</summary>
    /// <param name="frames">Frames, in viewing order; none may be <see langword="null"/>.</param>
    /// <param name="frameDuration">How long to show each frame before moving on; positive.</param>
    /// <param name="repeat">What happens past the last frame.</param>
    /// <param name="lowDetailFrames">
    /// Low‑detail frames, one per element of <paramref name="frames"/>, each possibly <see langword="null"/>; <see langword="null"/> for none.
    /// </param>
    /// <param name="maxWeight">
    /// Limit on the summed frame weights; exceeding it throws <see cref="SceneSequenceTooLargeException"/>.
    /// </param>
    public SceneSequence(IEnumerable<Scene> frames, TimeSpan frameDuration, SequenceRepeat repeat = SequenceRepeat.Loop,
        IEnumerable<Scene?>? lowDetailFrames = null, long maxWeight = DefaultMaxWeight)
        : this(frames, null, frameDuration, repeat, lowDetailFrames, maxWeight) { }

    /// <summary>Creates a sequence with one duration per frame; otherwise as the constructor above with a uniform duration.</summary>
    public SceneSequence(IEnumerable<Scene> frames, IEnumerable<TimeSpan> frameDurations, SequenceRepeat repeat = SequenceRepeat.Loop,
        IEnumerable<Scene?>? lowDetailFrames = null, long maxWeight = DefaultMaxWeight)
        : this(frames, frameDurations, default, repeat, lowDetailFrames, maxWeight) { }

    SceneSequence(IEnumerable<Scene> frames, IEnumerable<TimeSpan>? frameDurations, TimeSpan frameDuration,
        SequenceRepeat repeat, IEnumerable<Scene?>? lowDetailFrames, long maxWeight)
    {
        // frames is read once and copied, so a lazy sequence is evaluated only here.
        ArgumentNullException.ThrowIfNull(frames);
        this.frames = frames.ToArray();
        if (this.frames.Length == 0) throw new ArgumentException("A sequence needs at least one frame.", nameof(frames));
        if (Array.IndexOf(this.frames, null!) >= 0) throw new ArgumentException("A frame is null.", nameof(frames));
        // A null frameDurations marks the uniform-duration constructor; its single duration is
        // repeated once per frame.
        durations = frameDurations is null ? [.. Enumerable.Repeat(frameDuration, this.frames.Length)] : [.. frameDurations];
        // Errors name whichever parameter the public caller actually passed.
        if (durations.Length != this.frames.Length) throw new ArgumentException("There must be one duration per frame.", frameDurations is null ? nameof(frameDuration) : nameof(frameDurations));
        foreach (var d in durations)
            if (d <= TimeSpan.Zero) throw new ArgumentException("Frame durations must be positive.", frameDurations is null ? nameof(frameDuration) : nameof(frameDurations));
        if (lowDetailFrames is not null)
        {
            this.lowDetailFrames = lowDetailFrames.ToArray();
            if (this.lowDetailFrames.Length != this.frames.Length)
                throw new ArgumentException("There must be one low detail frame (or null) per frame.", nameof(lowDetailFrames));
        }
        // The check runs after the cheaper argument checks, so bad frame data is reported first.
        if (!Enum.IsDefined(repeat)) throw new ArgumentOutOfRangeException(nameof(repeat));
        Repeat = repeat;

        // The check runs after each frame so an oversized sequence fails as soon as the running
        // sum passes the limit.
        long weight = 0;
        for (int i = 0; i < this.frames.Length; i++)
        {
            // Low-detail frames count toward the limit too, since both sets are kept in memory.
            weight += WeightOf(this.frames[i]) + WeightOf(this.lowDetailFrames?[i]);
            CheckWeight(weight, maxWeight);
        }
        Weight = weight;

        starts = new long[this.frames.Length + 1];
        // Ticks are summed, so starts[1] = 0 + durations[0].Ticks, and so on; with durations 2 s
        // and 3 s the ends are 0, 2 s, 5 s.
        for (int i = 0; i < durations.Length; i++) starts[i + 1] = starts[i] + durations[i].Ticks;

        (Center, Radius) = UnionBounds(this.frames);
    }

    /// <summary>
    /// Shares every array and derived value; only the repeat mode differs, so no validation is
    /// repeated.
    /// </summary>
    SceneSequence(SceneSequence source, SequenceRepeat repeat)
    {
        frames = source.frames; lowDetailFrames = source.lowDetailFrames; durations = source.durations; starts = source.starts;
        Weight = source.Weight; Center = source.Center; Radius = source.Radius; Repeat = repeat;
    }

    /// <summary>The frames, in viewing order; no item is null.</summary>
    public IReadOnlyList<Scene> Frames => frames;

    /// <summary>Low‑detail frames, one per <see cref="Frames"/> element (possibly null); <see langword="null"/> when none were passed.</summary>
    public IReadOnlyList<Scene?>? LowDetailFrames => lowDetailFrames;

    /// <summary>Display duration of each frame.</summary>
    public IReadOnlyList<TimeSpan> FrameDurations => durations;

    /// <summary>What happens past the last frame.</summary>
    public SequenceRepeat Repeat { get; }

    /// <summary>Total playback duration of one pass (the frame durations summed).</summary>
    public TimeSpan Duration => TimeSpan.FromTicks(starts[^1]);

    /// <summary>
    /// Combined weight of the frames and low‑detail frames — the sum of their <see cref="WeightOf"/> values.
    /// </summary>
    public long Weight { get; }

    /// <summary>Bounding‑sphere center of the union of the frames' (full‑detail) bounding spheres.</summary>
    public Vector3 Center { get; }

    /// <summary>Bounding‑sphere radius about <see cref="Center"/>; always positive.</summary>
    public float Radius { get; }

    /// <summary>
    /// A sequence of the same frames and durations with repeat mode <paramref name="repeat"/>; this sequence if it already has that mode.
    /// </summary>
    public SceneSequence WithRepeat(SequenceRepeat repeat)
    {
        if (!Enum.IsDefined(repeat)) throw new ArgumentOutOfRangeException(nameof(repeat));
        // Returning the same instance when nothing changes avoids a copy.
        return repeat == Repeat ? this : new SceneSequence(this, repeat);
    }

    /// <summary>The time at which frame <paramref name="frame"/> begins, relative to the start of the sequence.</summary>
    public TimeSpan StartOf(int frame)
    {
        // The unsigned cast catches negative indices and ones past the end in one comparison.
        if ((uint)frame >= (uint)frames.Length) throw new ArgumentOutOfRangeException(nameof(frame));
        return TimeSpan.FromTicks(starts[frame]);
    }

    /// <summary>The frame shown at elapsed time <paramref name="playhead"/> (negative values count as zero) and whether the sequence has finished.</summary>
    /// <remarks>
    /// Under <see cref="SequenceRepeat.Once"/> the last frame is shown from <see cref="Duration"/> on and <paramref name="finished"/> is set;
    /// <see cref="SequenceRepeat.Loop"/> wraps around; any other mode plays the frames forward and then back.
    /// </remarks>
    public int FrameAt(TimeSpan playhead, out bool finished)
    {
        // Clamping keeps the modulo below non-negative, since C# % keeps the dividend's sign.
        long v = Math.Max(playhead.Ticks, 0);
        long duration = starts[^1]; int n = frames.Length; finished = false;
        switch (Repeat)
        {
            case SequenceRepeat.Once:
                // Past the end, Once holds on the last frame and reports finished.
                if (v >= duration) { finished = true; return n - 1; }
                return Locate(v);
            case SequenceRepeat.Loop:
                // Duration is positive because every frame duration was checked, so the modulo
                // never divides by zero.
                return Locate(v % duration);
            default:
                // The reverse leg runs from the end of frame n-2 back to the start of frame 1, so
                // the end frames are not shown twice in a row. With three 1 s frames the cycle is
                // 3 s + (2 s - 1 s) = 4 s. With one frame the added part is 0 and the cycle equals
                // the duration.
                long cycle = duration + (starts[n - 1] - starts[Math.Min(1, n - 1)]);
                long t = v % cycle;
                if (t < duration) return Locate(t);
                // rev counts down from the start of the last frame; taking one tick off puts the
                // lookup inside the frame before that start.
                long rev = starts[n - 1] - (t - duration); // back-to-front ticks
                return Locate(rev - 1);
        }
    }

    /// <summary>The image file name for frame <paramref name="index"/> of <paramref name="count"/>: <c><paramref name="prefix"/>_0005.png</c> style, 1‑based, zero-padded to at least four digits.</summary>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="count"/> is not positive, or <paramref name="index"/> is outside [0, count).</exception>
    public static string FrameFileName(string prefix, int index, int count)
    {
        ArgumentNullException.ThrowIfNull(prefix);
        if (count <= 0) throw new ArgumentOutOfRangeException(nameof(count));
        if ((uint)index >= (uint)count) throw new ArgumentOutOfRangeException(nameof(index));
        // At least four digits, wider when count needs more, so names of one sequence sort in
        // order. For example, count 12345 gives index 0 the name prefix_00001.png.
        int digits = Math.Max(4, count.ToString(System.Globalization.CultureInfo.InvariantCulture).Length);
        return prefix + "_" + (index + 1).ToString("D" + digits.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture) + ".png";
    }

    /// <summary>
    /// The scene's weight: its item count plus the vertex count of each mesh; 0 for <see langword="null"/>.
    /// </summary>
    public static long WeightOf(Scene? scene)
    {
        if (scene is null) return 0;
        // Each item counts 1, and meshes add their vertex count, so a 100-vertex mesh weighs 101.
        long w = scene.Items.Count;
        foreach (var item in scene.Items)
            if (item is MeshItem mesh) w += mesh.Positions.Length;
        return w;
    }

    /// <summary>
    /// Throws <see cref="SceneSequenceTooLargeException"/> if <paramref name="weight"/> exceeds <paramref name="maxWeight"/>.
    /// </summary>
    public static void CheckWeight(long weight, long maxWeight)
    {
        // Equal to the limit is allowed; only a strictly greater weight throws.
        if (weight > maxWeight) throw new SceneSequenceTooLargeException(weight, maxWeight);
    }

    /// <summary>
    /// Only starts[0..n) are searched. An exact hit is a frame start; otherwise the complement
    /// gives the insertion point and the frame before it holds t. For example, with starts 0, 2, 5
    /// and t = 3, the insertion point is 2, so frame 1 is returned.
    /// </summary>
    int Locate(long t)
    {
        int i = Array.BinarySearch(starts, 0, frames.Length, t);
        return i < 0 ? ~i - 1 : i;
    }

    /// <summary>
    /// This uses the same two-pass scheme as Scene bounds, applied to each frame's sphere; the
    /// radius is again floored to stay positive.
    /// </summary>
    static (Vector3 Center, float Radius) UnionBounds(Scene[] frames)
    {
        var min = new Vector3(float.MaxValue);
        var max = new Vector3(float.MinValue);
        foreach (var f in frames)
        {
            min = Vector3.Min(min, f.Center - new Vector3(f.Radius));
            max = Vector3.Max(max, f.Center + new Vector3(f.Radius));
        }
        var center = (min + max) / 2;
        float radius = 0;
        foreach (var f in frames) radius = MathF.Max(radius, Vector3.Distance(f.Center, center) + f.Radius);
        return (center, MathF.Max(radius, 1e-6f));
    }
}
