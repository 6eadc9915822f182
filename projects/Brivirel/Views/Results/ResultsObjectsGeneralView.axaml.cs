/*
 * Avalonia user control code-behind whose constructor only builds the content declared in its
 * markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Brivirel.Views.Results
{
    public partial class ResultsObjectsGeneralView : UserControl
    {
        public ResultsObjectsGeneralView()
        {
            this.InitializeComponent();
        }
    }
}
