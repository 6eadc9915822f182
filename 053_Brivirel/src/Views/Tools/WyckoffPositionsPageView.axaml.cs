using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Brivirel.Views.Tools;

/// <summary>
/// Code-behind only loads the XAML; all table content, the empty-state switch and copying come from
/// WyckoffPositionsViewModel bindings.
/// </summary>
public class WyckoffPositionsPageView : UserControl
{
    public WyckoffPositionsPageView()
    {
        InitializeComponent(loadXaml: true);
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
