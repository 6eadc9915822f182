/*
 * User control whose layout is defined entirely by its paired XAML.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.Works;

namespace Brivirel.Views.Works;

public partial class TileView : UserControl
{
    public TileView()
    {
        // Builds the visual tree from that XAML when the control is constructed.
        InitializeComponent();
    }
}
