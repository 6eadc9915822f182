/*
 * Code-behind for a user control with no logic beyond loading its markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Brivirel.Views.Library;

public partial class LibraryView : UserControl
{
    public LibraryView()
    {
        InitializeComponent();
    }

}
