/*
 * Avalonia user control code-behind; the constructor loads the layout declared in the paired XAML
 * markup.
 */
using Avalonia.Controls;

namespace Brivirel.Views.Tools;

public partial class SpaceGroupPageView : UserControl
{
    public SpaceGroupPageView()
    {
        InitializeComponent();
    }
}
