namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// What the open context menu is about (S009 §5) — decided from the picked item and left
/// unchanged while the menu is open (R142).
/// </summary>
public enum AppearanceContextKind
{
    /// <summary>
    /// Chosen from the picked item and kept unchanged while the menu is open; None means nothing
    /// was picked.
    /// </summary>
    None,
    Atom,
    Bond,
    Polyhedron,
}
