/*
 * Code-behind that builds a user control from its paired AXAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Brivirel.Views.Library;

public partial class LibraryDiffractometersView : UserControl
{
    public LibraryDiffractometersView()
    {
        InitializeComponent();
    }
}
