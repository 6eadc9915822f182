namespace BaseLibrary.General;

/// <summary>
/// The user's folders on any system; each is null when the system has none or it does not exist.
/// </summary>
public static class PortablePaths
{
    /// <summary>The pictures folder.</summary>
    public static string? PersonalMediaFolder() => Existing(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));

    /// <summary>The documents folder, else the home folder.</summary>
    public static string? PersonalFolder()
        => Existing(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)) ?? Existing(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

    public static string? TempFolder() => Existing(Path.GetTempPath());

    private static string? Existing(string folder) => !string.IsNullOrWhiteSpace(folder) && Directory.Exists(folder) ? folder : null;
}
