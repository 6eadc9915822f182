namespace Brivirel.Models.Basic;

/// <summary>
/// Holds the user's reduced-motion preference and fans changes out to every
/// control that animates. Nothing else may read the OS accessibility directly -
/// centralising it means a preference change reaches all animated controls at
/// once, applies consistently, and motion can be suppressed in one place.
/// </summary>
public interface IMotionPreferenceService
{
    /// <summary>
    /// Whether the operating system asks for reduced motion (the Windows
    /// "Animation effects" accessibility setting).
    /// </summary>
    bool SystemReducesMotion { get; }

    /// <summary>
    /// Applies the full preference: when either the user preference <paramref name="userReducesMotion"/>
    /// or the <see cref="SystemReducesMotion"/> setting is in effect, every animated
    /// control is told to reduce motion; otherwise animation resumes.
    /// </summary>
    void ApplyUserPreference(bool userReducesMotion);
}
