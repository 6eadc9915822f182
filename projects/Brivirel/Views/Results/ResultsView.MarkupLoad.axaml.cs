/*
 * Loads the results view's XAML markup into the control, building its visual content at runtime.
 */
using Avalonia.Markup.Xaml;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Main;
using Brivirel.ViewModels.Results;

namespace Brivirel.Views.Results;

public partial class ResultsView : UserControlViewModelInterface<ResultsViewModel>
{
    /// <summary>
    /// AvaloniaXamlLoader.Load fills this instance from its matching markup; elements declared
    /// there exist only afterwards.
    /// </summary>
    private void InitializeComponent() => AvaloniaXamlLoader.Load(this);
}
