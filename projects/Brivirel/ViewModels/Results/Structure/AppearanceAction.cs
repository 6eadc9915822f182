namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// One entry of the right-click menu (S009 §5). A vocabulary entry, not a menu string — §6
/// forbids magic keys. Per-site and per-element atom entries are two actions each; what the
/// menu wording says is the concern of the view layer.
/// </summary>
public enum AppearanceAction
{
    /// <summary>
    /// Menu vocabulary: entries such as HideSite and HideElement are separate values, and the view
    /// decides the wording.
    /// </summary>
    HideImage,
    HideAtom,
    HideElement,
    HideSite,
    ShowOnlySite,
    Isolate,
    HidePolyhedron,
    FacesOnly,
    EdgesOnly,
    SetColor,
    SetOpacity,
    ResetColor,
    HideSelection,
    ShowAll,
    NoBondsSite,
    NoBondsElement,
    AutomaticBonds,
    SetMaxBondLength,
    RemoveBonds,
    RestoreBonds,
}
