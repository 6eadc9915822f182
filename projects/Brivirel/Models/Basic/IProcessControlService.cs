namespace Brivirel.Models.Basic;

/// <summary>
/// Controls the running application's own process: shutting it down and restarting it.
/// Keeps the host-platform lifetime API (Avalonia today) out of the feature code.
/// </summary>
public interface IProcessControlService
{
    /// <summary>
    /// Shuts the application down. Equivalent to the Close entry of the application menu.
    /// </summary>
    void Shutdown();

    /// <summary>
    /// Restarts the application - shuts it down and launches a new process that waits for
    /// this one to exit before starting, so startup does not collide with the old instance.
    /// </summary>
    void Restart();
}
