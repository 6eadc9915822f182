/*
 * Avalonia user control whose constructor only loads the layout defined in its paired XAML markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Brivirel.Views.Library;

public partial class LibraryTrashView : UserControl
{
    public LibraryTrashView()
    {
        InitializeComponent();
    }
}
