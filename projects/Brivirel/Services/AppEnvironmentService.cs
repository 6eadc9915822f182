/*
 * Reads the application version and operating system details once in the constructor and keeps
 * them. Folder paths, environment variables, user name and base directory are looked up each time
 * they are asked for.
 */
using BaseLibrary;
using Brivirel.Models.Basic;

namespace Brivirel.Services;

/// <summary>
/// Environment adapter over BaseLibrary.SystemUtility, exposing application version and operating system details.
/// </summary>
public sealed class AppEnvironmentService : IEnvironmentService
{
    public AppEnvironmentService()
    {
        AppVersion = typeof(App).Assembly.GetName().Version;

        (_, OS, Is64BitOperatingSystem) = SystemUtility.OSCheck();
        WindowsVersion = SystemUtility.WindowsVersionCheck();
        // This must run after the two lookups above, because it formats the OS code and Windows
        // version they set.
        OSVersionDescription = SystemUtility.SystemVersionToString(OS, WindowsVersion);
    }

    public Version? AppVersion { get; }
    public sbyte OS { get; }
    public bool Is64BitOperatingSystem { get; }
    public SystemUtility.WindowsVersion WindowsVersion { get; }
    public string OSVersionDescription { get; }
    /// <summary>
    /// This is true only when the OS code equals 1 and the SNAP environment variable is set and
    /// non-empty.
    /// </summary>
    public bool IsSnap => OS == 1 && !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SNAP"));

    public string GetFolderPath(Environment.SpecialFolder folder) => Environment.GetFolderPath(folder);
    public string GetEnvironmentVariable(string name) => Environment.GetEnvironmentVariable(name);
    public string UserName => Environment.UserName;
    public string BaseDirectory => AppContext.BaseDirectory;
}
