using System;
using System.Diagnostics;

namespace Brivirel.ViewModels.Base
{
    /// <summary>
    /// Launches the Windows Security app via the windowsdefender: protocol.
    /// Silently no-ops on non-Windows platforms or when the URI cannot be dispatched.
    /// </summary>
    public sealed class WindowsSecurityLauncher : IWindowsSecurityLauncher
    {
        /// <summary>
        /// IsSupported and OpenSecuritySettings check the same OS test, so callers can hide the
        /// action where it would do nothing.
        /// </summary>
        public bool IsSupported => OperatingSystem.IsWindows();

        public void OpenSecuritySettings()
        {
            if (!OperatingSystem.IsWindows())
                return;

            try
            {
                // UseShellExecute is needed so the protocol URI goes to its registered handler and
                // not to an executable lookup.
                Process.Start(new ProcessStartInfo("windowsdefender://")
                {
                    UseShellExecute = true
                });
            }
            catch
            {
                // Ignore shell execution failures (no GUI session, etc.)
            }
        }
    }
}
