namespace Viewer3D.Crystal;

/// <summary>
/// Bounds a trajectory read under: a limit on the file and on each frame, and the timing of a movie made of
/// unstamped frames. An options value is immutable and may be shared by several reads.
/// </summary>
public sealed record TrajectoryReadOptions
{
    /// <summary>
    /// Gets the accepted size; a file larger is refused with
    /// <see cref="TrajectoryReadError.FileTooLarge"/>. The default accepts 64 MiB of text.
    /// </summary>
    public long MaxFileBytes { get; init; } = 64L * 1024 * 1024;

    /// <summary>
    /// Gets the most atoms one frame may hold; a larger frame ends the read with
    /// <see cref="TrajectoryReadError.TooManyAtoms"/>. The default is one hundred thousand atoms.
    /// </summary>
    public int MaxAtomsPerFrame { get; init; } = 100_000;

    /// <summary>The time between frames of a trajectory whose frames carry no time of their own.</summary>
    public TimeSpan FrameDuration { get; init; } = TimeSpan.FromMilliseconds(100);

    /// <summary>The options every trajectory read uses when none is given.</summary>
    public static TrajectoryReadOptions Default { get; } = new();
}
