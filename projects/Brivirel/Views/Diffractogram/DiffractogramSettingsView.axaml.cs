using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Brivirel.Views.Diffractogram;

/// <summary>
/// Represents a view that shows diffractogram settings.
/// </summary>
public partial class DiffractogramSettingsView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DiffractogramSettingsView"/> class.
    /// </summary>
    public DiffractogramSettingsView()
    {
        // Loads the XAML layout; named controls and bindings exist only after this call.
        this.InitializeComponent();
    }
}
