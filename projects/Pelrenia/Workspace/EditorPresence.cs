/*
 * Signals that a work is open in an editor by keeping a handle to a named system mutex whose name
 * is derived from the work's folder, and detects other editors by trying to open that name.
 * Announce creates the handle, Withdraw and Dispose close it, and a lock guards the dictionary of
 * held handles.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Pelrenia.Workspace;

/// <inheritdoc cref="IEditorPresence"/>
public sealed class EditorPresence : IEditorPresence, IDisposable
{
    // Mutex name → the mutex we hold for it.
    private readonly Dictionary<string, Mutex> held = new Dictionary<string, Mutex>(StringComparer.Ordinal);
    /// <summary>
    /// Serialises every read and write of held.
    /// </summary>
    private readonly Lock gate = new Lock();

    /// <inheritdoc/>
    public bool IsLive(string work)
    {
        if (string.IsNullOrWhiteSpace(work))
            return false;

        try
        {
            if (!Mutex.TryOpenExisting(WorkMutexNames.ForFolder("Pelrenia_EditorWatch_", work), out Mutex? handle))
                return false; // no such mutex anywhere: no editor holds this work

            // Closing the probe handle at once keeps the check itself from holding the mutex
            // alive.
            handle.Dispose();
            return true;
        }
        catch (UnauthorizedAccessException)
        {
            return true; // exists but we can't even reach it: definitely someone's
        }
    }

    /// <inheritdoc/>
    public void Announce(string work)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(work);
        string name = WorkMutexNames.ForFolder("Pelrenia_EditorWatch_", work);
        using Lock.Scope scope = gate.EnterScope();
        // Repeat announcements reuse one handle; the mutex is never acquired, and its existence
        // while the handle stays open is the signal.
        if (!held.ContainsKey(name))
            held[name] = new Mutex(initiallyOwned: false, name);
    }

    /// <inheritdoc/>
    public void Withdraw(string work)
    {
        if (string.IsNullOrWhiteSpace(work))
            return;
        string name = WorkMutexNames.ForFolder("Pelrenia_EditorWatch_", work);
        using Lock.Scope scope = gate.EnterScope();
        if (held.Remove(name, out Mutex? handle))
            handle.Dispose();
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        using Lock.Scope scope = gate.EnterScope();
        foreach (Mutex handle in held.Values)
        {
            handle.Dispose();
        }

        held.Clear();
    }
}
