/*
 * Scrolls the About dialog's rendered changelog, once the view loads, to a heading named by its
 * AboutViewModel, by matching the start of each text block's text.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ColorTextBlock.Avalonia;
using Brivirel.ViewModels.Main;

namespace Brivirel.Views.Main;

/// <summary>
/// Carries the "About" dialog: the Brivirel and Pelrenia identities with their
/// logos and links, and the changelog and licence text.
/// </summary>
public partial class AboutView : UserControl
{
    public AboutView()
    {
        InitializeComponent();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);

        string? heading = (DataContext as AboutViewModel)?.ChangeLogScrollTarget;
        if (heading is null) return;

        // Loaded priority defers the search until the changelog's text blocks are in the visual
        // tree.
        Dispatcher.UIThread.Post(() => ScrollChangeLogTo(heading),
            DispatcherPriority.Loaded);
    }

    internal bool ScrollChangeLogTo(string heading)
    {
        // The match is an ordinal prefix match, and the first match in visual-tree order wins.
        CTextBlock? block = mdChangeLog.GetVisualDescendants()
            .OfType<CTextBlock>()
            .FirstOrDefault(t => t.Text?.StartsWith(heading,
                System.StringComparison.Ordinal) == true);
        // Returns false when no block matches, and the posted call ignores the result.
        if (block is null) return false;

        block.BringIntoView();
        return true;
    }
}
