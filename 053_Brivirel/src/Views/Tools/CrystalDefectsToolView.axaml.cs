using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Brivirel.Views.Tools
{
    public partial class CrystalDefectsToolView : UserControl
    {
        /// <summary>
        /// Loads the paired XAML, so named parts such as CellTextEditor exist only after this
        /// constructor runs.
        /// </summary>
        public CrystalDefectsToolView() => InitializeComponent();

        private void InitializeComponent() => AvaloniaXamlLoader.Load(this);
    }
}
