/*
 * Avalonia user control whose constructor loads its layout from the paired AXAML markup.
 */
using Avalonia.Controls;

namespace Brivirel.Views.DiffractogramProcessing
{
    public partial class KStripToolView : UserControl
    {
        public KStripToolView()
        {
            InitializeComponent();
        }
    }
}
