using Avalonia.Markup.Xaml;
using Brivirel.CustomControls;
using Brivirel.ViewModels.DiffractogramProcessing;

namespace Brivirel.Views.DiffractogramProcessing;

public partial class DiffractogramProcessingView : UserControlViewModelInterface<DiffractogramProcessingViewModel>
{
    public DiffractogramProcessingView()
    {
        // Loads the XAML markup; named elements and bindings are unavailable before this call.
        InitializeComponent();
    }
}
