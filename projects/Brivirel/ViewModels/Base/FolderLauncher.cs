using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace Brivirel.ViewModels.Base;

/// <summary>
/// <see cref="IFolderLauncher"/> that opens folders in the operating system's own
/// shell — Explorer, Finder, xdg-open — the same way clicking a folder does.
/// </summary>
public sealed class FolderLauncher : IFolderLauncher {

    /// <summary>
    /// Asks the shell to open <paramref name="folder"/>.
    /// </summary>
    /// <param name="folder">Directory to open.</param>
    /// <returns><see langword="true"/> when the shell reported the launch; the launch itself
    /// is fire-and-forget, so a directory removed right after the call is the shell's to handle.</returns>
    public bool TryOpenFolder(string folder) {
        // Refusing a blank or missing path up front keeps the shell from being handed a name it
        // might resolve as a program or a URL.
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder)) {
            return false;
        }

        // UseShellExecute hands the path to the platform's default handler; without it a directory
        // path would fail to launch.
        try {
            using Process? process = Process.Start(new ProcessStartInfo {
                FileName = folder,
                UseShellExecute = true,
            });
            // Process.Start returns null when no new process starts, so success is not judged by
            // the handle.
            return true; // Reported even when the shell reuses an already-running instance that returns no handle.
        }
        catch (Exception exception) when (exception is Win32Exception or InvalidOperationException or PlatformNotSupportedException) {
            // Only launch failures are swallowed; any other exception propagates to the caller.
            return false;
        }
    }
}
