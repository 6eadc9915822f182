using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Brivirel.Views.Library;

public class LibraryView : UserControl
{
    public LibraryView()
    {
        InitializeComponent();
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0")]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }
    }
}
