/*
 * Code-behind for a user control whose layout comes from XAML.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Brivirel.Views.Tools.Diffractometer;

public partial class SourceOptionsView : UserControl
{
    public SourceOptionsView()
    {
        // Loads the paired XAML layout into this control.
        InitializeComponent();
    }
}
