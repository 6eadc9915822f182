using Avalonia.Controls;

namespace Brivirel.Views.Results;

/// <summary>
/// A view for results data
/// </summary>
public partial class ResultsDataView : UserControl
{
    /// <summary>
    /// The constructor
    /// </summary>
    public ResultsDataView()
    {
        // Loads the paired XAML; named controls stay null until this runs.
        this.InitializeComponent();
    }
}
