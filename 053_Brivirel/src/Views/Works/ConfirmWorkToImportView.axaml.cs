using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Brivirel.Views.Works;

/// <summary>
/// DataContext must be a ConfirmWorkToImportViewModel; the markup binds against that type.
/// </summary>
public class ConfirmWorkToImportView : UserControl
{
    public ConfirmWorkToImportView()
    {
        this.InitializeComponent();
    }

    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
            AvaloniaXamlLoader.Load(this);
    }
}
