namespace Brivirel.ViewModels.Results;

/// <summary>
/// Where an image is hosted: the page itself, one of the two focus panes, or a separate window.
/// </summary>
public enum ImageHost
{
    /// <summary>
    /// The page itself, as opposed to the two focus panes or a separate window.
    /// </summary>
    Page,
    FocusA,
    FocusB,
    Window,
}
