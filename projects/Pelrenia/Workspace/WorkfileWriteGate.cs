using System.Threading;

namespace Pelrenia.Workspace;

/// <summary>
/// The process-shared gate taken only while Pelrenia assembles and replaces the generated
/// Inscription in one exact Work. It borrows no Process, Dataset, Workfile handle or Brivirel call.
/// </summary>
public sealed class WorkfileWriteGate : IWorkfileWriteGate
{
    public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(2);

    public IDisposable? TryEnter(string work, TimeSpan timeout)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(work);
        // A named mutex is shared by processes on the machine; the name comes from the Work
        // folder, so each Work has its own gate.
        var mutex = new Mutex(false, WorkMutexNames.ForFolder("Pelrenia_WorkfileWrite_", work));
        bool acquired;
        try { acquired = mutex.WaitOne(timeout); }
        catch (AbandonedMutexException) { acquired = true; }
        if (acquired) return new Entered(mutex);
        // When the wait times out, this handle is closed at once because it owns nothing.
        mutex.Dispose();
        return null;
    }

    private sealed class Entered(Mutex mutex) : IDisposable
    {
        private bool released;
        public void Dispose()
        {
            // A second Dispose does nothing; otherwise ReleaseMutex would throw because the mutex
            // is no longer owned.
            if (released) return;
            released = true;
            try { mutex.ReleaseMutex(); }
            finally { mutex.Dispose(); }
        }
    }
}
