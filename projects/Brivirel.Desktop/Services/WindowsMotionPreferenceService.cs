using System;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Threading;
using Brivirel.Models.Basic;
using Brivirel.Services;

namespace Brivirel.Desktop.Services;

/// <summary>
/// Reads the Windows "Animation effects" accessibility setting (SPI_GETCLIENTAREAANIMATION) and applies
/// the motion preference to the application's resources (MotionResources), which every animated control reads.
/// On other systems the system never asks for reduced motion.
/// </summary>
public sealed class WindowsMotionPreferenceService : IMotionPreferenceService
{
    private const uint SPI_GETCLIENTAREAANIMATION = 0x1042;

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref int pvParam, uint fWinIni);

    public bool SystemReducesMotion
    {
        get
        {
            if (!OperatingSystem.IsWindows())
                return false;
            int animate = 1;
            // A failed call leaves animation on.
            return SystemParametersInfo(SPI_GETCLIENTAREAANIMATION, 0, ref animate, 0) && animate == 0;
        }
    }

    public void ApplyUserPreference(bool userReducesMotion)
    {
        bool enabled = MotionResources.IsEnabled(SystemReducesMotion, userReducesMotion);
        Dispatcher.UIThread.Post(() =>
        {
            if (Application.Current is { } app)
                MotionResources.Apply(app.Resources, enabled);
        });
    }
}
