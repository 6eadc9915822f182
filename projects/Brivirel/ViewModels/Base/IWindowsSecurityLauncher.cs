namespace Brivirel.ViewModels.Base;

/// <summary>
/// Opens the Windows Security settings, where a blocked program can be allowed.
/// </summary>
public interface IWindowsSecurityLauncher {

    /// <summary>True where the settings can be opened (Windows).</summary>
    bool IsSupported { get; }

    void OpenSecuritySettings();
}
