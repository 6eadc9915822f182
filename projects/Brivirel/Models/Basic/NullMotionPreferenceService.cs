namespace Brivirel.Models.Basic;

/// <summary>
/// The default motion-preference service: never reports that the system reduces
/// motion and ignores the user's preference.
/// </summary>
public sealed class NullMotionPreferenceService : IMotionPreferenceService
{
    /// <summary>
    /// Shared instance; the type holds no state, so one instance serves every caller.
    /// </summary>
    public static readonly NullMotionPreferenceService Instance = new();

    public bool SystemReducesMotion => false;

    /// <summary>
    /// Deliberately does nothing, so the user's choice has no effect here.
    /// </summary>
    public void ApplyUserPreference(bool userReducesMotion)
    {
    }
}
