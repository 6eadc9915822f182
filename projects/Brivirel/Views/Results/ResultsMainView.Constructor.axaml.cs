/*
 * Constructs the results view, whose generic base types it to ResultsMainViewModel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Results;

namespace Brivirel.Views.Results;

public partial class ResultsMainView: UserControlViewModelInterface<ResultsMainViewModel>
{
    public ResultsMainView()
    {
        // Loads the paired AXAML markup; named controls stay unset until this runs.
        InitializeComponent();
    }
}
