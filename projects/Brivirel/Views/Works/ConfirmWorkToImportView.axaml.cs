using Avalonia.Controls;

namespace Brivirel.Views.Works;

/// <summary>
/// DataContext must be a ConfirmWorkToImportViewModel; the markup binds against that type.
/// </summary>
public partial class ConfirmWorkToImportView : UserControl
{
    public ConfirmWorkToImportView()
    {
        // The compiled markup's InitializeComponent loads ConfirmWorkToImportView.axaml.xaml.
        this.InitializeComponent();
    }
}
