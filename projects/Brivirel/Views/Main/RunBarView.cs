/*
 * Avalonia user control whose content comes from its markup via InitializeComponent.
 */
using Avalonia.Controls;

namespace Brivirel.Views.Main
{
    public partial class RunBarView : UserControl
    {
        public RunBarView()
        {
            // Builds the markup-defined children; they don't exist before this runs.
            InitializeComponent();
        }
    }
}
