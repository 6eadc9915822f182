namespace Brivirel.ViewModels.Main;

/// <summary>
/// One keyboard shortcut offered by the application.
/// </summary>
/// <param name="Gesture">How it is pressed, in KeyGesture.Parse form.</param>
/// <param name="Action">What it does, as shown in the Manual.</param>
/// <param name="Group">Where the enumerations and the tips put it.</param>
/// <param name="Page">The page the shortcut opens, set only for the navigation keys.</param>
public sealed record AppShortcut(string Gesture, string Action, AppShortcutGroup Group, MainPage? Page = null);

/// <summary>
/// The keyboard shortcuts of the application, in one list.
/// </summary>
/// <remarks>
/// The navigation keys are Alt and a letter of the page: the work's files (F),
/// processing (P), model (E) and results (R); H, L, T, D and S sit on the
/// letters of their pages. Ctrl+S saves and Ctrl+N starts a new work,
/// Ctrl+Shift+A opens the assistant, F1 opens Help at the page's chapter.
/// </remarks>
public static class AppShortcuts
{
    /// <summary>
    /// The keys that show a page.
    /// </summary>
    public static IReadOnlyList<AppShortcut> Navigation { get; } =
    [
        new("Alt+H", "Open Home", AppShortcutGroup.Navigation, MainPage.Home),
        new("Alt+L", "Open Library", AppShortcutGroup.Navigation, MainPage.Library),
        new("Alt+T", "Open Tools", AppShortcutGroup.Navigation, MainPage.Tools),
        new("Alt+F", "Open the data files of the work", AppShortcutGroup.Navigation, MainPage.Data),
        new("Alt+P", "Open Processing", AppShortcutGroup.Navigation, MainPage.Processing),
        new("Alt+E", "Open the model of the work", AppShortcutGroup.Navigation, MainPage.Model),
        new("Alt+D", "Open Fit", AppShortcutGroup.Navigation, MainPage.Fit),
        new("Alt+R", "Open Results", AppShortcutGroup.Navigation, MainPage.Results),
        new("Alt+S", "Open Settings", AppShortcutGroup.Navigation, MainPage.Settings),
    ];

    /// <summary>
    /// The keys that drive the Pelrenia run.
    /// </summary>
    public static IReadOnlyList<AppShortcut> Run { get; } =
    [
        new("Alt+Down", "Interpret", AppShortcutGroup.Run),
        new("Alt+Left", "Step", AppShortcutGroup.Run),
        new("Alt+Right", "Walk, or Stop while a run is going", AppShortcutGroup.Run),
        new("Alt+Up", "Marathon", AppShortcutGroup.Run),
        new("Alt+PageUp", "Telchar", AppShortcutGroup.Run),
        new("Alt+PageDown", "Reload objects", AppShortcutGroup.Run),
    ];

    /// <summary>
    /// Work and window shortcuts are single keys kept outside the page and run lists.
    /// </summary>
    public static AppShortcut SaveWork { get; } = new("Ctrl+S", "Save the model of the work", AppShortcutGroup.Work);
    public static AppShortcut NewWork { get; } = new("Ctrl+N", "New work", AppShortcutGroup.Work);
    public static AppShortcut AiAssistant { get; } = new("Ctrl+Shift+A", "Open or close the AI assistant", AppShortcutGroup.Window);
    public static AppShortcut Help { get; } =
        new("F1", "Open Help at the manual section of the current page (outside the text editor)",
            AppShortcutGroup.Window);

    /// <summary>
    /// The order is navigation, then run, then the four single shortcuts.
    /// </summary>
    public static IReadOnlyList<AppShortcut> All { get; } =
    [
        .. Navigation, .. Run, SaveWork, NewWork, AiAssistant, Help
    ];

    /// <summary>
    /// The page-navigation gesture that shows <paramref name="page"/>, so that a
    /// message naming a page can show the user the key that will take them there.
    /// </summary>
    public static string GestureFor(MainPage page)
    {
        // Only the navigation entries are searched, because only those carry a Page.
        string? gesture = Navigation.FirstOrDefault(s => s.Page == page)?.Gesture;
        if (gesture is null)
        {
            // A page with no navigation entry throws rather than returning an empty gesture.
            throw new ArgumentOutOfRangeException(nameof(page), page, "No shortcut opens this page.");
        }

        return gesture;
    }

    /// <summary>
    /// A full sentence for a failure, naming the reason and the key that leads to
    /// the page: <c>"No model of the work has been opened (Alt+E)."</c>; without a
    /// reason, the key alone.
    /// </summary>
    public static string NavigationTip(MainPage page, string? reason)
    {
        // Null, empty and whitespace reasons all give the bare gesture, for example "Alt+E".
        if (string.IsNullOrWhiteSpace(reason))
        {
            return GestureFor(page);
        }

        // For example "No model of the work has been opened" and the Model page give "No model of
        // the work has been opened (Alt+E)."
        return $"{reason} ({GestureFor(page)})";
    }
}
