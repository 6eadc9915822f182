/*
 * Avalonia window whose content comes from its paired XAML markup.
 */
using Avalonia.Controls;

namespace Brivirel.Views.Diffractogram
{
    public partial class DiffractogramWindow : Window
    {
        public DiffractogramWindow()
        {
            // Loads that markup, building the window's controls.
            InitializeComponent();
        }
    }
}
