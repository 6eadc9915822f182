/*
 * Avalonia user control whose constructor builds its visual tree from paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Brivirel.Views.Works;
public partial class FlyoutToMoveView : UserControl
{
    public FlyoutToMoveView()
        => InitializeComponent();

    /// <summary>
    /// Parses the markup and populates this instance's content and controls.
    /// </summary>
    private void InitializeComponent()
        => AvaloniaXamlLoader.Load(this);
}
