namespace Brivirel.Models.Basic;

/// <summary>
/// Whether an insertion opens the preview page.
/// </summary>
public enum ModelInsertionPreviewPolicy
{
    /// <summary>
    /// Defers to a user setting; Always and Never override it.
    /// </summary>
    BySetting,

    Always,

    Never
}
