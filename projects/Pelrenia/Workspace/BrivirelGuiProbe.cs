namespace Pelrenia.Workspace;

/// <summary>
/// Real Brivirel GUI detection, done through the well-known single-instance mutex the GUI holds for its own
/// lifetime.
/// </summary>
/// <remarks>
/// The GUI does not write a record of where it runs: a per-machine file under a shared data folder stops
/// being reachable the moment that folder isolates packaged installations into a private one, so the runner
/// asks the operating system instead and the question stays true inside any installation.
///
/// The detection is one-directional, and that is deliberate. Both sides keep their own independent concept
/// of where work lives: the runner uses the folder the pairing recorded, the GUI computes the default from
/// its location. The probe therefore never learns the GUI's folder, and the runner verifies the work
/// afterwards against the folder it was asked to use rather than trusting anything reported here.
/// </remarks>
public sealed class BrivirelGuiProbe(string? mutexName = null) : IBrivirelGuiProbe
{
    /// <summary>The default mutex name. Defined exactly once, here.</summary>
    public const string SingleInstanceMutexName = "Brivirel_SingleInstance_3F2A9C71-4D5E-4B8A-9C0D-6E1F2A3B4C5D";

    /// <summary>
    /// A blank override falls back to the default name, so passing an empty string cannot probe a
    /// mutex with no name.
    /// </summary>
    private readonly string mutexName = string.IsNullOrWhiteSpace(mutexName) ? SingleInstanceMutexName : mutexName;

    /// <inheritdoc />
    /// <remarks>
    /// A GUI running as a different user refuses mutex access, which is still proof it is running; treating
    /// that as "not running" would break notifications whenever Pelrenia inherits elevation. So the refusal is
    /// an answer, not an error. Inside an application-isolation container per-user mutex names are redirected
    /// into the package namespace, and Pelrenia is allowed to share it, which is what makes the detection hold
    /// for a packaged GUI.
    /// </remarks>
    public bool IsRunning()
    {
        try
        {
            // Only opens an existing mutex and never creates one, so probing cannot itself make
            // the GUI look like it is running.
            if (!Mutex.TryOpenExisting(mutexName, out Mutex? existing))
                return false;

            // The handle is released at once; holding it would keep the mutex alive after the GUI
            // exits.
            existing.Dispose();
            return true;
        }
        catch (UnauthorizedAccessException)
        {
            // Access refused means the mutex exists under another user, so this counts as running.
            return true;
        }
    }
}
