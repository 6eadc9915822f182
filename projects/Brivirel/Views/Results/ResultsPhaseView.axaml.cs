using Avalonia.Controls;

namespace Brivirel.Views.Results;

/// <summary>
/// One phase of the results: its pages in tabs, each shown through the view of its own view model.
/// </summary>
public partial class ResultsPhaseView : UserControl
{
    public ResultsPhaseView()
    {
        InitializeComponent();
    }
}
