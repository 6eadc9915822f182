using Avalonia.Markup.Xaml;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Main;

namespace Brivirel.Views.Main;

public partial class SettingsView : UserControlViewModelInterface<SettingsViewModel>
{
    
}
