namespace Brivirel.ViewModels.Main
{
    // The group a keyboard shortcut belongs to.
    public enum AppShortcutGroup
    {
        /// <summary>
        /// Each shortcut belongs to exactly one of these groups.
        /// </summary>
        Navigation,
        Run,
        Work,
        Window,
    }
}
