/*
 * Code-behind for a user control whose content comes from XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Brivirel.Views.Files;

public partial class FilesChartView : UserControl
{
    public FilesChartView()
    {
        // Loads the XAML; child controls exist only after this call.
        InitializeComponent();
    }
}
