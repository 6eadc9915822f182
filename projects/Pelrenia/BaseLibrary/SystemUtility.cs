using System.Runtime.InteropServices;

namespace BaseLibrary;

/// <summary>
/// The operating system the program runs on.
/// </summary>
public static class SystemUtility
{
    /// <summary>
    /// Windows versions by their number, and macOS Mojave (10.14), the first with the dark
    /// appearance.
    /// </summary>
    public enum WindowsVersion
    {
        Unknown = 0,
        Windows7 = 7,
        Windows8 = 8,
        Windows10 = 10,
        Windows11 = 11,
        Mojave = 1014,
    }

    /// <summary>The system's description, its code (0 Windows, 1 Linux, 2 macOS, -1 other) and whether it is 64-bit.</summary>
    public static (string Description, sbyte OS, bool Is64BitOperatingSystem) OSCheck()
    {
        sbyte os = OperatingSystem.IsWindows() ? (sbyte)0 : OperatingSystem.IsLinux() ? (sbyte)1 : OperatingSystem.IsMacOS() ? (sbyte)2 : (sbyte)-1;
        return (RuntimeInformation.OSDescription, os, Environment.Is64BitOperatingSystem);
    }

    public static WindowsVersion WindowsVersionCheck()
    {
        Version version = Environment.OSVersion.Version;
        if (OperatingSystem.IsWindows())
            return version.Major >= 10 ? (version.Build >= 22000 ? WindowsVersion.Windows11 : WindowsVersion.Windows10)
                 : version.Major == 6 && version.Minor >= 2 ? WindowsVersion.Windows8
                 : version.Major == 6 && version.Minor == 1 ? WindowsVersion.Windows7
                 : WindowsVersion.Unknown;
        return OperatingSystem.IsMacOSVersionAtLeast(10, 14) ? WindowsVersion.Mojave : WindowsVersion.Unknown;
    }

    /// <summary>"Windows 11", "Linux", "macOS" and so on, for the code given by <see cref="OSCheck"/>.</summary>
    public static string SystemVersionToString(sbyte os, WindowsVersion version) => os switch
    {
        0 => version == WindowsVersion.Unknown ? "Windows" : "Windows " + (int)version,
        1 => "Linux",
        2 => "macOS " + Environment.OSVersion.Version,
        _ => RuntimeInformation.OSDescription,
    };
}
