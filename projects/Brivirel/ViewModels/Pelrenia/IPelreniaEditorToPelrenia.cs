namespace Brivirel.ViewModels.Pelrenia;

/// <summary>
/// What the workfile editor asks of the Pelrenia page around it.
/// </summary>
public interface IPelreniaEditorToPelrenia
{
    /// <summary>Puts the page's panels back to their default layout.</summary>
    void ResetLayout();
}
