using Avalonia.Markup.Xaml;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Main;

namespace Brivirel.Views.Main;

public partial class SettingsView : UserControlViewModelInterface<SettingsViewModel>
{
    /// <summary>The page has no markup: PopulateLayout builds it in code.</summary>
    public SettingsView() => PopulateLayout(this);
}
