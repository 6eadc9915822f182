/*
 * Code-behind for a user control whose layout lives entirely in AXAML.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Brivirel.Views.Library;

public partial class LibraryRadiationsView : UserControl
{
    public LibraryRadiationsView()
    {
        InitializeComponent();
    }
}
