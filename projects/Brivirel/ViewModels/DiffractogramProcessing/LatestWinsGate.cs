using System.Threading;
using System.Threading.Tasks;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// Serialises an expensive recomputation and makes it latest-wins: each
/// invalidation takes a generation, and after entering the gate the caller checks
/// whether its generation is still current, so a completion that has since been
/// invalidated discards its result instead of publishing it.
/// </summary>

public sealed class LatestWinsGate {
    /// <summary>
    /// One permit means only one recomputation runs inside the gate at a time; a second EnterAsync
    /// waits until Exit releases it.
    /// </summary>
    private readonly SemaphoreSlim gate = new(1, 1);
    private int generation;
    private int pending;

    /// <summary>
    /// Registers an invalidation and returns its generation. A later invalidation
    /// supersedes it, so that completion's work is discarded.
    /// </summary>

    public int Begin() {
        // Pending is raised before the generation moves, so HasPending is already true by the time
        // a newer ticket can be observed.
        Interlocked.Increment(ref pending);
        return Interlocked.Increment(ref generation);
    }

    /// <summary>
    /// Registers a joiner of an invalidation that is already in flight, keeping the
    /// gate open for it and returning the current generation without bumping it.
    /// </summary>

    public int Join() {
        Interlocked.Increment(ref pending);
        // Reads without incrementing, so a joiner shares the in-flight ticket and is discarded
        // along with it once Begin is called again.
        return Volatile.Read(ref generation);
    }

    /// <summary>True while an invalidation is registered but not yet entered or abandoned.</summary>

    public bool HasPending => Volatile.Read(ref pending) > 0;

    /// <summary>
    /// Waits for the gate, so recomputations serialise.
    /// </summary>

    public Task EnterAsync() => gate.WaitAsync();

    /// <summary>True when <paramref name="ticket"/> is still the latest invalidation.</summary>
    /// <param name="ticket">The generation returned by <see cref="Begin"/> or <see cref="Join"/>.</param>

    public bool IsCurrent(int ticket) => ticket == Volatile.Read(ref generation);

    /// <summary>Unregisters the invalidation and leaves the gate.</summary>
    /// <exception cref="SemaphoreFullException">Thrown when the gate is left more times than it was entered.</exception>

    public void Exit() {
        // Each Begin or Join must be matched by exactly one Exit or Abandon, or HasPending stays
        // true for good.
        Interlocked.Decrement(ref pending);
        // Releasing without a matching EnterAsync throws SemaphoreFullException, so only a caller
        // that entered may call Exit.
        _ = gate.Release();
    }

    /// <summary>
    /// Unregisters an invalidation that will not enter the gate — a coalesced joiner
    /// whose recomputation never started because its ticket is no longer current —
    /// keeping the pending count balanced.
    /// </summary>
    public void Abandon() => Interlocked.Decrement(ref pending);
}
