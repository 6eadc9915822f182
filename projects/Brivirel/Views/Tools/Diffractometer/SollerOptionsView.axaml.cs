using Avalonia.Controls;

namespace Brivirel.Views.Tools.Diffractometer
{
    /// <summary>
    /// Options of the Soller slits element: two ways to give the aperture.
    /// </summary>
    public partial class SollerOptionsView : UserControl
    {
        public SollerOptionsView()
        {
            // Loads the compiled XAML layout; named controls and bindings exist only after this
            // call.
            InitializeComponent();
        }
    }
}
