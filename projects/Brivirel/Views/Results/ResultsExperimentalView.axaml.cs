/*
 * Avalonia user control whose constructor loads its content from the paired AXAML markup.
 */
using Avalonia.Controls;

namespace Brivirel.Views.Results;


public partial class ResultsExperimentalView : UserControl
{
    public ResultsExperimentalView()
    {
        InitializeComponent();
    }
}
