using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Brivirel.Views.Pelrenia {
  /// <summary>
  /// View for the Telchar options.
  /// </summary>
  public class TelcharOptionsView : UserControl {
    /// <summary>
    /// Loads the XAML, which binds the toggles, restart count and three-state choices to
    /// TelcharOptionsViewModel.
    /// </summary>
    public TelcharOptionsView() {
      this.InitializeComponent();
    }

    /// <summary>
    /// Passing false skips loading the XAML.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true) {
      if (loadXaml) {
        AvaloniaXamlLoader.Load(this);
      }
    }
  }
}
