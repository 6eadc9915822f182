/*
 * Code-behind for the tools panel that only loads its XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Brivirel.ViewModels.Tools;

namespace Brivirel.Views.Tools;

public partial class ToolsView : UserControl
{
    public ToolsView()
    {
        InitializeComponent();
    }
}
