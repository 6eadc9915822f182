/*
 * Shows the stored single-page contents in the planes host while the grid is in the visual tree,
 * and empties the host when the grid leaves it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Brivirel.Views.Results.Reflection;

public partial class ReflectionExplorerView : UserControl
{
    private void PlanesGrid_AttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
        if (single_page_contents is not null)
            planes_structure.Content = single_page_contents;
    }

    /// <summary>
    /// Clearing the host frees the contents, since an Avalonia control can have only one visual
    /// parent at a time.
    /// </summary>
    private void PlanesGrid_DetachedFromVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
        => planes_structure.Content = null;
}
