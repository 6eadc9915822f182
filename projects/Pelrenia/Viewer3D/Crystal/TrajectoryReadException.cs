namespace Viewer3D.Crystal;

/// <summary>
/// Thrown when a trajectory document fails the reader's rules.
/// </summary>
public sealed class TrajectoryReadException : Exception
{
    /// <summary>
    /// Line, count and limit default to 0, which their properties read as not applicable.
    /// </summary>
    public TrajectoryReadException(
        TrajectoryReadError reason, string message, int line = 0, long count = 0, long limit = 0)
        : base(message)
    {
        Reason = reason;
        Line = line;
        Count = count;
        Limit = limit;
    }

    /// <summary>Which failure this is.</summary>
    public TrajectoryReadError Reason { get; }

    /// <summary>
    /// The 1-based line the failure was found on, or 0 when no document line was involved.
    /// </summary>
    public int Line { get; }

    /// <summary>The count that overran <see cref="Limit"/>, or the value that was wrong; 0 where no
    /// count applies.</summary>
    public long Count { get; }

    /// <summary>The bound <see cref="Count"/> was weighed against, or 0 where there is none.</summary>
    public long Limit { get; }
}
