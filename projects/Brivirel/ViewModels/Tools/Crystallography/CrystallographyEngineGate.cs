using System;
using System.Threading;
using System.Threading.Tasks;

namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>
/// Serialises access to shared work, one job at a time.
/// </summary>
public sealed class CrystallographyEngineGate
{
    private readonly SemaphoreSlim gate = new(1, 1);

    /// <summary>Waits for exclusive access, runs the work if it is still relevant, reports whether it ran.</summary>
    public async Task<(bool Completed, T? Value)> RunAsync<T>(Func<bool> isCurrent, Func<T> work)
    {
        ArgumentNullException.ThrowIfNull(isCurrent);
        ArgumentNullException.ThrowIfNull(work);

        await gate.WaitAsync().ConfigureAwait(false);
        try
        {
            // The check runs after the wait, so work queued behind a long job is skipped if it
            // went stale meanwhile.
            if (!isCurrent())
            {
                return (false, default);
            }

            // Work runs off the caller's thread while the gate is held, so jobs never overlap.
            return (true, await Task.Run(work).ConfigureAwait(false));
        }
        finally
        {
            // Released in finally so a throwing job or check cannot leave the gate closed.
            gate.Release();
        }
    }
}
