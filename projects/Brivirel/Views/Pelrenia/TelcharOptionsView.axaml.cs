using Avalonia.Controls;

namespace Brivirel.Views.Pelrenia {
  /// <summary>
  /// View for the Telchar options.
  /// </summary>
  public partial class TelcharOptionsView : UserControl {
    /// <summary>
    /// Loads the XAML, which binds the toggles, restart count and three-state choices to
    /// TelcharOptionsViewModel.
    /// </summary>
    public TelcharOptionsView() {
      this.InitializeComponent();
    }
  }
}
