using Avalonia.Controls;

namespace Brivirel.Views.Tools.Diffractometer;

/// <summary>
/// Controls for adjusting flat-sample parameters for correction.
/// </summary>

public partial class SampleOptionsView : UserControl
{
    public SampleOptionsView()
    {
        // Loads the compiled XAML layout; bindings resolve against SampleOptionsViewModel.
        InitializeComponent();
    }
}
