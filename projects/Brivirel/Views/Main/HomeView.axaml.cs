/*
 * Home page view that repaints its logo once the logo is loaded, and tells its base view-model
 * control that only interaction type 'R' is handled.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Main;

namespace Brivirel.Views.Main;

public partial class HomeView : UserControlViewModelInterface<HomeViewModel>
{
  public HomeView()
  {
    InitializeComponent();

    // This must follow InitializeComponent, which assigns the named brivirelLogo control; the
    // handler then forces one repaint.
    brivirelLogo.Loaded += BrivirelLogo_Loaded;
  }

  private void BrivirelLogo_Loaded(object? sender, RoutedEventArgs e) => RedrawLogo();

  //This function returns if the interaction is implemented.
  protected override async Task<object?> InteractionInvoke(char type, object? parameters) =>
    type switch
    {
      'R' => true,
      _ => false
    };

  /// <summary>
  /// Redraws the logo vector.
  /// </summary>
  public void RedrawLogo() => brivirelLogo.InvalidateVisual(); 
}
