using Avalonia.Controls;

namespace Brivirel.Services;

/// <summary>The named motion resources and the overrides that switch motion off.</summary>
public static class MotionResources
{
    public const string Fast = "Brivirel.Motion.Fast";
    public const string Normal = "Brivirel.Motion.Normal";
    public const string Enter = "Brivirel.Motion.Enter";
    public const string Enabled = "Brivirel.Motion.Enabled";
    public const string Shake = "Brivirel.Motion.Shake";
    private static readonly string[] Durations = [Fast, Normal, Enter, Shake];

    /// <summary>
    /// Either the system or the user asking for reduced motion switches motion off.
    /// </summary>
    public static bool IsEnabled(bool systemReduces, bool userReduces) => !(systemReduces || userReduces);

    /// <summary>
    /// Removing keys lets theme defaults show through again, so switching motion back on restores
    /// the original durations.
    /// </summary>
    public static void Apply(IResourceDictionary resources, bool enabled)
    {
        ArgumentNullException.ThrowIfNull(resources);
        // Enabled removes the overrides; reduced motion writes zero durations.
        foreach (string key in Durations)
            if (enabled) _ = resources.Remove(key); else resources[key] = TimeSpan.Zero;
        if (enabled) _ = resources.Remove(Enabled); else resources[Enabled] = false;
    }
}
