/*
 * Code-behind for an Avalonia user control that only loads its XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Input;

namespace Brivirel.Views.Main;

public partial class RunHistoryStripView : UserControl
{
    public RunHistoryStripView()
    {
        InitializeComponent();
    }
}
