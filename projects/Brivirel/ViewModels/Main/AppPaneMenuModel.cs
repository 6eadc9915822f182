namespace Brivirel.ViewModels.Main;

/// <summary>
/// The layout of the navigation pane, in the order of the settings list (PaneMenuList).
/// </summary>
public enum AppPaneMenuModel
{
    Auto,
    Left,
    Top,
    LeftCompact,
    LeftMinimal
}
