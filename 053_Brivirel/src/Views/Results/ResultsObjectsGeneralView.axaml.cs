using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Brivirel.Views.Results
{
    public class ResultsObjectsGeneralView : UserControl
    {
        internal global::Avalonia.Controls.CheckBox showlabels;

        public ResultsObjectsGeneralView()
        {
            this.InitializeComponent();
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0")]
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
            showlabels = this.FindNameScope()?.Find<global::Avalonia.Controls.CheckBox>("showlabels");
        }
    }
}
