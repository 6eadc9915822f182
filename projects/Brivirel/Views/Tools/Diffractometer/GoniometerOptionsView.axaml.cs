/*
 * Avalonia user control that has no logic of its own beyond loading its XAML layout.
 */
using Avalonia.Controls;

namespace Brivirel.Views.Tools.Diffractometer
{
    public partial class GoniometerOptionsView : UserControl
    {
        public GoniometerOptionsView()
        {
            // Builds the control's content from its paired XAML markup.
            InitializeComponent();
        }
    }
}
