namespace Brivirel.ViewModels.DiffractogramProcessing;

using System.Threading;

/// <summary>ADR-0109: coalesces settings / peak-table edits that arrive mid-pass into at most one immediate
///          follow-up run. The latch is armed only when a change lands while a pass is in flight. All members
///          are thread-safe.</summary>
internal sealed class PendingRerunLatch
{
    /// <summary>
    /// 0 = idle, 1 = armed. An int so Interlocked and Volatile can act on it.
    /// </summary>
    private int pending;

    /// <summary>True while a deferred change is queued.</summary>
    public bool HasPending => Volatile.Read(ref this.pending) == 1;

    /// <summary>Arms the latch when the consumer is busy; returns true when the caller may start now.</summary>
    public bool Request(bool isBusy)
    {
        if (!isBusy)
        {
            return true;
        }

        // Repeated requests during one pass just set 1 again, so many edits fold into a single
        // follow-up run.
        Volatile.Write(ref this.pending, 1);
        return false;
    }

    /// <summary>Consumes the latch at the consumer's idle point: returns true exactly once per armed latch,
    ///          and only when the consumer is not busy.</summary>
    public bool TryTake(bool isBusy)
    {
        if (isBusy)
        {
            return false;
        }

        // The atomic swap ensures two callers that both see not busy cannot both take the same
        // armed latch.
        return Interlocked.Exchange(ref this.pending, 0) == 1;
    }

    /// <summary>Discards the latch.</summary>
    public void Clear() => Volatile.Write(ref this.pending, 0);
}
