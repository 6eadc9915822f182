using System.Diagnostics;
using Brivirel.Models.Basic;

namespace Brivirel.Services;

/// <summary>
/// Avalonia-hosted process adapter. The only shutdown/restart knowledge, even the executable path, lives here rather
/// than under ViewModels.
/// </summary>
public sealed class AppProcessControlService : IProcessControlService
{
    public void Shutdown() => Environment.Exit(0);

    /// <summary>
    /// The new instance is started before this one exits, so both briefly run together.
    /// </summary>
    public void Restart()
    {
        try
        {
            string? path = GetCurrentExecutablePath();
            if (!string.IsNullOrWhiteSpace(path)) _ = Process.Start(new ProcessStartInfo(path) { UseShellExecute = false });
        }
        catch (Exception)
        {
            // Exiting is sufficient if a supervising process or OS is responsible for relaunch.
        }
        // Exit happens whether or not the relaunch started, so a failed relaunch still closes the
        // app.
        Environment.Exit(0);
    }

    /// <summary>
    /// MainModule can be null, in which case no relaunch is attempted.
    /// </summary>
    internal static string? GetCurrentExecutablePath() => Process.GetCurrentProcess().MainModule?.FileName;
}
